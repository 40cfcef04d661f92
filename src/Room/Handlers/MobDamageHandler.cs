/*
 * Applies a player's damage to a mob and broadcasts the outcome. ReadMessage resolves the sender
 * and the mob in World.Mobs. ExecuteMessage clamps the change to 0..MaxHealth, then either removes
 * and destroys the mob and notifies it of its death, or applies knockback and a hit. The
 * attacker's character is passed to the mob in both cases.
 */
using System.Collections.Generic;
using UnityEngine;
using WindCompany.Network;

namespace Room.Handlers
{
    public class MobDamageHandler : MessageHandler
    {
        private int mobID;
        private int damage;
        private Vector2 pos;
        private float knockbackForce;
        private Player sender;
        private World_.Mobs_.Mob mob;
        

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!receiveDatagram.Read(ref mobID, ref receivedLength))
                return false;
            if (!receiveDatagram.Read(ref damage, ref receivedLength))
                return false;
            if (!receiveDatagram.Read(ref pos, ref receivedLength))
                return false;
            if (!receiveDatagram.Read(ref knockbackForce, ref receivedLength))
                return false;
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender))
                return false;
            if (!World_.World.Mobs.TryGetValue(mobID, out mob))
                return false;
            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            // Clamping keeps health within 0..MaxHealth: health 15 with damage 40 becomes damage
            // 15, and health 90, max 100 and damage -30 become -10.
            if (mob.Health - damage < 0)
                damage = mob.Health;
            if (mob.Health - damage > mob.MaxHealth)
                damage = -(mob.MaxHealth - mob.Health);
            mob.Health -= damage;

            IHealth health = sender.Character;
            if (mob.Health <= 0)
            {
                World_.World.Mobs.Remove(mobID);
                UnityEngine.Object.Destroy(mob.gameObject);
                mob.OnDead(health);
            }
            else
            {
                mob.AddKnockback(pos, knockbackForce);
                mob.OnHit(health);
            }

            // The mob is still readable after Destroy, because Unity destroys objects at the end
            // of the frame; loot is appended only on death.
            sendDatagram.Reset().Write((byte)SendMessageType.MobDamage).Write(mobID).Write(mob.Health).Write(pos).Write(knockbackForce).Write(sender.ID);
            if (mob.Health <= 0)
                sendDatagram.Write(mob.Loot);
            
            foreach (Player player in Network.Players.Values)
                player.SendReliable();
        }
    }
}
