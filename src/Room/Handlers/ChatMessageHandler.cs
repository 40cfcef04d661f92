/*
 * Relays a chat line. ReadMessage takes the text and resolves the sender from its connection.
 * ExecuteMessage writes the sender's ID and the text and calls SendReliable for every player, the
 * sender included.
 */
using WindCompany.Network;

namespace Room.Handlers
{
    public class ChatMessageHandler : MessageHandler
    {
        Player sender;
        string message;

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!receiveDatagram.Read(ref message, ref receivedLength)) return false;
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender)) return false;

            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            sendDatagram.Reset().Write((byte)SendMessageType.ChatMessage).Write(sender.ID).Write(message);
            foreach (var p in Network.Players.Values)
            {
                p.SendReliable();
            }
        }
    }
}
