/*
 * Copies prefab arrays set in the inspector into static fields on Awake, so other code can reach
 * them without a reference to this component.
 */
using Room.World_;
using Room.World_.Building_;
using Room.World_.Bullets_;
using Room.World_.Environment_;
using Room.World_.Mobs_;
using UnityEngine;

public class NetworkResources : MonoBehaviour
{
    [SerializeField]
    private Environment[] _environment;
    public static Environment[] Environment;

    [SerializeField]
    private Building[] _buildings;
    public static Building[] Buildings;

    [SerializeField]
    private Mob[] _mobs;
    public static Mob[] Mobs;

    [SerializeField]
    private Statue[] _statues;
    public static Statue[] Statues;

    [SerializeField]
    private Bullet[] _bullets;
    public static Bullet[] Bullets;

    [SerializeField]
    private SkinData[] _skinDatas;
    public static SkinData[] SkinDatas;

    [SerializeField]
    private Character _character;
    public static Character Character;
    public void Awake()
    {
        // The static fields stay null until some instance's Awake runs. A later instance's Awake
        // replaces all of them.
        Environment = _environment;
        Buildings = _buildings;
        Mobs = _mobs;
        Character = _character;
        SkinDatas = _skinDatas;
        Statues = _statues;
        Bullets = _bullets;
    }
}
