/*
 * Admits a player into the room. ExecuteMessage first looks for an existing Player under the same
 * connection or account ID. If one is found, it cancels that player's pending disconnect, removes
 * the player and its character, settles its clan and tells everyone it left. Then, if a seat is
 * free, it creates the new Player, announces it to the others and sends the newcomer one
 * fragmented snapshot of all players, buildings, environment, mobs, statues, time and clans. Only
 * after that does it register the newcomer; without a free seat it replies NoFreeSeats. Listeners
 * get the updated player count after each change.
 */
using System.Linq;
using UnityEngine;
using WindCompany.Network;

namespace Room.Handlers
{
    public class JoinHandler : MessageHandler
    {
        private long accountID;
        private string nickname;
        private int skinID;

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!receiveDatagram.Read(ref accountID, ref receivedLength))
                return false;
            if (!receiveDatagram.Read(ref nickname, ref receivedLength))
                return false;
            if (!receiveDatagram.Read(ref skinID, ref receivedLength))
                return false;
            // Nicknames longer than 50 characters are refused; nothing else about the fields is
            // checked here.
            if (nickname.Length > 50)
                return false;

            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            Player player;

            // A known connection wins; otherwise the account ID is matched against all players, so
            // a second login on the same account replaces the first.
            if (!Network.PlayersByConnection.TryGetValue(senderID, out player))
                player = Network.Players.Values.FirstOrDefault(p => p.AccountID.Equals(accountID));

            if (player != null)
            {
                if (Network.DisconnectCoroutines.TryGetValue(player.ID, out Coroutine coroutine))
                {
                    CoroutineManager.StopCoroutine(coroutine);
                    Network.DisconnectCoroutines.Remove(player.ID);
                }

                // When the old entry belongs to a different connection, that connection is told
                // the account is in use before its Player is removed.
                if (!player.Connection.Equals(senderID))
                {
                    sendDatagram.Reset().Write((byte)SendMessageType.JoinFaild).Write((byte)JoinRoomFaildCause.AccauntUsed);
                    player.SendReliable();
                }

                Network.Players.Remove(player.ID);
                Network.PlayersByConnection.Remove(player.Connection);
                UnityEngine.Object.Destroy(player.Character.gameObject);
                if (player.Clan != null)
                {
                    // An owner leaving dissolves the whole clan; a plain member is only taken out
                    // of the member list.
                    if (player.Clan.Owner.Equals(player))
                    {
                        Network.SendDestroyClan(player.Clan);
                    }
                    else
                    {
                        player.Clan.Members.Remove(player);
                    }
                }

                sendDatagram.Reset().Write((byte)SendMessageType.PlayerLeft).Write(player.ID);
                foreach (Player p in Network.Players.Values)
                    p.SendReliable();

                sendDatagram.Reset().Write((byte)SendMessageType.GetRoomSettings).Write(Network.Players.Count).Write(Network.MaxPlayerCount);
                foreach (long id in Network.Listeners)
                    WindNetwork.SendReliable(id);
            }

            // The count checked here already excludes any entry removed above, so a rejoin by the
            // same account frees its old seat first.
            if (Network.Players.Count < Network.MaxPlayerCount)
            {
                Network.Listeners.Remove(senderID);
                Player newPlayer = new Player(senderID, accountID, nickname, skinID);

                // NewPlayer goes to the players present before the newcomer is added to
                // Network.Players, so the newcomer is not among its recipients.
                sendDatagram.Reset().Write((byte)SendMessageType.NewPlayer).Write(newPlayer.ID).Write(newPlayer.AccountID).Write(newPlayer.Nickname).Write(newPlayer.SkinID);
                foreach (Player sendPlayer in Network.Players.Values)
                    sendPlayer.SendReliable();

                // The player count written here excludes the newcomer, and each player entry is
                // followed by that player's buildings, with their count first.
                sendDatagram.Reset().Write((byte)SendMessageType.Joined).Write(newPlayer.ID).Write(Network.Players.Count);
                foreach (Player sendPlayer in Network.Players.Values)
                {
                    sendDatagram.Write(sendPlayer.ID).Write(sendPlayer.AccountID).Write(sendPlayer.Nickname).Write(sendPlayer.Character.Health).Write(sendPlayer.SkinID).Write(sendPlayer.Rating).Write(sendPlayer.Character.Transform.position.x).Write(sendPlayer.Character.Transform.position.y).Write(sendPlayer.Character.ToolID).Write(sendPlayer.Character.Abilities).Write(sendPlayer.Buildings.Count);
                    foreach (World_.Building_.Building building in sendPlayer.Buildings.Values)
                        sendDatagram.Write(building.ID).Write(building.ResourceID).Write(building.Health).Write(building.Transform.position.x).Write(building.Transform.position.y).Write(building.Transform.eulerAngles.z);
                }
                // The newcomer's character position is written into the snapshot before the
                // character is moved to (1000, 1000).
                sendDatagram.Write(newPlayer.Character.Transform.position.x).Write(newPlayer.Character.Transform.position.y);
                newPlayer.Character.Transform.position = new Vector3(1000, 1000);

                sendDatagram.Write(World_.World.Environment.Count);
                foreach (World_.Environment_.Environment environment in World_.World.Environment.Values)
                    sendDatagram.Write(environment.ID).Write(environment.ResourceID).Write(environment.Transform.localScale.x).Write(environment.Transform.position.x).Write(environment.Transform.position.y).Write(environment.Transform.eulerAngles.z).Write(environment.Health);

                sendDatagram.Write(World_.World.Mobs.Count);
                foreach (World_.Mobs_.Mob mob in World_.World.Mobs.Values)
                    sendDatagram.Write(mob.ID).Write(mob.ResourceID).Write(mob.Transform.localScale.x).Write(mob.Transform.position.x).Write(mob.Transform.position.y).Write(mob.Transform.eulerAngles.z).Write(mob.Health);

                sendDatagram.Write(World_.World.Statues.Count);
                foreach (Statue statue in World_.World.Statues.Values)
                    sendDatagram.Write(statue.ID).Write(statue.ResourceID).Write(statue.transform.position.x).Write(statue.transform.position.y);

                // The cast binds before %, so whole seconds since start are reduced to the range
                // 0..719; clans without an owner are written with owner ID -1.
                sendDatagram.Write((int)Time.time % 720).Write(Network.Clans.Count);
                foreach (Clan clan in Network.Clans.Values)
                {
                    sendDatagram.Write(clan.ID).Write(clan.Name).Write(clan.Owner?.ID ?? -1).Write(clan.Members.Count);
                    for (int i = 0; i < clan.Members.Count; i++)
                        sendDatagram.Write(clan.Members[i].ID);
                }

                // Registration in both dictionaries follows the send, so the newcomer appears in
                // later broadcasts and connection lookups.
                newPlayer.SendReliableFragmented();
                Network.Players.Add(newPlayer.ID, newPlayer);
                Network.PlayersByConnection.Add(newPlayer.Connection, newPlayer);

                sendDatagram.Reset().Write((byte)SendMessageType.GetRoomSettings).Write(Network.Players.Count).Write(Network.MaxPlayerCount);
                foreach (long id in Network.Listeners)
                    WindNetwork.SendReliable(id);
            }
            else
            {
                sendDatagram.Reset().Write((byte)SendMessageType.JoinFaild).Write((byte)JoinRoomFaildCause.NoFreeSeats);
                WindNetwork.SendReliable(senderID);
            }
        }
    }
}
