// Stand-in for the Unity engine (not Unity itself): as much 2D physics as the scripts use. Circles
// only; bodies move by their velocity and pass through each other, and overlaps send the
// collision and trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        internal readonly HashSet<Collider2D> ignored = new HashSet<Collider2D>();
        public bool isTrigger { get; set; }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override void CopyTo(Component clone)
        {
            base.CopyTo(clone);
            var collider = (CircleCollider2D)clone;
            collider.radius = radius;
            collider.isTrigger = isTrigger;
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
    }

    public class Collision2D
    {
        public GameObject gameObject { get; internal set; }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int value)
        {
            return new LayerMask { value = value };
        }
    }

    public static class Physics2D
    {
        private static readonly List<CircleCollider2D> _colliders = new List<CircleCollider2D>();
        private static readonly List<Rigidbody2D> _bodies = new List<Rigidbody2D>();
        private static readonly int[] _ignoredLayers = new int[32];
        private static HashSet<(CircleCollider2D, CircleCollider2D)> _contacts = new HashSet<(CircleCollider2D, CircleCollider2D)>();

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore)
            {
                collider1.ignored.Add(collider2);
                collider2.ignored.Add(collider1);
            }
            else
            {
                collider1.ignored.Remove(collider2);
                collider2.ignored.Remove(collider1);
            }
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                _ignoredLayers[layer1] |= 1 << layer2;
                _ignoredLayers[layer2] |= 1 << layer1;
            }
            else
            {
                _ignoredLayers[layer1] &= ~(1 << layer2);
                _ignoredLayers[layer2] &= ~(1 << layer1);
            }
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1)
        {
            return Query(layerMask, collider => Vector2.Distance(Center(collider), point) <= radius + collider.radius);
        }

        // The box is turned by angle degrees about its centre.
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = -1)
        {
            return Query(layerMask, collider =>
            {
                Vector2 local = Quaternion.Euler(0, 0, -angle) * (Vector3)(Center(collider) - point);
                var nearest = new Vector2(Math.Clamp(local.x, -size.x / 2, size.x / 2), Math.Clamp(local.y, -size.y / 2, size.y / 2));
                return Vector2.Distance(local, nearest) <= collider.radius;
            });
        }

        private static Collider2D[] Query(int layerMask, Func<CircleCollider2D, bool> touches)
        {
            return _colliders.Where(collider => IsLive(collider) && (layerMask & 1 << collider.gameObject.layer) != 0 && touches(collider)).ToArray<Collider2D>();
        }

        private static bool IsLive(Collider2D collider)
        {
            return !collider.destroyed && collider.enabled && collider.gameObject.activeSelf;
        }

        private static Vector2 Center(Component component)
        {
            return component.transform.position;
        }

        internal static void Register(Component component)
        {
            if (component is CircleCollider2D collider)
            {
                _colliders.Add(collider);
            }
            else if (component is Rigidbody2D body)
            {
                _bodies.Add(body);
            }
        }

        // Moves the bodies, then sends the enter messages of new overlaps and the trigger exits of
        // ended ones (a side that was deactivated, disabled or destroyed counts as ended).
        internal static void Simulate(float deltaTime)
        {
            _bodies.RemoveAll(body => body.destroyed);
            foreach (CircleCollider2D collider in _colliders.Where(collider => collider.destroyed))
            {
                collider.ignored.ToList().ForEach(other => other.ignored.Remove(collider));
            }
            _colliders.RemoveAll(collider => collider.destroyed);
            foreach (Rigidbody2D body in _bodies)
            {
                if (body.gameObject.activeSelf)
                {
                    body.transform.position += (Vector3)(body.velocity * deltaTime);
                }
            }

            CircleCollider2D[] live = _colliders.Where(IsLive).OrderBy(collider => Center(collider).x - collider.radius).ToArray();
            var contacts = new HashSet<(CircleCollider2D, CircleCollider2D)>();
            for (int i = 0; i < live.Length; i++)
            {
                CircleCollider2D a = live[i];
                float right = Center(a).x + a.radius;
                for (int j = i + 1; j < live.Length && Center(live[j]).x - live[j].radius <= right; j++)
                {
                    CircleCollider2D b = live[j];
                    if (Vector2.Distance(Center(a), Center(b)) < a.radius + b.radius
                        && (a.GetComponent<Rigidbody2D>() != null || b.GetComponent<Rigidbody2D>() != null)
                        && !a.ignored.Contains(b)
                        && (_ignoredLayers[a.gameObject.layer] & 1 << b.gameObject.layer) == 0)
                    {
                        contacts.Add(a.instanceID < b.instanceID ? (a, b) : (b, a));
                    }
                }
            }

            foreach (var (a, b) in contacts)
            {
                if (!_contacts.Contains((a, b)))
                {
                    bool trigger = a.isTrigger || b.isTrigger;
                    SendToAll(a, trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D", trigger ? b : new Collision2D { gameObject = b.gameObject });
                    SendToAll(b, trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D", trigger ? a : new Collision2D { gameObject = a.gameObject });
                }
            }
            foreach (var (a, b) in _contacts)
            {
                if (!contacts.Contains((a, b)) && (a.isTrigger || b.isTrigger))
                {
                    SendToAll(a, "OnTriggerExit2D", b);
                    SendToAll(b, "OnTriggerExit2D", a);
                }
            }
            _contacts = contacts;
        }

        private static void SendToAll(Component target, string message, object argument)
        {
            if (target.destroyed)
            {
                return;
            }
            foreach (Component component in target.gameObject.components.ToArray())
            {
                if (component is MonoBehaviour)
                {
                    FrameLoop.Send(component, message, argument);
                }
            }
        }
    }
}
