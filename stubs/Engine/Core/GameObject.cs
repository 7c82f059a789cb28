// Stand-in for the Unity engine (UnityEngine): GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool activeSelfFlag = true;
        internal bool isAsset; // a prefab template: never active in the hierarchy, kept out of the frame loop
        internal bool keepOnLoad; // DontDestroyOnLoad
        string tagValue = "Untagged";

        public GameObject(string name) : this(name, new Transform()) { }

        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            tr = transform;
            tr.go = this;
            components.Add(tr);
            World.Register(this);
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in its tag
        /// list.
        /// </summary>
        public string tag { get { return tagValue; } set { tagValue = value; } }
        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                for (GameObject g = this; g != null; g = g.tr.parentTr != null ? g.tr.parentTr.go : null)
                    if (!g.activeSelfFlag || g.isAsset || g.destroyed) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value || destroyed) return;
            activeSelfFlag = value;
            World.RefreshTree(this);
        }

        // Calls every method of that name (no or one parameter) on the MonoBehaviours of this object.
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            World.SendMessage(this, methodName, value, options, 0);
        }

        public void SendMessage(string methodName, SendMessageOptions options) { World.SendMessage(this, methodName, null, options, 0); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        // Awake and OnEnable run at once when the object is active; required components are added first.
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return tr;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (!(tr is RectTransform)) tr.ReplaceWith(new RectTransform());
                return tr;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.type != null && GetComponent(req.type) == null) AddComponent(req.type);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            World.Refresh(c);
            return c;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T && !c.destroyed) return (T)(object)c;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
                if (c is T && !c.destroyed) list.Add((T)(object)c);
            return list.ToArray();
        }

        // Includes this object; only active objects unless includeInactive.
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            foreach (GameObject g in World.Subtree(this))
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                foreach (Component c in g.components)
                    if (c is T && !c.destroyed) list.Add((T)(object)c);
            }
            return list.ToArray();
        }

        // This object, then its parents (active objects only).
        public T GetComponentInParent<T>()
        {
            for (Transform t = tr; t != null; t = t.parentTr)
            {
                if (!t.go.activeInHierarchy) continue;
                T c = t.go.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        // First active object with that name.
        public static GameObject Find(string name)
        {
            // Unity treats a name containing '/' as a path through the hierarchy; here the name
            // must equal one object's name exactly.
            foreach (GameObject g in World.Objects())
                if (g.name == name && g.activeInHierarchy) return g;
            return null;
        }

        // Active objects only.
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            // A tag that is not defined simply yields an empty array here, unlike Unity, which
            // throws.
            foreach (GameObject g in World.Objects())
                if (g.tag == tag && g.activeInHierarchy) list.Add(g);
            return list.ToArray();
        }
    }
}
