/*
 * Removes a member from a clan, either at the member's own request or at the clan owner's, and
 * broadcasts the departure to all players.
 */
namespace Room.Handlers
{
    using WindCompany.Network;

    public class LeaveClanHandler : MessageHandler
    {
        private long playerID;
        private Player player;
        private Player sender;

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!receiveDatagram.Read(ref playerID, ref receivedLength))
                return false;
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender))
                return false;
            if (!Network.Players.TryGetValue(playerID, out player))
                return false;

            if (sender.Clan == null)
                return false;
            if (player.Clan == null)
                return false;
            if (player.Clan != sender.Clan)
                return false;
            // The owner cannot be removed this way; only members other than the owner pass.
            if (player.Equals(player.Clan.Owner))
                return false;
            // Passes when the sender is removing themselves or is the owner of the shared clan; a
            // member removing another member is refused.
            if (!sender.Equals(player) && !sender.Equals(sender.Clan.Owner))
                return false;

            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            player.Clan.Members.Remove(player);
            player.Clan = null;
            sendDatagram.Reset().Write((byte)SendMessageType.LeaveClan).Write(player.ID);
            foreach (Player p in Network.Players.Values)
                p.SendReliable();
        }
    }
}
