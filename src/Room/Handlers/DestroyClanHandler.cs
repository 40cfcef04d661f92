using WindCompany.Network;

namespace Room.Handlers
{
    public class DestroyClanHandler : MessageHandler
    {
        private Player sender;

        public override bool ReadMessage(Datagram receiveDatagram, int receivedLength)
        {
            if (!Network.PlayersByConnection.TryGetValue(senderID, out sender))
                return false;

            if (sender.Clan == null)
                return false;
            if (sender != sender.Clan.Owner)
                return false;
            return true;
        }

        public override void ExecuteMessage(Datagram sendDatagram)
        {
            for (int i = 0; i < sender.Clan.Members.Count; i++)
                sender.Clan.Members[i].Clan = null;
            Network.Clans.Remove(sender.Clan.ID);
            sendDatagram.Reset().Write((byte)19).Write(sender.Clan.ID);
            sender.Clan = null;
            foreach (Player player in Network.Players.Values)
                player.SendReliable();
        }
    }
}
