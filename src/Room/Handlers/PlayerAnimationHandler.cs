/*
 * Relays a player's animation state, a single attack flag, to every player in the room, the sender
 * included, tagged with the sender's ID.
 */
using UnityEngine;
using WindCompany.Network;

namespace Room.Handlers
{
    public class PlayerAnimationHandler : MessageHandler
    {
        private bool attack;
        private Player sender;

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!receiveDatagram.Read(ref attack, ref receivedLength))
                return false;
            // Only connections with a joined Player are relayed, since the sender's ID goes into
            // the message.
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender))
                return false;
            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            sendDatagram.Reset().Write((byte)SendMessageType.PlayerAnimation).Write(sender.ID).Write(attack);
            foreach (Player player in Network.Players.Values)
                player.SendReliable();
        }
    }
}
