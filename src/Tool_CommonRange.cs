/*
 * Hits every collider with IHealth inside a circle placed in front of the owner, skipping the
 * owner itself.
 */
using UnityEngine;

public class Tool_CommonRange : Tool
{
    [SerializeField]
    Tool_Strength _strength;

    [SerializeField]
    private LayerMask _colliderMask = 567;
    public LayerMask ColliderMask => _colliderMask;
    public Tool_Strength Strength => _strength;

    [SerializeField]
    protected Vector2 _attackOffset = new Vector2(0, 0.7f); //offset 은 높이를 의미합니다.
    public Vector2 AttackOffset => _attackOffset;
    [SerializeField]
    protected float _attackRange = 6;
    public float AttackRange => _attackRange;

    public override void OnAttack()
    {
        // offset.y runs along the facing direction (z + 90) and offset.x along the right axis. At
        // rotation 0 with offset (0, 0.7), the circle centre sits 0.7 units above the owner.
        var tempAngle = (OwnerTransform.localEulerAngles.z + 90) * Mathf.Deg2Rad;
        var angle = OwnerTransform.localEulerAngles.z * Mathf.Deg2Rad;

        Vector2 AttackPos = new Vector2(OwnerTransform.position.x + Mathf.Cos(tempAngle) * _attackOffset.y + Mathf.Cos(angle) * _attackOffset.x,
               OwnerTransform.position.y + Mathf.Sin(tempAngle) * _attackOffset.y + Mathf.Sin(angle) * _attackOffset.x);

        var hits = Physics2D.OverlapCircleAll(AttackPos, AttackRange, ColliderMask);
        // Passes -1 as the network object ID for every hit.
        int netObjID = -1;
        var owner = OwnerTransform.GetComponent<IHealth>();
        for (int i = 0; i < hits.Length; i++)
        {
            var health = hits[i].GetComponent<IHealth>();
            // Skips the owner. The circle centre is passed as the damage source position.
            if (!object.Equals(owner, health))
                health.TakeDamage(_strength, AttackPos, netObjID);
        }
    }
}
