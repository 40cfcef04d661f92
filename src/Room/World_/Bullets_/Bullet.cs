/*
 * A projectile that flies straight along its local up axis, removes itself after covering its
 * range, and turns any contact with an IHealth object into a TakeDamage call. Init must run first.
 * It caches components, sets velocity, and makes the bullet pass through its shooter and, for a
 * player, through the shooter's clan.
 */
using UnityEngine;

namespace Room.World_.Bullets_
{
    [RequireComponent(typeof(Rigidbody2D), typeof(Collider2D))]
    public class Bullet : MonoBehaviour
    {
        public GameObject GameObject { get; protected set; }
        public Transform Transform { get; protected set; }
        public Rigidbody2D Rigidbody { get; protected set; }
        public Collider2D Collider { get; protected set; }
        public Player Owner { get; protected set; }

        [SerializeField] protected int _id;
        [SerializeField] protected float _speed;
        [SerializeField] protected float _distance;
        [SerializeField] protected Tool_Strength _strength;
        public int ID => _id;
        public float Speed => _speed;
        public float Distance => _distance;
        public Tool_Strength Strength => _strength;
        public Bullet Init(long ownerID, ObjectType ownerType)
        {
            GameObject = gameObject;
            Transform = transform;
            Rigidbody = GetComponent<Rigidbody2D>();
            Collider = GetComponent<Collider2D>();
            Rigidbody.velocity = Transform.up * Speed;
            // Lifetime is range divided by speed: Distance 10 at Speed 20 destroys the bullet
            // after 0.5 seconds.
            Destroy(GameObject, Distance / Speed);

            if (ownerType.Equals(ObjectType.Player))
            {
                Owner = Network.Players[ownerID];
                Physics2D.IgnoreCollision(Collider, Owner.Character.Collider, true);
                if (!object.Equals(Owner.Clan, null))
                {
                    if (Owner.Clan.Owner.Character != null)
                    {
                        Physics2D.IgnoreCollision(Collider, Owner.Clan.Owner.Character.Collider, true);
                    }

                    for (int i = 0; i < Owner.Clan.Members.Count; i++)
                    {
                        if (Owner.Clan.Members[i].Character != null)
                        {
                            Physics2D.IgnoreCollision(Collider, Owner.Clan.Members[i].Character.Collider, true);
                        }
                    }
                }
            }
            else if (ownerType.Equals(ObjectType.Mob))
            {
                // A mob owner is found by casting the owner ID to an index into World.Mobs.
                var mob = World.Mobs[(int)ownerID];
                Physics2D.IgnoreCollision(Collider, mob.Collider, true);
            }

            Collider.enabled = true;
            return this;
        }
        public void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.gameObject.TryGetComponent<IHealth>(out var healthObject))
            {
                // A player's bullets scale their strength by the shooter's abilities. Bullets
                // without an owner character use the base strength, and an ownerless bullet passes
                // -1 as the player ID.
                healthObject.TakeDamage(object.Equals(Owner?.Character, null) ? _strength : (_strength * Owner.Character.Abilities), Transform.position, Owner?.ID ?? -1);
            }

            // The bullet is destroyed on any collision, whether or not the object it hit can take
            // damage.
            Destroy(GameObject);
        }
    }
}
