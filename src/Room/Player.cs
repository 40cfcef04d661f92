/*
 * Server-side record of one connected player: identity, skin, clan, rating, ping statistics,
 * building tallies and the Character body it creates on construction. The send helpers forward to
 * WindNetwork for this player's connection, but do nothing once disconnected is set.
 */
using System.Collections.Generic;
using UnityEngine;
using WindCompany.Network;
using Room.World_;
using Room.World_.Building_;

namespace Room
{
	public class Player
	{
		private static long _nextID;
		public long ID;
		public long Connection;
		public string Nickname;
		public long AccountID;
		public int SkinID;
		public Character Character;
		public Clan Clan;
		public float lastMoveTime;
		/// <summary>
		/// Returns the average of AllPing over MovesCount, or float.MaxValue before any sample.
		/// Assigning any value ignores that value and clears both counters.
		/// </summary>
		public float Ping
		{
			get
			{
				if (MovesCount != 0)
				{
					return (float)AllPing / MovesCount;
				}
				else
				{
					return float.MaxValue;
				}
			}
			set
			{
				MovesCount = 0;
				AllPing = 0;
			}
		}
		public int MovesCount;
		public int AllPing;
		public int Rating;
		public bool disconnected;
		/// <summary>
		/// Each read returns the shared static counter and then advances it, so IDs run 0, 1, 2
		/// across all players.
		/// </summary>
		public long NextID => _nextID++;

		public Dictionary<int, Building> Buildings = new Dictionary<int, Building>();
		/// <summary>
		/// BuildingsCounts is indexed in parallel with these four caps.
		/// </summary>
		public int[] BuildingsMaxCounts = new int[4] { 30, 15, 7, 6 };
		public int[] BuildingsCounts = new int[4];

		public bool HasConnection = true;

		public Player(long connection, long accountID, string nickname, int skinid)
		{
			ID = NextID;
			Connection = connection;
			AccountID = accountID;
			Nickname = nickname;
			lastMoveTime = Time.time;
			SkinID = skinid;
			// SkinID must already be set here, because Character.Init reads it to pick the
			// SkinData.
			Character = UnityEngine.Object.Instantiate(NetworkResources.Character);
			Character.Init(this);
		}

		public void SendReliable()
		{
			if (disconnected)
				return;

			WindNetwork.SendReliable(Connection);
		}
		public void SendReliableFragmented()
		{
			if (disconnected)
				return;

			WindNetwork.SendReliableFragmented(Connection);
		}
		public void SendUnreliableFragmented()
		{
			if (disconnected)
				return;

			WindNetwork.SendUnreliableFragmented(Connection);
		}
	}
}
