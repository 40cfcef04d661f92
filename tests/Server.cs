// Starts the server once, as example/ does, on the stand-in's frame loop, and talks to it as a
// LiteNetLib client on 127.0.0.1:8567 in the encoding that the README gives.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using LiteNetLib;
using Room;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Holds the single server shared by every test. Start builds the scene and takes its counts only
/// once. The assembly attribute above turns off parallel tests, so tests take turns driving the one
/// frame loop.
/// </summary>
public static class Server
{
    /// <summary>
    /// World counts are taken once in Start. The environment count is taken after twenty zero-delta
    /// frames, and the mob and statue counts after about 31 more seconds of game time.
    /// </summary>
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
        // This flag is set before building, so the Start call at the top of Run, reached from the
        // two Run calls below, returns at once instead of starting over.
        _started = true;
        Scene.Build();
        Run(0, 20);
        EnvironmentAtStart = Room.World_.World.Environment.Count;
        Run(31f);
        MobsAfter30s = Room.World_.World.Mobs.Count;
        StatuesAfter30s = Room.World_.World.Statues.Count;
    }

    /// <summary>
    /// Steps game time in frames of step seconds, then adds the given number of zero-delta frames.
    /// For example, Run(0.2f) gives two 0.1 s frames, and the 1e-4 margin keeps a rounded sum just
    /// under seconds from adding a third. Run(0, 3) gives three frames of zero delta.
    /// </summary>
    public static void Run(float seconds, int frames = 0, float step = 0.1f)
    {
        Start();
        for (float time = 0; time < seconds - 1e-4f; time += step)
        {
            FrameLoop.RunFrame(time < seconds ? step : 0);
        }
        for (int i = 0; i < frames; i++)
        {
            FrameLoop.RunFrame(0);
        }
    }
}

/// <summary>
/// One LiteNetLib connection. Incoming payloads are queued in _received when PollEvents runs inside
/// Pump, and Take removes them by message type.
/// </summary>
public sealed class Client : IDisposable
{
    /// <summary>
    /// Pre-incremented, so clients given no accountID get 1001, 1002 and so on, each a new account
    /// for the whole run.
    /// </summary>
    private static long _accounts = 1000;
    private readonly NetManager _manager;
    private readonly List<byte[]> _received = new List<byte[]>();
    /// <summary>
    /// Stays -1 when the client is built with join false.
    /// </summary>
    public readonly long ID = -1;
    public readonly int RoomPlayers;
    public readonly int RoomMax;

    public Client(bool join = true, string nickname = "player", long accountID = 0)
    {
        Server.Start();
        var listener = new EventBasedNetListener();
        listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
        {
            // The bytes are taken before the reader is recycled.
            _received.Add(reader.GetRemainingBytes());
            reader.Recycle();
        };
        _manager = new NetManager(listener);
        _manager.Start();
        _manager.Connect("127.0.0.1", 8567, "");
        // Room settings are the first message waited for, before any join: two Int32s, the player
        // count and then the maximum.
        BinaryReader settings = WaitFor(SendMessageType.GetRoomSettings);
        RoomPlayers = settings.ReadInt32();
        RoomMax = settings.ReadInt32();
        if (join)
        {
            // The ternary makes the account an Int64, the nickname goes out as length-prefixed
            // UTF-8, and an Int32 0 follows.
            Send(ReceiveMessageType.Join, accountID == 0 ? ++_accounts : accountID, nickname, 0);
            ID = WaitFor(SendMessageType.Joined).ReadInt64();
        }
    }

    public Player Player => Network.Players[ID];
    public Vector2 Position => Player.Character.Transform.position;

    /// <summary>
    /// Writes the type byte, then each value in the given order. For example, Send(CreateBullet,
    /// 99, vector, 0f) is 1 + 4 + 8 + 4 = 17 bytes.
    /// </summary>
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
                    // The length is a plain Int32 count of UTF-8 bytes, not BinaryWriter's own
                    // string prefix.
                    writer.Write(Encoding.UTF8.GetByteCount(text));
                    writer.Write(Encoding.UTF8.GetBytes(text));
                    break;
                case Vector2 vector:
                    writer.Write(vector.x);
                    writer.Write(vector.y);
                    break;
                case CharacterAbilities abilities:
                    // Writes each public field in the order reflection returns them, each with the
                    // Write overload for that field's type.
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
        _manager.FirstPeer.Send(stream.ToArray(), DeliveryMethod.ReliableOrdered);
    }

    // Creates a clan that the member then joins, and gives its id.
    public int CreateClanWith(Client member, string name)
    {
        Send(ReceiveMessageType.CreateClan, name);
        WaitFor(SendMessageType.ClanCreated);
        int clan = Player.Clan.ID;
        member.Send(ReceiveMessageType.JoinClan, clan);
        WaitFor(SendMessageType.JoinClan);
        Send(ReceiveMessageType.AcceptClan, member.ID);
        member.WaitFor(SendMessageType.JoinedClan);
        return clan;
    }

    public void Move(Vector2 position)
    {
        // The 0f and the zero vector fill the rest of the move message.
        Send(ReceiveMessageType.MovePlayer, position, 0f, Vector2.zero);
        Assert.True(Pump(() => Vector2.Distance(Position, position) < 0.01f), "not moved");
    }

    // Steps the server's frames, at least 0.25 s of real time and the given game time, until done.
    public bool Pump(Func<bool> done, float seconds = 3f, float step = 0.01f)
    {
        var clock = Stopwatch.StartNew();
        // Keeps running while game time is short of seconds or less than 250 ms of wall time has
        // passed. Frames past seconds get zero delta, so messages are still handled without
        // advancing the game.
        for (float time = 0; time < seconds || clock.ElapsedMilliseconds < 250; time += step)
        {
            FrameLoop.RunFrame(time < seconds ? step : 0);
            // The sleep lets traffic arrive before PollEvents hands it to the listener on this
            // thread.
            Thread.Sleep(1);
            _manager.PollEvents();
            if (done())
            {
                return true;
            }
        }
        return false;
    }

    // The first message of the type (that the predicate takes), its reader past what the predicate
    // read.
    public BinaryReader WaitFor(SendMessageType type, Func<BinaryReader, bool> match = null, float seconds = 3f, float step = 0.01f)
    {
        BinaryReader found = null;
        // found is set inside the lambda so the matched reader gets out of it. A timeout fails the
        // test and names the missing type.
        Assert.True(Pump(() => (found = Take(type, match)) != null, seconds, step), "no " + type);
        return found;
    }

    /// <summary>
    /// Like WaitFor, but it reports instead of asserting and waits a shorter time by default, so a
    /// false result shows that no such message came.
    /// </summary>
    public bool Gets(SendMessageType type, Func<BinaryReader, bool> match = null, float seconds = 0.5f, float step = 0.01f)
    {
        return Pump(() => Take(type, match) != null, seconds, step);
    }

    private BinaryReader Take(SendMessageType type, Func<BinaryReader, bool> match)
    {
        // Iterates over a copy because a match is removed from the list inside the loop.
        foreach (byte[] message in _received.ToArray())
        {
            var reader = new BinaryReader(new MemoryStream(message));
            // The predicate gets the reader just past the type byte. A message of this type that
            // it rejects stays queued for later calls.
            if (reader.ReadByte() == (byte)type && (match == null || match(reader)))
            {
                _received.Remove(message);
                return reader;
            }
        }
        return null;
    }

    public void Dispose()
    {
        _manager.Stop();
    }
}
