/*
 * Describes one loot drop as a type and an inclusive count range, written to a datagram as a type
 * byte and a freshly rolled count.
 */
using System;
using UnityEngine;
using WindCompany.Network;

[Serializable]
public class Loot : IWritable
{
    [SerializeField]
    private LootType _type;
    [SerializeField]
    [Min(0)]
    private Vector2Int _minMaxCount;

    public LootType Type => _type;
    /// <summary>
    /// Rolls a new value on every read. The + 1 makes the maximum reachable, so (2, 4) yields 2, 3
    /// or 4.
    /// </summary>
    public int Count => UnityEngine.Random.Range(_minMaxCount.x, _minMaxCount.y + 1);

    public Datagram WriteToDatagram(Datagram datagram)
    {
        return datagram
            .Write((byte)Type)
            .Write(Count);
    }
}
