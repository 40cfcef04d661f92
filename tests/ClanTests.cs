/*
 * Drives one clan through its whole life against the running room server with three clients. It
 * creates the clan with a too-long name and then a valid one, tries a second creation by the same
 * owner, sends a join request, has a non-owner and then the owner accept, and tests leaving by the
 * owner, by the member and by the owner's kick before destroying the clan. Each step checks that a
 * broadcast arrives or is absent, and in places also checks the server's own Player and
 * Network.Clans state.
 */
using System.IO;
using Room;
using Xunit;

public class ClanTests
{
    [Fact]
    public void ClansAreCreatedJoinedAcceptedLeftAndDestroyed()
    {
        using var owner = new Client();
        using var member = new Client();
        using var outsider = new Client();
        // A 51-character name must be refused, so no ClanCreated reaches its sender.
        owner.Send(ReceiveMessageType.CreateClan, new string('c', 51));
        Assert.False(owner.Gets(SendMessageType.ClanCreated));
        owner.Send(ReceiveMessageType.CreateClan, "clan");
        BinaryReader created = outsider.WaitFor(SendMessageType.ClanCreated);
        Assert.Equal(owner.ID, created.ReadInt64());
        Assert.Equal("clan", new string(created.ReadChars(created.ReadInt32())));
        int clan = created.ReadInt32();
        owner.Send(ReceiveMessageType.CreateClan, "second");
        // The filter matches a ClanCreated from the owner whose name length is 6, the byte count
        // of "second", so an owner who already has a clan must not found another.
        Assert.False(owner.Gets(SendMessageType.ClanCreated, message => message.ReadInt64() == owner.ID && message.ReadInt32() == 6));

        member.Send(ReceiveMessageType.JoinClan, clan);
        Assert.Equal(member.ID, owner.WaitFor(SendMessageType.JoinClan).ReadInt64());
        Assert.False(outsider.Gets(SendMessageType.JoinClan));
        // Only the owner may accept: the outsider's accept must not bring the member a JoinedClan.
        outsider.Send(ReceiveMessageType.AcceptClan, member.ID);
        Assert.False(member.Gets(SendMessageType.JoinedClan));
        owner.Send(ReceiveMessageType.AcceptClan, member.ID);
        outsider.WaitFor(SendMessageType.JoinedClan, joined => joined.ReadInt64() == member.ID && joined.ReadInt32() == clan);

        // The owner naming itself in LeaveClan must cause no broadcast; the member's own leave and
        // the owner's kick below must each cause one.
        owner.Send(ReceiveMessageType.LeaveClan, owner.ID);
        Assert.False(outsider.Gets(SendMessageType.LeaveClan));
        member.Send(ReceiveMessageType.LeaveClan, member.ID);
        outsider.WaitFor(SendMessageType.LeaveClan, left => left.ReadInt64() == member.ID);
        owner.Send(ReceiveMessageType.AcceptClan, member.ID);
        owner.Send(ReceiveMessageType.LeaveClan, member.ID);
        outsider.WaitFor(SendMessageType.LeaveClan, left => left.ReadInt64() == member.ID);
        Assert.Null(member.Player.Clan);

        // The member is taken back in before the destroy, so the checks below can see destruction
        // clear the clan of both the owner and the member.
        owner.Send(ReceiveMessageType.AcceptClan, member.ID);
        member.WaitFor(SendMessageType.JoinedClan);
        owner.Send(ReceiveMessageType.DestroyClan);
        Assert.Equal(clan, outsider.WaitFor(SendMessageType.DestroyClan).ReadInt32());
        Assert.Null(owner.Player.Clan);
        Assert.Null(member.Player.Clan);
        Assert.False(Network.Clans.ContainsKey(clan));
    }
}
