/*
 * Hits every collider with IHealth inside a box placed in front of the owner and rotated with it,
 * skipping the owner itself.
 */
using UnityEngine;
using WindCompany.Network;
using Room;

public class Tool_ShortRange : Tool
{
    [SerializeField]
    Tool_Strength _strength;

    [SerializeField]
    private LayerMask _colliderMask = 567;
    public LayerMask ColliderMask => _colliderMask;
    public Tool_Strength Strength => _strength;

    [SerializeField]
    protected Vector2 _attackOffset = new Vector2(0,0.7f); //offset 은 높이를 의미합니다.
    public Vector2 AttackOffset => _attackOffset;
    [SerializeField]
    protected Vector2 _attackSize = new Vector2(2, 1);
    public Vector2 AttackSize => _attackSize;


    public override void OnAttack()
    {
        // Places the box the same way as the circle tool: offset.y along the facing (z + 90) and
        // offset.x along the right axis.
        var tempAngle = (OwnerTransform.localEulerAngles.z+90) * Mathf.Deg2Rad;
        var angle = OwnerTransform.localEulerAngles.z * Mathf.Deg2Rad;

        Vector2 AttackPos = new Vector2(OwnerTransform.position.x + Mathf.Cos(tempAngle) * _attackOffset.y + Mathf.Cos(angle) * _attackOffset.x,
               OwnerTransform.position.y + Mathf.Sin(tempAngle) * _attackOffset.y + Mathf.Sin(angle) * _attackOffset.x);

        // The box, 2 by 1 by default, is turned by the owner's z angle, so its width lies across
        // the facing.
        var hits = Physics2D.OverlapBoxAll(AttackPos, _attackSize, OwnerTransform.localEulerAngles.z, ColliderMask);
        int netObjID = -1;
        var owner = OwnerTransform.GetComponent<IHealth>();
        foreach (var hit in hits)
        {
            var health = hit.GetComponent<IHealth>();

            if (!object.Equals(owner, health))
                health.TakeDamage(_strength, OwnerTransform.position, netObjID);
        }
    }
}
