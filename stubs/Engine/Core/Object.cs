// Stand-in for the Unity engine (UnityEngine): Object, the base of every engine object.
using System;

namespace UnityEngine
{
    public class Object
    {
        static int nextId = 1;
        int instanceId;
        string objName = "";
        internal bool destroyed;
        internal bool destroyPending;

        public Object() { instanceId = nextId++; }

        // A component's name is its GameObject's name, as in Unity.
        public string name
        {
            get
            {
                Component c = this as Component;
                return c != null && !ReferenceEquals(c.go, null) ? c.go.name : objName;
            }
            set
            {
                Component c = this as Component;
                if (c != null && !ReferenceEquals(c.go, null)) c.go.name = value;
                else objName = value;
            }
        }

        public int GetInstanceID() { return instanceId; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public override int GetHashCode() { return instanceId; }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj) { World.Destroy(obj); }

        public static void DestroyImmediate(Object obj) { World.DestroyNow(obj); }

        public static Object Instantiate(Object original) { return World.Instantiate(original); }

        public static T Instantiate<T>(T original) where T : Object { return (T)World.Instantiate(original); }

        // Keeps the object's root out of the unloading by single-mode scene loads.
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject;
            if (ReferenceEquals(g, null) && target is Component) g = ((Component)target).go;
            if (!ReferenceEquals(g, null)) g.tr.root.go.keepOnLoad = true;
        }

        // Copy of a plain asset object (not a GameObject or component) with its own id.
        internal Object CloneShallow()
        {
            Object o = (Object)MemberwiseClone();
            o.instanceId = nextId++;
            o.destroyed = false;
            o.destroyPending = false;
            return o;
        }
    }
}
