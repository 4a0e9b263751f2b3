// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Transform,
// MonoBehaviour, ScriptableObject). Not the real engine: a plain model of objects, components and their
// messages (Awake, Start, FixedUpdate) that StandIn.Engine steps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Models Unity objects as plain C# objects. A GameObject owns a list of components and a
    /// Transform tree. StandIn.Engine keeps the live objects, gives each new component Start and
    /// then every enabled one FixedUpdate on each fixed step, and holds back Destroy calls made
    /// during a step until the step ends. It clones hierarchies by reflection, pointing references
    /// at their copies. Prefab objects are not registered and get no messages until they are cloned
    /// live.
    /// </summary>
    public class Object
    {
        internal string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => (T)StandIn.Engine.Clone(original, null, null);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            (GameObject)StandIn.Engine.Clone(original, position, rotation);

        /// <summary>Removed at the end of the running step, or at once outside a step.</summary>
        public static void Destroy(Object o) => StandIn.Engine.Destroy(o, false);

        public static void DestroyImmediate(Object o) => StandIn.Engine.Destroy(o, true);

        /// <summary>Kept when the host clears the world.</summary>
        public static void DontDestroyOnLoad(Object o)
        {
            // A component passed here is ignored, while Unity marks that component's GameObject to
            // be kept.
            if (o is GameObject go) go.persistent = true;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No messages are sent here, while Unity's CreateInstance also runs Awake and OnEnable on
        /// the new object.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool live;
        internal bool persistent;
        public bool activeSelf { get; private set; } = true;
        public readonly Transform transform;

        /// <summary>A new object made by code is live: it runs its components' messages.</summary>
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool live)
        {
            objectName = name;
            transform = new Transform();
            Attach(transform);
            if (live) StandIn.Engine.Register(this);
        }

        /// <summary>A prefab: an object that is not in the world and runs no messages.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name, false);

        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes; Unity's SetActive also sends OnEnable or OnDisable to the
        /// components.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            // Awake is sent even when the object is inactive, while Unity holds Awake back until
            // the object becomes active; OnEnable is never sent.
            if (live) StandIn.Engine.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>
        /// Unity's GetComponentsInChildren skips inactive objects by default; this stub gathers
        /// from every child, active or not.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>(components.OfType<T>());
            foreach (Transform child in transform.children) found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        internal bool started;

        public override string name { get => gameObject ? gameObject.name : objectName; set { if (gameObject) gameObject.name = value; } }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Vector3 position
        {
            get => parentTransform ? parentTransform.TransformPoint(localPosition) : localPosition;
            set => localPosition = parentTransform ? parentTransform.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parentTransform ? parentTransform.rotation * localRotation : localRotation;
            set => localRotation = parentTransform ? Quaternion.Inverse(parentTransform.rotation) * value : value;
        }

        public Vector3 lossyScale => parentTransform ? Vector3.Scale(parentTransform.lossyScale, localScale) : localScale;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 scale = lossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            if (parentTransform) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent) newParent.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        /// <summary>A child by name, or a path of names separated by '/'.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (!current) return null;
            }
            return current;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is ignored: AddComponent here adds no required components, while Unity adds
        /// them.
        /// </summary>
        public RequireComponent(Type type) { }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed and read-only, unlike Unity, where it is a settable project value.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static float fixedTime { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>
        /// Unity's default gravity is (0, -9.81, 0); this stub starts from another value.
        /// </summary>
        public static Vector3 gravity = new Vector3(0f, -30f, 0f);
    }

    public static class Debug
    {
        /// <summary>
        /// Unity prints the message to its console; here it only goes into EventLog.
        /// </summary>
        public static void LogError(object message) => StandIn.EventLog.Write("error " + message);
    }
}

namespace StandIn
{
    using UnityEngine;
    using Object = UnityEngine.Object;

    /// <summary>
    /// The stand-in's frame loop: the live objects, the fixed step that sends their messages, and the
    /// copying of hierarchies that Instantiate and prefab cloning do.
    /// </summary>
    public static class Engine
    {
        private static readonly List<GameObject> liveObjects = new List<GameObject>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static bool stepping;

        /// <summary>Runs after every component's FixedUpdate in a step (the game latches its input here).</summary>
        public static event Action afterStep;

        public static IEnumerable<GameObject> LiveObjects => liveObjects.Where(o => o);

        internal static void Register(GameObject gameObject)
        {
            gameObject.live = true;
            liveObjects.Add(gameObject);
        }

