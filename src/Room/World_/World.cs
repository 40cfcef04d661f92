/*
 * Static registry of the room's environment objects, mobs and statues. Init fills the world once
 * through Network spawn calls. HasAnyCollision tests a circle against everything, including each
 * player's character and buildings, and GenerateBullet both announces a bullet and instantiates it
 * locally.
 */
using System.Collections.Generic;
using UnityEngine;
using Room.World_.Environment_;
using Room.World_.Mobs_;
using Room.World_.Bullets_;

namespace Room.World_
{
	public class World
	{
		public static Dictionary<int, Environment_.Environment> Environment = new Dictionary<int, Environment_.Environment>();
		public static Dictionary<int, Mob> Mobs = new Dictionary<int, Mob>();
		public static Dictionary<int, Statue> Statues = new Dictionary<int, Statue>();
		/// <summary>
		/// Counts 28 per environment object or mob plus 16 per statue; for example, 10, 5 and 1
		/// give 15*28 + 16 = 436.
		/// </summary>
		public static int BufferSize => (Environment.Count + Mobs.Count) * (4 * 7) + (Statues.Count * (4 * 4));

		/// <summary>
		/// Spawns 600 environment objects (five kinds of 40 and two of 200), 311 mobs and one
		/// statue, using fixed NetworkResources indices.
		/// </summary>
		public static void Init()
		{
			var rosha = NetworkResources.Environment[3];
			for (int i = 0; i < 40; i++)
			{
				Network.SpawnEnvironment(rosha);
			}
			var yabloka = NetworkResources.Environment[4];
			for (int i = 0; i < 40; i++)
			{
				Network.SpawnEnvironment(yabloka);
			}
			var nezaberina = NetworkResources.Environment[5];
			for (int i = 0; i < 40; i++)
			{
				Network.SpawnEnvironment(nezaberina);
			}
			var griby = NetworkResources.Environment[6];
			for (int i = 0; i < 40; i++)
			{
				Network.SpawnEnvironment(griby);
			}
			var chernika = NetworkResources.Environment[7];
			for (int i = 0; i < 40; i++)
			{
				Network.SpawnEnvironment(chernika);
			}
			var derevo = NetworkResources.Environment[1];
			for (int i = 0; i < 200; i++)
			{
				Network.SpawnEnvironment(derevo);
			}
			var kamen = NetworkResources.Environment[2];
			for (int i = 0; i < 200; i++)
			{
				Network.SpawnEnvironment(kamen);
			}
			var krolik = NetworkResources.Mobs[0];
			for (int i = 0; i < 60; i++)
			{
				Network.SpawnMob(krolik);
			}
			var petux = NetworkResources.Mobs[1];
			for (int i = 0; i < 50; i++)
			{
				Network.SpawnMob(petux);
			}
			var chap = NetworkResources.Mobs[3];
			for (int i = 0; i < 50; i++)
			{
				Network.SpawnMob(chap);
			}
			var olen = NetworkResources.Mobs[4];
			for (int i = 0; i < 50; i++)
			{
				Network.SpawnMob(olen);
			}
			var volk = NetworkResources.Mobs[5];
			for (int i = 0; i < 50; i++)
			{
				Network.SpawnMob(volk);
			}
			var medved = NetworkResources.Mobs[6];
			for (int i = 0; i < 50; i++)
			{
				Network.SpawnMob(medved);
			}
			var medved2 = NetworkResources.Mobs[7];
			for (int i = 0; i < 1; i++)
			{
				Network.SpawnMob(medved2);
			}
			Network.SpawnStatue(NetworkResources.Statues[0]);
		}
		/// <summary>
		/// Returns on the first overlap. It checks environment, then mobs, then for each player the
		/// character and its buildings; an empty world gives false.
		/// </summary>
		public static bool HasAnyCollision(Vector2 pos, float radius)
		{
			foreach (var env in Environment.Values)
			{
				if (HasCollision(pos, radius, env.Transform.position, env.Collider.radius))
				{
					return true;
				}
			}
			foreach (var mob in Mobs.Values)
			{
				if (HasCollision(pos, radius, mob.Transform.position, mob.Collider.radius))
				{
					return true;
				}
			}
			foreach (var player in Network.Players.Values)
			{
				if (HasCollision(pos, radius, player.Character.Transform.position, player.Character.Collider.radius))
				{
					return true;
				}
				foreach (var building in player.Buildings.Values)
				{
					if (HasCollision(pos, radius, building.Transform.position, building.Collider.radius))
					{
						return true;
					}
				}
			}
			return false;
		}
		public static bool HasCollision(Vector2 pos1, float radius1, Vector2 pos2, float radius2)
		{
			// The comparison is strict, so circles that just touch do not collide; for example,
			// distance 3 with radii 1 and 2 gives false.
			return Vector2.Distance(pos1, pos2) < (radius1 + radius2);
		}
		public static Bullet GenerateBullet(int resourceID, float pos_x, float pos_y, float rotation, long ownerID, ObjectType ownerType)
		{
			// The create message goes out before the local copy exists. Rotation is in degrees
			// about Z, and the result is whatever Bullet.Init returns.
			Network.SendCreateBullet(resourceID, pos_x, pos_y, rotation, ownerID, ownerType);
			var bullet = UnityEngine.Object.Instantiate(NetworkResources.Bullets[resourceID], new Vector3(pos_x, pos_y, 0), Quaternion.Euler(0, 0, rotation));
			return bullet.Init(ownerID, ownerType);
		}
	}
}
