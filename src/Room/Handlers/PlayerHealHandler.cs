/*
 * Heals the sending player by a requested amount, up to its maximum health, and broadcasts the new
 * health to all players.
 */
using UnityEngine;
using WindCompany.Network;

namespace Room.Handlers
{
    public class PlayerHealHandler : MessageHandler
    {
        private int heal;
        private Player sender;

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!receiveDatagram.Read(ref heal, ref receivedLength))
                return false;
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender))
                return false;
            // Negative amounts and dead players are refused.
            if (heal < 0 || sender.Character.Health <= 0)
                return false;
            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            // Maximum health is (base health + AdditionalHealth) * MultiplierHealth, rounded: 100
            // base, 20 extra and a multiplier of 1.5 give 180, so health 170 with heal 30 is
            // capped to heal 10.
            int maxHealth = Mathf.RoundToInt((NetworkResources.SkinDatas[sender.SkinID].Health + sender.Character.Abilities.AdditionalHealth) * sender.Character.Abilities.MultiplierHealth);
            if (sender.Character.Health + heal > maxHealth)
                heal = maxHealth - sender.Character.Health;
            sender.Character.Health += heal;
            sendDatagram.Reset().Write((byte)SendMessageType.PlayerHeal).Write(sender.ID).Write(sender.Character.Health);
            foreach (Player player in Network.Players.Values)
                player.SendReliable();
        }
    }
}
