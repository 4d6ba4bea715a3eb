// Stand-in for the Unity engine (UnityEngine core): objects, game objects, components and
// transforms, as far as the plug-ins and the stand-in game use them. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        [NonSerialized] internal bool destroyed;
        [NonSerialized] private string m_Name = "";
        public HideFlags hideFlags;

        public Object() { Live.Add(this); }

        public virtual string name { get => m_Name; set => m_Name = value; }

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override string ToString() => name + " (" + GetType().Name + ")";

        /// <summary>Destroys at the end of the current frame, as the engine does.</summary>
        public static void Destroy(Object obj) { if (obj) EngineLoop.PendingDestroy.Add(obj); }

        /// <summary>
        /// A Transform is removed here like any other component, whereas the engine refuses to
        /// destroy a Transform on its own.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.MarkDestroyed();
        }

        internal void MarkDestroyed() { destroyed = true; Live.Remove(this); }

        /// <summary>
        /// Empty, so EngineLoop.Reset destroys these objects too; the engine keeps them across
        /// scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Only a GameObject can be cloned here; the engine also takes a component, copying its
        /// object and returning the copy's component.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)(Object)Cloner.CloneTree((GameObject)(Object)original, parent);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = Cloner.CloneTree((GameObject)(Object)original, null);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return (T)(Object)clone;
        }

        /// <summary>
        /// The sort mode is ignored: results come in creation order.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => Live.OfType<T>().Where(o => o is GameObject || o is Component)
                .Where(o => findObjectsInactive == FindObjectsInactive.Include || SceneObjectActive(o)).ToArray();

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
            => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        public static T FindAnyObjectByType<T>() where T : Object
            => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();

        private static bool SceneObjectActive(Object o)
            => o is GameObject g ? g.activeInHierarchy : ((Component)o).gameObject.activeInHierarchy;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] private bool m_ActiveSelf = true;
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            if (activeInHierarchy) EngineLoop.Wake(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = AddComponentUnwoken(componentType);
            if (activeInHierarchy && component is MonoBehaviour behaviour) EngineLoop.Awaken(behaviour);
            return component;
        }

        /// <summary>UI components and canvases need a RectTransform, so adding one swaps the plain Transform for it.</summary>
        internal Component AddComponentUnwoken(Type componentType)
        {
            // Every UIBehaviour gets a RectTransform here, the event system too; the engine adds
            // one only for components that require it, such as graphics and canvases.
            if (componentType == typeof(RectTransform) || typeof(EventSystems.UIBehaviour).IsAssignableFrom(componentType) || componentType == typeof(Canvas))
                UseRectTransform();
            if (componentType == typeof(RectTransform)) return transform;
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        internal void UseRectTransform()
        {
            var old = transform;
            if (old is RectTransform) return;
            var rect = new RectTransform { gameObject = this, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            rect.children.AddRange(old.children);
            foreach (var child in rect.children) child.m_Parent = rect;
            rect.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.children[old.m_Parent.children.IndexOf(old)] = rect;
            components[0] = rect;
            old.MarkDestroyed();
        }

        internal void RemoveComponent(Component component)
        {
            if (component is MonoBehaviour behaviour) EngineLoop.SendDestroy(behaviour);
            components.Remove(component);
            component.MarkDestroyed();
        }

        internal void DestroyTree()
        {
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyTree();
            foreach (var component in components.OfType<MonoBehaviour>().ToArray()) EngineLoop.SendDestroy(component);
            foreach (var component in components) component.MarkDestroyed();
            transform.m_Parent?.children.Remove(transform);
            MarkDestroyed();
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return new T[0];
            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        public static GameObject Find(string name)
            => Live.OfType<GameObject>().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    public class Component : Object
    {
        [NonSerialized] private GameObject m_GameObject;

        public GameObject gameObject { get => m_GameObject; internal set => m_GameObject = value; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>Runs the routine at once up to its first yield, then once a frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Starts even on an inactive object, whereas the engine logs an error and does not
            // start the routine.
            var coroutine = new Coroutine { routine = routine };
            if (EngineLoop.Step(coroutine)) coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopAllCoroutines() => coroutines.Clear();
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal float resumeAt;
        internal int steppedFrame = -1;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => m_Parent; set => SetParent(value); }

        /// <summary>
        /// Parent rotation and scale are ignored: world position is the sum of local positions, and
        /// world rotation is the local one.
        /// </summary>
        public Vector3 position
        {
            get => m_Parent ? m_Parent.position + localPosition : localPosition;
            set => localPosition = m_Parent ? value - m_Parent.position : value;
        }

        public Quaternion rotation { get => localRotation; set => localRotation = value; }
        public Vector3 forward => rotation * Vector3.forward;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var world = position;
            bool wasActive = gameObject.activeInHierarchy;
            m_Parent?.children.Remove(this);
            m_Parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = world;
            if (!wasActive && gameObject.activeInHierarchy) EngineLoop.Wake(gameObject);
        }

        public void SetAsLastSibling()
        {
            if (m_Parent == null) return;
            m_Parent.children.Remove(this);
            m_Parent.children.Add(this);
        }

        /// <summary>Finds a child, active or not, by name or by a slash-separated path of names.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }

        /// <summary>A root canvas covers the screen; anything else is its size delta plus its anchored share of its parent.</summary>
        public Rect rect
        {
            get
            {
                // A root canvas takes the screen size whatever its render mode or scale factor; in
                // the engine a world-space canvas keeps its own size and a screen-space one
                // divides by its scale factor.
                if (m_Parent == null && GetComponent<Canvas>() != null) return new Rect(0f, 0f, Screen.width, Screen.height);
                var parentSize = m_Parent is RectTransform p ? new Vector2(p.rect.width, p.rect.height) : Vector2.zero;
                var size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, parentSize);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }

    /// <summary>
    /// Instantiate's copy: every object of the hierarchy with its serialised fields, references inside the
    /// copy pointing to the copy, events emptied (listeners added at run time are not copied).
    /// </summary>
    internal static class Cloner
    {
        internal static GameObject CloneTree(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = CopyObjects(original, map);
            foreach (var pair in map)
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            root.name = original.name + "(Clone)";
            root.transform.SetParent(parent, false);
            if (root.activeInHierarchy) EngineLoop.Wake(root);
            return root;
        }

        private static GameObject CopyObjects(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, hideFlags = source.hideFlags };
            if (!source.activeSelf) copy.SetActive(false);
            if (source.transform is RectTransform) copy.UseRectTransform();
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var component in source.components.Skip(1))
                map[component] = copy.AddComponentUnwoken(component.GetType());
            foreach (Transform child in source.transform)
                CopyObjects(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            // Every field not marked NonSerialized is copied, private ones without SerializeField
            // included, whereas the engine's serializer copies only serialized fields and leaves
            // the others at their initial values.
            for (var type = from.GetType(); type != typeof(Object); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsNotSerialized) field.SetValue(to, Remap(field.GetValue(from), map));
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                // Persistent listeners are dropped too, whereas the engine copies those set in the
                // inspector.
                case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case Array array:
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(Remap(item, map));
                    return newList;
                // Instances of serializable classes are shared with the original here; the
                // engine's serializer gives the copy its own.
                default: return value;
            }
        }
    }
}
