/*
 * Takes a player's reported position, rotation and velocity, applies them to the character and
 * tracks the interval between moves. It then replies to that player alone with the nearby state:
 * first every other active player within 30 units or in the same clan, then every mob within 30
 * units or with ResourceID 7. Each list is preceded by a count that is written back into a
 * reserved slot once the list is done.
 */
using System;
using Room.World_.Mobs_;
using UnityEngine;
using WindCompany.Network;

namespace Room.Handlers
{
    public class MovePlayerHandler : MessageHandler
    {
        private Player sender;
        private Vector2 position;
        private float rotation;
        private Vector2 velocity;

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!receiveDatagram.Read(ref position, ref receivedLength))
                return false;
            if (!receiveDatagram.Read(ref rotation, ref receivedLength))
                return false;
            if (!receiveDatagram.Read(ref velocity, ref receivedLength))
                return false;
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender))
                return false;
            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            // Time.time does not change within a frame, so a second move from the same player in
            // one frame is dropped.
            if (sender.lastMoveTime.Equals(Time.time))
                return;
            sender.Character.Move(position.x, position.y, rotation, velocity.x, velocity.y);
            sender.HasConnection = true;
            sender.MovesCount++;
            // AllPing sums the milliseconds between successive moves, and MovesCount counts them;
            // a gap from 10.00 s to 10.05 s adds 50.
            sender.AllPing += (int)((Time.time - sender.lastMoveTime) * 1000f);
            sender.lastMoveTime = Time.time;

            sendDatagram.Reset().Write((byte)SendMessageType.Move);

            int count = 0;
            var pos = sendDatagram.index;
            // Four bytes are reserved for the player count, which is only known after the loop.
            sendDatagram.Skip(4);
            
            foreach (Player player in Network.Players.Values)
            {
                if (player.Equals(sender))
                    continue;
                if (!player.Character.gameObject.activeSelf)
                    continue;
                float x = player.Character.Transform.position.x - position.x;
                float y = player.Character.Transform.position.y - position.y;
                // Squared distance avoids a square root: dx 24 and dy 24 give 1152, which is at
                // least 900, so that player is skipped unless both share a clan. A sender without
                // a clan gets no clan exception.
                if (x * x + y * y >= 900 && !(sender.Clan?.Equals(player.Clan) ?? false))
                    continue;
                count++;

                sendDatagram.Write(player.ID).Write(player.Character.Transform.position.x).Write(player.Character.Transform.position.y).Write(player.Character.Transform.eulerAngles.z).Write(player.Character.Rigidbody.velocity.x).Write(player.Character.Rigidbody.velocity.y);
            }

            var pos2 = sendDatagram.index;
            sendDatagram.Seek(pos).Write(count).Seek(pos2);

            int mobCount = 0;
            pos = sendDatagram.index;
            sendDatagram.Skip(4);
            foreach (Mob mob in World_.World.Mobs.Values)
            {
                float x = mob.Transform.position.x - position.x;
                float y = mob.Transform.position.y - position.y;
                if (!mob.ResourceID.Equals(7) && x*x + y*y >= 900)
                    continue;
                mobCount++;

                sendDatagram.Write(mob.ID).Write(mob.Transform.position.x).Write(mob.Transform.position.y).Write(mob.Transform.eulerAngles.z).Write(mob.Rigidbody.velocity.x).Write(mob.Rigidbody.velocity.y);
            }

            pos2 = sendDatagram.index;
            sendDatagram.Seek(pos).Write(mobCount).Seek(pos2);

            // Nothing is sent when neither list has entries.
            if (count + mobCount > 0)
                sender.SendUnreliableFragmented();
        }
    }
}
