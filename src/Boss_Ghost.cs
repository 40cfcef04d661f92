/*
 * Declares a boss mob that adds nothing to the Mob base class.
 */
using Room;
using Room.World_.Mobs_;
using UnityEngine;

public class Boss_Ghost : Mob
{
}
