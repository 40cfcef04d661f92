/*
 * Lets a clan's owner dissolve the clan: only the owner passes ReadMessage, and ExecuteMessage
 * hands the clan to Network.SendDestroyClan before clearing the owner's reference to it.
 */
using WindCompany.Network;

namespace Room.Handlers
{
    public class DestroyClanHandler : MessageHandler
    {
        private Player sender;

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender))
                return false;

            if (sender.Clan == null)
                return false;
            if (sender != sender.Clan.Owner)
                return false;
            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            // The clan is passed on before sender.Clan is cleared, since the reference is lost
            // afterwards.
            Network.SendDestroyClan(sender.Clan);
            sender.Clan = null;
        }
    }
}
