/// <summary>
/// Byte-backed object categories numbered in declaration order, with Player as zero and Environment
/// as three.
/// </summary>
public enum ObjectType : byte
{
    Player,
    Mob,
    Building,
    Environment,
}
