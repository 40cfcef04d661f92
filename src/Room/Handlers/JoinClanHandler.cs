/*
 * Forwards a join request to a clan's owner. ReadMessage requires a sender without a clan and an
 * existing clan with an owner. ExecuteMessage sends only the sender's ID to that owner and leaves
 * membership unchanged.
 */
using UnityEngine;
using WindCompany.Network;

namespace Room.Handlers
{
    public class JoinClanHandler : MessageHandler
    {
        private int clanID;
        private Player sender;
        private Clan clan;

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!receiveDatagram.Read(ref clanID, ref receivedLength))
                return false;
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender))
                return false;

            if (sender.Clan != null)
                return false;

            if (!Network.Clans.TryGetValue(clanID, out clan))
                return false;
            // Clans whose Owner is null are rejected, since ExecuteMessage sends through
            // clan.Owner.
            if (clan.Owner == null)
                return false;
            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            sendDatagram.Reset().Write((byte)SendMessageType.JoinClan).Write(sender.ID);
            clan.Owner.SendReliable();
        }
    }
}
