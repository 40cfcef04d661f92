/*
 * Applies a player's damage to an environment object and broadcasts the result. ReadMessage
 * resolves the sender and the target in World.Environment. ExecuteMessage clamps the change to the
 * 0..MaxHealth range and updates health. When health reaches zero, it appends the loot,
 * unregisters and destroys the object, and asks Network to spawn a replacement of the same
 * resource.
 */
using System.Collections.Generic;
using Room.World_;
using UnityEngine;
using WindCompany.Network;

namespace Room.Handlers
{
    public class EnvironmentDamageHandler : MessageHandler
    {
        private int environmentID;
        private int damage;
        private Vector2 pos;
        private Player sender;
        private World_.Environment_.Environment environment;

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!receiveDatagram.Read(ref environmentID, ref receivedLength))
                return false;
            if (!receiveDatagram.Read(ref damage, ref receivedLength))
                return false;
            if (!receiveDatagram.Read(ref pos, ref receivedLength))
                return false;
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender))
                return false;
            if (!World.Environment.TryGetValue(environmentID, out environment))
                return false;

            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            // Damage is clamped so health stops at zero: health 10 with damage 25 gives damage 10.
            // Negative damage acts as healing capped at MaxHealth: health 80, max 100 and damage
            // -50 give -20.
            if (environment.Health - damage < 0)
                damage = environment.Health;
            if (environment.Health - damage > environment.MaxHealth)
                damage = -(environment.MaxHealth - environment.Health);

            environment.Health -= damage;

            sendDatagram.Reset().Write((byte)SendMessageType.EnvironmentDamage).Write(environmentID).Write(environment.Health).Write(pos).Write(sender.ID);
            if (environment.Health <= 0)
            {
                sendDatagram.Write(environment.Loot);
                World.Environment.Remove(environmentID);
                Network.SpawnEnvironment(NetworkResources.Environment[environment.ResourceID]);
                UnityEngine.Object.Destroy(environment.gameObject);
            }
            foreach (Player player in Network.Players.Values)
                player.SendReliable();
        }
    }
}
