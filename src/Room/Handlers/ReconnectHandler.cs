/*
 * Moves a player who is waiting out a disconnect onto a new connection. ExecuteMessage succeeds
 * only when the player ID exists and still has a pending disconnect coroutine. It then stops that
 * coroutine, re-keys the player under the new connection and sends it a fragmented snapshot of all
 * players with their buildings, environment, mobs, statues, time and clans. Every other case,
 * including a player with no pending disconnect, gets a CantReconnect failure.
 */
using WindCompany.Network;

namespace Room.Handlers
{
    public class ReconnectHandler : MessageHandler
    {
        private long playerID;

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            // Only the player ID is read here; the lookups happen in ExecuteMessage, so a failed
            // lookup can still be answered.
            if (!receiveDatagram.Read(ref playerID, ref receivedLength))
                return false;

            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            if (Network.Players.TryGetValue(playerID, out Player player) && 
                Network.DisconnectCoroutines.TryGetValue(playerID, out var coroutine))
            {
                Network.DisconnectCoroutines.Remove(playerID);
                CoroutineManager.StopCoroutine(coroutine);
                // The entry under the old connection is removed before the player is stored under
                // the new one. The indexer overwrites any entry already held for senderID, where
                // Add would throw.
                Network.PlayersByConnection.Remove(player.Connection);
                player.disconnected = false;
                player.Connection = senderID;
                Network.PlayersByConnection[senderID] = player;

                // Unlike the join snapshot, the count here includes the reconnecting player
                // itself, and no spawn position follows the list.
                sendDatagram.Reset().Write((byte)SendMessageType.Reconnect).Write(player.ID).Write(Network.Players.Count);
                foreach (Player sendPlayer in Network.Players.Values)
                {
                    sendDatagram.Write(sendPlayer.ID).Write(sendPlayer.AccountID).Write(sendPlayer.Nickname).Write(sendPlayer.Character.Health).Write(sendPlayer.SkinID).Write(sendPlayer.Rating).Write(sendPlayer.Character.Transform.position.x).Write(sendPlayer.Character.Transform.position.y).Write(sendPlayer.Character.ToolID).Write(sendPlayer.Character.Abilities).Write(sendPlayer.Buildings.Count);
                    foreach (World_.Building_.Building building in sendPlayer.Buildings.Values)
                        sendDatagram.Write(building.ID).Write(building.ResourceID).Write(building.Health).Write(building.Transform.position.x).Write(building.Transform.position.y).Write(building.Transform.eulerAngles.z);
                }

                sendDatagram.Write(World_.World.Environment.Count);
                foreach (World_.Environment_.Environment environment in World_.World.Environment.Values)
                    sendDatagram.Write(environment.ID).Write(environment.ResourceID).Write(environment.Transform.localScale.x).Write(environment.Transform.position.x).Write(environment.Transform.position.y).Write(environment.Transform.eulerAngles.z).Write(environment.Health);

                sendDatagram.Write(World_.World.Mobs.Count);
                foreach (World_.Mobs_.Mob mob in World_.World.Mobs.Values)
                    sendDatagram.Write(mob.ID).Write(mob.ResourceID).Write(mob.Transform.localScale.x).Write(mob.Transform.position.x).Write(mob.Transform.position.y).Write(mob.Transform.eulerAngles.z).Write(mob.Health);

                sendDatagram.Write(World_.World.Statues.Count);
                foreach (Statue statue in World_.World.Statues.Values)
                    sendDatagram.Write(statue.ID).Write(statue.ResourceID).Write(statue.transform.position.x).Write(statue.transform.position.y);

                // The cast binds before %, giving whole seconds since start reduced to 0..719; an
                // ownerless clan is written with owner ID -1.
                sendDatagram.Write((int)UnityEngine.Time.time % 720).Write(Network.Clans.Count);
                foreach (Clan clan in Network.Clans.Values)
                {
                    sendDatagram.Write(clan.ID).Write(clan.Name).Write(clan.Owner?.ID ?? -1).Write(clan.Members.Count);
                    for (int i = 0; i < clan.Members.Count; i++)
                        sendDatagram.Write(clan.Members[i].ID);
                }

                WindNetwork.SendReliableFragmented(senderID);
                return;
            }

            // Reached when the player is unknown or has no disconnect pending.
            sendDatagram.Reset().Write((byte)SendMessageType.JoinFaild).Write((byte)JoinRoomFaildCause.CantReconnect);
            WindNetwork.SendReliable(senderID);
        }
    }
}
