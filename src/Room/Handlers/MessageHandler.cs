/*
 * Base for message handlers: HandleMessage records the sender's connection ID, runs ReadMessage to
 * parse and validate, and calls ExecuteMessage only when that returns true.
 */
using WindCompany.Network;

namespace Room.Handlers
{
    public abstract class MessageHandler
    {
        protected long senderID;

        public void HandleMessage(Datagram receiveDatagram, int receivedLength, Datagram sendDatagram, long senderID)
        {
            this.senderID = senderID;

            if (!ReadMessage(receiveDatagram, receivedLength))
                return;

            ExecuteMessage(sendDatagram);
        }

        public abstract bool ReadMessage(Datagram receiveDatagram, int receivedLength);
        public abstract void ExecuteMessage(Datagram sendDatagram);
    }
}
