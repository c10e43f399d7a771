// Stands in for the Unity engine (4.x API), which is not rebuilt here: the scene's objects and
// components, with the engine's messages, activation and hierarchy done plainly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class ExecuteInEditMode : Attribute { }
    public class HideInInspector : Attribute { }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;

        public virtual string name { get; set; }
        public int GetInstanceID() { return id; }

        /// <summary>Takes effect at the end of the frame; from then on the object equals null.</summary>
        public static void DestroyObject(Object obj) { Engine.pendingDestroy.Add(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.keptOnLoad = true;
        }

        internal virtual void Destroy() { destroyed = true; }

        static bool IsNull(Object o) { return o is null || o.destroyed; }
        public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object o) { return o is Object other && this == other; }
        public override int GetHashCode() { return id; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true, keptOnLoad;

        /// <summary>
        /// This stub accepts any string as a tag, while Unity throws for a tag that is not defined
        /// in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public bool activeInHierarchy { get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
            Engine.objects.Add(this);
        }

        /// <summary>Calls OnEnable / OnDisable on the behaviours whose state changes.</summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            RefreshTree();
        }

        /// <summary>Awake and OnEnable run at once on an active object, else when it first becomes active.</summary>
        public Component AddComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType);
            c.gameObject = this;
            components.Add(c);
            (c as MonoBehaviour)?.Refresh();
            return c;
        }

        public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }

        public T GetComponentInChildren<T>() where T : Component
        {
            return Tree(false).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            return Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();
        }

        public void SendMessage(string methodName, object value)
        {
            if (!Send(methodName, value)) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>Reaches this object and its active descendants.</summary>
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = false;
            foreach (GameObject g in Tree(false).ToList()) received |= g.Send(methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        public void SampleAnimation(AnimationClip clip, float time) { clip.Sample(this, time); }

        /// <summary>
        /// This stub matches the plain name only, while Unity's GameObject.Find also takes a path
        /// such as "Parent/Child" and walks the hierarchy.
        /// </summary>
        public static GameObject Find(string name) { return Engine.objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name); }
        public static GameObject FindWithTag(string tag) { return Engine.objects.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }

        bool Send(string methodName, object value)
        {
            bool received = false;
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList()) received |= b.Call(methodName, value);
            return received;
        }

        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform t in transform)
                foreach (GameObject g in t.gameObject.Tree(includeInactive)) yield return g;
        }

        internal void RefreshTree()
        {
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList()) b.Refresh();
            foreach (Transform t in transform) t.gameObject.RefreshTree();
        }

        /// <summary>Children go too; the behaviours that were on get OnDisable.</summary>
        internal override void Destroy()
        {
            if (destroyed) return;
            destroyed = true;
            RefreshTree();
            foreach (Transform t in transform) t.gameObject.Destroy();
            foreach (Component c in components) c.destroyed = true;
            transform.Detach();
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject != null ? gameObject.name : base.name; }
            set { if (gameObject != null) gameObject.name = value; else base.name = value; }
        }

        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() where T : Component { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return gameObject.GetComponentsInChildren<T>(includeInactive); }

        /// <summary>This object or the nearest active parent that holds a T.</summary>
        public T GetComponentInParent<T>() where T : Component
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.activeInHierarchy ? t.GetComponent<T>() : null;
                if (c != null) return c;
            }
            return null;
        }

        internal override void Destroy()
        {
            base.Destroy();
            (this as MonoBehaviour)?.Refresh();
            gameObject.components.Remove(this);
        }
    }

    /// <summary>World values follow the parent chain; local values are stored.</summary>
    public class Transform : Component, IEnumerable
    {
        Transform _parent;
        readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        internal Vector3 lossyScale { get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); } }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition); }
            set { localPosition = _parent == null ? value : Vector3.Unscale(Quaternion.Inverse(_parent.rotation) * (value - _parent.position), _parent.lossyScale); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        /// <summary>Setting it keeps the world position, rotation and scale.</summary>
        public Transform parent
        {
            get { return _parent; }
            set
            {
                Vector3 p = position, s = lossyScale;
                Quaternion r = rotation;
                Detach();
                _parent = value;
                if (value != null) value.children.Add(this);
                position = p;
                rotation = r;
                localScale = value == null ? s : Vector3.Unscale(s, value.lossyScale);
                gameObject.RefreshTree();
            }
        }

        internal void Detach()
        {
            if (_parent != null) _parent.children.Remove(this);
            _parent = null;
        }

        /// <summary>A child by a path of names such as "Bip01/Hand"; this one for "".</summary>
        internal Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
                t = t?.children.FirstOrDefault(c => c.name == part);
            return t;
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; (this as MonoBehaviour)?.Refresh(); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        bool awoken, enabledState;
        internal bool started;

        /// <summary>In the editor's edit mode only [ExecuteInEditMode] behaviours get messages.</summary>
        internal bool Running { get { return Allowed && enabledState; } }
        /// <summary>
        /// In this stub, edit-mode behaviours get Update on every Engine.Step, while Unity's editor
        /// runs Update in edit mode only when something in the scene changes.
        /// </summary>
        bool Allowed { get { return Application.isPlaying || GetType().IsDefined(typeof(ExecuteInEditMode), true); } }

        internal void Refresh()
        {
            if (!Allowed) return;
            bool live = !destroyed && gameObject.activeInHierarchy;
            if (live && !awoken)
            {
                awoken = true;
                Call("Awake", null);
            }
            bool on = live && enabled;
            if (on != enabledState)
            {
                enabledState = on;
                Call(on ? "OnEnable" : "OnDisable", null);
            }
        }

        /// <summary>Messages are found by name, private ones and ones of a base class too.</summary>
        MethodInfo Method(string methodName)
        {
            for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == methodName && m.GetParameters().Length <= 1) return m;
            return null;
        }

        object Invoke(MethodInfo m, object value) { return m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }); }

        internal bool Call(string methodName, object value)
        {
            MethodInfo m = Method(methodName);
            if (m != null) Invoke(m, value);
            return m != null;
        }

        /// <summary>Runs to the first yield at once; the frames run the rest.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) { return Run(routine, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            return Run((IEnumerator)Invoke(Method(methodName), value), methodName);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in Engine.coroutines)
                if (c.owner == this && c.methodName == methodName) c.done = true;
        }

        Coroutine Run(IEnumerator routine, string methodName)
        {
            Coroutine c = new Coroutine { owner = this, routine = routine, methodName = methodName };
            Engine.coroutines.Add(c);
            c.Step();
            return c;
        }
    }

    public class ScriptableObject : Object { }
    public class Shader : Object { }
    /// <summary>
    /// This stub's camera has only the enabled flag, renders nothing and has none of Unity's camera
    /// settings.
    /// </summary>
    public class Camera : Behaviour { }

    public class Animator : Behaviour
    {
        /// <summary>
        /// This stub's Animator only stores speed and plays nothing, while Unity's Animator
        /// advances its state machine at that rate.
        /// </summary>
        public float speed { get; set; } = 1f;
    }

    public class ParticleSystem : Component
    {
        public int particleCount { get; private set; }
        /// <summary>
        /// This stub only counts particles, which never move or expire, while Unity's particleCount
        /// falls as particles reach the end of their lifetime.
        /// </summary>
        public void Emit(int count) { particleCount += count; }
        public void Clear() { particleCount = 0; }
    }
}
