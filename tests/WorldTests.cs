/*
 * Gameplay tests that drive the shared server through Client objects and check world state and
 * what other clients receive. They cover damage to environment, mobs and buildings with clamping,
 * loot and respawn, building limits, bullets credited to their shooter, mobs chasing, attacking
 * and firing, and statue targeting and lifetime. Messages are parsed by reading fields in order.
 * Predicates read the leading IDs, and ReadBytes calls skip fields that are not checked.
 */
using System.IO;
using System.Linq;
using Room;
using Room.World_;
using Room.World_.Mobs_;
using UnityEngine;
using Xunit;

public class WorldTests
{
    // Health, then the loot's count and first type where the message carries loot.
    private static (int health, int loot, byte type) Damage(BinaryReader damage, int skip)
    {
        int health = damage.ReadInt32();
        damage.ReadBytes(skip);
        bool hasLoot = damage.BaseStream.Position < damage.BaseStream.Length;
        return (health, hasLoot ? damage.ReadInt32() : 0, hasLoot ? damage.ReadByte() : (byte)0);
    }

    // A mob of the kind that no player is near, so that it takes no other target.
    private static Mob FindMob(int resourceID)
    {
        // First throws if no mob fits. The health and 40-unit checks use every player joined at
        // that moment.
        return World.Mobs.Values.First(mob => mob.ResourceID == resourceID && mob.Health > 20 && !mob.IsAttack
            && Network.Players.Values.All(player => Vector2.Distance(player.Character.Transform.position, mob.Transform.position) > 40));
    }

    [Fact]
    public void EnvironmentDamageIsClampedAndADestroyedOneIsReplaced()
    {
        using var player = new Client();
        using var other = new Client();
        var environment = World.Environment.Values.First();
        int health = environment.Health;
        // Expected in order: the first hit lowers health by 10, the negative one ends at 100
        // rather than rising by 1000, and the huge one ends at 0 with one loot entry.
        foreach (int damage in new[] { 10, -1000, 100000 })
        {
            player.Send(ReceiveMessageType.EnvironmentDamage, environment.ID, damage, new Vector2(1, 1), 0f);
        }
        foreach (var expected in new[] { (health - 10, 0), (100, 0), (0, 1) })
        {
            // The predicate has already read the ID, so Damage starts at health and skips 16 bytes
            // to reach any loot.
            var damage = Damage(other.WaitFor(SendMessageType.EnvironmentDamage, message => message.ReadInt32() == environment.ID), 8 + 8);
            Assert.Equal(expected, (damage.health, damage.loot));
        }
        // The replacement has a higher ID and the same resource type. Its second field is read
        // only if the first check passes, since && short-circuits.
        player.WaitFor(SendMessageType.SpawnEnvironment, spawn => spawn.ReadInt32() > environment.ID && spawn.ReadInt32() == environment.ResourceID);
        Assert.False(World.Environment.ContainsKey(environment.ID));
        // The destroyed entry is gone and its replacement brings the count back to the 600 seen at
        // start.
        Assert.Equal(600, World.Environment.Count);
    }

