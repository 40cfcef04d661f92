/*
 * Exercises the room server's per-player messages through live clients. It covers the Move report
 * of nearby players and mobs, the relays of tool, animation and chat, and damage with its
 * clamping, kills and rating. It also covers heals capped by the skin and abilities, respawn,
 * ping, experience, and ability changes that bullets carry. Each test sends with Client.Send and
 * then either waits for a matching message or asserts that none comes, and sometimes reads the
 * server's own Player state. Snapshot and Damage decode the two layouts several tests read,
 * skipping fields the tests do not check.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Room;
using Room.World_;
using UnityEngine;
using Xunit;

public class PlayerTests
{
    /// <summary>
    /// Decodes a Move message: an int count of players, each an 8-byte id followed by 20 skipped
    /// bytes, then an int count of mobs, each an int id, an x and a y float and 12 skipped bytes.
    /// Only the player ids and the mob ids and positions are returned.
    /// </summary>
    private static (List<long> players, List<(int id, Vector2 position)> mobs) Snapshot(BinaryReader move)
    {
        // ToList forces every player read before the mob count is read below; left lazy, the reads
        // would happen out of order. Tuple items are evaluated left to right, so each id is read
        // before its 20 skipped bytes.
        var players = Enumerable.Range(0, move.ReadInt32()).Select(i => (move.ReadInt64(), move.ReadBytes(20)).Item1).ToList();
        var mobs = Enumerable.Range(0, move.ReadInt32()).Select(i => (move.ReadInt32(), new Vector2(move.ReadSingle(), move.ReadSingle()), move.ReadBytes(12))).Select(mob => (mob.Item1, mob.Item2)).ToList();
        return (players, mobs);
    }

    [Fact]
    public void MoveAndNoMoveReportNearPlayersClanMembersAndMobs()
    {
        using var mover = new Client();
        using var near = new Client();
        using var member = new Client();
        using var alone = new Client();
        // When no mob with ResourceID 7 exists yet, the server runs for 31 before the lookup, and
        // Single then demands exactly one.
        if (!World.Mobs.Values.Any(mob => mob.ResourceID == 7))
        {
            Server.Run(31);
        }
        int boss = World.Mobs.Values.Single(mob => mob.ResourceID == 7).ID;
        // At 9000,9000, alone must see no players and the boss as its only mob.
        alone.Move(new Vector2(9000, 9000));
        var reported = Snapshot(alone.WaitFor(SendMessageType.Move));
        Assert.Empty(reported.players);
        Assert.Equal(boss, reported.mobs.Single().id);
        alone.Send(ReceiveMessageType.MobDamage, boss, 100000, new Vector2(9000, 9000), 0f);
        alone.WaitFor(SendMessageType.MobDamage);
        // After the boss took 100000 damage, a NoMovePlayer from alone must bring it no Move.
        alone.Send(ReceiveMessageType.NoMovePlayer);
        Assert.False(alone.Gets(SendMessageType.Move));

        mover.CreateClanWith(member, "movers");
        // Distances from mover at 9500,9500 are: near 10, member 200 and alone about 707 (500 on
        // each axis). The report must hold near and member but not alone.
        near.Move(new Vector2(9510, 9500));
        member.Move(new Vector2(9700, 9500));
        mover.Move(new Vector2(9500, 9500));
        mover.Send(ReceiveMessageType.NoMovePlayer);
        BinaryReader last = null;
        // The predicate stores each Move and always matches, so the loop calls Gets until it
        // returns false, and last holds the latest report.
        while (mover.Gets(SendMessageType.Move, move => (last = move) != null, 0.2f))
        {
        }
        reported = Snapshot(last);
        Assert.Equal(new[] { near.ID, member.ID }.OrderBy(id => id), reported.players.OrderBy(id => id));

        // The mover stands 5 from a mob with ResourceID below 5 and waits for a report listing it;
        // every listed mob must then lie within 31 of the new position.
        var mob = World.Mobs.Values.First(candidate => candidate.ResourceID < 5);
        Vector2 position = (Vector2)mob.Transform.position + new Vector2(5, 0);
        mover.Move(position);
        mover.WaitFor(SendMessageType.Move, move => (reported = Snapshot(move)).mobs.Any(listed => listed.id == mob.ID));
        Assert.All(reported.mobs, listed => Assert.True(Vector2.Distance(listed.position, position) < 31));
    }

    [Fact]
    public void ToolAndAnimationAreRelayedToAll()
    {
        using var sender = new Client();
        using var other = new Client();
        sender.Send(ReceiveMessageType.PlayerTool, 3);
        sender.Send(ReceiveMessageType.PlayerAnimation, true);
        foreach (Client client in new[] { sender, other })
        {
            client.WaitFor(SendMessageType.PlayerTool, tool => tool.ReadInt64() == sender.ID && tool.ReadInt32() == 3);
            client.WaitFor(SendMessageType.PlayerAnimation, animation => animation.ReadInt64() == sender.ID && animation.ReadBoolean());
        }
    }

    /// <summary>
    /// Matches a PlayerDamage message: target id, new health, 12 skipped bytes, damager id. The
    /// &amp;&amp; chain stops reading at the first mismatch, and ReadBytes(12).Length == 12 holds
    /// whenever those bytes exist, so it serves only to skip them.
    /// </summary>
    private static bool Damage(BinaryReader damage, long id, int health, long damager)
    {
        return damage.ReadInt64() == id && damage.ReadInt32() == health && damage.ReadBytes(12).Length == 12 && damage.ReadInt64() == damager;
    }

    [Fact]
    public void PlayerDamageIsClampedAndAKillMovesTheRating()
    {
        using var attacker = new Client();
        using var victim = new Client();
        using var third = new Client();
        // Victim reports damage on third, so victim is the damager: third falls to 0 and victim's
        // rating becomes 1.
        victim.Send(ReceiveMessageType.PlayerDamage, third.ID, 1000, new Vector2(1000, 1000), 1f);
        victim.WaitFor(SendMessageType.PlayerDamage, damage => Damage(damage, third.ID, 0, victim.ID));
        Assert.Equal(1, victim.Player.Rating);

        // Health is traced as 100 - 30 = 70, then 70 + 1000 from the negative damage is clamped to
        // 100, then 100 - 1000 is clamped to 0. The loops wait at each client for 70, 100 and 0 in
        // that order.
        attacker.Send(ReceiveMessageType.PlayerDamage, victim.ID, 30, new Vector2(1000, 1001), 2f);
        attacker.Send(ReceiveMessageType.PlayerDamage, victim.ID, -1000, new Vector2(1000, 1001), 2f);
        attacker.Send(ReceiveMessageType.PlayerDamage, victim.ID, 1000, new Vector2(1000, 1001), 2f);
        foreach (int health in new[] { 70, 100, 0 })
        {
            foreach (Client client in new[] { attacker, victim, third })
            {
                client.WaitFor(SendMessageType.PlayerDamage, damage => Damage(damage, victim.ID, health, attacker.ID));
            }
        }
        // The kill deactivates the victim's character and moves one rating point: the victim goes
        // from 1 to 0 and the attacker to 1.
        Assert.False(victim.Player.Character.gameObject.activeSelf);
        Assert.Equal(0, victim.Player.Rating);
        Assert.Equal(1, attacker.Player.Rating);
        // Damage to a dead player must bring no PlayerDamage about it.
        attacker.Send(ReceiveMessageType.PlayerDamage, victim.ID, 10, new Vector2(1000, 1001), 2f);
        Assert.False(attacker.Gets(SendMessageType.PlayerDamage, damage => damage.ReadInt64() == victim.ID));
    }

    [Fact]
    public void PlayerHealStopsAtTheMaximumOfSkinAndAbilitiesAndOnlyHealsTheLiving()
    {
        using var player = new Client();
        // Health is traced as 100 - 60 = 40, + 10 = 50, then + 1000 capped at 100. With
        // AdditionalHealth 20 and MultiplierHealth 1.5 the cap becomes (100 + 20) × 1.5 = 180,
        // which the third heal reaches.
        player.Send(ReceiveMessageType.PlayerDamage, player.ID, 60, new Vector2(1000, 1000), 0f);
        player.Send(ReceiveMessageType.PlayerHeal, 10);
        player.Send(ReceiveMessageType.PlayerHeal, 1000);
        player.Send(ReceiveMessageType.ChangeAbilitys, new CharacterAbilities { AdditionalHealth = 20, MultiplierHealth = 1.5f });
        player.Send(ReceiveMessageType.PlayerHeal, 1000);
        foreach (int health in new[] { 50, 100, 180 })
        {
            player.WaitFor(SendMessageType.PlayerHeal, heal => heal.ReadInt64() == player.ID && heal.ReadInt32() == health);
        }

        // A negative heal, and further down a heal while dead, must send nothing; respawn still
        // works then, because the player is dead.
        player.Send(ReceiveMessageType.PlayerHeal, -1000);
        Assert.False(player.Gets(SendMessageType.PlayerHeal));
        player.Send(ReceiveMessageType.PlayerDamage, player.ID, 1000, new Vector2(1000, 1000), 0f);
        player.WaitFor(SendMessageType.PlayerDamage);
        player.Send(ReceiveMessageType.PlayerHeal, 10);
        Assert.False(player.Gets(SendMessageType.PlayerHeal));
        player.Send(ReceiveMessageType.PlayerRespawn);
        player.WaitFor(SendMessageType.PlayerRespawn);
    }

    [Fact]
    public void PlayerRespawnOnlyWhenDead()
    {
        using var player = new Client();
        using var other = new Client();
        // Respawn while alive is ignored. After a kill it is broadcast with the player's id and a
        // position that must equal Client.Position, and health is back to 100.
        player.Send(ReceiveMessageType.PlayerRespawn);
        Assert.False(player.Gets(SendMessageType.PlayerRespawn));
        other.Send(ReceiveMessageType.PlayerDamage, player.ID, 1000, new Vector2(1000, 1000), 0f);
        player.WaitFor(SendMessageType.PlayerDamage);
        player.Send(ReceiveMessageType.PlayerRespawn);
        BinaryReader respawn = other.WaitFor(SendMessageType.PlayerRespawn, message => message.ReadInt64() == player.ID);
        Assert.Equal(player.Position, new Vector2(respawn.ReadSingle(), respawn.ReadSingle()));
        Assert.True(player.Player.Character.gameObject.activeSelf);
        Assert.Equal(100, player.Player.Character.Health);
    }

    [Fact]
    public void ChatIsRelayedToAllWithTheSender()
    {
        using var sender = new Client();
        using var other = new Client();
        // The chat relay carries the sender's id, then an int length and the text, and the sender
        // gets it too.
        sender.Send(ReceiveMessageType.ChatMessage, "hello");
        foreach (Client client in new[] { sender, other })
        {
            BinaryReader chat = client.WaitFor(SendMessageType.ChatMessage);
            Assert.Equal(sender.ID, chat.ReadInt64());
            Assert.Equal("hello", new string(chat.ReadChars(chat.ReadInt32())));
        }
    }

    [Fact]
    public void PingGoesToTheSenderAlone()
    {
        using var sender = new Client();
        using var other = new Client();
        // GetPing is answered to its sender only.
        sender.Send(ReceiveMessageType.GetPing);
        sender.WaitFor(SendMessageType.GetPing);
        Assert.False(other.Gets(SendMessageType.GetPing));
    }

    [Fact]
    public void ExperienceGoesToTheNamedPlayerAlone()
    {
        using var sender = new Client();
        using var other = new Client();
        // AddExperience reaches only the player it names and carries the float amount; the sender
        // hears nothing.
        sender.Send(ReceiveMessageType.AddExperience, other.ID, 2.5f);
        Assert.Equal(2.5f, other.WaitFor(SendMessageType.AddExperience).ReadSingle());
        Assert.False(sender.Gets(SendMessageType.AddExperience));
    }

    [Fact]
    public void ChangeAbilitysIsRelayedAndTheBulletsCarryThem()
    {
        using var shooter = new Client();
        using var target = new Client();
        shooter.Send(ReceiveMessageType.ChangeAbilitys, new CharacterAbilities { AdditionalDamageShortRange = 5, AdditionalHealth = 7 });
        foreach (Client client in new[] { shooter, target })
        {
            // The relay holds the changer's id, then 8 bytes the filter skips, then
            // AdditionalDamageShortRange.
            client.WaitFor(SendMessageType.ChangeAbilitys, change => change.ReadInt64() == shooter.ID && change.ReadBytes(8).Length == 8 && change.ReadInt32() == 5);
        }
        // A change by target must leave shooter's abilities alone, so shooter keeps
        // AdditionalHealth 7.
        target.Send(ReceiveMessageType.ChangeAbilitys, new CharacterAbilities { AdditionalHealth = 3 });
        target.WaitFor(SendMessageType.ChangeAbilitys, change => change.ReadInt64() == target.ID);
        Assert.Equal(7, shooter.Player.Character.Abilities.AdditionalHealth);

        // The bullet starts 3 below the target. The expected health of 85 is 15 under 100, and the
        // test expects that damage to include shooter's short-range bonus of 5.
        target.Move(new Vector2(6000, 6000));
        shooter.Send(ReceiveMessageType.CreateBullet, 0, new Vector2(6000, 5997), 0f);
        target.WaitFor(SendMessageType.PlayerDamage, damage => Damage(damage, target.ID, 85, shooter.ID));
    }
}
