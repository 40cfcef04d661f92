/*
 * Stores per-skin stats editable in the inspector, each exposed through a settable property.
 */
using System;
using UnityEngine;

[Serializable]
public class SkinData
{
    /// <summary>
    /// Defaults are speed 3 and health 100.
    /// </summary>
    [SerializeField]
    private float _speed = 3;
    public float Speed { get => _speed; set => _speed = value; }

    [SerializeField]
    private int _health = 100;
    public int Health { get => _health; set => _health = value; }

    /// <summary>
    /// Knock-back and the damage scales below all default to 1.
    /// </summary>
    [SerializeField]
    private float _knockBackScale = 1;
    public float KnockBackScale { get => _knockBackScale; set => _knockBackScale = value; }

    [SerializeField]
    private float _shortDistanceDamageScale = 1;
    public float ShortDistanceDamageScale { get => _shortDistanceDamageScale; set => _shortDistanceDamageScale = value; }
    [SerializeField]
    private float _longDistanceDamageScale = 1;
    public float LongDistanceDamageScale { get => _longDistanceDamageScale; set => _longDistanceDamageScale = value; }

    [SerializeField]
    private float _environmentDamageScale = 1;
    public float EnvironmentDamageScale { get => _environmentDamageScale; set => _environmentDamageScale = value; }

    [SerializeField]
    private float _buildingDamageScale = 1;
    public float BuildingDamageScale { get => _buildingDamageScale; set => _buildingDamageScale = value; }

}
