/*
 * Runs the game server as a Unity component: Start opens the listener, subscribes to the connect,
 * datagram and disconnect events, and then initialises the world. Each incoming datagram is routed
 * by its first byte to an entry in the Handlers table. Static dictionaries hold players by player
 * ID and by connection, pending disconnect timers and clans, and handlers and world code call the
 * static Send and Spawn methods to change that state and broadcast the result. Every Send method
 * builds its message in the one shared WindNetwork.SendDatagram buffer and then sends it to each
 * player, so a message must be fully written before its broadcast loop, and no other message may
 * be built in between.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WindCompany.Network;
using Room.Handlers;


namespace Room
{
    public class Network : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start, so it stays null until this component has started.
        /// </summary>
        public static Network Instance { get; private set; }

        /// <summary>
        /// Sent to every client in the OnInitClient message together with the current player count.
        /// </summary>
        public static int MaxPlayerCount = 100;
        /// <summary>
        /// Connection IDs that are currently open, whether or not they have joined as players.
        /// Added in OnConnected and removed in OnDisconnected, they receive the player-count
        /// updates sent when a player finally leaves.
        /// </summary>
        public static HashSet<long> Listeners = new HashSet<long>();

        /// <summary>
        /// Players keyed by player ID; the broadcast loops in every Send method iterate this
        /// dictionary's values.
        /// </summary>
        public static Dictionary<long, Player> Players = new Dictionary<long, Player>();
        /// <summary>
        /// The same Player objects keyed by connection ID, so a dropped connection can be mapped
        /// back to its player; DisconnectCoroutine removes an entry from both dictionaries.
        /// </summary>
        public static Dictionary<long, Player> PlayersByConnection = new Dictionary<long, Player>();
        /// <summary>
        /// Keyed by player ID; an entry is added when a player's connection drops and removed when
        /// that player's 60-second wait ends.
        /// </summary>
        public static Dictionary<long, Coroutine> DisconnectCoroutines = new Dictionary<long, Coroutine>();

        /// <summary>
        /// Clans keyed by clan ID; a clan is removed when its owner's disconnect wait ends.
        /// </summary>
        public static Dictionary<int, Clan> Clans = new Dictionary<int, Clan>();

        /// <summary>
        /// The handler ID byte indexes this array directly, so each handler's position must match
        /// the ID clients send, for example JoinHandler at 0 and ChatMessageHandler at 17. Null
        /// slots, including index 18, are skipped on dispatch.
        /// </summary>
        public static MessageHandler[] Handlers = new MessageHandler[]
        {
            new JoinHandler(),
            new MovePlayerHandler(),
            new EnvironmentDamageHandler(),
            new PlayerToolHandler(),
            new PlayerAnimationHandler(),
            new PlayerDamageHandler(),
            new PlayerHealHandler(),
            new NoMovePlayerHandler(),
            new PlayerRespawnHandler(),
            new MobDamageHandler(),
            new CreateBuildingHandler(),
            new BuildingDamageHandler(),
            new CreateClanHandler(),
            new JoinClanHandler(),
            new AcceptClanHandler(),
            new LeaveClanHandler(),
            new DestroyClanHandler(),
            new ChatMessageHandler(),
            null,
            new CreateBulletHandler(),
            new GetPingHandler(),
            new ChangeAbilitysHandler(),
            new ReconnectHandler(),
            new AddExperienceHandler(),
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null
        };

        // ==================================================

        private void Start()
        {
            // Set before hosting so that anything started below can reach the component through
            // Network.Instance.
            Instance = this;

            // Listens on all interfaces on port 8567.
            WindNetwork.HostServer("0.0.0.0:8567");
            // The callbacks are instance methods of this component, so it must stay alive for the
            // server to keep handling traffic.
            WindNetwork.onConnected += OnConnected;
            WindNetwork.onDatagramReceived += OnDatagramReceived;
            WindNetwork.onDisconnected += OnDisconnected;

            // The world is initialised after the network is up, so any spawn broadcasts it makes
            // go through the Send methods below.
            Room.World_.World.Init();
        }

        // ==================================================

        private void OnDisconnected(long id, int receiveLength, Datagram receiveDatagram, Datagram sendDatagram)
        {
            // A closed connection stops receiving player-count updates at once, even while its
            // player is still held.
            Listeners.Remove(id);
            // Connections that never joined have no player and just drop here. The disconnected
            // flag lets only the first drop start a timer, since a second DisconnectCoroutines.Add
            // with the same player ID would throw.
            if (PlayersByConnection.TryGetValue(id, out Player player) && !player.disconnected)
            {
                player.disconnected = true;
                // The coroutine handle is stored under the player ID, the same key
                // DisconnectCoroutine removes when the wait ends.
                DisconnectCoroutines.Add(player.ID, CoroutineManager.StartCoroutine(DisconnectCoroutine(player)));
            }
        }

        private void OnDatagramReceived(long id, int receiveLength, Datagram receiveDatagram, Datagram sendDatagram)
        {
            byte handlerID = 0;
            // If the datagram is too short to hold the ID byte, Read fails and the message is
            // dropped.
            if (!receiveDatagram.Reset().Read(ref handlerID, ref receiveLength)) return;
            // IDs past the end of the table are ignored rather than indexing out of range.
            if (handlerID >= Handlers.Length) return;
            // The null-conditional skips unassigned slots. The handler receives the rest of the
            // datagram, the shared send buffer and the connection ID.
            Handlers[handlerID]?.HandleMessage(receiveDatagram, receiveLength, sendDatagram, id);
        }

        private void OnConnected(long id, int reseiveLength, Datagram receiveDatagram, Datagram sendDatagram)
        {
            // The connection is registered first so it is counted among the listeners before it
            // learns the player count.
            Listeners.Add(id);
            // Replies only to this connection with the current player count and the maximum, sent
            // reliably.
            sendDatagram.Reset()
                .Write((byte)SendMessageType.GetRoomSettings)
                .Write(Players.Count)
                .Write(MaxPlayerCount);
            WindNetwork.SendReliable(id);
        }

        private IEnumerator DisconnectCoroutine(Player player)
        {
            // This is the 60-second hold; until it ends, the player remains in Players and
            // PlayersByConnection and still receives broadcasts.
            yield return new WaitForSeconds(60);
            // The player is removed from every table and the character object is destroyed, so
            // after this point the player can no longer be found by ID or by connection.
            DisconnectCoroutines.Remove(player.ID);
            Players.Remove(player.ID);
            PlayersByConnection.Remove(player.Connection);
            Destroy(player.Character.gameObject);

            // The clan is compared with null through object.Equals, which checks the reference
            // itself.
            if (!object.Equals(player.Clan, null))
            {
                // When the owner's hold ends, the whole clan is removed from Clans, its members are
                // freed and the remaining players told; otherwise only this player leaves the
                // member list.
                if (player.Clan.Owner.Equals(player))
                {
                    SendDestroyClan(player.Clan);
                }
                else
                {
                    player.Clan.Members.Remove(player);
                }
            }

            // The player was already removed above, so this disconnect notice goes only to the
            // remaining players.
            WindNetwork.SendDatagram
                .Reset()
                .Write((byte)SendMessageType.PlayerLeft)
                .Write(player.ID);

            foreach (var other in Players.Values)
            {
                other.SendReliable();
            }

            // Every open connection, joined or not, then gets the new count; for example 5 players
            // before expiry become 4.
            WindNetwork.SendDatagram
                .Reset()
                .Write((byte)SendMessageType.GetRoomSettings)
                .Write(Players.Count)
                .Write(MaxPlayerCount);

            foreach (var listener in Listeners)
            {
                WindNetwork.SendReliable(listener);
            }
        }

        // ==================================================

        /// <summary>
        /// Frees the clan's members, removes it from Clans and tells all players.
        /// </summary>
        public static void SendDestroyClan(Clan clan)
        {
            foreach (var member in clan.Members)
            {
                member.Clan = null;
            }
            Clans.Remove(clan.ID);

            WindNetwork.SendDatagram.Reset()
                .Write((byte)SendMessageType.DestroyClan)
                .Write(clan.ID);

            foreach (var other in Players.Values)
            {
                other.SendReliable();
            }
        }

        public static void SendMobDamage(int id, int damage, Vector2 pos, float knockBackForce, long playerId)
        {
            // The two clamps keep health between 0 and MaxHealth, and negative damage heals. With
            // Health 30 and damage 50, 30-50 < 0, so damage becomes 30 and health ends at 0. With
            // Health 90, MaxHealth 100 and damage -20, 110 > 100, so damage becomes -(100-90) =
            // -10 and health ends at 100.
            if (Room.World_.World.Mobs.TryGetValue(id, out Room.World_.Mobs_.Mob mob))
            {
                if (mob.Health - damage < 0) { damage = mob.Health; }
                if (mob.Health - damage > mob.MaxHealth) { damage = -(mob.MaxHealth - mob.Health); }
                mob.Health -= damage;

                // The attacker may not be a current player; in that case null is passed to OnDead
                // and OnHit.
                Players.TryGetValue(playerId, out Player player);

                if (mob.Health <= 0)
                {
                    // The mob leaves World.Mobs before Destroy. Unity finishes destruction at the
                    // end of the frame, so OnDead can still use the mob.
                    Room.World_.World.Mobs.Remove(id);
                    Destroy(mob.gameObject);

                    mob.OnDead(player?.Character);
                }
                else
                {
                    mob.AddKnockback(pos, knockBackForce);
                    mob.OnHit(player?.Character);
                }

                // Built after OnDead and OnHit, which may send messages of their own through
                // SendDatagram, and broadcast at once. Layout: ID, new health, hit position,
                // knockback force and attacker ID, with loot appended only on death.
                WindNetwork.SendDatagram
                    .Reset()
                    .Write((byte)SendMessageType.MobDamage)
                    .Write(id)
                    .Write(mob.Health)
                    .Write(pos)
                    .Write(knockBackForce)
                    .Write(playerId);

                if (mob.Health <= 0)
                {
                    // Loot is written only when health reaches zero or below, so clients read it
                    // only in that case.
                    WindNetwork.SendDatagram.Write(mob.Loot);
                }

                foreach (var other in Players.Values)
                {
                    other.SendReliable();
                }
            }
        }

        public static void SendEnvironmentDamage(int id, int damage, Vector2 pos, long playerId)
        {
            if (Room.World_.World.Environment.TryGetValue(id, out Room.World_.Environment_.Environment env))
            {
                // Same clamping as SendMobDamage: health stays within 0 and MaxHealth, and
                // negative damage heals.
                if (env.Health - damage < 0) { damage = env.Health; }
                if (env.Health - damage > env.MaxHealth) { damage = -(env.MaxHealth - env.Health); }
                env.Health -= damage;

                WindNetwork.SendDatagram
                    .Reset()
                    .Write((byte)SendMessageType.EnvironmentDamage)
                    .Write(id)
                    .Write(env.Health)
                    .Write(pos)
                    .Write(playerId);

                if (env.Health <= 0)
                {
                    // Loot follows the health fields only on destruction.
                    WindNetwork.SendDatagram.Write(env.Loot);

                    World_.World.Environment.Remove(id);
                    // A replacement is spawned at once from the prefab at
                    // NetworkResources.Environment[ResourceID], with no delay, unlike SpawnMob.
                    SpawnEnvironment(NetworkResources.Environment[env.ResourceID]);
                    Destroy(env.gameObject);
                }

                foreach (var other in Players.Values)
                {
                    other.SendReliable();
                }
            }
        }

        public static void SendBuildingDamage(long ownerID, int id, int damage, Vector2 pos, long playerId)
        {
            // A building is found through its owner, so damage to buildings whose owner is no
            // longer in Players is ignored.
            if (Players.TryGetValue(ownerID, out Player player)
                 && player.Buildings.TryGetValue(id, out Room.World_.Building_.Building building))
            {
                // Same clamping as the mob and environment cases.
                if (building.Health - damage < 0) { damage = building.Health; }
                if (building.Health - damage > building.MaxHealth) { damage = -(building.MaxHealth - building.Health); }
                building.Health -= damage;

                WindNetwork.SendDatagram
                    .Reset()
                    .Write((byte)SendMessageType.BuildingDamage)
                    .Write(ownerID)
                    .Write(id)
                    .Write(building.Health)
                    .Write(pos)
                    .Write(playerId);

                if (building.Health <= 0)
                {
                    WindNetwork.SendDatagram.Write(building.Loot);

                    player.Buildings.Remove(id);
                    // Buildings are keyed by instance id, while BuildingsCounts is keyed by
                    // BuildingID, the building type; the count for that type drops by one.
                    player.BuildingsCounts[building.BuildingID]--;
                    Destroy(building.gameObject);
                }

                foreach (var other in Players.Values)
                {
                    other.SendReliable();
                }
            }
        }

        /// <summary>
        /// A pure relay: no server state changes, and the owner type is sent as a byte.
        /// </summary>
        public static void SendCreateBullet(int resourceID, float pos_x, float pos_y, float rotation, long ownerID, ObjectType ownerType)
        {
            WindNetwork.SendDatagram
                .Reset()
                .Write((byte)SendMessageType.CreateBullet)
                .Write(resourceID)
                .Write(pos_x)
                .Write(pos_y)
                .Write(rotation)
                .Write(ownerID)
                .Write((byte)ownerType);

            foreach (var other in Players.Values)
            {
                other.SendReliable();
            }
        }

        /// <summary>
        /// Relays a mob animation number to all players without checking that the mob exists.
        /// </summary>
        public static void SendMobAnimation(int id, int animation)
        {
            WindNetwork.SendDatagram.Reset()
                .Write((byte)SendMessageType.MobAnimation)
                .Write(id)
                .Write(animation);

            foreach (var other in Players.Values)
            {
                other.SendReliable();
            }
        }

        public static void SendPlayerDamage(long id, int damage, Vector2 pos, float knockBackForce, long damagerID)
        {
            if (Players.TryGetValue(id, out Player player))
            {
                // The Unity boolean check also treats a destroyed character as missing.
                // Already-dead characters are skipped, so a kill is never counted twice.
                if (!player.Character || player.Character.Health <= 0) return;
                if (player.Character.Health - damage < 0) { damage = player.Character.Health; }
                // Maximum health comes from the skin data, not from the character, so it depends
                // on SkinID being a valid index.
                int maxHealth = NetworkResources.SkinDatas[player.SkinID].Health;
                if (player.Character.Health - damage > maxHealth) { damage = -(maxHealth - player.Character.Health); }
                player.Character.Health -= damage;

                WindNetwork.SendDatagram.Reset()
                    .Write((byte)SendMessageType.PlayerDamage)
                    .Write(id)
                    .Write(player.Character.Health)
                    .Write(pos)
                    .Write(knockBackForce)
                    .Write(damagerID);

                if (player.Character.Health <= 0)
                {
                    // The character is deactivated, not destroyed.
                    player.Character.gameObject.SetActive(false);
                
                    // The victim's rating resets and the attacker, if still a player, gains one.
                    // For self-damage, the rating goes to 0 and then to 1.
                    player.Rating = 0;
                    if (Players.TryGetValue(damagerID, out var damager))
                        damager.Rating++;
                }
                else
                {
                    // Knockback applies only to a character that survives the hit.
                    player.Character.AddKnockback(pos, knockBackForce);
                }

                foreach (var other in Players.Values)
                {
                    other.SendReliable();
                }
            }
        }

        public static void SendMobRPC(int id, int funcID, byte[] buf = null, int bufLength = 0)
        {

            WindNetwork.SendDatagram.Reset()
                    .Write((byte)SendMessageType.MobRPC)
                    .Write(id)
                    .Write(funcID);
            // With a buffer, bufLength bytes from its start are written; without one, an int zero
            // is written in its place.
            if (!object.Equals(buf, null))
            {
                WindNetwork.SendDatagram.Write(buf, 0, bufLength);
            }
            else
            {
                WindNetwork.SendDatagram.Write(0);
            }

            foreach (var other in Players.Values)
            {
                other.SendReliable();
            }
        }

        public static void SendSpawnMob(Room.World_.Mobs_.Mob mob)
        {
            // Layout: ID, resource ID, x scale, x and y position, z rotation and health.
            WindNetwork.SendDatagram.Reset()
                .Write((byte)SendMessageType.SpawnMob)
                .Write(mob.ID)
                .Write(mob.ResourceID)
                .Write(mob.Transform.localScale.x)
                .Write(mob.Transform.position.x)
                .Write(mob.Transform.position.y)
                .Write(mob.Transform.eulerAngles.z)
                .Write(mob.Health);

            foreach (var other in Players.Values)
            {
                other.SendReliable();
            }
        }

        /// <summary>
        /// Instantiation is delayed by the prefab's RespawnTime through
        /// CoroutineManager.InvokeMethod. The mob is registered and announced only when Init calls
        /// back, and a repeated ID would make Add throw.
        /// </summary>
        public static void SpawnMob(Room.World_.Mobs_.Mob mobPref)
        {
            CoroutineManager.InvokeMethod(() =>
            {
                var mob = Instantiate(mobPref);
                mob.Init((spawnedMob) =>
                {
                    Room.World_.World.Mobs.Add(spawnedMob.ID, spawnedMob);
                    SendSpawnMob(spawnedMob);
                });

            }, mobPref.RespawnTime);
        }

        /// <summary>
        /// Same layout as SendSpawnMob.
        /// </summary>
        public static void SendSpawnEnvironment(Room.World_.Environment_.Environment environment)
        {
            WindNetwork.SendDatagram.Reset()
                .Write((byte)SendMessageType.SpawnEnvironment)
                .Write(environment.ID)
                .Write(environment.ResourceID)
                .Write(environment.Transform.localScale.x)
                .Write(environment.Transform.position.x)
                .Write(environment.Transform.position.y)
                .Write(environment.Transform.eulerAngles.z)
                .Write(environment.Health);

            foreach (var other in Players.Values)
            {
                other.SendReliable();
            }
        }

        /// <summary>
        /// Works like SpawnMob: a delay of RespawnTime, then registration in World.Statues and a
        /// broadcast from the Init callback.
        /// </summary>
        public static void SpawnStatue(Statue statuePref)
        {
            CoroutineManager.InvokeMethod(() =>
            {
                var statue = Instantiate(statuePref);
                statue.Init((spawnedStatue) =>
                {
                    Room.World_.World.Statues.Add(spawnedStatue.ID, spawnedStatue);
                    SendSpawnStatue(spawnedStatue);
                });

            }, statuePref.RespawnTime);
        }

        /// <summary>
        /// Statue spawns carry only ID, resource ID and x and y position; they have no scale,
        /// rotation or health.
        /// </summary>
        public static void SendSpawnStatue(Statue statue)
        {
            WindNetwork.SendDatagram.Reset()
                .Write((byte)SendMessageType.SpawnStatue)
                .Write(statue.ID)
                .Write(statue.ResourceID)
                .Write(statue.transform.position.x)
                .Write(statue.transform.position.y);

            foreach (var other in Players.Values)
            {
                other.SendReliable();
            }
        }

        /// <summary>
        /// Tells all players which player the statue now targets.
        /// </summary>
        public static void SendStatueChangeTarget(int statueId, long playerId)
        {
            WindNetwork.SendDatagram.Reset()
                .Write((byte)SendMessageType.StatueChangeTarget)
                .Write(statueId)
                .Write(playerId);

            foreach (var other in Players.Values)
            {
                other.SendReliable();
            }
        }

        /// <summary>
        /// Only broadcasts the removal; World.Statues is not changed here.
        /// </summary>
        public static void SendDestroyStatue(int statueId)
        {
            WindNetwork.SendDatagram.Reset()
                .Write((byte)SendMessageType.DestroyStatue)
                .Write(statueId);

            foreach (var other in Players.Values)
            {
                other.SendReliable();
            }
        }

        /// <summary>
        /// Unlike SpawnMob and SpawnStatue, there is no delay: Init runs at once, and its callback
        /// registers the environment object and broadcasts it.
        /// </summary>
        public static void SpawnEnvironment(Room.World_.Environment_.Environment environment)
        {
                var env = Instantiate(environment);
                env.Init((spawnedEnv) =>
                {
                    Room.World_.World.Environment.Add(spawnedEnv.ID, spawnedEnv);
                    SendSpawnEnvironment(spawnedEnv);
                });
        }
    }
}
