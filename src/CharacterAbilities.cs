/*
 * Holds a character's stat modifiers as pairs of a flat int bonus and a float multiplier. It
 * writes them to and reads them from a Datagram and combines two sets with +. The write and both
 * reads walk the same twelve fields in the same order, int then float for each stat. Adding,
 * removing or reordering a field means changing all three and DataSize together.
 */
using System;
using WindCompany.Network;

[Serializable]
public class CharacterAbilities : IWritable, IReadable, ISafelyReadable
{
    public int AdditionalMovementSpeed;
    /// <summary>
    /// Every multiplier defaults to 1 and every bonus to 0. A new instance is therefore neutral
    /// under +, where multipliers are multiplied and bonuses added.
    /// </summary>
    public float MultiplierMovementSpeed = 1;
    public int AdditionalDamageShortRange;
    public float MultiplierDamageShortRange = 1;
    public int AdditionalDamageLongRange;
    public float MultiplierDamageLongRange = 1;
    public int AdditionalHealth;
    public float MultiplierHealth = 1;
    public int AdditionalRegeneration;
    public float MultiplierRegeneration = 1;
    public int AdditionalProtection;
    public float MultiplierProtection = 1;

    /// <summary>
    /// 6 * 4 + 6 * 4 = 48 bytes by sizeof, matching the six int and six float fields written.
    /// </summary>
    public static int DataSize => 6 * sizeof(int) + 6 * sizeof(float);

    public Datagram WriteToDatagram(Datagram datagram)
    {
        return datagram
            .Write(AdditionalMovementSpeed)
            .Write(MultiplierMovementSpeed)
            .Write(AdditionalDamageShortRange)
            .Write(MultiplierDamageShortRange)
            .Write(AdditionalDamageLongRange)
            .Write(MultiplierDamageLongRange)
            .Write(AdditionalHealth)
            .Write(MultiplierHealth)
            .Write(AdditionalRegeneration)
            .Write(MultiplierRegeneration)
            .Write(AdditionalProtection)
            .Write(MultiplierProtection);

    }
    /// <summary>
    /// Overwrites this instance's fields in place and returns the datagram so further reads can be
    /// chained.
    /// </summary>
    public Datagram ReadFromDatagram(Datagram datagram)
    {
        return datagram
            .Read(ref AdditionalMovementSpeed)
            .Read(ref MultiplierMovementSpeed)
            .Read(ref AdditionalDamageShortRange)
            .Read(ref MultiplierDamageShortRange)
            .Read(ref AdditionalDamageLongRange)
            .Read(ref MultiplierDamageLongRange)
            .Read(ref AdditionalHealth)
            .Read(ref MultiplierHealth)
            .Read(ref AdditionalRegeneration)
            .Read(ref MultiplierRegeneration)
            .Read(ref AdditionalProtection)
            .Read(ref MultiplierProtection);
    }
    /// <summary>
    /// Passes readMaxLength to every field read and returns false at the first read that fails.
    /// Fields read before the failure keep their new values, and later ones keep their old values.
    /// </summary>
    public bool ReadFromDatagram(Datagram datagram, ref int readMaxLength)
    {
        if (!datagram.Read(ref AdditionalMovementSpeed, ref readMaxLength)) return false;
        if (!datagram.Read(ref MultiplierMovementSpeed, ref readMaxLength)) return false;
        if (!datagram.Read(ref AdditionalDamageShortRange, ref readMaxLength)) return false;
        if (!datagram.Read(ref MultiplierDamageShortRange, ref readMaxLength)) return false;
        if (!datagram.Read(ref AdditionalDamageLongRange, ref readMaxLength)) return false;
        if (!datagram.Read(ref MultiplierDamageLongRange, ref readMaxLength)) return false;
        if (!datagram.Read(ref AdditionalHealth, ref readMaxLength)) return false;
        if (!datagram.Read(ref MultiplierHealth, ref readMaxLength)) return false;
        if (!datagram.Read(ref AdditionalRegeneration, ref readMaxLength)) return false;
        if (!datagram.Read(ref MultiplierRegeneration, ref readMaxLength)) return false;
        if (!datagram.Read(ref AdditionalProtection, ref readMaxLength)) return false;
        if (!datagram.Read(ref MultiplierProtection, ref readMaxLength)) return false;
        return true;
    }

    /// <summary>
    /// Returns a new object and leaves both operands unchanged. For example, bonus 2 with
    /// multiplier 1.5 plus bonus 3 with multiplier 2 gives bonus 5 with multiplier 3.
    /// </summary>
    public static CharacterAbilities operator +(CharacterAbilities a, CharacterAbilities b)
    {
        return new CharacterAbilities()
        {
            AdditionalMovementSpeed = a.AdditionalMovementSpeed + b.AdditionalMovementSpeed,
            MultiplierMovementSpeed = a.MultiplierMovementSpeed * b.MultiplierMovementSpeed,
            AdditionalDamageShortRange = a.AdditionalDamageShortRange + b.AdditionalDamageShortRange,
            MultiplierDamageShortRange = a.MultiplierDamageShortRange * b.MultiplierDamageShortRange,
            AdditionalDamageLongRange = a.AdditionalDamageLongRange + b.AdditionalDamageLongRange,
            MultiplierDamageLongRange = a.MultiplierDamageLongRange * b.MultiplierDamageLongRange,
            AdditionalHealth = a.AdditionalHealth + b.AdditionalHealth,
            MultiplierHealth = a.MultiplierHealth * b.MultiplierHealth,
            AdditionalRegeneration = a.AdditionalRegeneration + b.AdditionalRegeneration,
            MultiplierRegeneration = a.MultiplierRegeneration * b.MultiplierRegeneration,
            AdditionalProtection = a.AdditionalProtection + b.AdditionalProtection,
            MultiplierProtection = a.MultiplierProtection * b.MultiplierProtection,
        };
    }
}
