/*
 * Answers a ping by sending an empty GetPing message straight back to the sending connection; no
 * joined Player is required, since ReadMessage performs no lookup.
 */
using UnityEngine;
using WindCompany.Network;

namespace Room.Handlers
{
    public class GetPingHandler : MessageHandler
    {
        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            sendDatagram.Reset().Write((byte)SendMessageType.GetPing);
            WindNetwork.SendReliable(senderID);
        }
    }
}
