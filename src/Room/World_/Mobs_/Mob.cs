/*
 * Base behaviour for a roaming creature with health, spawn placement, steering, knockback and a
 * tool-driven attack loop. After placement, MoveCoroutine steers toward TargetPostion every frame,
 * and subclass states only set TargetPostion, _speed and IsAttack. Knockback and steering share
 * the rigidbody: while any knockback runs, steering updates Velocity but leaves the rigidbody
 * alone. Damage and animation changes are reported through Network.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Room.World_.Mobs_
{
    public class Mob : MonoBehaviour, IHealth
    {
        public static int GenerateID => nextID++;
        static int nextID;

        public int ID { get; private set; }
        [SerializeField] Transform _transform;
        [SerializeField] CircleCollider2D _collider;
        [SerializeField] Rigidbody2D _rigidbody;
        [SerializeField] int _resourceID;
        [SerializeField] Loot[] _loot;
        [SerializeField] int _maxHealth = 100;
        [SerializeField] Vector2 _minMaxScale = new(0.9f, 1.1f);
        protected float _speed = 2f;
        [SerializeField] protected float _walkSpeed = 1.4f;
        [SerializeField] protected float _runSpeed = 3f;
        [SerializeField] protected float _rotSpeed = 40f;
        [SerializeField] private float _respawnTime = 30f;
        [SerializeField] Rect _spawnRect = new(0f, 0f, 389.12f, 389.12f);
        public Transform Transform => _transform;
        public CircleCollider2D Collider => _collider;
        public Rigidbody2D Rigidbody => _rigidbody;
        public int ResourceID => _resourceID;
        public Loot[] Loot => _loot;
        /// <summary>
        /// Holds the running state coroutine, so a subclass can stop it before starting another.
        /// </summary>
        public Coroutine CurrentStarte;

        public int MaxHealth => _maxHealth;
        public int Health { get; set; }
        public Vector3 TargetPostion { get; protected set; }
        public IHealth TargetEnemy { get; protected set; }
        public float Speed => _speed;
        public float WalkSpeed => _walkSpeed;
        public float RunSpeed => _runSpeed;
        public float RotSpeed => _rotSpeed;
        [SerializeField] Tool _tool;
        public Tool Tool => _tool;
        public float RespawnTime => _respawnTime;
        public Rect SpawnRect => _spawnRect;
        protected bool isAttack;
        protected bool inAttackAnimation;
        /// <summary>
        /// Setting true starts the attack loop only if it is not already running. Any change of
        /// value sends animation state 1 for attacking or 0 for idle, while eating sends 2.
        /// </summary>
        public bool IsAttack
        {
            get => isAttack;
            set
            {
                if (value && !isAttack && !inAttackAnimation)
                {
                    StartCoroutine(AttackAnimation());
                }

                if (value != isAttack)
                {
                    Network.SendMobAnimation(ID, Convert.ToInt32(value));
                }

                isAttack = value;
            }
        }
        private int knockbackCount;
        public Vector3 Velocity { get; private set; }
        public Vector3 Knockback { get; private set; }
        /// <summary>
        /// Each call runs its own coroutine. knockbackCount and the summed Knockback let several
        /// pushes overlap and be undone one by one.
        /// </summary>
        public void AddKnockback(Vector2 pos, float force)
        {
            StartCoroutine(ApplyKnockback());
            IEnumerator ApplyKnockback()
            {
                Vector3 knockback = ((Vector2)Transform.position - pos).normalized * force;
                // The first active push clears leftovers in Knockback before adding its own
                // vector.
                if (knockbackCount.Equals(0))
                    Knockback = Vector3.zero;
                Knockback += knockback;
                knockbackCount++;
                Rigidbody.velocity = Knockback;
                yield return new WaitForSeconds(0.2f);
                var decay = knockback.normalized * 10f;
                // t rises by ten times the frame time, so the fade lasts about 0.1 s and removes
                // about 1 unit of speed. A push of force 5 drops to about 4, and that remainder is
                // subtracted below.
                for (float t = 0f; t < 1f; t += Time.deltaTime * 10f)
                {
                    yield return new WaitForEndOfFrame();
                    knockback -= decay * Time.deltaTime;
                    Knockback -= decay * Time.deltaTime;
                    Rigidbody.velocity = Knockback;
                }

                knockbackCount--;
                Knockback -= knockback;
                // Only the last push to finish hands the rigidbody back to the steering Velocity.
                Rigidbody.velocity = knockbackCount.Equals(0) ? Velocity : Knockback;
            }
        }
        /// <summary>
        /// Runs one full tool swing per cycle: it waits each event delay, calls OnAttack, then
        /// waits out the rest of AttackTime. With AttackTime 1 and events 0.3 and 0.2, hits land at
        /// 0.3 s and 0.5 s and the cycle ends at 1 s. Cycles repeat while isAttack holds, so
        /// clearing it lets the current swing finish.
        /// </summary>
        IEnumerator AttackAnimation()
        {
            inAttackAnimation = true;
            do
            {
                float animationTime = _tool.AttackData.AttackTime;
                for (int i = 0; i < _tool.AttackData.EventsTimes.Length; i++)
                {
                    yield return new WaitForSeconds(_tool.AttackData.EventsTimes[i]);
                    _tool.OnAttack();
                    animationTime -= _tool.AttackData.EventsTimes[i];
                }
                yield return new WaitForSeconds(animationTime);
            } while (isAttack);
            inAttackAnimation = false;
        }
        protected virtual IEnumerator MoveCoroutine()
        {
            TargetPostion = Transform.position;
            while (true)
            {
                if (Vector2.Distance(Transform.position, TargetPostion) > 0.1f)
                {
                    var dif = (Vector2)(TargetPostion - Transform.position);
                    // Atan2 measures the angle from the x axis, but the mob moves along local up,
                    // hence the minus 90: a target straight to the right gives -90 degrees.
                    // RotSpeed caps the turn in degrees per second.
                    Transform.localRotation = Quaternion.RotateTowards(Transform.localRotation, Quaternion.Euler(0, 0, Mathf.Atan2(dif.y, dif.x) * Mathf.Rad2Deg - 90), RotSpeed * Time.deltaTime);
                    Velocity = Transform.up * _speed;
                    if (knockbackCount.Equals(0))
                        Rigidbody.velocity = Velocity;
                }
                else
                {
                    Velocity = Vector3.zero;
                    if (knockbackCount.Equals(0))
                        Rigidbody.velocity = Velocity;
                }

                yield return new WaitForEndOfFrame();
            }
        }
        /// <summary>
        /// Hides the mob and runs setup on CoroutineManager, since an inactive object cannot start
        /// its own coroutines.
        /// </summary>
        public void Init(Action<Mob> onInitialized)
        {
            gameObject.SetActive(false);
            ID = GenerateID;
            CoroutineManager.StartCoroutine(InitializationCoroutine(onInitialized));
        }

        private IEnumerator InitializationCoroutine(Action<Mob> onInitialized)
        {
            yield return null;
            float scale = UnityEngine.Random.Range(_minMaxScale.x, _minMaxScale.y);
            Transform.localScale = new Vector3(scale, scale, 1);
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
            // MoveCoroutine runs up to its first yield here. It resets TargetPostion to the spawn
            // point before OnInitialized lets a subclass start its state.
            StartCoroutine(MoveCoroutine());
            OnInitialized();
            onInitialized?.Invoke(this);
        }
        protected virtual void OnInitialized() { }
        void Reset()
        {
            _transform = transform;
            _collider = GetComponent<CircleCollider2D>();
            _rigidbody = GetComponent<Rigidbody2D>();
        }

        public void SetEatAnimation()
        {
            Network.SendMobAnimation(ID, 2);
        }

        public virtual void TakeDamage(Tool_Strength strength, Vector2 position, long playerID)
        {
            Network.SendMobDamage(ID, strength.EntityDamage, position, strength.KnockBackForce, playerID);
        }
        /// <summary>
        /// Subclasses extend this to switch state; the base only records the damager as
        /// TargetEnemy.
        /// </summary>
        public virtual void OnHit(IHealth damager)
        {
            TargetEnemy = damager;
        }
        /// <summary>
        /// Requests a new mob from the same resource entry via Network.SpawnMob.
        /// </summary>
        public virtual void OnDead(IHealth damager)
        {
            Network.SpawnMob(NetworkResources.Mobs[ResourceID]);
        }
        void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(new Vector3(SpawnRect.xMin, SpawnRect.yMin), new Vector3(SpawnRect.xMin, SpawnRect.yMax));
            Gizmos.DrawLine(new Vector3(SpawnRect.xMin, SpawnRect.yMax), new Vector3(SpawnRect.xMax, SpawnRect.yMax));
            Gizmos.DrawLine(new Vector3(SpawnRect.xMax, SpawnRect.yMax), new Vector3(SpawnRect.xMax, SpawnRect.yMin));
            Gizmos.DrawLine(new Vector3(SpawnRect.xMax, SpawnRect.yMin), new Vector3(SpawnRect.xMin, SpawnRect.yMin));
        }
    }
}
