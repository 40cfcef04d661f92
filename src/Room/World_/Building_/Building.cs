/*
 * A player-owned structure that holds its own health and loot but does not apply damage itself.
 * TakeDamage only forwards the hit to Network, and in this document health is lowered by
 * BuildingDamageHandler, which also destroys the building at zero.
 */
using UnityEngine;

namespace Room.World_.Building_
{
    public class Building : MonoBehaviour, IHealth
    {
        /// <summary>
        /// Post-increments a counter shared by all buildings, so the first building gets ID 0, the
        /// next gets 1, and so on.
        /// </summary>
        public int GenerateID => Count++;
        static int Count;

        public int ID { get; private set; }

        [SerializeField] Transform _transform;
        public Transform Transform => _transform;
        [SerializeField] CircleCollider2D _collider;
        public CircleCollider2D Collider => _collider;
        [SerializeField] int _buildingID;
        public int BuildingID => _buildingID;
        [SerializeField] int _resourceID;
        public int ResourceID => _resourceID;

        [SerializeField] Loot[] _loot;
        public Loot[] Loot => _loot;
        public Building()
        {
            ID = GenerateID;
        }

        [SerializeField] int _maxHealth = 100;

        public int MaxHealth => _maxHealth;

        [SerializeField] long _ownerID;
        public long OwnerID => _ownerID;

        public int Health { get; set; }
        /// <summary>
        /// Restores full health and places the building at pos, rotated about the z axis by
        /// rotation degrees.
        /// </summary>
        public void Init(Vector2 pos, float rotation, Player owner)
        {
            _ownerID = owner.ID;
            Health = MaxHealth;
            Transform.position = pos;
            Transform.eulerAngles = new Vector3(0, 0, rotation);
        }

        void Reset()
        {
            _transform = transform;
            _collider = GetComponent<CircleCollider2D>();
        }

        public void TakeDamage(Tool_Strength strength, Vector2 position, long playerID)
        {
            Network.SendBuildingDamage(OwnerID, ID, strength.BuildingDamage, position, playerID);
        }
    }
}
