// Stand-in for the Unity engine (not Unity itself): objects, components, the transform hierarchy and
// the player loop (Awake/OnEnable/Start/FixedUpdate/Update/LateUpdate/OnGUI/OnDisable/OnDestroy,
// coroutines, Invoke, end-of-frame Destroy, simulated time). It renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }

    public partial class Object
    {
        static int lastInstanceId;
        readonly int instanceId = System.Threading.Interlocked.Increment(ref lastInstanceId);
        string objectName = "";
        internal bool destroyed;

        /// <summary>Unique for every object made in this run.</summary>
        public int GetInstanceID() { return instanceId; }

        public string name
        {
            get { var c = this as Component; return c != null && (object)c.gameObject != null ? c.gameObject.name : objectName; }
            set { var c = this as Component; if (c != null && (object)c.gameObject != null) c.gameObject.name = value; else objectName = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && this == null; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if ((object)obj != null && !obj.destroyed) EngineLoop.ScheduleDestroy(obj, Time.time + t); }
        public static void DestroyImmediate(Object obj) { if ((object)obj != null) EngineLoop.DestroyNow(obj); }
    }

    /// <summary>The stand-in's own driver: the host and the tests run frames through it.</summary>
    public static partial class EngineLoop
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<float, Object>> destroyQueue = new List<KeyValuePair<float, Object>>();
        static readonly List<Tuple<float, MonoBehaviour, string>> invokes = new List<Tuple<float, MonoBehaviour, string>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        public static IEnumerable<GameObject> Objects { get { return Scene.Where(g => !g.destroyed).ToList(); } }
        public static bool Pending { get { return coroutines.Count > 0 || invokes.Count > 0 || destroyQueue.Count > 0; } }

        /// <summary>Empties the scene and resets time and input, as a new play session.</summary>
        public static void Reset()
        {
            foreach (var g in Scene) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            Scene.Clear(); coroutines.Clear(); destroyQueue.Clear(); invokes.Clear();
            Time.time = 0f; Time.frameCount = 0;
            Input.Clear(); Input.ClearTouches();
            Time.timeScale = 1f; Time.fixedDeltaTime = 0.02f;
            SceneManagement.SceneManager.active = new SceneManagement.Scene();
        }

        internal static bool Send(object target, string message)
        {
            var type = target.GetType();
            string key = type.FullName + ":" + message;
            MethodInfo m;
            if (!methods.TryGetValue(key, out m))
            {
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            if (m == null) return false;
            try
            {
                var result = m.Invoke(target, null);
                if (result is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
            return true;
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            return Scene.Where(g => !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>())
                .Where(b => !b.destroyed && b.enabled).ToList();
        }

        public static void Frame()
        {
            Time.frameCount++;
            foreach (var b in LiveBehaviours()) if (!b.started && !b.destroyed) { b.started = true; Send(b, "Start"); }
            // FixedUpdate runs exactly once per frame here, whatever Time.fixedDeltaTime says;
            // Unity runs it zero or more times per frame to keep pace with fixed time.
            foreach (var b in LiveBehaviours()) Send(b, "FixedUpdate");
            Input.SendMouseEvents();
            foreach (var b in LiveBehaviours()) Send(b, "Update");
            foreach (var inv in invokes.Where(i => i.Item1 <= Time.time).ToList())
            {
                invokes.Remove(inv);
                // A name with no matching parameterless method is dropped silently; Unity logs an
                // error that the Invoke couldn't be called.
                if (inv.Item2 != null) Send(inv.Item2, inv.Item3);
            }
            foreach (var c in coroutines.ToList()) c.Step();
            coroutines.RemoveAll(c => c.done);
            foreach (var b in LiveBehaviours()) Send(b, "LateUpdate");
            foreach (var b in LiveBehaviours()) Send(b, "OnGUI");
            foreach (var d in destroyQueue.Where(d => d.Key <= Time.time).ToList())
            {
                destroyQueue.Remove(d);
                DestroyNow(d.Value);
            }
            Input.EndFrame();
            // Time advances by deltaTime with no regard to Time.timeScale. So a timeScale of 0
            // does not pause WaitForSeconds, Invoke or delayed Destroy here, as it does in Unity.
            Time.time += Time.deltaTime;
        }

        public static void RunFrames(int count) { for (int i = 0; i < count; i++) Frame(); }

        /// <summary>Runs frames until no coroutine, Invoke or delayed Destroy is pending.</summary>
        public static int RunUntilIdle(int maxFrames = 100000)
        {
            int n = 0;
            do { Frame(); n++; } while (Pending && n < maxFrames);
            return n;
        }

        internal static void AddCoroutine(Coroutine c) { if (!c.done) coroutines.Add(c); }
        internal static void StopCoroutines(MonoBehaviour owner, Coroutine only)
        {
            foreach (var c in coroutines.Where(c => c.owner == owner && (only == null || c == only))) c.done = true;
        }
        internal static void AddInvoke(MonoBehaviour b, string method, float delay) { invokes.Add(Tuple.Create(Time.time + delay, b, method)); }
        internal static void CancelInvoke(MonoBehaviour b) { invokes.RemoveAll(i => i.Item2 == b); }
        internal static void ScheduleDestroy(Object obj, float when) { destroyQueue.Add(new KeyValuePair<float, Object>(when, obj)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) DestroyNow(c);
                go.transform.SetParent(null, true);
                go.destroyed = true;
                Scene.Remove(go);
            }
            else if (obj is Component comp)
            {
                // Destroying a Transform on its own is ignored without a message; Unity logs an
                // error instead.
                if (comp is Transform && !comp.gameObject.destroyed) return;
                if (comp is Behaviour b && b.enabled && comp.gameObject.activeInHierarchy && b.awoken) Send(b, "OnDisable");
                if (comp is MonoBehaviour mb) { StopCoroutines(mb, null); CancelInvoke(mb); if (mb.awoken) Send(mb, "OnDestroy"); }
                comp.destroyed = true;
                comp.gameObject.components.Remove(comp);
            }
            else obj.destroyed = true;
        }

        internal static void Activate(GameObject go, bool active)
        {
            foreach (var c in go.components.OfType<Behaviour>().ToList())
            {
                if (active && !c.awoken) { c.awoken = true; Send(c, "Awake"); }
                if (c.enabled && !c.destroyed) Send(c, active ? "OnEnable" : "OnDisable");
            }
            foreach (Transform child in go.transform) if (child.gameObject.activeSelf) Activate(child.gameObject, active);
        }
    }

    public partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            AddComponent(typeof(Transform));
            EngineLoop.Scene.Add(this);
            foreach (var t in types) AddComponent(t);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool parentActive = transform.parent == null || transform.parent.gameObject.activeInHierarchy;
            active = value;
            if (parentActive) EngineLoop.Activate(this, value);
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true)) if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            if (type == typeof(RectTransform)) return ToRectTransform();
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is Behaviour b && activeInHierarchy)
            {
                b.awoken = true;
                EngineLoop.Send(b, "Awake");
                if (b.enabled && !b.destroyed) EngineLoop.Send(b, "OnEnable");
            }
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c)); }
        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>(GetComponents<T>());
            // Inactive children and their components are included; Unity's GetComponentsInChildren
            // and GetComponentInChildren skip them unless includeInactive is true.
            foreach (Transform child in transform) list.AddRange(child.gameObject.GetComponentsInChildren<T>());
            return list.ToArray();
        }
        /// <summary>
        /// Any string is compared; Unity logs an error when the tag is not defined in the project.
        /// </summary>
        public bool CompareTag(string t) { return tag == t; }

        public static GameObject Find(string name)
        {
            // Only whole names match; Unity's Find also takes a slash-separated path through the
            // hierarchy.
            return EngineLoop.Scene.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.name == name);
        }
    }

    public partial class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get { return go; } internal set { go = value; } }
        public Transform transform { get { return go == null ? null : go.transform; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
        public bool CompareTag(string t) { return go.tag == t; }
    }

    public partial class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken, started;
        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (value == isEnabled) return;
                isEnabled = value;
                if (go != null && go.activeInHierarchy && awoken) EngineLoop.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled { get { return isEnabled && go != null && go.activeInHierarchy; } }
    }

    public partial class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            // On an inactive object the first Step marks the coroutine done and nothing runs,
            // silently; Unity refuses to start it and logs an error.
            c.Step();
            EngineLoop.AddCoroutine(c);
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) EngineLoop.StopCoroutines(this, routine); }
        public void StopAllCoroutines() { EngineLoop.StopCoroutines(this, null); }
        public void Invoke(string methodName, float time) { EngineLoop.AddInvoke(this, methodName, time); }
        public void CancelInvoke() { EngineLoop.CancelInvoke(this); }
        public static void print(object message) { Debug.Log(message); }
    }

    public partial class YieldInstruction { }
    public partial class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public partial class WaitForEndOfFrame : YieldInstruction { }
    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        float resumeAt;
        Coroutine waitFor;
        CustomYieldInstruction waitCustom;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal void Step()
        {
            if (done) return;
            if (owner.destroyed || (owner.go != null && !owner.go.activeInHierarchy)) { done = true; return; }
            if (Time.time < resumeAt || (waitFor != null && !waitFor.done) || (waitCustom != null && waitCustom.keepWaiting)) return;
            waitFor = null; waitCustom = null;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); done = true; return; }
                if (!more) { stack.Pop(); continue; }
                var y = top.Current;
                if (y is WaitForSeconds w) { resumeAt = Time.time + w.seconds; return; }
                if (y is Coroutine c) { waitFor = c; return; }
                if (y is CustomYieldInstruction custom) { waitCustom = custom; return; }
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                // A yield of null, of WaitForEndOfFrame or of any other value resumes at the next
                // frame's coroutine step, after Update; Unity resumes WaitForEndOfFrame at the end
                // of the same frame.
                return;
            }
            done = true;
        }
    }

    public static partial class Time
    {
        public static float time;
        /// <summary>
        /// A fixed, settable step; Unity's deltaTime is read-only and measured from each frame.
        /// </summary>
        public static float deltaTime = 0.02f;
        public static int frameCount;
    }
}
