// Stand-in for the engine: objects, game objects, components and behaviours with their lifecycle.
// AddComponent runs Awake then OnEnable; SetActive and enabled run OnEnable/OnDisable; Destroy runs
// OnDisable then OnDestroy. Start, Update and the rest are run by EngineLoop, the host's frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }
    public enum HideFlags { None = 0, HideAndDontSave = 61, DontSave = 52 }

    public class Object
    {
        static int s_NextId;
        internal static readonly List<Object> s_Live = new List<Object>();

        readonly int m_InstanceID = ++s_NextId;
        internal bool m_Destroyed;

        public Object() { s_Live.Add(this); }

        public string name { get; set; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => m_InstanceID;
        public EntityId GetEntityId() => new EntityId(m_InstanceID);

        /// <summary>
        /// Destroy tears the object down at once in this stub, so it compares equal to null on the
        /// very next line. Unity instead destroys the object at the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);
        /// <summary>
        /// The delay t is ignored and the object is torn down at once in this stub. Unity waits t
        /// seconds before destroying it.
        /// </summary>
        public static void Destroy(Object obj, float t) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (obj is null || obj.m_Destroyed) return;
            obj.DestroySelf();
        }

        internal virtual void DestroySelf()
        {
            m_Destroyed = true;
            s_Live.Remove(this);
        }

        /// <summary>
        /// Does nothing in this stub. In Unity the object is kept alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        static bool Found(Object o, FindObjectsInactive inactive) =>
            !(o is Component c) || inactive == FindObjectsInactive.Include || c.gameObject.activeInHierarchy;

        public static T FindAnyObjectByType<T>() where T : Object => FindAnyObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object =>
            s_Live.OfType<T>().FirstOrDefault(o => Found(o, findObjectsInactive));
        public static T FindFirstObjectByType<T>() where T : Object => FindAnyObjectByType<T>();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive) where T : Object =>
            FindObjectsByType<T>(findObjectsInactive, FindObjectsSortMode.None);
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            s_Live.OfType<T>().Where(o => Found(o, findObjectsInactive)).ToArray();

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x.m_Destroyed, yNull = y is null || y.m_Destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !(exists is null) && !exists.m_Destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && m_Destroyed;
        public override int GetHashCode() => m_InstanceID;
        public override string ToString() => $"{name} ({GetType().FullName})";
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Lifecycle.Invoke(instance, "Awake");
            Lifecycle.Invoke(instance, "OnEnable");
            return instance;
        }

        internal override void DestroySelf()
        {
            Lifecycle.Invoke(this, "OnDisable");
            Lifecycle.Invoke(this, "OnDestroy");
            base.DestroySelf();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        bool m_ActiveSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transform = (Transform)AddComponent(transformType);
            foreach (var type in components)
                if (type != transformType) AddComponent(type);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => !m_Destroyed && m_ActiveSelf && (transform?.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            var before = AllInHierarchy().Where(g => g.activeInHierarchy).ToList();
            m_ActiveSelf = value;
            foreach (var go in AllInHierarchy())
            {
                bool was = before.Contains(go), now = go.activeInHierarchy;
                if (was == now) continue;
                foreach (var c in go.m_Components.ToArray())
                    if (c is Behaviour b) b.HierarchyActiveChanged(now);
            }
        }

        IEnumerable<GameObject> AllInHierarchy()
        {
            yield return this;
            foreach (var child in transform.m_Children.ToArray())
                foreach (var go in child.gameObject.AllInHierarchy())
                    yield return go;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            component.name = name;
            m_Components.Add(component);
            if (activeInHierarchy && component is Behaviour behaviour)
                behaviour.HierarchyActiveChanged(true);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => !c.m_Destroyed && type.IsInstanceOfType(c));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            AllInHierarchy().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        internal override void DestroySelf()
        {
            foreach (var child in transform.m_Children.ToArray())
                child.gameObject.DestroySelf();
            foreach (var c in m_Components.ToArray())
                c.DestroySelf();
            transform.SetParent(null);
            base.DestroySelf();
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public string tag => m_GameObject.tag;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);

        internal override void DestroySelf()
        {
            m_GameObject?.m_Components.Remove(this);
            base.DestroySelf();
        }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        internal bool m_Awoken, m_Started, m_OnEnabled;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy) SetOnEnabled(value);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && gameObject != null && gameObject.activeInHierarchy && !m_Destroyed;

        /// <summary>
        /// Deactivating the hierarchy leaves a MonoBehaviour's coroutines running in this stub;
        /// only destroying it stops them. Unity stops all of a MonoBehaviour's coroutines when its
        /// game object is deactivated.
        /// </summary>
        internal void HierarchyActiveChanged(bool active)
        {
            if (active && !m_Awoken)
            {
                m_Awoken = true;
                Lifecycle.Invoke(this, "Awake");
                if (m_Destroyed || !gameObject.activeInHierarchy) return;
            }
            if (m_Enabled) SetOnEnabled(active);
        }

        void SetOnEnabled(bool on)
        {
            if (m_OnEnabled == on) return;
            m_OnEnabled = on;
            Lifecycle.Invoke(this, on ? "OnEnable" : "OnDisable");
        }

        internal override void DestroySelf()
        {
            if (m_OnEnabled) SetOnEnabled(false);
            if (m_Awoken) Lifecycle.Invoke(this, "OnDestroy");
            if (this is MonoBehaviour mb) mb.StopAllCoroutines();
            base.DestroySelf();
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            m_Coroutines.Add(coroutine);
            coroutine.MoveNext();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            m_Coroutines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (var c in m_Coroutines) c.done = true;
            m_Coroutines.Clear();
        }

        public static void print(object message) => Debug.Log(message);
    }

    /// <summary>Finds and calls the engine's message methods (Awake, OnEnable, Update, ...) by name.</summary>
    static class Lifecycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string message)
        {
            if (s_Methods.TryGetValue((type, message), out var method)) return method;
            for (var t = type; t != null && method == null; t = t.BaseType)
                method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return s_Methods[(type, message)] = method;
        }

        internal static void Invoke(object target, string message)
        {
            var method = Find(target.GetType(), message);
            if (method == null) return;
            try
            {
                var result = method.Invoke(target, null);
                if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
