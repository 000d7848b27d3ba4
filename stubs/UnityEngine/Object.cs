// Stand-in for the Unity engine's object model: objects, components, the transform hierarchy and
// the messages the engine sends to scripts (found by name on the type and its base types).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// GameObjects are kept in Host.objects. A MonoBehaviour gets Awake and OnEnable when it is
    /// added to or activated in an active hierarchy, and OnDisable and OnDestroy through Host.Send
    /// when it is switched off or destroyed.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        string _name;
        internal bool destroyed;

        public virtual string name { get { return _name; } set { _name = value; } }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (!a || !b) return !a && !b;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object o)
        {
            return o is Object && this == (Object)o;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a GameObject can be passed here, unlike Unity, which also takes a component,
            // clones its GameObject and returns the copied component.
            var clone = ((GameObject)(Object)original).Clone();
            clone.transform.SetParent(parent, false);
            clone.SetActive(((GameObject)(Object)original).selfActive);
            return (T)(Object)clone;
        }

        public static void Destroy(Object o)
        {
            if (!o) return;
            var go = o as GameObject;
            if (go != null)
            {
                // Destruction happens at once here, children and components first, unlike Unity,
                // which destroys at the end of the frame.
                foreach (var child in go.transform.children.ToArray()) Destroy(child.gameObject);
                foreach (var c in go.components.ToArray()) Destroy(c);
                go.transform.SetParent(null, false);
                Host.objects.Remove(go);
            }
            var mb = o as MonoBehaviour;
            if (mb != null)
            {
                if (mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy) Host.Send(mb, "OnDisable");
                mb.StopAllCoroutines();
                if (mb.awoken) Host.Send(mb, "OnDestroy");
                mb.gameObject.components.Remove(mb);
            }
            o.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object o)
        {
            var c = o as Component;
            ((GameObject)(c != null ? c.gameObject : o)).keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in Host.objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T) found.Add((T)(Object)go);
                foreach (var c in go.components)
                {
                    if (c is T) found.Add((T)(Object)c);
                }
            }
            return found.ToArray();
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool selfActive = true;
        internal bool keep;

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            // Of the listed types only RectTransform is used, unlike Unity, which adds a component
            // for each listed type.
            var t = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            t.gameObject = this;
            this.components.Add(t);
            Host.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return selfActive; } }

        public bool activeInHierarchy
        {
            get { return selfActive && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            bool was = activeInHierarchy;
            selfActive = value;
            if (was != activeInHierarchy) Activate(this, value);
        }

        static void Activate(GameObject go, bool on)
        {
            foreach (var c in go.components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb == null || go.activeInHierarchy != on) continue;
                if (on) mb.Wake();
                else mb.Sleep();
            }
            foreach (var child in go.transform.children.ToArray())
            {
                if (child.gameObject.selfActive && go.activeInHierarchy == on) Activate(child.gameObject, on);
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            c.gameObject = this;
            foreach (var f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // as the engine's serializer does: events and arrays are never null
                if (f.GetValue(c) != null) continue;
                if (f.FieldType == typeof(UnityEvent)) f.SetValue(c, new UnityEvent());
                if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
            }
            components.Add(c);
            var mb = c as MonoBehaviour;
            if (mb != null && activeInHierarchy) mb.Wake();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
            {
                if (c is T) return (T)(object)c;
            }
            return default(T);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in components.ToArray())
            {
                if (c is MonoBehaviour && Host.Find(c.GetType(), methodName, 0) != null)
                {
                    received = true;
                    Host.Send(c, methodName);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        internal GameObject Clone()
        {
            var go = new GameObject(name + "(Clone)");
            go.selfActive = false;
            go.components.Clear();
            foreach (var c in components)
            {
                var copy = (Component)c.Copy();
                copy.gameObject = go;
                go.components.Add(copy);
            }
            go.transform.children = new List<Transform>();
            foreach (var child in transform.children)
            {
                var copy = child.gameObject.Clone();
                copy.selfActive = child.gameObject.selfActive;
                copy.transform.SetParent(go.transform, false);
            }
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal virtual object Copy()
        {
            return MemberwiseClone();
        }
    }

    public class Transform : Component
    {
        Transform _parent;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return _parent; } }
        public int childCount { get { return children.Count; } }

        public Vector3 position
        {
            // The parents' rotation and scale are ignored here, unlike Unity, which applies the
            // whole parent transform.
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            var pos = position;
            if (_parent != null) _parent.children.Remove(this);
            _parent = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays) position = pos;
        }

        internal override object Copy()
        {
            var t = (Transform)MemberwiseClone();
            t._parent = null;
            return t;
        }
    }

    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                var mb = this as MonoBehaviour;
                if (mb != null && mb.awoken && gameObject.activeInHierarchy) Host.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        internal bool live
        {
            get { return !destroyed && awoken && enabled && gameObject.activeInHierarchy; }
        }

        internal void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                Host.Send(this, "Awake");
            }
            if (enabled && gameObject.activeInHierarchy) Host.Send(this, "OnEnable");
        }

        internal void Sleep()
        {
            if (awoken && enabled) Host.Send(this, "OnDisable");
            StopAllCoroutines();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Host.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in Host.coroutines)
            {
                if (c.owner == this) c.done = true;
            }
        }

        internal override object Copy()
        {
            var mb = (MonoBehaviour)MemberwiseClone();
            mb.awoken = mb.started = false;
            return mb;
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Gives the first active Camera found, unlike Unity, which takes an enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main { get { return FindObjectOfType<Camera>(); } }
    }
}
