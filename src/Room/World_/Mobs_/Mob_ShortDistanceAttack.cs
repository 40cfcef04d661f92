/*
 * An aggressive mob that wanders, scans a box around itself for targets, and chases and attacks
 * what it finds. Being hit switches it to attacking the damager.
 */
using System.Collections;
using UnityEngine;

namespace Room.World_.Mobs_
{
    public class Mob_ShortDistanceAttack : Mob
    {
        /// <summary>
        /// The default mask covers layers 0, 1, 2, 4, 5 and 9.
        /// </summary>
        [Header("View"), SerializeField] LayerMask _colliderMask = 1 << 9 | 1 << 5 | 1 << 4 | 1 << 2 | 1 << 1 | 1 << 0;
        [SerializeField] Vector2 _viewRectSize = new(16, 9);
        public LayerMask ColliderMask => _colliderMask;
        public Vector2 ViewRectSize => _viewRectSize;
        protected override void OnInitialized()
        {
            CurrentStarte = StartCoroutine(RestState());
        }
        protected IEnumerator RestState()
        {
            yield return new WaitForSeconds(Random.Range(0.1f, 0.2f));
            while (true)
            {
                TargetPostion = Transform.position + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0) * 6f;
                // Random.Range on ints excludes the upper bound, so 5 to 7 scans run 0.2 s apart
                // before the mob pauses.
                for (int r = Random.Range(5, 8), i = 0; i < r; i++)
                {
                    var colls = Physics2D.OverlapBoxAll(Transform.position, _viewRectSize, 0, _colliderMask);
                    if (colls.Length != 0)
                    {
                        // A random hit collider becomes the target. If that collider has no
                        // IHealth, TargetEnemy is null and AttackState ends at once.
                        TargetEnemy = colls[Random.Range(0, colls.Length)].GetComponent<IHealth>();
                        CurrentStarte = StartCoroutine(AttackState());
                        yield break;
                    }

                    yield return new WaitForSeconds(0.2f);
                }

                TargetPostion = Transform.position;
                yield return new WaitForSeconds(2f);
            }
        }
        protected IEnumerator AttackState()
        {
            _speed = RunSpeed;
            // Chases for up to 500 ticks of 0.1 s while the target exists, is active and stays
            // within 30 units.
            for (int i = 0; TargetEnemy?.Transform && TargetEnemy.Transform.gameObject.activeSelf && i < 500; i++)
            {
                var dist = Vector2.Distance(TargetEnemy.Transform.position, Transform.position);
                if (dist > 30)
                {
                    break;
                }

                // Attacking is toggled every tick by distance, so IsAttack only sends a message
                // when the mob crosses the 2-unit line.
                IsAttack = dist < 2;
                TargetPostion = TargetEnemy.Transform.position;
                yield return new WaitForSeconds(0.1f);
            }

            IsAttack = false;
            TargetPostion = Transform.position;
            _speed = _walkSpeed;
            yield return new WaitForSeconds(2f);
            CurrentStarte = StartCoroutine(RestState());
        }
        public override void OnHit(IHealth Damager)
        {
            base.OnHit(Damager);
            StopCoroutine(CurrentStarte);
            CurrentStarte = StartCoroutine(AttackState());
        }
    }
}
