/*
 * A destructible scenery object that places itself at a random free spot inside its spawn
 * rectangle and reports hits to Network. Init hides the object and hands setup to
 * CoroutineManager, since an inactive object cannot run its own coroutines. The coroutine picks a
 * scale and derives health from it. It retries positions until World reports no collision, then
 * shows the object and calls the optional callback.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Room.World_.Environment_
{
    public class Environment : MonoBehaviour, IHealth
    {
        /// <summary>
        /// Shared static counter: IDs start at 0 and rise by one with each Init call.
        /// </summary>
        public static int GenerateID => nextID++;
        static int nextID;

        public int ID { get; private set; }
        [SerializeField] Transform _transform;
        public Transform Transform => _transform;
        [SerializeField] CircleCollider2D _collider;
        public CircleCollider2D Collider => _collider;
        [Min(0), SerializeField] int _resourceID;
        public int ResourceID => _resourceID;

        [SerializeField] Loot[] _loot;
        public Loot[] Loot => _loot;
        [SerializeField] int _maxHealth = 100;
        [SerializeField] Vector2 _minMaxScale = new(0.9f, 1.1f);
        [SerializeField] Rect _spawnRect;
        public Rect SpawnRect => _spawnRect;
        public int MaxHealth => _maxHealth;
        public int Health { get; set; }

        public void Init(Action<Environment> onInitialized = null)
        {
            gameObject.SetActive(false);
            ID = GenerateID;
            CoroutineManager.StartCoroutine(InitializationCoroutine(onInitialized));
        }

        private IEnumerator InitializationCoroutine(Action<Environment> onInitialized)
        {
            yield return null;
            float scale = UnityEngine.Random.Range(_minMaxScale.x, _minMaxScale.y);
            Transform.localScale = new Vector3(scale, scale, 1);
            // Health scales with size, and a fractional result is truncated toward zero, so a
            // computed 104.7 becomes 104.
            Health = (int)(scale * MaxHealth);
            Vector2 pos;
            do
            {
                pos.x = UnityEngine.Random.Range(SpawnRect.x, SpawnRect.x + SpawnRect.width);
                pos.y = UnityEngine.Random.Range(SpawnRect.y, SpawnRect.y + SpawnRect.height);
                yield return null;
            } while (World.HasAnyCollision(pos, Collider.radius));

            Transform.position = pos;
            gameObject.SetActive(true);
            onInitialized?.Invoke(this);
        }
        void Reset()
        {
            _transform = transform;
            _collider = GetComponent<CircleCollider2D>();
        }
        /// <summary>
        /// Editor-only outline of SpawnRect, so the spawn area can be seen in the scene view.
        /// </summary>
        void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(new Vector3(SpawnRect.xMin, SpawnRect.yMin), new Vector3(SpawnRect.xMin, SpawnRect.yMax));
            Gizmos.DrawLine(new Vector3(SpawnRect.xMin, SpawnRect.yMax), new Vector3(SpawnRect.xMax, SpawnRect.yMax));
            Gizmos.DrawLine(new Vector3(SpawnRect.xMax, SpawnRect.yMax), new Vector3(SpawnRect.xMax, SpawnRect.yMin));
            Gizmos.DrawLine(new Vector3(SpawnRect.xMax, SpawnRect.yMin), new Vector3(SpawnRect.xMin, SpawnRect.yMin));
        }
        public void TakeDamage(Tool_Strength strength, Vector2 position, long playerID)
        {
            Network.SendEnvironmentDamage(ID, strength.EnvironmentDamage, position, playerID);
        }
    }
}
