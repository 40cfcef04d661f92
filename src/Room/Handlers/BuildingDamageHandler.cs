/*
 * Applies damage to one player-owned building and clamps the resulting health to the range 0 to
 * MaxHealth, then broadcasts the new health. A building brought to zero has its loot appended to
 * the broadcast, is removed from its owner's records and is destroyed.
 */
using UnityEngine;
using WindCompany.Network;

namespace Room.Handlers
{
    public class BuildingDamageHandler : MessageHandler
    {
        long ownerID;
        int buildingID;
        int damage;
        Vector2 pos;
        Player sender;
        Player owner;
        Room.World_.Building_.Building building;
        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!receiveDatagram.Read(ref ownerID, ref receivedLength)) return false;
            if (!receiveDatagram.Read(ref buildingID, ref receivedLength)) return false;
            if (!receiveDatagram.Read(ref damage, ref receivedLength)) return false;
            if (!receiveDatagram.Read(ref pos, ref receivedLength)) return false;
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender)) return false;
            if (!Network.Players.TryGetValue(ownerID, out owner)) return false;
            // Building IDs are looked up per owner, so the owner ID and building ID together
            // identify the building.
            if (!owner.Buildings.TryGetValue(buildingID, out building)) return false;
            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            // Clamp at zero: with Health 30 and damage 50, damage becomes 30 and Health ends at 0.
            if (building.Health - damage < 0)
            {
                damage = building.Health;
            }

            // Negative damage heals: with Health 90, MaxHealth 100 and damage -20, damage becomes
            // -10, so Health stops at 100.
            if (building.Health - damage > building.MaxHealth)
            {
                damage = -(building.MaxHealth - building.Health);
            }
            building.Health -= damage;
            WindNetwork.SendDatagram.Reset().Write((byte)SendMessageType.BuildingDamage).Write(ownerID).Write(buildingID).Write(building.Health).Write(pos).Write(sender.ID);
            if (building.Health <= 0)
            {
                WindNetwork.SendDatagram.Write(building.Loot);
                owner.Buildings.Remove(buildingID);
                owner.BuildingsCounts[building.BuildingID]--;
                Object.Destroy(building.gameObject);
            }

            foreach (Player p in Network.Players.Values)
            {
                p.SendReliable();
            }
        }
    }
}
