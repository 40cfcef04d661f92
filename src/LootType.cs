/// <summary>
/// Byte-backed loot kinds numbered from zero in declaration order, so reordering changes stored
/// values.
/// </summary>
public enum LootType : byte
{
    WinterWood_x3,
    Stone_x2,
    Raspberry_x2,
    Gold_x1,
    ForestWood_x3,
    PalmWood_x3,
    TundraWood_x3,
    StreepWood_x3,
    CowMeat_x5,
    SheepMeat_x5,
}
