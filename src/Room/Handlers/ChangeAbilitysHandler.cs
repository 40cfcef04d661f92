/*
 * Replaces the sending player's character abilities with the received value, then writes the
 * sender's ID and the new abilities and calls SendReliable for every player.
 */
using WindCompany.Network;

namespace Room.Handlers
{
    public class ChangeAbilitysHandler : MessageHandler
    {
        CharacterAbilities abilities;
        Player sender;

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!receiveDatagram.Read(ref abilities, ref receivedLength)) return false;
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender)) return false;

            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            // This stored value is what Bullet multiplies its strength by when this player's
            // bullets hit.
            sender.Character.Abilities = abilities;
            sendDatagram.Reset().Write((byte)SendMessageType.ChangeAbilitys).Write(sender.ID).Write(sender.Character.Abilities);
            foreach (var p in Network.Players.Values)
            {
                p.SendReliable();
            }
        }
    }
}
