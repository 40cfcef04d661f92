/*
 * Groups players under a clan with a sequential ID, a name and an owner.
 */
using System.Collections.Generic;

namespace Room
{
    public class Clan
    {
        public static int count;
        /// <summary>
        /// Each read of GenerateID returns the shared count and then increments it, so the first
        /// clan gets ID 0.
        /// </summary>
        public int GenerateID => count ++;

        public int ID { get; private set; }

        public string Name;

        public Player Owner;
        public List<Player> Members;

        public Clan(string name, Player owner)
        {
            ID = GenerateID;
            Name = name;
            // A null owner leaves Owner unset. The owner is not added to Members, which starts
            // empty.
            if (owner != null)
            {
                Owner = owner;
                Owner.Clan = this;
            }
            Members = new List<Player>();
        }
    }
}