    [Fact]
    public void MobDamageKnocksBackAndTheMobReactsOrDiesAndRespawns()
    {
        using var player = new Client();
        using var other = new Client();
        Mob friendly = FindMob(0);
        // The player stands 3 units along +x, so after the hit the mob's target position is
        // expected at smaller x, away from the player.
        Vector2 position = (Vector2)friendly.Transform.position + new Vector2(3, 0);
        player.Move(position);
        int health = friendly.Health;
        // Deals 10 damage, with 5 as the last float, which the test expects back as the knockback
        // magnitude.
        player.Send(ReceiveMessageType.MobDamage, friendly.ID, 10, position, 5f);
        Assert.True(player.Pump(() => friendly.Health == health - 10));
        Assert.Equal(5f, friendly.Knockback.magnitude, 3);
        Assert.Same(player.Player.Character, friendly.TargetEnemy);
        Server.Run(0, 1);
        Assert.True(((Vector2)(friendly.TargetPostion - friendly.Transform.position)).x < 0);
        // The skip is 20 bytes, 4 more than in the environment test, before any loot.
        Assert.Equal((health - 10, 0, (byte)0), Damage(other.WaitFor(SendMessageType.MobDamage, message => message.ReadInt32() == friendly.ID), 8 + 4 + 8));

        // Unlike the friendly mob, a wolf hit by 1 from 10 units away takes the player's position
        // as its target position and the player's character as its enemy.
        Mob wolf = FindMob(5);
        position = (Vector2)wolf.Transform.position + new Vector2(10, 0);
        player.Move(position);
        player.Send(ReceiveMessageType.MobDamage, wolf.ID, 1, position, 0f);
        Assert.True(player.Pump(() => Vector2.Distance(wolf.TargetPostion, position) < 0.01f));
        Assert.Same(player.Player.Character, wolf.TargetEnemy);

        // Overkill leaves 0 health and one CowMeat_x5 loot entry and removes the mob. After 30.5
        // s, a resource-0 mob with a higher ID spawns.
        player.Send(ReceiveMessageType.MobDamage, friendly.ID, 100000, position, 0f);
        Assert.Equal((0, 1, (byte)LootType.CowMeat_x5), Damage(other.WaitFor(SendMessageType.MobDamage, message => message.ReadInt32() == friendly.ID), 8 + 4 + 8));
        Assert.False(World.Mobs.ContainsKey(friendly.ID));
        Server.Run(30.5f);
        player.WaitFor(SendMessageType.SpawnMob, spawn => spawn.ReadInt32() > friendly.ID && spawn.ReadInt32() == 0);
    }

    [Fact]
    public void CreateBuildingIsLimitedByTypeAndIndex()
    {
        using var builder = new Client();
        using var other = new Client();
        // Six type-3 buildings at x = 7000, 7005 … 7025 with rotation 45. Each broadcast is
        // matched by the builder's Int64 ID, then 4 + 8 + 4 bytes are skipped to reach the index
        // in the owner's table.
        for (int i = 0; i < 6; i++)
        {
            builder.Send(ReceiveMessageType.CreateBuilding, 3, new Vector2(7000 + i * 5, 7000), 45f);
            BinaryReader created = other.WaitFor(SendMessageType.CreateBuilding, message => message.ReadInt64() == builder.ID);
            created.ReadBytes(4 + 8 + 4);
            Assert.Equal(3, builder.Player.Buildings[created.ReadInt32()].ResourceID);
        }
        // A seventh type 3 and the indexes 4 and -1 must all be refused: no broadcast arrives
        // within Gets' 0.5 s, and the count stays 6.
        foreach (int index in new[] { 3, 4, -1 })
        {
            builder.Send(ReceiveMessageType.CreateBuilding, index, new Vector2(7100, 7000), 0f);
        }
        Assert.False(other.Gets(SendMessageType.CreateBuilding, message => message.ReadInt64() == builder.ID));
        Assert.Equal(6, builder.Player.Buildings.Count);
    }

    [Fact]
    public void BuildingDamageDestroysAndFreesTheTypesCount()
    {
        using var owner = new Client();
        using var other = new Client();
        owner.Send(ReceiveMessageType.CreateBuilding, 0, new Vector2(7200, 7000), 0f);
        BinaryReader created = owner.WaitFor(SendMessageType.CreateBuilding);
        // With no predicate the owner ID is still unread, so 8 more bytes are skipped than in the
        // test above.
        created.ReadBytes(8 + 4 + 8 + 4);
        int building = created.ReadInt32();
        other.Send(ReceiveMessageType.BuildingDamage, owner.ID, building, 30, new Vector2(7200, 7001));
        other.Send(ReceiveMessageType.BuildingDamage, owner.ID, building, 1000, new Vector2(7200, 7001));
        // 30 then 1000 damage: 70 (so 100 - 30) is expected, then 0 with one Stone_x2 loot entry.
        foreach (var expected in new[] { (70, 0, (byte)0), (0, 1, (byte)LootType.Stone_x2) })
        {
            BinaryReader damage = owner.WaitFor(SendMessageType.BuildingDamage, message => message.ReadInt64() == owner.ID && message.ReadInt32() == building);
            Assert.Equal(expected, Damage(damage, 8 + 8));
        }
        Assert.Empty(owner.Player.Buildings);
        // Destroying the building frees its place in the type-0 count.
        Assert.Equal(0, owner.Player.BuildingsCounts[0]);
    }

