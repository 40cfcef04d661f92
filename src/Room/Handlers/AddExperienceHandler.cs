/*
 * Reads a target player ID and an experience amount and resolves both the sending and the target
 * player. On execution it writes an AddExperience message carrying only the amount and calls
 * SendReliable on the target player alone.
 */
using WindCompany.Network;

namespace Room.Handlers
{
    public class AddExperienceHandler : MessageHandler
    {
        Player player;
        Player sender;
        long playerID;
        float experience;
        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!receiveDatagram.Read(ref playerID, ref receivedLength)) return false;
            if (!receiveDatagram.Read(ref experience, ref receivedLength)) return false;
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender)) return false;
            // An unknown target ID rejects the message before ExecuteMessage can run.
            if (!Network.Players.TryGetValue(playerID, out player)) return false;

            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            sendDatagram.Reset().Write((byte)SendMessageType.AddExperience).Write(experience);
            player.SendReliable();
        }
    }
}
