/*
 * Adds a named player to the sender's clan. ReadMessage rejects the message unless the sender owns
 * a clan and the named player has no clan and is not yet a member. ExecuteMessage then adds the
 * player, links the player to that clan, writes a JoinedClan notice and calls SendReliable for
 * every player.
 */
using WindCompany.Network;

namespace Room.Handlers
{
    public class AcceptClanHandler : MessageHandler
    {
        long playerID;
        Player player;
        Player sender;
        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!receiveDatagram.Read(ref playerID, ref receivedLength)) return false;
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender)) return false;
            if (!Network.Players.TryGetValue(playerID, out player)) return false;
            if (object.Equals(sender.Clan, null)) return false;
            if (object.Equals(sender.Clan.Owner, null)) return false;
            if (!sender.Clan.Owner.Equals(sender)) return false;
            if (!object.Equals(player.Clan, null)) return false;
            if (sender.Clan.Members.Contains(player)) return false;

            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            // Membership is recorded both in the clan's list and on the player, so a later check
            // of player.Clan rejects a second join.
            sender.Clan.Members.Add(player);
            player.Clan = sender.Clan;
            sendDatagram.Reset().Write((byte)SendMessageType.JoinedClan).Write(playerID).Write(sender.Clan.ID);
            foreach (var p in Network.Players.Values)
            {
                p.SendReliable();
            }
        }
    }
}