    [Fact]
    public void PlayersBulletFliesAndDamagesWhatItHitsForTheShooter()
    {
        using var shooter = new Client();
        using var target = new Client();
        target.Move(new Vector2(8000, 8000));
        // Fires a type-1 bullet 3 units below the target with rotation 0. The broadcast echoes the
        // type, position, rotation, the shooter's ID and ObjectType.Player.
        shooter.Send(ReceiveMessageType.CreateBullet, 1, new Vector2(8000, 7997), 0f);
        BinaryReader bullet = target.WaitFor(SendMessageType.CreateBullet);
        Assert.Equal((1, 8000f, 7997f, 0f, shooter.ID, (byte)ObjectType.Player), (bullet.ReadInt32(), bullet.ReadSingle(), bullet.ReadSingle(), bullet.ReadSingle(), bullet.ReadInt64(), bullet.ReadByte()));
        // Health must fall to 90, and after a 12-byte skip the attacker ID must be the shooter's.
        // The ReadBytes Length check only skips bytes inside the && chain.
        target.WaitFor(SendMessageType.PlayerDamage, damage => damage.ReadInt64() == target.ID && damage.ReadInt32() == 90 && damage.ReadBytes(12).Length == 12 && damage.ReadInt64() == shooter.ID);

        target.Send(ReceiveMessageType.CreateBuilding, 0, new Vector2(8100, 8000), 0f);
        target.WaitFor(SendMessageType.CreateBuilding);
        shooter.Send(ReceiveMessageType.CreateBullet, 1, new Vector2(8100, 7998), 0f);
        target.WaitFor(SendMessageType.BuildingDamage, damage => damage.ReadInt64() == target.ID && damage.ReadBytes(4).Length == 4 && damage.ReadInt32() == 90 && damage.ReadBytes(8).Length == 8 && damage.ReadInt64() == shooter.ID);

        // A bullet placed on a ResourceID 1 environment object, and another on a resource-1 mob,
        // must also credit the damage to the shooter.
        var tree = World.Environment.Values.First(environment => environment.ResourceID == 1);
        shooter.Send(ReceiveMessageType.CreateBullet, 1, (Vector2)tree.Transform.position, 0f);
        target.WaitFor(SendMessageType.EnvironmentDamage, damage => damage.ReadInt32() == tree.ID && damage.ReadBytes(12).Length == 12 && damage.ReadInt64() == shooter.ID);

        Mob mob = FindMob(1);
        shooter.Send(ReceiveMessageType.CreateBullet, 1, (Vector2)mob.Transform.position, 0f);
        target.WaitFor(SendMessageType.MobDamage, damage => damage.ReadInt32() == mob.ID && damage.ReadBytes(16).Length == 16 && damage.ReadInt64() == shooter.ID);
    }

    [Fact]
    public void AWolfShotWhileAttackingSendsEveryClientItsDamage()
    {
        using var victim = new Client();
        using var shooter = new Client();
        using var observer = new Client();
        Mob wolf = FindMob(5);
        victim.Move((Vector2)wolf.Transform.position + new Vector2(1, 0));
        // Allows up to 10 s of game time in 0.05 s steps for the wolf to start attacking the
        // victim 1 unit away.
        Assert.True(victim.Pump(() => wolf.IsAttack, 10, 0.05f));
        shooter.Move((Vector2)wolf.Transform.position + new Vector2(-10, 0));
        int health = wolf.Health;
        shooter.Send(ReceiveMessageType.CreateBullet, 2, (Vector2)wolf.Transform.position, 0f);
        // Every client, including the observer that took no part, must get the wolf's health minus
        // 10.
        foreach (Client client in new[] { victim, shooter, observer })
        {
            client.WaitFor(SendMessageType.MobDamage, damage => damage.ReadInt32() == wolf.ID && damage.ReadInt32() == health - 10);
        }
    }

