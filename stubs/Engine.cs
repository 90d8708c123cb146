// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, RectTransform) and its frame loop (Engine). Nothing is drawn: objects live
// in a list, and Engine.Step runs one frame of 1/60 s, calling the scripts' messages as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // A destroyed object equals null, as in Unity.
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => (a ? a : null) is null ? !b : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Only a GameObject can be copied here; a component fails the cast, whereas Unity copies
        /// its object and returns the matching component.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)(Object)Engine.Clone((GameObject)(Object)original, null);

        /// <summary>
        /// The rotation is ignored here; Unity applies it.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            ((GameObject)(Object)copy).transform.position = position;
            return copy;
        }

        public static void Destroy(Object o) { if (o) Engine.toDestroy.Add(o); }

        public static void DontDestroyOnLoad(Object o) { ((o as Component)?.gameObject ?? (GameObject)o).kept = true; }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>
        /// Only components are searched, so GameObject gives an empty array, whereas Unity returns
        /// the active GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.objects.Where(g => g.activeInHierarchy && !g.isPrefab).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        internal List<Component> components = new List<Component>();
        internal bool active = true, kept;

        /// <summary>
        /// A prefab is an asset: its scripts never run, and Instantiate makes live copies of it.
        /// </summary>
        public bool prefab;

        public GameObject(string name = "GameObject", params Type[] types)
        {
            this.name = name;
            Engine.objects.Add(this);
            Attach(types.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform));
            foreach (var t in types.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool isPrefab => prefab || (transform.parent != null && transform.parent.gameObject.isPrefab);

        /// <summary>
        /// No OnEnable or OnDisable is sent here, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
            Engine.AwakePending();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = Attach(type);
            Engine.AwakePending();
            return c;
        }

        internal Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.go = this;
            // The name is copied once, so a later rename of the object misses its components,
            // whereas in Unity a component's name is its object's name.
            c.name = name;
            components.Add(c);
            Engine.unawakened.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() =>
            !activeInHierarchy ? new T[0] : components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awake;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        internal bool started;
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Coroutine { }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);

        public void Invoke(string methodName, float time) =>
            Engine.timers.Add(new Engine.Timer { owner = this, due = Time.time + time, method = methodName });

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Engine.Resume(new Engine.Timer { owner = this, routine = routine });
            return new Coroutine();
        }
    }

    /// <summary>
    /// Position without rotation or scale: world position = parent position + local position.
    /// </summary>
    public class Transform : Component
    {
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 eulerAngles;

        public Transform parent { get => parentTransform; set => SetParent(value); }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            var world = position;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (worldPositionStays) position = world;
            Engine.AwakePending();
        }

        public void Translate(Vector3 translation) => position += translation;
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
    }

    /// <summary>
    /// The frame loop, driven by the example and the tests: Step runs Start for new behaviours,
    /// then Update, due Invokes and coroutines, tweens, LateUpdate, trigger checks, the frame's
    /// destroys and a pending scene load.
    /// </summary>
    public static class Engine
    {
        internal class Timer
        {
            public MonoBehaviour owner;
            public float due;
            public string method;
            public IEnumerator routine;
        }

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Component> unawakened = new List<Component>();
        internal static List<Behaviour> behaviours = new List<Behaviour>();
        internal static List<Object> toDestroy = new List<Object>();
        internal static List<Timer> timers = new List<Timer>();
        internal static bool loading;
        static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public const float frameTime = 1f / 60f;

        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / frameTime); i++) Step();
        }

        public static void Step()
        {
            // What the program destroyed between frames (a button press) is gone before this one.
            DestroyPending();
            Time.deltaTime = frameTime;
            Time.time += frameTime;
            Input.NextFrame();
            for (var next = Startable(); next.Any(); next = Startable())
                foreach (var b in next) { b.started = true; Send(b, "Start"); }
            foreach (var b in Live()) Send(b, "Update");
            foreach (var t in timers.Where(t => t.due <= Time.time).ToList()) {
                timers.Remove(t);
                // Deactivating the object does not stop its coroutines here, whereas Unity stops
                // them.
                if (!t.owner) continue;
                if (t.routine == null) Send(t.owner, t.method);
                else Resume(t);
            }
            DG.Tweening.DOTween.Step(frameTime);
            foreach (var b in Live()) Send(b, "LateUpdate");
            // Triggers are checked once per frame after LateUpdate, whereas Unity checks them in
            // its physics step before Update.
            Physics.Step();
            DestroyPending();
            SceneManagement.SceneManager.LoadPending();
        }

        static List<Behaviour> Startable() => behaviours.Where(b => !b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy).ToList();

        static List<Behaviour> Live() => behaviours.Where(b => b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy).ToList();

        internal static void Resume(Timer t)
        {
            if (!t.routine.MoveNext()) return;
            // Any yield other than WaitForSeconds means no wait, so a nested routine is not run,
            // whereas Unity runs it as a nested coroutine.
            t.due = Time.time + ((t.routine.Current as WaitForSeconds)?.seconds ?? 0f);
            timers.Add(t);
        }

        internal static void Send(Component c, string message, params object[] args)
        {
            var key = (c.GetType(), message);
            if (!messages.TryGetValue(key, out var m))
                messages[key] = m = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            m?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null);
        }

        /// <summary>
        /// Awake runs once per component, when its object is first active in a scene (after the
        /// whole scene or copy is built).
        /// </summary>
        internal static void AwakePending()
        {
            if (loading) return;
            foreach (var c in unawakened.Where(c => !c.destroyed && c.gameObject.activeInHierarchy && !c.gameObject.isPrefab).ToList()) {
                unawakened.Remove(c);
                c.awake = true;
                if (c is Behaviour b) behaviours.Add(b);
                Send(c, "Awake");
            }
        }

        /// <summary>
        /// A copy of each component: public fields copied (lists as new lists), private fields
        /// from their initializers; children copied too.
        /// </summary>
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            bool wasLoading = loading;
            loading = true;
            var copy = new GameObject(parent == null ? original.name + "(Clone)" : original.name, original.transform.GetType()) { tag = original.tag, active = original.active };
            foreach (var c in original.components) {
                var target = c is Transform ? copy.transform : copy.Attach(c.GetType());
                foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => f.DeclaringType != typeof(Object))) {
                    var v = f.GetValue(c);
                    // Arrays and references into the copied hierarchy stay shared with the
                    // original, whereas Unity copies arrays and redirects such references to the
                    // copy.
                    f.SetValue(target, v is IList && f.FieldType.IsGenericType ? Activator.CreateInstance(f.FieldType, v) : v);
                }
            }
            // With no parent, the copy sits at the original's local position, whereas Unity keeps
            // the original's world position.
            copy.transform.SetParent(parent, false);
            foreach (var child in original.transform.children) Clone(child.gameObject, copy.transform);
            loading = wasLoading;
            AwakePending();
            return copy;
        }

        internal static void DestroyPending()
        {
            while (toDestroy.Count > 0) {
                var o = toDestroy[0];
                toDestroy.RemoveAt(0);
                if (o.destroyed) continue;
                if (o is GameObject g) {
                    foreach (var child in g.transform.children.ToList()) DestroyNow(child.gameObject);
                    g.transform.SetParent(null);
                    foreach (var c in g.components) DestroyNow(c);
                    objects.Remove(g);
                } else {
                    DestroyNow(o);
                    ((Component)o).gameObject.components.Remove((Component)o);
                }
                o.destroyed = true;
            }
        }

        static void DestroyNow(Object o)
        {
            if (o is GameObject g) { toDestroy.Insert(0, g); return; }
            var c = (Component)o;
            if (c.awake && c is Behaviour) Send(c, "OnDestroy");
            c.destroyed = true;
            behaviours.Remove(c as Behaviour);
            unawakened.Remove(c);
        }
    }
}
