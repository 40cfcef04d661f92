/*
 * Holds a tool's knock-back and damage values. Multiplying by CharacterAbilities yields a new
 * Tool_Strength whose entity damage includes the character's bonuses.
 */
using System;
using UnityEngine;
using WindCompany.Network;


[Serializable]
public class Tool_Strength
{
    [SerializeField]
    [Min(0)]
    private float _knockBackForce = 1;
    public float KnockBackForce => _knockBackForce;

    [SerializeField]
    [Min(0)]
    private int _environmentDamage = 10;
    public int EnvironmentDamage => _environmentDamage;

    [SerializeField]
    [Min(0)]
    private int _entityDamage = 10;
    public int EntityDamage => _entityDamage;

    [SerializeField]
    private bool _isLongDistance;
    public bool IsLongDistance => _isLongDistance;

    [SerializeField]
    [Min(0)]
    private int _buildingDamage = 10;
    public int BuildingDamage => _buildingDamage;

    /// <summary>
    /// Copies every field but changes only entity damage, using the short- or long-range bonus
    /// pair. For example, (10 + 3) * 1.5 = 19.5, which Mathf.RoundToInt rounds to 20.
    /// </summary>
    public static Tool_Strength operator *(Tool_Strength strength, CharacterAbilities abilities)
    {
        var newStrength = new Tool_Strength();
        newStrength._isLongDistance = strength.IsLongDistance;
        newStrength._knockBackForce = strength._knockBackForce;
        newStrength._buildingDamage = strength._buildingDamage;
        newStrength._environmentDamage = strength._environmentDamage;
        if (!newStrength.IsLongDistance)
            newStrength._entityDamage = Mathf.RoundToInt((strength._entityDamage + abilities.AdditionalDamageShortRange) * abilities.MultiplierDamageShortRange);
        else
            newStrength._entityDamage = Mathf.RoundToInt((strength._entityDamage + abilities.AdditionalDamageLongRange) * abilities.MultiplierDamageLongRange);

        return newStrength;
    }
}
