/*
 * Validates and carries out a client's request to place a building. ReadMessage parses a resource
 * index, position and rotation, resolves the sending player, and checks both the index and that
 * player's per-type building limit. ExecuteMessage instantiates the prefab, counts it against the
 * limit and broadcasts the new building to every player.
 */
using System;
using UnityEngine;
using WindCompany.Network;

namespace Room.Handlers
{
    public class CreateBuildingHandler : MessageHandler
    {
        private int buildingResourceID;
        private Vector2 pos;
        private float rotation;
        private Player sender;

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!receiveDatagram.Read(ref buildingResourceID, ref receivedLength))
                return false;
            if (!receiveDatagram.Read(ref pos, ref receivedLength))
                return false;
            if (!receiveDatagram.Read(ref rotation, ref receivedLength))
                return false;
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender))
                return false;

            // The index must fall inside NetworkResources.Buildings, because both the limit check
            // below and ExecuteMessage index that array with it.
            if (buildingResourceID < 0 || buildingResourceID >= NetworkResources.Buildings.Length)
                return false;
            // Limits are kept per BuildingID, not per resource index; with a count of 3 and a
            // maximum of 3, the request is refused.
            if (sender.BuildingsCounts[NetworkResources.Buildings[buildingResourceID].BuildingID] >= sender.BuildingsMaxCounts[NetworkResources.Buildings[buildingResourceID].BuildingID])
                return false;
            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            World_.Building_.Building building = UnityEngine.Object.Instantiate(NetworkResources.Buildings[buildingResourceID]);
            sender.BuildingsCounts[building.BuildingID]++;
            building.Init(pos, rotation, sender);

            // building.ID is written only after Init has run on the new instance.
            sendDatagram.Reset().Write((byte)SendMessageType.CreateBuilding).Write(sender.ID).Write(buildingResourceID).Write(pos).Write(rotation).Write(building.ID);
            sender.Buildings.Add(building.ID, building);
            foreach (Player player in Network.Players.Values)
                player.SendReliable();
        }
    }
}
