/*
 * Revives a dead player: only senders whose health is 0 or below pass. ExecuteMessage reactivates
 * the character, reinitialises it and broadcasts its position to all players.
 */
using UnityEngine;
using WindCompany.Network;

namespace Room.Handlers
{
    public class PlayerRespawnHandler : MessageHandler
    {
        private Player sender;

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender))
                return false;

            if (sender.Character.Health > 0)
                return false;
            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            sender.Character.gameObject.SetActive(true);
            sender.Character.Init(sender);
            // The position is read after Init, so clients receive whatever position Init leaves.
            sendDatagram.Reset().Write((byte)SendMessageType.PlayerRespawn).Write(sender.ID).Write(sender.Character.Transform.position.x).Write(sender.Character.Transform.position.y);
            foreach (Player player in Network.Players.Values)
                player.SendReliable();
        }
    }
}
