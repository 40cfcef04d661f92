/*
 * Declares the base for held tools: it exposes attack timing data and the owner's transform, and
 * each subclass defines what happens in OnAttack.
 */
using UnityEngine;

public abstract class Tool : MonoBehaviour
{
    [SerializeField]
    private Tool_AttackData _attackData;
    [SerializeField]
    private Transform _ownerTransform;

    public Tool_AttackData AttackData => _attackData;
    public Transform OwnerTransform => _ownerTransform;

    public abstract void OnAttack();
}

[System.Serializable]
public class Tool_AttackData
{
    [SerializeField]
    private float _attackTime = 0.3f;
    public float AttackTime => _attackTime;

    [SerializeField]
    private float[] _eventsTimes;
    public float[] EventsTimes => _eventsTimes;
}
