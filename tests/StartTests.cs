/*
 * Tests start-up and the shared services of the one server from Server.Start. They cover the
 * counts taken while starting, the room settings a new connection receives, the target frame rate,
 * the error handler that writes exceptions to files, and CoroutineManager's delayed calls and HTTP
 * requests. Timed checks step frames through Server.Run, so the game time they use is exact.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Room;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartServesThePortAndFillsTheWorld()
    {
        using var client = new Client(join: false);
        // These are the snapshots taken in Start, not counts taken now, so they hold whichever
        // test runs first.
        Assert.Equal(600, Server.EnvironmentAtStart);
        Assert.Equal(311, Server.MobsAfter30s);
        Assert.Equal(1, Server.StatuesAfter30s);
    }

    [Fact]
    public void ConnectGetsThePlayerCountAndMaximum()
    {
        using var client = new Client(join: false);
        // This client never joins, so its RoomPlayers is checked against the live player table.
        Assert.Equal(Network.Players.Count, client.RoomPlayers);
        Assert.Equal(100, client.RoomMax);
    }

    [Fact]
    public void TargetFPSAsksTheLoopForSixtyFrames()
    {
        Server.Start();
        Assert.Equal(60, Application.targetFrameRate);
    }

    [Fact]
    public void ErrorHandlerWritesAnExceptionInAFrameAndTheServerGoesOn()
    {
        using var client = new Client();
        Directory.CreateDirectory("Exceptions");
        string[] before = Directory.GetFiles("Exceptions");
        // The test expects this bullet message to throw IndexOutOfRangeException in
        // GenerateBullet. The ping after it is answered only if the server carries on after the
        // exception.
        client.Send(ReceiveMessageType.CreateBullet, 99, new Vector2(5000, 5000), 0f);
        client.Send(ReceiveMessageType.GetPing);
        client.WaitFor(SendMessageType.GetPing);
        // Single requires exactly one file added since before was taken.
        string written = File.ReadAllText(Directory.GetFiles("Exceptions").Except(before).Single());
        Assert.Contains("IndexOutOfRangeException", written);
        Assert.Contains("GenerateBullet", written);
    }

    [Fact]
    public void CoroutineManagerInvokesAfterTimeFramesAndCondition()
    {
        Server.Start();
        int calls = 0;
        bool condition = false;
        CoroutineManager.InvokeMethod(() => calls += 1, 1f);
        CoroutineManager.InvokeMethodFromFrame(() => calls += 10, 3);
        CoroutineManager.InvokeMethodWhen(() => calls += 100, () => condition);
        CoroutineManager.StopCoroutine(CoroutineManager.InvokeMethod(() => calls += 1000, 0.5f));
        // Trace: two zero-delta frames call nothing, and the third frame runs the frame-count call
        // (10). Then 0.9 s stays short of the 1 s delay (10), and 0.2 s more passes it (11). Once
        // condition is true, one frame runs the last call (111). The stopped 0.5 s call never adds
        // 1000.
        Server.Run(0, 2);
        Assert.Equal(0, calls);
        Server.Run(0, 1);
        Assert.Equal(10, calls);
        Server.Run(0.9f);
        Assert.Equal(10, calls);
        Server.Run(0.2f);
        Assert.Equal(11, calls);
        condition = true;
        Server.Run(0, 1);
        Assert.Equal(111, calls);
    }

    [Fact]
    public void CoroutineManagerRequestHandsOnTheBody()
    {
        Server.Start();
        using var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:8568/");
        listener.Start();
        listener.BeginGetContext(result =>
        {
            HttpListenerContext context = listener.EndGetContext(result);
            byte[] body = Encoding.UTF8.GetBytes("hello");
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }, null);
        string received = null;
        bool refused = false;
        CoroutineManager.StartCoroutine(CoroutineManager.Request("http://127.0.0.1:8568/", text => received = text));
        // Nothing is set up to listen on this port, and the test expects this callback never to
        // run.
        CoroutineManager.StartCoroutine(CoroutineManager.Request("http://127.0.0.1:1/", text => refused = true));
        // Up to 500 frames with a 5 ms sleep each give the request real time to finish, since HTTP
        // does not move with game frames.
        for (int i = 0; i < 500 && received == null; i++)
        {
            Server.Run(0, 1);
            Thread.Sleep(5);
        }
        Assert.Equal("hello", received);
        // Runs 100 more frames so the second request has time to end before its callback is
        // checked.
        Server.Run(0, 100);
        Assert.False(refused);
    }
}
