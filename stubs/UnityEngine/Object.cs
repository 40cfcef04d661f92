// Stand-in for the Unity engine (not Unity itself): objects, components and their life cycle,
// with only the members that the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661
    public class Object
    {
        private static int _nextInstanceID;
        internal readonly int instanceID = ++_nextInstanceID;
        internal bool destroyed;

        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        // As in Unity, a destroyed object compares equal to null and converts to false.
        public static bool operator ==(Object a, Object b)
        {
            return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object obj)
        {
            return !IsNull(obj);
        }

        private static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj.destroyed;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Clone(original, null, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Clone(original, position, rotation);
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            FrameLoop.Destroy(obj, t);
        }

        // A new GameObject with a new instance of each component, the built-in state and the
        // serialised fields copied; references into the original point into the clone.
        private static T Clone<T>(T original, Vector3? position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject clone = new GameObject(source.name, false) { layer = source.layer };
            var map = new Dictionary<Object, Object> { [source] = clone, [source.transform] = clone.transform };
            foreach (Component component in source.components)
            {
                if (!(component is Transform))
                {
                    map[component] = clone.Add((Component)Activator.CreateInstance(component.GetType(), true), false);
                }
            }
            foreach (var pair in map)
            {
                if (pair.Key is Component component)
                {
                    component.CopyTo((Component)pair.Value);
                    CopySerializedFields(component, pair.Value, map);
                }
            }
            if (position.HasValue)
            {
                clone.transform.position = position.Value;
                clone.transform.rotation = rotation;
            }
            clone.SetActive(true);
            return (T)map[original];
        }

        private static void CopySerializedFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type.Assembly != typeof(Object).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                    {
                        object value = field.GetValue(from);
                        if (value is Object reference && map.TryGetValue(reference, out Object mapped))
                        {
                            value = mapped;
                        }
                        field.SetValue(to, value);
                    }
                }
            }
        }
    }
#pragma warning restore CS0660, CS0661

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _active;

        public int layer { get; set; }
        public Transform transform { get; }
        public bool activeSelf => _active;

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool active)
        {
            this.name = name;
            _active = active;
            transform = Add(new Transform(), false);
        }

        internal T Add<T>(T component, bool reset) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            FrameLoop.Register(component);
            if (reset)
            {
                FrameLoop.Send(component, "Reset");
            }
            if (_active)
            {
                FrameLoop.Awake(component);
            }
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return Add((T)Activator.CreateInstance(typeof(T), true), true);
        }

        public void SetActive(bool value)
        {
            _active = value;
            if (value)
            {
                foreach (Component component in components.ToArray())
                {
                    FrameLoop.Awake(component);
                }
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public bool TryGetComponent<T>(out T component)
        {
            return gameObject.TryGetComponent(out component);
        }

        // The built-in state that Instantiate copies.
        internal virtual void CopyTo(Component clone)
        {
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;

        internal override void CopyTo(Component clone)
        {
            ((Behaviour)clone).enabled = enabled;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return FrameLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.stopped = true;
            }
        }
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Quaternion localRotation { get => rotation; set => rotation = value; }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value.x, value.y, value.z); }
        public Vector3 localEulerAngles { get => eulerAngles; set => eulerAngles = value; }
        public Vector3 up => rotation * Vector3.up;

        internal override void CopyTo(Component clone)
        {
            var transform = (Transform)clone;
            transform.position = position;
            transform.rotation = rotation;
            transform.localScale = localScale;
        }
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61,
    }
}
