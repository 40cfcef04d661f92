/*
 * Plain holder of a world object's position, rotation, collider size and health.
 */
using UnityEngine;

namespace Room.World_
{
	public class Object
	{
		public Vector2 Position;
		public float Rotation;
		public float Collider { get; set; }
		public int Health { get; set; }
	}
}