    [Fact]
    public void MobsChaseAndHitEatAndTheGolemFires()
    {
        using var victim = new Client();
        Mob bear = FindMob(6);
        bool hit = false;
        // The bear moves, so each of up to 10 tries places the victim 4 units along its up vector
        // again. Each try waits 3 s for damage whose attacker field is -1 rather than a player ID.
        for (int i = 0; i < 10 && !hit; i++)
        {
            victim.Send(ReceiveMessageType.MovePlayer, (Vector2)(bear.Transform.position + bear.Transform.up * 4), 0f, Vector2.zero);
            hit = victim.Gets(SendMessageType.PlayerDamage, damage => damage.ReadInt64() == victim.ID && damage.ReadBytes(16).Length == 16 && damage.ReadInt64() == -1, 3, 0.05f);
        }
        Assert.True(hit);
        // Waits up to 40 s of game time for animation value 2 from a Mob_Friendly.
        victim.WaitFor(SendMessageType.MobAnimation, animation => World.Mobs.TryGetValue(animation.ReadInt32(), out Mob mob) && mob is Mob_Friendly && animation.ReadInt32() == 2, 40, 0.1f);

        using var target = new Client();
        // If no resource-7 mob exists yet, 31 s more are run. Single then requires exactly one.
        if (!World.Mobs.Values.Any(mob => mob.ResourceID == 7))
        {
            Server.Run(31);
        }
        Mob golem = World.Mobs.Values.Single(mob => mob.ResourceID == 7);
        target.Move(golem.Transform.position + golem.Transform.up * 3);
        Assert.True(target.Pump(() => golem.TargetEnemy == (IHealth)target.Player.Character, 5, 0.05f));
        bool called = false;
        // From 15 units ahead, up to 30 one-second tries wait for MobRPC 0 from the golem. Then a
        // type-4 bullet owned by the golem, with owner kind Mob, is expected.
        for (int i = 0; i < 30 && !called; i++)
        {
            target.Send(ReceiveMessageType.MovePlayer, (Vector2)(golem.Transform.position + golem.Transform.up * 15), 0f, Vector2.zero);
            called = target.Gets(SendMessageType.MobRPC, rpc => rpc.ReadInt32() == golem.ID && rpc.ReadInt32() == 0, 1, 0.05f);
        }
        Assert.True(called);
        BinaryReader bullet = target.WaitFor(SendMessageType.CreateBullet, fired => fired.ReadInt32() == 4 && fired.ReadBytes(12).Length == 12 && fired.ReadInt64() == golem.ID, 5);
        Assert.Equal((byte)ObjectType.Mob, bullet.ReadByte());
    }

    [Fact]
    public void StatueTargetsTheClosestPlayerAndIsReplacedEvery180Seconds()
    {
        using var first = new Client();
        using var second = new Client();
        // Runs 61 s, plus 31 s if no statue exists yet, so that exactly one is present.
        Server.Run(61);
        if (World.Statues.Count == 0)
        {
            Server.Run(31);
        }
        Statue statue = World.Statues.Values.Single();
        Vector2 position = statue.transform.position;
        // The closest player is first, then second at 1 unit, then first again after second
        // leaves, then nobody once both stand at 9900, 9900. This gives the targets first, second,
        // first, -1.
        first.Move(position + new Vector2(2, 0));
        second.Move(position + new Vector2(1, 0));
        second.Move(new Vector2(9900, 9900));
        first.Move(new Vector2(9900, 9900));
        foreach (long target in new[] { first.ID, second.ID, first.ID, -1 })
        {
            first.WaitFor(SendMessageType.StatueChangeTarget, change => change.ReadInt32() == statue.ID && change.ReadInt64() == target);
        }

        // A destroyed Unity object tests false, so this runs 1 s at a time until the statue is
        // gone.
        while (statue)
        {
            Server.Run(1);
        }
        first.WaitFor(SendMessageType.DestroyStatue, destroyed => destroyed.ReadInt32() == statue.ID);
        while (World.Statues.Count == 0)
        {
            Server.Run(0.1f);
        }
        Statue next = World.Statues.Values.Single();
        // Measured from within 0.1 s of its appearance, the replacement still exists after 179 s
        // and is destroyed within 2 s more.
        Server.Run(179);
        Assert.True(next);
        Server.Run(2);
        first.WaitFor(SendMessageType.DestroyStatue, destroyed => destroyed.ReadInt32() == next.ID);
    }
}
