// Stand-in for the Unity engine (UnityEngine): the object registry behind the frame loop (life cycle, messages, destroy, Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// World keeps the list of live GameObjects and plays Unity's life cycle on them by reflection.
    /// Refresh sends Awake, OnEnable and OnDisable as activity changes, and the frame phases send
    /// Start, FixedUpdate and Update. Destroy queues objects until ProcessDestroys hands them to
    /// DestroyNow, and Instantiate copies a hierarchy together with its serialized fields.
    /// FixedUpdate runs once per PhysicsPhase call rather than on Unity's fixed timestep, and the
    /// field copying follows Unity's serializer only in part.
    /// </summary>
    static class World
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        internal static int deferDepth; // > 0 while a scene layout runs: Awake/OnEnable wait until it ends
        internal static double timeD;
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static void Register(GameObject g) { objects.Add(g); }

        internal static GameObject[] Objects() { return objects.ToArray(); }

        // The object and all its descendants, parents first.
        internal static List<GameObject> Subtree(GameObject root)
        {
            List<GameObject> list = new List<GameObject>();
            AddSubtree(root, list);
            return list;
        }

        static void AddSubtree(GameObject g, List<GameObject> list)
        {
            list.Add(g);
            foreach (Transform c in g.tr.children.ToArray()) AddSubtree(c.go, list);
        }

        // ---- life cycle

        internal static void RefreshTree(GameObject root)
        {
            if (deferDepth > 0) return;
            foreach (GameObject g in Subtree(root))
                foreach (Component c in g.components.ToArray()) Refresh(c);
        }

        // Brings a component's Awake/OnEnable/OnDisable state in line with its object's activity.
        internal static void Refresh(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb.destroyed || deferDepth > 0) return;
            GameObject g = mb.go;
            if (!mb.awoken && g.activeInHierarchy)
            {
                mb.awoken = true;
                Invoke(mb, "Awake");
                if (mb.destroyed) return;
            }
            bool on = mb.awoken && mb.enabledFlag && g.activeInHierarchy;
            if (on && !mb.enableSent)
            {
                mb.enableSent = true;
                Invoke(mb, "OnEnable");
            }
            else if (!on && mb.enableSent)
            {
                mb.enableSent = false;
                Invoke(mb, "OnDisable");
            }
            if (!g.activeInHierarchy) Coroutines.StopAll(mb);
        }

        // Runs Awake/OnEnable for every object after a scene layout.
        internal static void RefreshAll()
        {
            foreach (GameObject g in Objects())
                if (!g.destroyed)
                    foreach (Component c in g.components.ToArray()) Refresh(c);
        }

        // ---- reflection: engine callbacks and messages

        static readonly Dictionary<(Type, string), MethodInfo> callbacks = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<(Type, string), List<MethodInfo>> messages = new Dictionary<(Type, string), List<MethodInfo>>();
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<string, Type[]> callbackParams = new Dictionary<string, Type[]>
        {
            { "OnApplicationPause", new[] { typeof(bool) } },
            { "OnCollisionEnter", new[] { typeof(Collision) } },
            { "OnTriggerEnter", new[] { typeof(Collider) } },
        };

        // Unity's callback of that name declared in the project classes of the component (any access, inherited too).
        static MethodInfo Callback(Type type, string name)
        {
            MethodInfo m;
            if (callbacks.TryGetValue((type, name), out m)) return m;
            Type[] ps;
            if (!callbackParams.TryGetValue(name, out ps)) ps = Type.EmptyTypes;
            for (Type t = type; m == null && t != null && t.Assembly != engine; t = t.BaseType)
                m = t.GetMethod(name, Declared, null, ps, null);
            callbacks[(type, name)] = m;
            return m;
        }

        internal static void Invoke(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = Callback(mb.GetType(), name);
            if (m != null) Call(mb, m, args.Length == 0 ? null : args);
        }

        // Calls a project method; an exception is logged and the loop goes on, as in Unity.
        internal static void Call(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                object r = m.Invoke(mb, args);
                IEnumerator e = r as IEnumerator;
                if (e != null && !mb.destroyed) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
        }

        internal static void LogException(Exception e)
        {
            List<string> lines = new List<string>();
            foreach (string l in (e.StackTrace ?? "").Split('\n'))
                if (!l.Contains("System.Reflection.") && !l.Contains("InvokeStub_")) lines.Add(l.TrimEnd('\r'));
            Debug.LogError(e.GetType().FullName + ": " + e.Message + "\n" + string.Join("\n", lines));
        }

        // Methods of that name with no or one parameter, most derived first, one per parameter list.
        static List<MethodInfo> MessageMethods(Type type, string name)
        {
            List<MethodInfo> list;
            if (messages.TryGetValue((type, name), out list)) return list;
            list = new List<MethodInfo>();
            HashSet<string> seen = new HashSet<string>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Declared))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length > 1) continue;
                    if (seen.Add(ps.Length == 0 ? "" : ps[0].ParameterType.FullName)) list.Add(m);
                }
            messages[(type, name)] = list;
            return list;
        }

        // mode 0: the object; 1: the object and its parents; 2: the object and its active children.
        internal static void SendMessage(GameObject g, string name, object value, SendMessageOptions options, int mode)
        {
            List<GameObject> targets = new List<GameObject>();
            if (mode == 0) targets.Add(g);
            else if (mode == 1) for (Transform t = g.tr; t != null; t = t.parentTr) targets.Add(t.go);
            else targets.AddRange(Subtree(g));
            bool received = false;
            foreach (GameObject target in targets)
            {
                if (target.destroyed || !target.activeInHierarchy) continue;
                foreach (Component c in target.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.destroyed) continue;
                    foreach (MethodInfo m in MessageMethods(mb.GetType(), name))
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length == 0) Call(mb, m, null);
                        else if (Accepts(ps[0].ParameterType, value)) Call(mb, m, new[] { value });
                        else continue;
                        received = true;
                    }
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        static bool Accepts(Type t, object value)
        {
            if (value == null) return !t.IsValueType || Nullable.GetUnderlyingType(t) != null;
            return t.IsInstanceOfType(value);
        }

        // ---- destroy

        internal static void Destroy(Object obj)
        {
            if (obj == null || obj.destroyPending) return;
            obj.destroyPending = true;
            pendingDestroy.Add(obj);
        }

        internal static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
        }

        // OnDisable, then OnDestroy (children too); the object leaves its parent and the object list.
        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            GameObject g = obj as GameObject;
            if (g != null)
            {
                List<GameObject> tree = Subtree(g);
                foreach (GameObject t in tree)
                    foreach (Component c in t.components.ToArray()) Disable(c);
                foreach (GameObject t in tree)
                    foreach (Component c in t.components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb != null && mb.awoken && !mb.destroyed) Invoke(mb, "OnDestroy");
                    }
                if (g.tr.parentTr != null) g.tr.parentTr.children.Remove(g.tr);
                g.tr.parentTr = null;
                foreach (GameObject t in tree)
                {
                    t.destroyed = true;
                    foreach (Component c in t.components) c.destroyed = true;
                    objects.Remove(t);
                }
                return;
            }
            Component comp = obj as Component;
            if (comp is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (comp != null)
            {
                if (comp.destroyed) return;
                Disable(comp);
                MonoBehaviour mb = comp as MonoBehaviour;
                if (mb != null && mb.awoken && !mb.destroyed) Invoke(mb, "OnDestroy");
                comp.go.components.Remove(comp);
            }
            obj.destroyed = true;
        }

        static void Disable(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            Coroutines.StopAll(mb);
            if (mb.enableSent && !mb.destroyed)
            {
                mb.enableSent = false;
                Invoke(mb, "OnDisable");
            }
        }

        // ---- Instantiate

        internal static Object Instantiate(Object original)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject;
            if (src == null && original is Component) src = ((Component)original).go;
            if (src == null)
            {
                Object copy = original.CloneShallow();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(src, null, map);
            root.name = src.name + "(Clone)";
            root.tr.lp = src.tr.position;
            root.tr.lr = src.tr.rotation;
            root.tr.ls = src.tr.lossyScale;
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                Component c = pair.Key as Component;
                if (c != null && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            }
            RefreshTree(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject s, Transform parent, Dictionary<Object, Object> map)
        {
            Transform t;
            if (s.tr is RectTransform) t = new RectTransform { sizeDelta = ((RectTransform)s.tr).sizeDelta };
            else t = new Transform();
            GameObject g = new GameObject(s.name, t);
            g.activeSelfFlag = s.activeSelfFlag;
            g.tag = s.tag;
            t.lp = s.tr.lp; t.lr = s.tr.lr; t.ls = s.tr.ls;
            t.parentTr = parent;
            if (parent != null) parent.children.Add(t);
            map[s] = g;
            map[s.tr] = t;
            foreach (Component c in s.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g;
                g.components.Add(n);
                if (c is Behaviour) ((Behaviour)n).enabledFlag = ((Behaviour)c).enabledFlag;
                map[c] = n;
            }
            foreach (Transform child in s.tr.children) CloneTree(child.go, t, map);
            return g;
        }

        static readonly Dictionary<Type, List<(FieldInfo, bool)>> fieldCache = new Dictionary<Type, List<(FieldInfo, bool)>>();

        // Serialized fields: public or [SerializeField] in project classes; all fields of engine classes below
        // Component/Behaviour/MonoBehaviour; never [NonSerialized]. The flag says "engine class".
        static List<(FieldInfo, bool)> SerializedFields(Type type)
        {
            List<(FieldInfo, bool)> list;
            if (fieldCache.TryGetValue(type, out list)) return list;
            list = new List<(FieldInfo, bool)>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                 && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool eng = t.Assembly == engine;
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (IsNonSerialized(f)) continue;
                    if (!eng && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))) continue;
                    list.Add((f, eng));
                }
            }
            fieldCache[type] = list;
            return list;
        }

