/*
 * Records the tool a player has selected on its character and broadcasts the stored tool ID,
 * tagged with the player's ID, to every player in the room.
 */
using UnityEngine;
using WindCompany.Network;

namespace Room.Handlers
{
    public class PlayerToolHandler : MessageHandler
    {
        private int toolID;
        private Player sender;

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!receiveDatagram.Read(ref toolID, ref receivedLength))
                return false;
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender))
                return false;
            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            // The value echoed back is read from the character after assignment.
            sender.Character.ToolID = toolID;
            sendDatagram.Reset().Write((byte)SendMessageType.PlayerTool).Write(sender.ID).Write(sender.Character.ToolID);
            foreach (Player player in Network.Players.Values)
                player.SendReliable();
        }
    }
}
