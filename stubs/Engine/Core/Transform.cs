// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform (position, rotation and scale in a parent/child hierarchy).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Transform keeps only local position, rotation and scale, and works out each world value on
    /// every call by walking the parentTr chain. Re-parenting also re-runs World's
    /// Awake/OnEnable/OnDisable checks for the moved subtree. RectTransform adds nothing but
    /// sizeDelta, unlike Unity's, which also has anchors, pivot, anchoredPosition and rect.
    /// </summary>
    public class Transform : Component
    {
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;
        internal Transform parentTr;
        internal List<Transform> children = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = Quaternion.Normalized(value); } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }

        public Vector3 position
        {
            get { return parentTr == null ? lp : parentTr.TransformPoint(lp); }
            set { lp = parentTr == null ? value : parentTr.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTr == null ? lr : parentTr.rotation * lr; }
            set
            {
                Quaternion q = Quaternion.Normalized(value);
                lr = parentTr == null ? q : Quaternion.Normalized(Quaternion.Inverse(parentTr.rotation) * q);
            }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        // Approximate world scale (rotation is not taken into account), as Unity's.
        public Vector3 lossyScale { get { return parentTr == null ? ls : Vector3.Scale(parentTr.lossyScale, ls); } }

        // Setting the parent keeps the world position, rotation and scale.
        public Transform parent { get { return parentTr; } set { SetParent(value, true); } }

        public Transform root
        {
            get { Transform t = this; while (t.parentTr != null) t = t.parentTr; return t; }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == null) p = null;
            if (ReferenceEquals(p, parentTr)) return;
            for (Transform q = p; q != null; q = q.parentTr)
                if (ReferenceEquals(q, this))
                {
                    Debug.LogError("Cannot make '" + name + "' a child of its own descendant '" + p.name + "'");
                    return;
                }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            if (parentTr != null) parentTr.children.Remove(this);
            parentTr = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                ls = p == null ? ws : Vector3.DivSafe(ws, p.lossyScale);
            }
            World.RefreshTree(go);
        }

        // Rotates about an axis in local space (Unity's default Space.Self).
        public void Rotate(Vector3 axis, float angle) { rotation = rotation * Quaternion.AngleAxis(angle, axis); }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = lr * Vector3.Scale(ls, p) + lp;
            return parentTr == null ? v : parentTr.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentTr != null) p = parentTr.InverseTransformPoint(p);
            return Vector3.DivSafe(Quaternion.Inverse(lr) * (p - lp), ls);
        }

        public Vector3 TransformVector(Vector3 v)
        {
            Vector3 r = lr * Vector3.Scale(ls, v);
            return parentTr == null ? r : parentTr.TransformVector(r);
        }

        public Vector3 InverseTransformVector(Vector3 v)
        {
            if (parentTr != null) v = parentTr.InverseTransformVector(v);
            return Vector3.DivSafe(Quaternion.Inverse(lr) * v, ls);
        }

        // Puts another transform (a RectTransform) in this one's place on the same GameObject.
        internal void ReplaceWith(Transform t)
        {
            t.go = go; t.lp = lp; t.lr = lr; t.ls = ls; t.parentTr = parentTr; t.children = children;
            if (parentTr != null) parentTr.children[parentTr.children.IndexOf(this)] = t;
            foreach (Transform c in children) c.parentTr = t;
            go.components[go.components.IndexOf(this)] = t;
            go.tr = t;
            children = new List<Transform>();
            parentTr = null;
            destroyed = true;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }

        internal RectTransform() { }
    }
}
