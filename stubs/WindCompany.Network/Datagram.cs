// Replacement for the maker's network library WindCompany.Network, written from its callers: the
// message buffer and its encoding. Little-endian; a bool one byte, 0 or 1; int 4 bytes, long 8,
// float 4 (IEEE 754); a string an int count of its UTF-8 bytes, then the bytes; Vector2 x then y;
// an array an int count, then each item; a byte buffer an int count, then the bytes.
using System;
using System.Buffers.Binary;
using System.Text;
using UnityEngine;

namespace WindCompany.Network
{
    public interface IWritable
    {
        Datagram WriteToDatagram(Datagram datagram);
    }

    public interface IReadable
    {
        Datagram ReadFromDatagram(Datagram datagram);
    }

    public interface ISafelyReadable
    {
        bool ReadFromDatagram(Datagram datagram, ref int readMaxLength);
    }

    public class Datagram
    {
        internal byte[] buffer = new byte[1024];
        public int index;

        public Datagram Reset()
        {
            return Seek(0);
        }

        public Datagram Skip(int count)
        {
            return Seek(index + count);
        }

        public Datagram Seek(int position)
        {
            if (position > buffer.Length)
            {
                Array.Resize(ref buffer, Math.Max(position, buffer.Length * 2));
            }
            index = position;
            return this;
        }

        private Span<byte> Take(int count)
        {
            int start = index;
            Skip(count);
            return buffer.AsSpan(start, count);
        }

        public Datagram Write(byte value)
        {
            Take(1)[0] = value;
            return this;
        }

        public Datagram Write(bool value)
        {
            return Write((byte)(value ? 1 : 0));
        }

        public Datagram Write(int value)
        {
            BinaryPrimitives.WriteInt32LittleEndian(Take(4), value);
            return this;
        }

        public Datagram Write(long value)
        {
            BinaryPrimitives.WriteInt64LittleEndian(Take(8), value);
            return this;
        }

        public Datagram Write(float value)
        {
            return Write(BitConverter.SingleToInt32Bits(value));
        }

        public Datagram Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            return Write(bytes, 0, bytes.Length);
        }

        public Datagram Write(Vector2 value)
        {
            return Write(value.x).Write(value.y);
        }

        public Datagram Write(IWritable value)
        {
            return value.WriteToDatagram(this);
        }

        public Datagram Write(IWritable[] values)
        {
            Write(values.Length);
            foreach (IWritable value in values)
            {
                value.WriteToDatagram(this);
            }
            return this;
        }

        public Datagram Write(byte[] source, int offset, int length)
        {
            Write(length);
            source.AsSpan(offset, length).CopyTo(Take(length));
            return this;
        }

        // Each safe Read returns false, reading nothing, where fewer than the value's bytes are left
        // within readMaxLength; else it reads the value and takes its size off readMaxLength.
        private bool Has(int count, ref int readMaxLength)
        {
            if (count < 0 || readMaxLength < count)
            {
                return false;
            }
            readMaxLength -= count;
            return true;
        }

        public bool Read(ref byte value, ref int readMaxLength)
        {
            if (!Has(1, ref readMaxLength))
            {
                return false;
            }
            value = Take(1)[0];
            return true;
        }

        public bool Read(ref bool value, ref int readMaxLength)
        {
            byte read = 0;
            if (!Read(ref read, ref readMaxLength))
            {
                return false;
            }
            value = read != 0;
            return true;
        }

        public bool Read(ref int value, ref int readMaxLength)
        {
            if (!Has(4, ref readMaxLength))
            {
                return false;
            }
            Read(ref value);
            return true;
        }

        public bool Read(ref long value, ref int readMaxLength)
        {
            if (!Has(8, ref readMaxLength))
            {
                return false;
            }
            value = BinaryPrimitives.ReadInt64LittleEndian(Take(8));
            return true;
        }

        public bool Read(ref float value, ref int readMaxLength)
        {
            if (!Has(4, ref readMaxLength))
            {
                return false;
            }
            Read(ref value);
            return true;
        }

        public bool Read(ref string value, ref int readMaxLength)
        {
            int left = readMaxLength;
            int count = 0;
            if (!Has(4, ref left) || !Has(BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(index, 4)), ref left))
            {
                return false;
            }
            Read(ref count);
            value = Encoding.UTF8.GetString(Take(count));
            readMaxLength = left;
            return true;
        }

        public bool Read(ref Vector2 value, ref int readMaxLength)
        {
            if (!Has(8, ref readMaxLength))
            {
                return false;
            }
            Read(ref value.x).Read(ref value.y);
            return true;
        }

        // Read each time into a new instance, so that one that was handed on never changes.
        public bool Read<T>(ref T value, ref int readMaxLength) where T : ISafelyReadable, new()
        {
            var read = new T();
            if (!read.ReadFromDatagram(this, ref readMaxLength))
            {
                return false;
            }
            value = read;
            return true;
        }

        public Datagram Read(ref int value)
        {
            value = BinaryPrimitives.ReadInt32LittleEndian(Take(4));
            return this;
        }

        public Datagram Read(ref float value)
        {
            value = BitConverter.Int32BitsToSingle(BinaryPrimitives.ReadInt32LittleEndian(Take(4)));
            return this;
        }

        internal Datagram Load(ReadOnlySpan<byte> message)
        {
            message.CopyTo(Reset().Take(message.Length));
            return Reset();
        }
    }
}
