/*
 * Server-side body of a player in the 2D physics world. Init binds it to its Player, loads skin
 * stats and picks a free spawn point. Move then applies reported positions, while AddKnockback
 * runs one coroutine per hit; the hits stack onto a shared Knockback and take over the rigidbody
 * until all of them end. Damage is not applied locally but is forwarded through
 * Network.SendPlayerDamage.
 */
using System.Collections;
using UnityEngine;
using Room;

namespace Room.World_
{
	public class Character : MonoBehaviour, IHealth
	{
		public Player Player
		{
			get;
			private set;
		}
		[SerializeField] private Transform _transform;
		public Transform Transform => _transform;
		[SerializeField] private CircleCollider2D _collider;
		public CircleCollider2D Collider => _collider;
		[SerializeField] private Rigidbody2D _rigidbody;
		public Rigidbody2D Rigidbody => _rigidbody;
		[SerializeField] private Rect _spawnRect;
		public Rect SpawnRect => _spawnRect;
		public int Health { get; set; }
		public int ToolID { get; set; }
		public CharacterAbilities Abilities { get; set; } = new CharacterAbilities();
		public SkinData SkinData { get; private set; }
		public Vector3 Velocity { get; private set; }
		public Vector3 Knockback { get; private set; }
		private int knockbackCount = 0;
		private int notMovedCount = 0;

		/// <summary>
		/// knockbackCount tracks the running hits, and the first hit resets the sum. The push holds
		/// for 0.2 s, then decays for about 0.1 s (the timeout grows ten times faster than time) at
		/// 10 units/s along its own direction, so a force of 5 drops to about 4 before its
		/// remainder is removed. The last hit to finish restores Velocity.
		/// </summary>
		public void AddKnockback(Vector2 pos, float force)
		{
			StartCoroutine(ApplyKnockback());
			IEnumerator ApplyKnockback()
			{
				Vector3 knockback = (((Vector2)Transform.position) - pos).normalized * force;
				if (knockbackCount.Equals(0))
				{
					Knockback = Vector3.zero;
				}
				Knockback += knockback;
				knockbackCount++;
				Rigidbody.velocity = Knockback;
				yield return new WaitForSeconds(0.2f);
				var stopKnockback = knockback.normalized * 10;
				var stopKnockbackTimeout = 0f;
				while (stopKnockbackTimeout < 1)
				{
					yield return new WaitForEndOfFrame();
					knockback -= stopKnockback * Time.deltaTime;
					Knockback -= stopKnockback * Time.deltaTime;
					Rigidbody.velocity = Knockback;
					stopKnockbackTimeout += Time.deltaTime * 10;
				}
				knockbackCount--;
				Knockback -= knockback;
				Rigidbody.velocity = knockbackCount.Equals(0) ? Velocity : Knockback;
			}
		}

		public void Init(Player player)
		{
			Player = player;

			ToolID = 0;
			SkinData = NetworkResources.SkinDatas[player.SkinID];
			Health = SkinData.Health;
			Abilities = new CharacterAbilities();

			// Draws random points in SpawnRect until World.HasAnyCollision finds no overlap for
			// this collider's radius.
			Vector2 pos;
			do
			{
				pos.x = Random.Range(SpawnRect.xMin, SpawnRect.xMax);
				pos.y = Random.Range(SpawnRect.yMin, SpawnRect.yMax);
			}
			while (World.HasAnyCollision(pos, Collider.radius));
			Transform.position = pos;
		}

		private void Update()
		{
			// Because of the post-increment, the 12th frame without a Move stops the body, unless
			// a knockback is running.
			if (notMovedCount++ > 10 && knockbackCount.Equals(0))
			{
				Rigidbody.velocity = Vector2.zero;
			}
		}

		/// <summary>
		/// Unity calls this in the editor to fill the serialized references from this object's own
		/// components.
		/// </summary>
		private void Reset()
		{
			_transform = transform;
			_collider = GetComponent<CircleCollider2D>();
			_rigidbody = GetComponent<Rigidbody2D>();
		}
		public void TakeDamage(Tool_Strength strength, Vector2 position, long playerID)
		{
			// Sends round((EntityDamage - AdditionalProtection) * MultiplierProtection); for
			// example, 20, 4 and 0.5 give 8. Health is not changed here.
			Network.SendPlayerDamage(Player.ID, Mathf.RoundToInt((strength.EntityDamage - Abilities.AdditionalProtection) * Abilities.MultiplierProtection), position, strength.KnockBackForce, playerID);
		}
		public void Move(float x, float y, float z, float velX, float velY)
		{
			Transform.eulerAngles = new Vector3(0, 0, z);
			Velocity = new Vector2(velX, velY);
			// During knockback only rotation and Velocity are stored, so the push is not
			// overwritten and Velocity can be restored when it ends.
			if (knockbackCount.Equals(0))
			{
				Transform.position = new Vector3(x, y, 0);
				Rigidbody.velocity = Velocity;
			}
			notMovedCount = 0;
		}
		private void OnDrawGizmos()
		{
			Gizmos.color = Color.green;
			Gizmos.DrawLine(new Vector3(SpawnRect.xMin, SpawnRect.yMin), new Vector3(SpawnRect.xMin, SpawnRect.yMax));
			Gizmos.DrawLine(new Vector3(SpawnRect.xMin, SpawnRect.yMax), new Vector3(SpawnRect.xMax, SpawnRect.yMax));
			Gizmos.DrawLine(new Vector3(SpawnRect.xMax, SpawnRect.yMax), new Vector3(SpawnRect.xMax, SpawnRect.yMin));
			Gizmos.DrawLine(new Vector3(SpawnRect.xMax, SpawnRect.yMin), new Vector3(SpawnRect.xMin, SpawnRect.yMin));
		}
	}
}
