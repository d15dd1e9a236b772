// Stand-in for the Unity engine (not Unity itself): objects, components, transforms, the lifecycle
// (Awake, OnEnable, OnDisable, Start, Update), coroutines and deferred Destroy. Only what the game's
// scripts and the example call, written from those calls; Engine is the host's loop.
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

        /// <summary>As in Unity, a destroyed object equals null.</summary>
        public static bool operator ==(Object a, Object b) =>
            ReferenceEquals(a, b) || ((a is null || a.destroyed) && (b is null || b.destroyed));
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Copies the whole hierarchy; references into the original point at the copy.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(original, map);
            copy.name = original.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Value is Component c && !(c is Transform)) Remap(c, map);
            }
            copy.transform.Attach(parent);
            Engine.Refresh(copy);
            return copy;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = Instantiate(original, null);
            copy.transform.localPosition = position;
            copy.transform.localRotation = rotation;
            return copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform.GetType()) { layer = source.layer };
            copy.activeSelf = source.activeSelf;
            var t = copy.transform;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = t;
            foreach (var c in source.components.Skip(1))
            {
                var clone = c.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[c] = clone;
            }
            foreach (var child in source.transform.children)
            {
                CopyTree(child.gameObject, map).transform.Attach(t);
            }
            return copy;
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (var type = c.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = f.GetValue(c);
                    if (value is Object o && map.TryGetValue(o, out var mapped))
                    {
                        f.SetValue(c, mapped);
                    }
                    else if (value is Array array)
                    {
                        var copy = (Array)array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                        {
                            if (copy.GetValue(i) is Object e && map.TryGetValue(e, out var m)) copy.SetValue(m, i);
                        }
                        f.SetValue(c, copy);
                    }
                    else if (value is IList list && f.FieldType.IsGenericType && typeof(Object).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]))
                    {
                        var copy = (IList)Activator.CreateInstance(f.FieldType);
                        foreach (var e in list) copy.Add(e is Object eo && map.TryGetValue(eo, out var m) ? m : e);
                        f.SetValue(c, copy);
                    }
                }
            }
        }

        /// <summary>The components of that type on active objects, oldest first.</summary>
        public static Component[] FindObjectsOfType(Type type) =>
            Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).Where(type.IsInstanceOfType).ToArray();

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.destroyQueue.Add((GameObject)obj);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public int layer;

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            var transformType = components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform);
            this.components.Add((Component)Activator.CreateInstance(transformType));
            transform.gameObject = this;
            Engine.objects.Add(this);
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            Engine.Refresh(this);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>Skips inactive objects, this one included.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            void Walk(Transform t)
            {
                if (!t.gameObject.activeInHierarchy) return;
                found.AddRange(t.gameObject.components.OfType<T>());
                foreach (var child in t.children) Walk(child);
            }
            Walk(transform);
            return found.ToArray();
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            Engine.Refresh(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public new string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        /// <summary>
        /// Every field is copied as it stands, private and unserialized ones too, and reference
        /// fields that Remap leaves alone stay shared with the original; Unity's Instantiate copies
        /// only serialized fields and makes its own copies of serialized lists and plain objects.
        /// </summary>
        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>Keeps the world position, rotation and scale, as Unity does.</summary>
        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public void SetParent(Transform value, bool worldPositionStays)
        {
            var (p, r, s) = (position, rotation, lossyScale);
            Attach(value);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
                var ps = value is null ? Vector3.one : value.lossyScale;
                localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
            }
            Engine.Refresh(gameObject);
        }

        internal void Attach(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentTransform is null ? v : parentTransform.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 w)
        {
            var v = Quaternion.Inverse(localRotation) * ((parentTransform is null ? w : parentTransform.InverseTransformPoint(w)) - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform is null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale => parentTransform is null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Checks only direct children and compares the whole argument with each name, so a path
        /// such as "a/b" matches only a child literally named that; Unity's Find walks such a path
        /// down the hierarchy.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.gameObject.name == n);

        public void SetSiblingIndex(int index)
        {
            parentTransform.children.Remove(this);
            // A root transform has no parent here, so this throws for it; Unity also orders root
            // objects within the scene.
            parentTransform.children.Insert(Math.Clamp(index, 0, parentTransform.children.Count), this);
        }

        public void LookAt(Vector3 target) => rotation = Quaternion.LookRotation(target - position, Vector3.up);
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
    }

    public class RectTransform : Transform { }

    public class Behaviour : Component { }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal object waitingFor;
        internal int readyFrame;
        internal float readyTime;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class AsyncOperation : YieldInstruction { }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started;

        internal override Component Clone()
        {
            var c = (MonoBehaviour)base.Clone();
            c.awoken = c.live = c.started = false;
            return c;
        }

        /// <summary>Runs to the first yield at once; an inactive object runs none, as in Unity.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine { routine = routine, owner = this };
            Engine.coroutines.Add(c);
            Engine.Resume(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine) => Engine.coroutines.Remove(routine);
    }

    /// <summary>The host's loop: the clock in fixed steps, the lifecycle calls and the scene.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool loading;

        /// <summary>Builds a scene as a scene file loads: Awake and OnEnable only once all of it is there.</summary>
        public static void Load(Action build)
        {
            loading = true;
            try { build(); }
            finally { loading = false; }
            foreach (var root in objects.Where(o => o.transform.parent is null).ToList()) Refresh(root);
        }

        /// <summary>Clears the scene and the clock (for tests).</summary>
        public static void Clear()
        {
            objects.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            Time.frameCount = 0;
        }

        public static void Advance(float seconds)
        {
            for (int i = (int)Math.Round(seconds / Time.fixedDeltaTime); i > 0; i--) Step();
        }

        /// <summary>One frame: Start, fixed step, Update, coroutines, deferred Destroy.</summary>
        public static void Step()
        {
            Time.frameCount++;
            foreach (var b in Live().Where(b => !b.started).ToList())
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (var c in coroutines.Where(c => c.waitingFor is WaitForFixedUpdate && c.readyFrame <= Time.frameCount).ToList()) Resume(c);
            // No FixedUpdate or LateUpdate is ever called in this loop, unlike Unity, which calls
            // them on each live script that has them.
            foreach (var b in Live().Where(b => b.started).ToList()) Call(b, "Update");
            foreach (var c in coroutines.Where(c => !(c.waitingFor is WaitForFixedUpdate) && c.readyFrame <= Time.frameCount && c.readyTime <= Time.time + 1e-4f).ToList()) Resume(c);
            foreach (var go in destroyQueue.ToList())
            {
                if (go.destroyed) continue;
                go.transform.Attach(null);
                Kill(go);
            }
            destroyQueue.Clear();
        }

        static void Kill(GameObject go)
        {
            go.destroyed = true;
            // A destroyed object gets OnDisable but never OnDestroy here; Unity also calls
            // OnDestroy on those of its scripts that were awoken.
            Refresh(go);
            objects.Remove(go);
            foreach (var c in go.components) c.destroyed = true;
            foreach (var child in go.transform.children) Kill(child.gameObject);
        }

        static IEnumerable<MonoBehaviour> Live() => objects.ToList().SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.live);

        internal static void Resume(Coroutine c)
        {
            if (!coroutines.Contains(c)) return;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogError(e.ToString()); more = false; }
            if (!more)
            {
                coroutines.Remove(c);
                return;
            }
            // Any other yielded value, a Coroutine, an IEnumerator or an AsyncOperation included,
            // resumes one frame later here; Unity waits for a yielded Coroutine or operation to
            // finish and runs a yielded IEnumerator as a nested coroutine.
            c.waitingFor = c.routine.Current;
            c.readyFrame = Time.frameCount + 1;
            c.readyTime = c.waitingFor is WaitForSeconds w ? Time.time + w.seconds : 0;
        }

        /// <summary>Awake on first activation, OnEnable and OnDisable on each change of active in hierarchy.</summary>
        internal static void Refresh(GameObject go)
        {
            if (loading) return;
            bool shouldLive = !go.destroyed && go.activeInHierarchy;
            foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (shouldLive && !b.live)
                {
                    b.live = true;
                    if (!b.awoken)
                    {
                        b.awoken = true;
                        Call(b, "Awake");
                    }
                    if (b.live) Call(b, "OnEnable");
                }
                else if (!shouldLive && b.live)
                {
                    b.live = false;
                    Call(b, "OnDisable");
                    coroutines.RemoveAll(c => c.owner == b);
                }
            }
            foreach (var child in go.transform.children.ToList()) Refresh(child.gameObject);
        }

        static void Call(MonoBehaviour b, string name)
        {
            var key = (b.GetType(), name);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                }
                methods[key] = m;
            }
            // A Start that returns IEnumerator is only called, so its body never runs here; Unity
            // runs such a Start as a coroutine.
            try { m?.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException.ToString()); }
        }

        internal static T Find<T>() where T : Component =>
            objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Fixed at 0.02 and read-only here; Unity lets scripts set it.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        /// <summary>
        /// Each frame counts as exactly one fixed step, so deltaTime is always 0.02 and time is
        /// frameCount times 0.02 (frame 50 gives 1.0); in Unity both follow the real clock.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        public static float time => frameCount * fixedDeltaTime;
    }
}
