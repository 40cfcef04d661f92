// Starts the server once, as example/ does, on the stand-in's frame loop, and talks to it as a
// LiteNetLib client on 127.0.0.1:8567 in the encoding that the README gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using LiteNetLib;
using Room;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Server
{
    public static int EnvironmentAtStart;
    public static int MobsAfter30s;
    public static int StatuesAfter30s;
    private static bool _started;

    public static void Start()
    {
        if (_started)
        {
            return;
        }
        _started = true;
        Scene.Build();
        Run(0, 5);
        EnvironmentAtStart = Room.World_.World.Environment.Count;
        Run(30.5f);
        MobsAfter30s = Room.World_.World.Mobs.Count;
        StatuesAfter30s = Room.World_.World.Statues.Count;
    }

    public static void Run(float seconds, int frames = 0, float step = 0.1f)
    {
        for (float time = 0; time < seconds - 1e-4f; time += step)
        {
            FrameLoop.RunFrame(step);
        }
        for (int i = 0; i < frames; i++)
        {
            FrameLoop.RunFrame(0);
        }
    }
}

public sealed class Client : IDisposable
{
    private readonly NetManager _manager;
    private readonly List<byte[]> _received = new List<byte[]>();
    public long ID = -1;
    public NetPeer Peer;

    public Client(bool join = true, long accountID = 0, string nickname = "player")
    {
        Server.Start();
        var listener = new EventBasedNetListener();
        listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
        {
            _received.Add(reader.GetRemainingBytes());
            reader.Recycle();
        };
        _manager = new NetManager(listener);
        _manager.Start();
        Peer = _manager.Connect("127.0.0.1", 8567, "");
        WaitFor(SendMessageType.GetRoomSettings);
        if (join)
        {
            Send(ReceiveMessageType.Join, accountID == 0 ? Environment.TickCount64 + _received.GetHashCode() : accountID, nickname, 0);
            ID = WaitFor(SendMessageType.Joined).ReadInt64();
        }
    }

    public Player Player => Network.Players[ID];

    public void Send(ReceiveMessageType type, params object[] values)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        writer.Write((byte)type);
        foreach (object value in values)
        {
            switch (value)
            {
                case string text:
                    writer.Write(Encoding.UTF8.GetByteCount(text));
                    writer.Write(Encoding.UTF8.GetBytes(text));
                    break;
                case Vector2 vector:
                    writer.Write(vector.x);
                    writer.Write(vector.y);
                    break;
                case CharacterAbilities abilities:
                    foreach (var field in typeof(CharacterAbilities).GetFields())
                    {
                        ((dynamic)writer).Write((dynamic)field.GetValue(abilities));
                    }
                    break;
                default:
                    ((dynamic)writer).Write((dynamic)value);
                    break;
            }
        }
        Peer.Send(stream.ToArray(), DeliveryMethod.ReliableOrdered);
    }

    // Steps the server's frames until a message of the type (that the predicate takes) comes; its
    // reader is past the type byte.
    public BinaryReader WaitFor(SendMessageType type, Func<BinaryReader, bool> match = null, float seconds = 3f)
    {
        BinaryReader reader = Find(type, match, seconds);
        Assert.True(reader != null, "no " + type);
        return reader;
    }

    public bool Gets(SendMessageType type, Func<BinaryReader, bool> match = null, float seconds = 0.5f)
    {
        return Find(type, match, seconds) != null;
    }

    private BinaryReader Find(SendMessageType type, Func<BinaryReader, bool> match, float seconds)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        do
        {
            FrameLoop.RunFrame(0.01f);
            Thread.Sleep(1);
            _manager.PollEvents();
            foreach (byte[] message in _received.ToArray())
            {
                if (message[0] == (byte)type && (match == null || match(Reader(message))))
                {
                    _received.Remove(message);
                    return Reader(message);
                }
            }
        }
        while (DateTime.UtcNow < end);
        return null;
    }

    private static BinaryReader Reader(byte[] message)
    {
        var reader = new BinaryReader(new MemoryStream(message));
        reader.ReadByte();
        return reader;
    }

    public void Dispose()
    {
        _manager.Stop();
    }
}
