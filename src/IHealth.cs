/*
 * Contract for anything that can take damage: it exposes a Transform and accepts hits with
 * strength, position and player ID.
 */
using UnityEngine;

public interface IHealth
{
    Transform Transform { get; }
    void TakeDamage(Tool_Strength strength, Vector2 position, long playerID);
}
