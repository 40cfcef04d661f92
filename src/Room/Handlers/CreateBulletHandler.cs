/*
 * Reads a bullet spawn request (resource ID, position and rotation) from a joined player and hands
 * it to World.GenerateBullet with the player's ID as owner; nothing is broadcast here.
 */
using UnityEngine;
using WindCompany.Network;

namespace Room.Handlers
{
    public class CreateBulletHandler : MessageHandler
    {
        private int resourceID;
        private Vector2 pos;
        private float rotation;
        private Player sender;

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!receiveDatagram.Read(ref resourceID, ref receivedLength))
                return false;
            if (!receiveDatagram.Read(ref pos, ref receivedLength))
                return false;
            if (!receiveDatagram.Read(ref rotation, ref receivedLength))
                return false;
            // Messages from connections with no joined Player are dropped before any bullet is
            // spawned.
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender))
                return false;
            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            World_.World.GenerateBullet(resourceID, pos.x, pos.y, rotation, sender.ID, ObjectType.Player);
        }
    }
}