#pragma warning disable SYSLIB0050 // [NonSerialized] marks runtime state that Instantiate does not copy
        static bool IsNonSerialized(FieldInfo f) { return f.IsNotSerialized; }
#pragma warning restore SYSLIB0050

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach ((FieldInfo f, bool eng) in SerializedFields(src.GetType()))
            {
                object v;
                if (TryCopy(f.GetValue(src), eng, map, 0, out v)) f.SetValue(dst, v);
            }
        }

        static bool IsFramework(Type t)
        {
            string n = t.Assembly.GetName().Name;
            return n.StartsWith("System") || n.StartsWith("Microsoft") || n == "mscorlib" || n == "netstandard";
        }

        // Copies a serialized value: objects inside the copied hierarchy point at their copies, other engine
        // objects are shared, lists/arrays and [Serializable] project classes are copied. False: not serialized.
        static bool TryCopy(object v, bool eng, Dictionary<Object, Object> map, int depth, out object r)
        {
            r = v;
            // A null reference stays null in the clone here, whereas Unity's serializer gives the
            // clone an empty array or list, or a new instance of a [Serializable] project class,
            // in such a field.
            if (v == null) return true;
            Object o = v as Object;
            if (!ReferenceEquals(o, null))
            {
                Object c;
                if (map.TryGetValue(o, out c)) r = c;
                return true;
            }
            Type t = v.GetType();
            // Every value type is copied as it is, including Nullable values and structs of
            // project types without [Serializable]; Unity's serializer copies neither of these.
            if (t.IsValueType || v is string) return true;
            if (depth > 10 || v is Delegate) return eng;
            Array a = v as Array;
            // An array or list whose elements are themselves arrays or lists is copied level by
            // level through the recursive TryCopy calls, whereas Unity's serializer does not
            // serialize jagged arrays or nested lists.
            if (a != null && a.Rank == 1)
            {
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e;
                    if (!TryCopy(a.GetValue(i), eng, map, depth + 1, out e)) { if (!eng) return false; e = a.GetValue(i); }
                    na.SetValue(e, i);
                }
                r = na;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList nl = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                {
                    object e;
                    if (!TryCopy(item, eng, map, depth + 1, out e)) { if (!eng) return false; e = item; }
                    nl.Add(e);
                }
                r = nl;
                return true;
            }
            if (!IsFramework(t) && t.IsDefined(typeof(SerializableAttribute), false))
            {
                object n = t.GetConstructor(Declared & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                {
                    bool be = bt.Assembly == engine;
                    foreach (FieldInfo f in bt.GetFields(Declared))
                    {
                        if (IsNonSerialized(f)) continue;
                        if (!be && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))) continue;
                        object fv;
                        if (TryCopy(f.GetValue(v), be, map, depth + 1, out fv)) f.SetValue(n, fv);
                    }
                }
                r = n;
                return true;
            }
            return eng;
        }

        // ---- prefab templates

        internal static void MarkAsset(GameObject g)
        {
            if (g.tr.parentTr != null)
            {
                g.tr.parentTr.children.Remove(g.tr);
                g.tr.parentTr = null;
            }
            g.isAsset = true;
        }

        // ---- frame phases

        internal static void StartPhase()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject g in Objects())
                foreach (Component c in g.components)
                    if (c is MonoBehaviour && !((MonoBehaviour)c).started) list.Add((MonoBehaviour)c);
            foreach (MonoBehaviour mb in list)
            {
                if (mb.started || mb.destroyed || !mb.awoken || !mb.enabledFlag || !mb.go.activeInHierarchy) continue;
                mb.started = true;
                Invoke(mb, "Start");
            }
        }

        // FixedUpdate of every enabled behaviour (one physics step a frame here), then the bodies move.
        internal static void PhysicsPhase(float dt)
        {
            InvokeStarted("FixedUpdate");
            foreach (GameObject g in Objects())
                if (g.activeInHierarchy)
                    foreach (Component c in g.components.ToArray())
                        if (c is Rigidbody && !c.destroyed) ((Rigidbody)c).Step(dt);
        }

        internal static void UpdatePhase()
        {
            InvokeStarted("Update");
        }

        // Calls the method on every started behaviour that is enabled and active.
        static void InvokeStarted(string method)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject g in Objects())
                foreach (Component c in g.components)
                    if (c is MonoBehaviour && ((MonoBehaviour)c).started) list.Add((MonoBehaviour)c);
            foreach (MonoBehaviour mb in list)
                if (!mb.destroyed && mb.enabledFlag && mb.go.activeInHierarchy) Invoke(mb, method);
        }

        internal static void EngineFramePhase()
        {
            List<Component> list = new List<Component>();
            foreach (GameObject g in Objects()) list.AddRange(g.components);
            foreach (Component c in list)
            {
                if (c.destroyed || !c.go.activeInHierarchy) continue;
                if (c is Behaviour && !((Behaviour)c).enabledFlag) continue;
                try { c.EngineFrame(); }
                catch (Exception e) { LogException(e); }
            }
        }

        // Sends a callback with arguments to every awake MonoBehaviour on an active object.
        internal static void Broadcast(string name, params object[] args)
        {
            foreach (GameObject g in Objects())
                if (g.activeInHierarchy)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour && ((MonoBehaviour)c).awoken && !c.destroyed) Invoke((MonoBehaviour)c, name, args);
        }

        // Unloading all scenes: every object but the prefab templates and DontDestroyOnLoad objects.
        internal static void DestroyScene()
        {
            foreach (GameObject g in Objects())
                if (!g.destroyed && g.tr.parentTr == null && !g.isAsset && !g.keepOnLoad) DestroyNow(g);
        }

        internal static void Clear()
        {
            deferDepth = 0;
            for (int round = 0; round < 5 && objects.Count > 0; round++) // OnDestroy may make new objects
                foreach (GameObject g in Objects())
                    if (!g.destroyed && g.tr.parentTr == null) DestroyNow(g);
            foreach (GameObject g in objects)
            {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
            }
            foreach (Object o in pendingDestroy) o.destroyed = true;
            objects.Clear();
            pendingDestroy.Clear();
            Coroutines.Clear();
            timeD = 0;
        }
    }
}
