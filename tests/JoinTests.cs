/*
 * Checks the room's join path end to end. It covers what a joiner is sent and how other players
 * hear of it, and three refusals: a long nickname, a full room and an account already in the room.
 * It also covers reconnecting while a dropped player is held, and the removal of a player and its
 * clan once that hold ends. Clients made with join: false either send their own Join or only watch
 * for GetRoomSettings.
 */
using System.IO;
using Room;
using Xunit;

public class JoinTests
{
    [Fact]
    public void JoinSendsTheWorldToTheJoinerAndAnnouncesIt()
    {
        using var listener = new Client(join: false);
        using var other = new Client();
        using var joiner = new Client(join: false);
        joiner.Send(ReceiveMessageType.Join, 777777L, "joiner", 0);
        // Joined starts with the new id and a count of players that must be one less than
        // Network.Players, so the joiner is not listed.
        BinaryReader joined = joiner.WaitFor(SendMessageType.Joined);
        long id = joined.ReadInt64();
        int players = joined.ReadInt32();
        Assert.Equal(Network.Players.Count - 1, players);
        // The loop and the skips after it step over fixed-size and length-prefixed blocks the test
        // does not check. Their sizes must match the server's layout exactly, or the 600 and the
        // mob count would be read from the wrong bytes.
        for (int i = 0; i < players; i++)
        {
            joined.ReadBytes(16);
            joined.ReadBytes(joined.ReadInt32() + 24 + 12 * 4);
            joined.ReadBytes(joined.ReadInt32() * 24);
        }
        joined.ReadBytes(8);
        Assert.Equal(600, joined.ReadInt32());
        joined.ReadBytes(600 * 28);
        Assert.Equal(Room.World_.World.Mobs.Count, joined.ReadInt32());

        BinaryReader announced = other.WaitFor(SendMessageType.NewPlayer);
        Assert.Equal(id, announced.ReadInt64());
        Assert.Equal(777777L, announced.ReadInt64());
        Assert.Equal("joiner", new string(announced.ReadChars(announced.ReadInt32())));
        // A client that never joined still gets GetRoomSettings, whose first int must equal the
        // new player count.
        listener.WaitFor(SendMessageType.GetRoomSettings, settings => settings.ReadInt32() == Network.Players.Count);
    }

    [Fact]
    public void JoinIsRefusedForALongNicknameAFullRoomAndAnAccountInUse()
    {
        using var other = new Client();
        using var longName = new Client(join: false);
        // A 51-character nickname gets no reply at all, neither Joined nor JoinFaild.
        longName.Send(ReceiveMessageType.Join, 888888L, new string('n', 51), 0);
        Assert.False(longName.Gets(SendMessageType.Joined) || longName.Gets(SendMessageType.JoinFaild));

        // MaxPlayerCount is static server state shared by every test, so the finally block resets
        // it to 100 even when the assertion fails; left lowered, it would refuse later joins.
        Network.MaxPlayerCount = Network.Players.Count;
        try
        {
            longName.Send(ReceiveMessageType.Join, 888888L, "full", 0);
            Assert.Equal((byte)JoinRoomFaildCause.NoFreeSeats, longName.WaitFor(SendMessageType.JoinFaild).ReadByte());
        }
        finally
        {
            Network.MaxPlayerCount = 100;
        }

        // A second client with the same account id takes the account over. The first client is
        // sent AccauntUsed and its clan is destroyed, so the other member loses it. The first
        // client is then announced as left and removed, and the second client holds the account.
        using var first = new Client(accountID: 999999L);
        int clan = first.CreateClanWith(other, "taken");
        using var second = new Client(accountID: 999999L);
        Assert.Equal((byte)JoinRoomFaildCause.AccauntUsed, first.WaitFor(SendMessageType.JoinFaild).ReadByte());
        other.WaitFor(SendMessageType.DestroyClan, destroyed => destroyed.ReadInt32() == clan);
        Assert.Null(other.Player.Clan);
        other.WaitFor(SendMessageType.PlayerLeft, left => left.ReadInt64() == first.ID);
        Assert.False(Network.Players.ContainsKey(first.ID));
        Assert.Equal(999999L, second.Player.AccountID);
    }

    [Fact]
    public void ReconnectWithinTheHoldTakesThePlayerOver()
    {
        using var other = new Client();
        var dropped = new Client();
        dropped.Dispose();
        // Pump waits until the server has recorded the drop in DisconnectCoroutines.
        Assert.True(other.Pump(() => Network.DisconnectCoroutines.ContainsKey(dropped.ID)));
        using var returning = new Client(join: false);
        // Reconnect naming the dropped id hands that player to the new connection: the reply
        // echoes the id, and chat from the new connection is relayed under the dropped player's
        // id.
        returning.Send(ReceiveMessageType.Reconnect, dropped.ID);
        Assert.Equal(dropped.ID, returning.WaitFor(SendMessageType.Reconnect).ReadInt64());
        returning.Send(ReceiveMessageType.ChatMessage, "back");
        other.WaitFor(SendMessageType.ChatMessage, chat => chat.ReadInt64() == dropped.ID);

        // A player that is still connected cannot be taken over, so the answer is CantReconnect.
        returning.Send(ReceiveMessageType.Reconnect, other.ID);
        Assert.Equal((byte)JoinRoomFaildCause.CantReconnect, returning.WaitFor(SendMessageType.JoinFaild).ReadByte());
    }

    [Fact]
    public void DisconnectHoldsThePlayerSixtySecondsThenRemovesItAndItsClan()
    {
        using var other = new Client();
        using var listener = new Client(join: false);
        var owner = new Client();
        int clanID = owner.CreateClanWith(other, "left");
        owner.Dispose();
        Assert.True(other.Pump(() => Network.DisconnectCoroutines.ContainsKey(owner.ID)));
        // Run(58) and then Run(3) straddle the hold. After 58 the player is still listed and no
        // PlayerLeft has come. After 61 in all, the player is gone, the room settings count drops
        // and its clan is destroyed.
        Server.Run(58);
        Assert.True(Network.Players.ContainsKey(owner.ID));
        Assert.False(other.Gets(SendMessageType.PlayerLeft, left => left.ReadInt64() == owner.ID, 0));
        Server.Run(3);
        other.WaitFor(SendMessageType.PlayerLeft, left => left.ReadInt64() == owner.ID);
        listener.WaitFor(SendMessageType.GetRoomSettings, settings => settings.ReadInt32() == Network.Players.Count);
        Assert.False(Network.Clans.ContainsKey(clanID));
        other.WaitFor(SendMessageType.DestroyClan, destroyed => destroyed.ReadInt32() == clanID);
        Assert.Null(other.Player.Clan);
    }
}
