/*
 * Applies damage from one player to another. ReadMessage resolves both players. ExecuteMessage
 * ignores targets without a live character and clamps the change to 0..the skin's base health. It
 * then either deactivates a killed target and moves rating from it to the attacker, or applies
 * knockback, and finally broadcasts the target's new health to everyone.
 */
using UnityEngine;
using WindCompany.Network;

namespace Room.Handlers
{
    public class PlayerDamageHandler : MessageHandler
    {
        private long playerID;
        private int damage;
        private Vector2 pos;
        private float knockbackForce;
        private Player sender;
        private Player player;

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!receiveDatagram.Read(ref playerID, ref receivedLength))
                return false;
            if (!receiveDatagram.Read(ref damage, ref receivedLength))
                return false;
            if (!receiveDatagram.Read(ref pos, ref receivedLength))
                return false;
            if (!receiveDatagram.Read(ref knockbackForce, ref receivedLength))
                return false;
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender))
                return false;
            if (!Network.Players.TryGetValue(playerID, out player))
                return false;
            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            // The Unity object check also catches a destroyed character, and an already dead
            // target takes no further damage.
            if (!player.Character || player.Character.Health <= 0)
                return;

            if (player.Character.Health - damage < 0)
                damage = player.Character.Health;
            // The cap here is the skin's base health only, without the ability bonuses the heal
            // handler adds.
            int playerMaxHealth = NetworkResources.SkinDatas[player.SkinID].Health;
            if (player.Character.Health - damage > playerMaxHealth)
                damage = -(playerMaxHealth - player.Character.Health);

            player.Character.Health -= damage;
            if (player.Character.Health <= 0)
            {
                player.Character.gameObject.SetActive(false);
                // A kill resets the victim's rating to 0 and adds one to the attacker's.
                player.Rating = 0;
                sender.Rating++;
            }
            else
            {
                player.Character.AddKnockback(pos, knockbackForce);
            }

            WindNetwork.SendDatagram.Reset().Write((byte)SendMessageType.PlayerDamage).Write(playerID).Write(player.Character.Health).Write(pos).Write(knockbackForce).Write(sender.ID);
            foreach (Player sendPlayer in Network.Players.Values)
                sendPlayer.SendReliable();
        }
    }
}
