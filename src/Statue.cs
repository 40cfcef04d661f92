/*
 * Places a statue at a random collision-free point inside its spawn rect and tracks characters
 * inside its trigger. Whenever the closest tracked character changes, it sends the new target over
 * the network. Init must run first: it creates the players list that the triggers and Update use,
 * and hides the object until placement. After DestroyTime seconds the statue spawns a replacement
 * and removes itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Room;
using Room.World_;
using UnityEngine;

public abstract class Statue : MonoBehaviour
{
    private static int nextID;
    /// <summary>
    /// The ID counter is shared by all statues, so IDs run 0, 1, 2 across every subclass.
    /// </summary>
    public static int GenerateID => nextID++;

    public int ID { get; private set; }

    [SerializeField]
    private CircleCollider2D _collider;
    public CircleCollider2D Collider => _collider;

    [SerializeField]
    private int _resourceID;
    public int ResourceID => _resourceID;

    [SerializeField]
    private float _respawnTime = 30;
    public float RespawnTime => _respawnTime;

    [SerializeField]
    private float _destroyTime = 180;
    public float DestroyTime => _destroyTime;

    public Character Target { get; protected set; }

    [SerializeField]
    private Rect _spawnRect = new Rect(0, 0, 389.12f, 389.12f);
    public Rect SpawnRect => _spawnRect;


    protected LinkedList<Character> players;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Only objects carrying a Character are added. A character that enters twice appears twice
        // in the list.
        if (collision.gameObject.TryGetComponent(out Character character))
            players.AddLast(character);
    }
    private void OnTriggerExit2D(Collider2D collision)
    {
        // LinkedList.Remove drops the first matching entry and returns false when there is none.
        players.Remove(collision.gameObject.GetComponent<Character>());
    }

    public void Init(Action<Statue> onInitialized)
    {
        // Runs on the CoroutineManager object because this object is deactivated below, and an
        // inactive object cannot run its own coroutines. The lifetime timer starts before
        // placement.
        CoroutineManager.StartCoroutine(DestroyCoroutine());

        players = new LinkedList<Character>();

        gameObject.SetActive(false);

        ID = GenerateID;

        CoroutineManager.StartCoroutine(InitializationCoroutine(onInitialized));
    }

    private IEnumerator InitializationCoroutine(Action<Statue> onInitialized)
    {
        //대기
        yield return null;

        //컬리젼 없는 곳에서 생성
        Vector2 pos;
        // Tries one random point per frame for as long as a collider within this statue's radius
        // is found there.
        do
        {
            pos.x = UnityEngine.Random.Range(SpawnRect.x, SpawnRect.x + SpawnRect.width);
            pos.y = UnityEngine.Random.Range(SpawnRect.y, SpawnRect.y + SpawnRect.height);

            yield return null;
        }
        while (World.HasAnyCollision(pos, Collider.radius));

        transform.position = pos;

        // Activating the object enables the triggers and Update only after it has been moved into
        // place.
        gameObject.SetActive(true);

        // The subclass hook runs before the caller's callback.
        OnInitialized();
        onInitialized?.Invoke(this);
    }

    protected virtual void OnInitialized()
    {

    }

    private void Update()
    {
        var closetTarget = GetTheClosest();
        // The network message is sent only on change, with -1 when no character is in range.
        if (!object.Equals(Target, closetTarget))
        {
            Target = closetTarget;
            Room.Network.SendStatueChangeTarget(ID, Target?.Player.ID ?? -1);
        }
    }

    protected Character GetTheClosest()
    {
        Character result = null;

        // Compares squared distances, so no square root is needed. On a tie, the earlier list
        // entry wins.
        var minDistance = Mathf.Infinity;

        foreach (var item in players)
        {
            var distance = (item.transform.position - this.transform.position).sqrMagnitude;

            if (distance < minDistance)
            {
                result = item;
                minDistance = distance;
            }
        }

        return result;
    }

    private void Destroy()
    {
        // Spawns the replacement from the first statue prefab, then removes this statue from the
        // world and the network before destroying it.
        Room.Network.SpawnStatue(NetworkResources.Statues[0]);
        World.Statues.Remove(ID);
        Room.Network.SendDestroyStatue(ID);
        GameObject.Destroy(this.gameObject);
    }

    private IEnumerator DestroyCoroutine()
    {
        yield return new WaitForSeconds(DestroyTime);

        Destroy();
    }
}
