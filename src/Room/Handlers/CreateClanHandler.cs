/*
 * Creates a clan for a player who has none. ReadMessage checks the name length and that the sender
 * has no clan, and ExecuteMessage registers the clan in Network.Clans and announces its owner,
 * name and ID to all players.
 */
using UnityEngine;
using WindCompany.Network;

namespace Room.Handlers
{
    public class CreateClanHandler : MessageHandler
    {
        private string clanName;
        private Player sender;

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!receiveDatagram.Read(ref clanName, ref receivedLength))
                return false;
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender))
                return false;

            // Names of up to 50 characters are accepted.
            if (clanName.Length > 50)
                return false;
            if (sender.Clan != null)
                return false;
            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            Clan clan = new Clan(clanName, sender);

            Network.Clans.Add(clan.ID, clan);
            sendDatagram.Reset().Write((byte)SendMessageType.ClanCreated).Write(sender.ID).Write(clanName).Write(clan.ID);
            foreach (Player player in Network.Players.Values)
                player.SendReliable();
        }
    }
}
