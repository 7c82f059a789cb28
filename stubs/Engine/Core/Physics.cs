// Stand-in for the Unity engine (UnityEngine): orthographic Camera, raycasts against box/sphere colliders, Rigidbody integration.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's camera, raycasting and rigid-body types on top of the objects the World
    /// class tracks. The camera maps screen points to world points through its transform and
    /// orthographicSize. Raycast asks each enabled box or sphere collider for a hit distance and
    /// keeps the nearest. Rigidbody collects forces and impulses until Step integrates them with
    /// gravity and moves the transform.
    /// </summary>
    public enum CameraClearFlags { Skybox = 1 }

    public sealed class Camera : Behaviour
    {
        static Camera currentCam;

        public float orthographicSize { get; set; } = 5f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject g in World.Objects())
                    if (g.tag == "MainCamera" && g.activeInHierarchy)
                        foreach (Component c in g.components)
                            if (c is Camera && ((Camera)c).enabledFlag && !c.destroyed) return (Camera)c;
                return null;
            }
        }

        /// <summary>
        /// If no camera was set through SetupCurrent, this stub returns main, whereas Unity gives
        /// null when no camera is rendering.
        /// </summary>
        public static Camera current { get { return currentCam != null ? currentCam : main; } }

        public static void SetupCurrent(Camera cur) { currentCam = cur; }

        internal static void ResetCurrent() { currentCam = null; }

        // World units per screen pixel.
        float Rate { get { return orthographicSize * 2f / Screen.height; } }

        // z of the screen point is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // This stub always projects orthographically from orthographicSize and ignores any
            // viewport rect, whereas Unity projects in perspective unless the camera is set to
            // orthographic.
            float rate = Rate;
            Vector3 local = new Vector3((position.x - Screen.width / 2f) * rate, (position.y - Screen.height / 2f) * rate, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float rate = Rate;
            return new Vector3(local.x / rate + Screen.width / 2f, local.y / rate + Screen.height / 2f, local.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 s = WorldToScreenPoint(position);
            return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        }

        // From the camera plane along the camera's forward (+z).
        public Ray ScreenPointToRay(Vector3 pos)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(pos.x, pos.y, 0)), transform.rotation * Vector3.forward);
        }
    }

    public struct Ray
    {
        Vector3 o, d;

        public Ray(Vector3 origin, Vector3 direction) { o = origin; d = direction.normalized; }

        public Vector3 origin { get { return o; } }
        public Vector3 direction { get { return d; } }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        // The nearest enabled BoxCollider/SphereCollider on an active object, by its axis-aligned world bounds.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            float best = float.PositiveInfinity;
            foreach (GameObject g in World.Objects())
            {
                if (!g.activeInHierarchy) continue;
                foreach (Component c in g.components)
                {
                    Collider col = c as Collider;
                    if (col == null || !col.enabled || col.destroyed) continue;
                    float t = col.Hit(ray);
                    if (t >= 0 && t < best)
                    {
                        best = t;
                        hitInfo = new RaycastHit { collider = col };
                    }
                }
            }
            return !float.IsPositiveInfinity(best);
        }

        internal static void Reset() { gravity = new Vector3(0, -9.81f, 0); }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // Distance along the ray to the hit, or -1 (a ray starting inside does not hit).
        internal virtual float Hit(Ray ray) { return -1; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override float Hit(Ray ray)
        {
            Vector3 c = transform.TransformPoint(center);
            Vector3 s = Vector3.Scale(size, transform.lossyScale);
            Vector3 half = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) * 0.5f;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { c.x - half.x, c.y - half.y, c.z - half.z }, hi = { c.x + half.x, c.y + half.y, c.z + half.z };
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return -1;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                tmin = Math.Max(tmin, Math.Min(t1, t2));
                tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            if (tmax < tmin || tmin < 0) return -1;
            return tmin;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override float Hit(Ray ray)
        {
            Vector3 c = transform.TransformPoint(center);
            Vector3 ls = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(ls.x), Math.Max(Math.Abs(ls.y), Math.Abs(ls.z)));
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), q = Vector3.Dot(oc, oc) - r * r;
            if (q <= 0) return -1;
            float disc = b * b - q;
            if (disc < 0) return -1;
            float t = -b - (float)Math.Sqrt(disc);
            return t >= 0 ? t : -1;
        }
    }

    // What OnCollisionEnter receives (the host raises collisions: no collision solving here).
    public class Collision
    {
        internal Collision(Collider other) { collider = other; }

        public Collider collider { get; }
    }

    /// <summary>
    /// This stub has no VelocityChange (2), which Unity's ForceMode has.
    /// </summary>
    public enum ForceMode { Force = 0, Impulse = 1, Acceleration = 5 }

    public class Rigidbody : Component
    {
        [NonSerialized] Vector3 v;
        [NonSerialized] Vector3 accel, dv;
        [NonSerialized] bool sleeping;

        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;

        public Vector3 velocity
        {
            get { return v; }
            set { v = value; if (value != Vector3.zero) sleeping = false; }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (force != Vector3.zero) sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: accel += force / mass; break;
                case ForceMode.Acceleration: accel += force; break;
                case ForceMode.Impulse: dv += force / mass; break;
            }
        }

        public void Sleep() { sleeping = true; v = Vector3.zero; accel = Vector3.zero; dv = Vector3.zero; }
        public void WakeUp() { sleeping = false; }

        // One physics step: gravity and the forces of this frame, then the position moves with the velocity.
        internal void Step(float dt)
        {
            if (sleeping) { accel = Vector3.zero; dv = Vector3.zero; return; }
            Vector3 a = accel + (useGravity ? Physics.gravity : Vector3.zero);
            v = v + dv + a * dt;
            accel = Vector3.zero;
            dv = Vector3.zero;
            transform.position = transform.position + v * dt;
        }
    }

    public class SpringJoint : Component
    {
        public Rigidbody connectedBody { get; set; }
    }
}