        internal static void Send(Component component, string message)
        {
            var key = (component.GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = component.GetType(); method == null && t != null && t != typeof(Component); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            if (method == null) return;
            try { method.Invoke(component, null); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        /// <summary>One fixed step: Start on every new component, then FixedUpdate on every one, active and live.</summary>
        public static void Step()
        {
            Time.fixedTime += Time.fixedDeltaTime;
            stepping = true;
            List<Component> running = liveObjects.Where(o => o && o.activeInHierarchy)
                .SelectMany(o => o.components).Where(c => !(c is Transform) && !(c is Behaviour b && !b.enabled)).ToList();
            foreach (Component component in running.Where(c => !c.started).ToList())
            {
                component.started = true;
                Send(component, "Start");
            }
            foreach (Component component in running)
                if (component) Send(component, "FixedUpdate");
            afterStep?.Invoke();
            stepping = false;
            foreach (Object o in destroyQueue.ToArray()) Destroy(o, true);
            destroyQueue.Clear();
        }

        /// <summary>Destroys every live object but those kept with DontDestroyOnLoad, and resets the clock.</summary>
        public static void Clear()
        {
            foreach (GameObject gameObject in liveObjects.ToArray())
                if (gameObject && !gameObject.persistent && !gameObject.transform.parent) Destroy(gameObject, true);
            destroyQueue.Clear();
            Time.fixedTime = 0f;
        }

        internal static void Destroy(Object o, bool immediate)
        {
            if (!o) return;
            if (!immediate && stepping)
            {
                destroyQueue.Add(o);
                return;
            }
            if (o is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform) Destroy(child.gameObject, true);
                foreach (Component component in gameObject.components) component.destroyed = true;
                if (gameObject.transform.parent) gameObject.transform.SetParent(null);
                liveObjects.Remove(gameObject);
            }
            else if (o is Component component)
            {
                component.gameObject.components.Remove(component);
            }
            o.destroyed = true;
        }

        /// <summary>
        /// Copies an object. A GameObject is copied with its hierarchy and the fields of its components;
        /// references to objects inside the copied hierarchy point at their copies. With a position the
        /// copy is live; PrefabAPI makes prefab copies with <see cref="ClonePrefab"/>.
        /// </summary>
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            switch (original)
            {
                case GameObject gameObject:
                    return CloneHierarchy(gameObject, gameObject.name + "(Clone)", true, position, rotation);
                case Component component:
                    GameObject copy = CloneHierarchy(component.gameObject, component.gameObject.name + "(Clone)", true, position, rotation);
                    return copy.components[component.gameObject.components.IndexOf(component)];
                default:
                    var clone = (Object)Activator.CreateInstance(original.GetType(), true);
                    CopyFields(original, clone, original.GetType(), typeof(Object), new Dictionary<Object, Object>());
                    clone.objectName = original.name + "(Clone)";
                    return clone;
            }
        }

        public static GameObject ClonePrefab(GameObject original, string name) => CloneHierarchy(original, name, false, null, null);

        private static GameObject CloneHierarchy(GameObject original, string name, bool live, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            var order = new List<GameObject>();
            GameObject root = CopyObjects(original, null, map, order);
            root.name = name;
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            foreach (var pair in map.ToList())
                if (pair.Key is Component source && !(source is Transform))
                    CopyFields(source, pair.Value, source.GetType(), typeof(Component), map);
            if (live)
            {
                foreach (GameObject gameObject in order) Register(gameObject);
                foreach (GameObject gameObject in order)
                    foreach (Component component in gameObject.components.ToArray())
                        if (!(component is Transform)) Send(component, "Awake");
            }
            return root;
        }

        private static GameObject CopyObjects(GameObject source, Transform parent, Dictionary<Object, Object> map, List<GameObject> order)
        {
            var copy = new GameObject(source.name, false);
            copy.SetActive(source.activeSelf);
            order.Add(copy);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            if (parent) copy.transform.SetParent(parent, false);
            foreach (Component component in source.components)
            {
                if (component is Transform) continue;
                var copied = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(copied);
                map[component] = copied;
            }
            foreach (Transform child in source.transform) CopyObjects(child.gameObject, copy.transform, map, order);
            return copy;
        }

        /// <summary>
        /// Every instance field is copied, private or not, along with lists and dictionaries, while
        /// Unity's Instantiate copies only serialized fields.
        /// </summary>
        private static void CopyFields(object source, object target, Type type, Type stopAt, Dictionary<Object, Object> map)
        {
            for (Type t = type; t != null && t != stopAt; t = t.BaseType)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(target, CopyValue(field.GetValue(source), map));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return value;
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(CopyValue(array.GetValue(i), map), i);
                    return newArray;
                case IDictionary dictionary when value.GetType().IsGenericType:
                    var newDictionary = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry entry in dictionary) newDictionary[entry.Key] = CopyValue(entry.Value, map);
                    return newDictionary;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(CopyValue(item, map));
                    return newList;
            }
            Type type = value.GetType();
            if (type.IsValueType && !type.IsPrimitive && !type.IsEnum)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!field.FieldType.IsPrimitive) field.SetValue(value, CopyValue(field.GetValue(value), map));
            return value;
        }
    }

    /// <summary>
    /// What the stand-ins report: one line an event, with the time, printed when echo is on and kept for
    /// a test to read.
    /// </summary>
    public static class EventLog
    {
        public static readonly List<string> lines = new List<string>();
        public static bool echo;

        public static void Write(string text)
        {
            string line = $"[{Time.fixedTime,6:0.00}] {text}";
            lines.Add(line);
            if (echo) Console.WriteLine(line);
        }
    }
}
