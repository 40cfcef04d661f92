/*
 * Runs a golem boss as two coroutines that hand control to each other. The rest state wanders in
 * short random walks and scans a box around the golem for targets. The attack state chases the
 * chosen target and alternates a close stop-and-strike with a ranged bullet shot, then waits and
 * restarts the rest state. Both states steer the golem through shared Mob members: _speed,
 * _rotSpeed, TargetPostion, TargetEnemy and IsAttack.
 */
using Room;
using Room.World_;
using Room.World_.Mobs_;
using System.Collections;
using UnityEngine;

public class Boss_Golem : Mob
{
    [Header("View")]
    [SerializeField]
    private LayerMask _colliderMask = 567;
    public LayerMask ColliderMask => _colliderMask;
    [SerializeField]
    private Vector2 _viewRectSize = new Vector2(16, 9);
    public Vector2 ViewRectSize => _viewRectSize; 
    [SerializeField]
    private int _healValue = 100;
    public int HealValue => _healValue;

    protected override void OnInitialized()
    {
       // The golem begins in the rest state once the Mob base finishes initializing.
       CurrentStarte = StartCoroutine(RestState());
    }

    protected IEnumerator RestState()
    {
        _speed = WalkSpeed;

        yield return new WaitForSeconds(Random.Range(0.1f, 0.2f));

        for (; ; )
        {
            //걷기
            TargetPostion = Transform.position + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0) * 6;

            // The integer Range excludes its maximum, so rept is 5, 6 or 7. At 0.2 s per scan, one
            // walk is scanned for 1.0 to 1.4 s.
            int rept = Random.Range(5, 8);
            for (int i = 0; i < rept; i++)
            {
                //타점 검색
                Collider2D[] colliders = Physics2D.OverlapBoxAll(Transform.position, _viewRectSize, 0, _colliderMask);

                if (colliders.Length != 0)
                {
                    // Picks one of the overlapping colliders at random rather than the nearest.
                    TargetEnemy = colliders[(Random.Range(0, colliders.Length))].GetComponent<IHealth>();
                    StartCoroutine(AttackState());
                    // Ends the rest state so that only the attack state goes on driving the golem.
                    yield break;
                }

                yield return new WaitForSeconds(0.2f);
            }

            //멈추기
            TargetPostion = Transform.position;
            // Stands still for 2 s before the next walk target is rolled.
            yield return new WaitForSeconds(2);
        }
    }

    protected IEnumerator AttackState()
    {
        // Both timers start at 0, so the first tick may attack at once.
        float lastAtackTime = 0;
        float waitForAttackTime = 0;
        // Starts at the origin, so the first stuck test compares against the origin rather than a
        // real previous position.
        Vector3 lastPostion = Vector3.zero;
        _speed = RunSpeed;

        int i = 0;

        // Chasing stops when the target is gone or inactive, or after 500 ticks. Each tick waits
        // at least 0.1 s, so the cap is never under 50 s.
        while (TargetEnemy?.Transform && TargetEnemy.Transform.gameObject.activeSelf && i < 500)
        {
            Vector3 targetPosition = TargetEnemy.Transform.position;
            float distance = Vector2.Distance(targetPosition, Transform.position);

            // Gives up on a target more than 30 units away.
            if (distance > 30)
                break;

            if (lastAtackTime + waitForAttackTime <= Time.time)
            {
                // Strikes when closer than 5 units, or when the golem moved less than RunSpeed *
                // 0.05 since the last 0.1 s tick. For example, with RunSpeed 10 that means under
                // 0.5 units, which the code treats as blocked.
                if (distance < 5 || (lastPostion - Transform.position).magnitude < RunSpeed * 0.05f) //멈춤
                {
                    // Movement and turning are frozen during the strike. The rotation speed is
                    // saved so it can be restored afterwards.
                    _speed = 0;
                    var normalRotSpeed = _rotSpeed;
                    _rotSpeed = 0;

                    IsAttack = true;
                    // IsAttack stays true for 1.26 s, then a 0.14 s pause follows, so a strike
                    // takes 1.4 s.
                    yield return new WaitForSeconds(1.26f);
                    IsAttack = false;

                    yield return new WaitForSeconds(0.14f);

                    if (TargetEnemy?.Transform)
                        targetPosition = TargetEnemy.Transform.position;

                    _rotSpeed = normalRotSpeed;
                    _speed = RunSpeed;
                    lastAtackTime = Time.time;
                    // After any attack, the next one waits a random 2 to 5 s, measured from its
                    // end.
                    waitForAttackTime = Random.Range(2f, 5f);
                }
                else //화염 방사
                {
                    // LookRotation with Vector3.forward makes the golem's local up axis point at
                    // the target in the 2D plane.
                    var rotToTarget = Quaternion.LookRotation(Vector3.forward, targetPosition - Transform.position); //타겟으로 회전할 회전값

                    // The ranged shot is used only between 10 and 20 units. At 5 to 10 or 20 to 30
                    // units the golem just chases.
                    if (distance > 10 && distance < 20)
                    {
                        var nextRot = Quaternion.RotateTowards(Transform.rotation, rotToTarget, 10); //다음 회전값

                        // RotateTowards with a 10 degree step lands exactly on the target rotation
                        // only when the golem already faces within 10 degrees of it. Only then
                        // does it fire.
                        if (Mathf.Approximately(nextRot.eulerAngles.z, rotToTarget.eulerAngles.z))
                        {
                            _speed = 0;
                            var normalRotSpeed = _rotSpeed;
                            _rotSpeed = 0;

                            // Sends message 0 for this mob over the network, then waits 2.06 s
                            // before releasing the bullet.
                            Room.Network.SendMobRPC(ID, 0);
                            yield return new WaitForSeconds(2.06f);

                            // The muzzle sits 4.2 units along the facing direction (z + 90) and
                            // 0.9 units along the local right axis.
                            var fireAngle = (Transform.localEulerAngles.z + 90) * Mathf.Deg2Rad;
                            var tempAngle = Transform.localEulerAngles.z * Mathf.Deg2Rad;
                            var firePosition = new Vector2(Transform.position.x + Mathf.Cos(fireAngle) * 4.2f + Mathf.Cos(tempAngle) * 0.9f,
                                    Transform.position.y + Mathf.Sin(fireAngle) * 4.2f + Mathf.Sin(tempAngle) * 0.9f);

                            if (TargetEnemy?.Transform)
                                targetPosition = TargetEnemy.Transform.position;

                            // Re-aims from the muzzle point at the target's latest position.
                            rotToTarget = Quaternion.LookRotation(Vector3.forward, targetPosition - (Vector3)firePosition); //타겟으로 회전할 회전값
                            // Clamps the bullet direction to at most 30 degrees away from the
                            // golem's own rotation.
                            var fireRot = Quaternion.RotateTowards(Transform.rotation, rotToTarget, 30); //다음 회전값

                            // Spawns bullet 4 at the muzzle and marks this mob as its owner.
                            World.GenerateBullet(4, firePosition.x,firePosition.y, fireRot.eulerAngles.z, ID, ObjectType.Mob);

                            yield return new WaitForSeconds(0.06f);

                            if (TargetEnemy?.Transform)
                                targetPosition = TargetEnemy.Transform.position;

                            _rotSpeed = normalRotSpeed;
                            _speed = RunSpeed;
                            lastAtackTime = Time.time;
                            waitForAttackTime = Random.Range(2f, 5f);
                        }
                    }
                }
            }

            // Records the position for the next tick's stuck test.
            lastPostion = Transform.position;
            // Steers toward the target's latest known position every tick.
            TargetPostion = targetPosition;
            yield return new WaitForSeconds(0.1f);
            i++;
        }

        // Clears IsAttack in case the loop ended during a strike.
        IsAttack = false;
        //멈추기
        TargetPostion = Transform.position;
        yield return new WaitForSeconds(2);

        // Returns to wandering after standing for 2 s.
        StartCoroutine(RestState());
    }
}
