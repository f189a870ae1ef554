// Stand-in for the Unity engine (UnityEngine): Transform hierarchy with real TRS math, RectTransform layout values.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp, ls = Vector3.one;
        Quaternion lr = Quaternion.identity;
        /// <summary>
        /// In this stub only this transform's own setters and SetParent raise the flag, so moving a
        /// parent leaves its children's flags unchanged, unlike Unity, which flags the children
        /// too.
        /// </summary>
        public bool hasChanged = true;

        public Vector3 localPosition { get { return lp; } set { lp = value; hasChanged = true; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; hasChanged = true; } }
        public Vector3 localScale { get { return ls; } set { ls = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 position
        {
            get { return parentValue == null ? lp : parentValue.TransformPoint(lp); }
            set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentValue == null ? lr : parentValue.rotation * lr; }
            set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return parentValue == null ? ls : Vector3.Scale(parentValue.lossyScale, ls); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Matrix4x4 localToWorldMatrix
        {
            get { var m = Matrix4x4.TRS(lp, lr, ls); return parentValue == null ? m : parentValue.localToWorldMatrix * m; }
        }
        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 TransformPoint(Vector3 p) { p = lr * Vector3.Scale(ls, p) + lp; return parentValue == null ? p : parentValue.TransformPoint(p); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentValue != null) p = parentValue.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(lr) * (p - lp), ls);
        }
        public Vector3 TransformVector(Vector3 v) { v = lr * Vector3.Scale(ls, v); return parentValue == null ? v : parentValue.TransformVector(v); }
        public Vector3 InverseTransformVector(Vector3 v)
        {
            if (parentValue != null) v = parentValue.InverseTransformVector(v);
            return Div(Quaternion.Inverse(lr) * v, ls);
        }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        static Vector3 Div(Vector3 v, Vector3 s) { return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z); }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
        public void Translate(Vector3 translation, Space relativeTo) { position += relativeTo == Space.World ? translation : TransformDirection(translation); }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = lr * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = lr * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public Transform parent { get { return parentValue; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t.parentValue != null) t = t.parentValue; return t; } }
        public int childCount { get { return children.Count; } }
        /// <summary>
        /// An out-of-range index throws ArgumentOutOfRangeException from the list here, unlike
        /// Unity, which throws a UnityException about the child being out of bounds.
        /// </summary>
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentValue || destroyed) return;
            for (var t = p; t != null; t = t.parentValue) if (t == this) return;
            var go = gameObject;
            bool was = go.activeInHierarchy;
            Vector3 wp = position, wsc = lossyScale; Quaternion wr = rotation;
            if (parentValue != null) { parentValue.children.Remove(this); go.sceneHandle = root.gameObject.sceneHandle; }
            parentValue = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                rotation = wr; position = wp;
                localScale = p == null ? wsc : Div(wsc, p.lossyScale);
            }
            hasChanged = true;
            bool now = go.activeInHierarchy;
            if (!was && now) EngineHost.ActivateTree(go);
            else if (was && !now) EngineHost.DeactivateTree(go);
        }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentValue) if (t == p) return true; return false; }
        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is in this stub, unlike Unity, which reorders it
            // among the scene's root objects.
            if (parentValue == null) return;
            var l = parentValue.children;
            l.Remove(this);
            l.Insert(System.Math.Max(0, System.Math.Min(index, l.Count)), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.gameObject._name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public Transform FindChild(string n) { return Find(n); }

        internal virtual void CopyTo(Transform t) { t.lp = lp; t.lr = lr; t.ls = ls; }
        internal RectTransform ToRect()
        {
            var r = (RectTransform)gameObject.CreateComponent(typeof(RectTransform));
            var go = gameObject;
            go.comps.Remove(r); go.comps[0] = r;
            CopyTo(r);
            r.parentValue = parentValue;
            if (parentValue != null) parentValue.children[parentValue.children.IndexOf(this)] = r;
            foreach (var c in children) { c.parentValue = r; r.children.Add(c); }
            destroyed = true;
            return r;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        Vector2 amin = new Vector2(0.5f, 0.5f), amax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f), size = new Vector2(100f, 100f);

        public Vector2 anchorMin { get { return amin; } set { var a = anchoredPosition; amin = value; anchoredPosition = a; } }
        public Vector2 anchorMax { get { return amax; } set { var a = anchoredPosition; amax = value; anchoredPosition = a; } }
        public Vector2 pivot { get { return piv; } set { var a = anchoredPosition; piv = value; anchoredPosition = a; } }
        public Vector2 sizeDelta { get { return size; } set { var a = anchoredPosition; size = value; anchoredPosition = a; } }
        public Rect rect
        {
            get
            {
                var s = size + Vector2.Scale(amax - amin, ParentSize());
                return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y);
            }
        }
        Vector2 ParentSize() { return parentValue is RectTransform p ? p.rect.size : Vector2.zero; }
        Vector2 AnchorReference()
        {
            if (!(parentValue is RectTransform p)) return Vector2.zero;
            var pr = p.rect;
            var a = amin + Vector2.Scale(amax - amin, piv);
            return new Vector2(pr.x + a.x * pr.width, pr.y + a.y * pr.height);
        }
        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorReference(); }
            set { var r = AnchorReference() + value; localPosition = new Vector3(r.x, r.y, localPosition.z); }
        }
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(size, piv); }
            set { var d = value - offsetMin; sizeDelta = size - d; anchoredPosition += Vector2.Scale(d, Vector2.one - piv); }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(size, Vector2.one - piv); }
            set { var d = value - offsetMax; sizeDelta = size + d; anchoredPosition += Vector2.Scale(d, piv); }
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
        internal override void CopyTo(Transform t)
        {
            base.CopyTo(t);
            if (t is RectTransform r) { r.amin = amin; r.amax = amax; r.piv = piv; r.size = size; }
        }
    }
}
