/*
 * Stand-in for the Unity engine (UnityEngine, UnityEngine.Events, UnityEngine.EventSystems and
 * UnityEngine.UI), with only the members that SkillSouls and the other stand-ins call: a plain
 * hierarchy of GameObjects and components, rect sizes from anchors, Awake on activation, and
 * coroutines that the host steps against its own clock. Nothing is rendered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public class Object
    {
        private static int nextInstanceId;
        private readonly int instanceId = ++nextInstanceId;
        private bool destroyed;

        public virtual string name { get; set; }
        /// <summary>False once this object, or for a component its GameObject, is destroyed.</summary>
        internal virtual bool Alive => !destroyed;

        public int GetInstanceID() => instanceId;

        // A destroyed object compares equal to null, as in the engine.
        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && obj.Alive;
        public static bool operator ==(Object a, Object b) => a ? b && ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object obj && this == obj;
        public override int GetHashCode() => instanceId;

        /// <summary>A destroyed GameObject leaves its parent and the scene, with its children.</summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            // Destruction takes effect at once here, while Unity delays it until the end of the
            // current frame.
            obj.destroyed = true;
            if (obj is not GameObject go) return;
            go.transform.SetParent(null, false);
            GameObject.all.Remove(go);
        }

        /// <summary>Every component of type T on a live, active GameObject; prefabs kept under an
        /// inactive root are not found.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            GameObject.all.Where(go => go.Alive && go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = Instantiate(original, null, false);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        /// <summary>Copies the hierarchy with new components of the same types, then their public
        /// fields; a reference to an object inside the copied hierarchy points at its copy.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace)
        {
            var map = new Dictionary<Object, Object>();
            var copy = GameObject.Copy(original, map);
            foreach (var pair in map.Where(p => p.Key is Component))
            {
                // Only public fields are copied here; Unity clones every serialized field,
                // including private ones marked for serialization.
                foreach (var field in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    var value = field.GetValue(pair.Key);
                    field.SetValue(pair.Value, value is Object obj && map.TryGetValue(obj, out var mapped) ? mapped : value);
                }
            }
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent, instantiateInWorldSpace);
            copy.Wake();
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> components = new();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            all.Add(this);
            transform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (var type in components.Where(t => t != typeof(RectTransform)))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        internal override bool Alive => base.Alive && (transform.parent is null || transform.parent.Alive);

        /// <summary>Activating runs Awake on every component in the now active hierarchy that has
        /// not had it yet.</summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            Wake();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = Attach((Component)Activator.CreateInstance(type));
            if (activeInHierarchy) component.Wake();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Hierarchy(includeInactive).SelectMany(go => go.components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t; t = t.parent)
            {
                if (t.gameObject.GetComponent<T>() is T found) return found;
            }
            return default;
        }

        internal void Wake()
        {
            foreach (var component in GetComponentsInChildren<Component>(false))
            {
                component.Wake();
            }
        }

        internal static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, original.transform is RectTransform ? [typeof(RectTransform)] : [])
            {
                activeSelf = original.activeSelf,
            };
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var component in original.components.Where(c => c is not Transform))
            {
                map[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType()));
            }
            foreach (var child in original.transform.children)
            {
                Copy(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        private IEnumerable<GameObject> Hierarchy(bool includeInactive) =>
            includeInactive || activeInHierarchy
                ? transform.children.SelectMany(c => c.gameObject.Hierarchy(includeInactive)).Prepend(this)
                : [];
    }

    public class Component : Object
    {
        private bool awake;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override bool Alive => base.Alive && gameObject.Alive;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);

        internal void Wake()
        {
            if (awake) return;
            awake = true;
            // Only Awake is called here; Unity also calls OnEnable and, later, Start.
            GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>Finds a child by name, or a descendant by a path such as "Frame/Button".</summary>
        public Transform Find(string path) => path.Split('/').Aggregate(this, (t, part) => t?.children.FirstOrDefault(c => c.name == part));

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            // worldPositionStays is ignored here and position is left as it was; Unity uses the
            // flag to decide whether the world placement or the local placement is kept.
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }

        public void SetSiblingIndex(int index)
        {
            parent.children.Remove(this);
            parent.children.Insert(index, this);
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin = new(0.5f, 0.5f);
        public Vector2 anchorMax = new(0.5f, 0.5f);
        public Vector2 pivot = new(0.5f, 0.5f);
        public Vector2 sizeDelta = new(100f, 100f);
        public Vector2 anchoredPosition;
        public Vector2 offsetMin;
        public Vector2 offsetMax;

        /// <summary>The parent's size times the anchors' spread, plus sizeDelta.</summary>
        public Rect rect => new(ParentRect.width * (anchorMax.x - anchorMin.x) + sizeDelta.x,
            ParentRect.height * (anchorMax.y - anchorMin.y) + sizeDelta.y);

        private Rect ParentRect => parent is RectTransform p ? p.rect : default;

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Vertical) sizeDelta.y = size - ParentRect.height * (anchorMax.y - anchorMin.y);
            else sizeDelta.x = size - ParentRect.width * (anchorMax.x - anchorMin.x);
        }
    }

    public class MonoBehaviour : Component
    {
        private static readonly List<(MonoBehaviour owner, IEnumerator routine, float resumeAt)> routines = new();
        private static float clock;

        /// <summary>Runs the routine up to its first yield; StepCoroutines resumes it later.</summary>
        public void StartCoroutine(IEnumerator routine) => Resume(this, routine);

        /// <summary>The host's frame: advances the clock and resumes every routine whose wait has
        /// passed. A routine whose owner is destroyed stops.</summary>
        public static void StepCoroutines(float deltaTime)
        {
            clock += deltaTime;
            var due = routines.FindAll(r => r.resumeAt <= clock);
            routines.RemoveAll(r => r.resumeAt <= clock);
            foreach (var (owner, routine, _) in due)
            {
                Resume(owner, routine);
            }
        }

        private static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            // A routine stops here only when its owner is destroyed; Unity also stops it when the
            // owner's GameObject is deactivated.
            if (owner && routine.MoveNext())
            {
                routines.Add((owner, routine, clock + (routine.Current is WaitForSeconds wait ? wait.seconds : 0f)));
            }
        }
    }

    public class WaitForSeconds
    {
        public readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) => (this.x, this.y) = (x, y);

        public static Vector2 zero => new(0f, 0f);
        public static Vector2 one => new(1f, 1f);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public static float Distance(Vector3 a, Vector3 b) =>
            (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity => new() { w = 1f };
    }

    public struct Rect
    {
        public float width, height;

        public Rect(float width, float height) => (this.width, this.height) = (width, height);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

        public static Color white => new(1f, 1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);
        public static float Clamp01(float value) => Math.Min(Math.Max(value, 0f), 1f);
    }

    public static class Random
    {
        private static readonly System.Random source = new();

        public static int Range(int minInclusive, int maxExclusive) => source.Next(minInclusive, maxExclusive);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (var call in listeners.ToList()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic
    {
    }

    public class Button : MonoBehaviour, IPointerClickHandler
    {
        public bool interactable = true;
        public Graphic targetGraphic;

        /// <summary>A property, so a copied button starts with no listeners.</summary>
        public UnityEvent onClick { get; set; } = new();

        /// <summary>A pointer click fires onClick only while the button is interactable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // Unity also ignores clicks from buttons other than the left one, and clicks on a
            // button whose GameObject is inactive.
            if (interactable) onClick.Invoke();
        }
    }

    public class ScrollRect : MonoBehaviour
    {
    }

    public class Scrollbar : MonoBehaviour
    {
        public float size;
    }
}
