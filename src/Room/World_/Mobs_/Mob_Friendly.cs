/*
 * A passive mob that wanders and grazes until hit, then flees from its attacker before settling
 * back into wandering. Each state switch stores the new coroutine in CurrentStarte, so OnHit can
 * stop whichever state is running.
 */
using System.Collections;
using UnityEngine;

namespace Room.World_.Mobs_
{
    public class Mob_Friendly : Mob
    {
        [SerializeField] private float _eatTime = 1f;
        public float EatTime => _eatTime;
        protected override void OnInitialized()
        {
            CurrentStarte = StartCoroutine(RestState());
        }
        protected IEnumerator RestState()
        {
            _speed = WalkSpeed;
            yield return new WaitForSeconds(Random.Range(0.1f, 0.2f));
            while (true)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Each wander target lies up to 6 units away on each axis and is held for 5 to
                    // 10 seconds. Four of these come before each eating pause.
                    TargetPostion = Transform.position + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0) * 6f;
                    yield return new WaitForSeconds(Random.Range(5f, 10f));
                }
                TargetPostion = Transform.position;
                SetEatAnimation();
                yield return new WaitForSeconds(EatTime);
            }
        }
        protected IEnumerator GetawayState()
        {
            _speed = RunSpeed;
            // Flight lasts until the attacker is gone, inactive or more than 30 units away. It is
            // capped at 500 ticks of 0.1 s, about 50 s.
            for (int i = 0; TargetEnemy?.Transform && TargetEnemy.Transform.gameObject.activeSelf && i < 500; i++)
            {
                if (Vector2.Distance(TargetEnemy.Transform.position, Transform.position) > 30)
                {
                    break;
                }

                TargetPostion = Transform.position + (Transform.position - TargetEnemy.Transform.position).normalized * 5f;
                yield return new WaitForSeconds(0.1f);
            }
            TargetPostion = Transform.position;
            yield return new WaitForSeconds(2f);
            CurrentStarte = StartCoroutine(RestState());
        }
        public override void OnHit(IHealth Damager)
        {
            base.OnHit(Damager);
            StopCoroutine(CurrentStarte);
            CurrentStarte = StartCoroutine(GetawayState());
        }
    }
}
