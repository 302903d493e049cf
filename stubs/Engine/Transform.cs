// Stand-in for UnityEngine.Transform and RectTransform: the parent/child hierarchy with local and world
// pose kept consistent, directions, Translate/Rotate/RotateAround, and the RectTransform layout values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentRaw;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPositionRaw;
        internal Quaternion localRotationRaw = Quaternion.identity;
        internal Vector3 localScaleRaw = Vector3.one;

        public Transform parent { get { return parentRaw; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t.parentRaw != null) t = t.parentRaw; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int i) { return children[i]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
        /// <summary>
        /// Every root transform reports sibling index 0 here, and SetSiblingIndex leaves roots
        /// where they are; in Unity the root objects of a scene have their own order, which these
        /// calls read and change.
        /// </summary>
        public int GetSiblingIndex() { return parentRaw == null ? 0 : parentRaw.children.IndexOf(this); }
        public void SetSiblingIndex(int i)
        {
            if (parentRaw == null) return;
            parentRaw.children.Remove(this);
            parentRaw.children.Insert(Mathf.Clamp(i, 0, parentRaw.children.Count), this);
        }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        internal void AttachTo(Transform p)
        {
            parentRaw = p;
            if (p != null) p.children.Add(this);
        }
        internal void ReplaceWith(Transform nt)
        {
            nt.localPositionRaw = localPositionRaw; nt.localRotationRaw = localRotationRaw; nt.localScaleRaw = localScaleRaw;
            nt.parentRaw = parentRaw;
            if (parentRaw != null) parentRaw.children[parentRaw.children.IndexOf(this)] = nt;
            foreach (Transform c in children) { c.parentRaw = nt; nt.children.Add(c); }
            children.Clear();
        }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentRaw) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            bool wasActive = go.activeInHierarchy;
            if (parentRaw != null) parentRaw.children.Remove(this);
            AttachTo(p);
            if (p != null && p.go.isAsset) go.isAsset = true;
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScaleRaw = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool nowActive = go.activeInHierarchy;
            if (wasActive && !nowActive) EngineLoop.Deactivate(go);
            else if (!wasActive && nowActive) EngineLoop.Activate(go);
        }
        static float Div(float a, float b) { return Math.Abs(b) < 1e-9f ? a : a / b; }

        public Vector3 localPosition { get { return localPositionRaw; } set { localPositionRaw = value; } }
        public Quaternion localRotation { get { return localRotationRaw; } set { localRotationRaw = value.normalized; } }
        public Vector3 localScale { get { return localScaleRaw; } set { localScaleRaw = value; } }
        public Vector3 localEulerAngles { get { return localRotationRaw.eulerAngles; } set { localRotationRaw = Quaternion.Euler(value); } }
        public Vector3 position
        {
            get { return parentRaw == null ? localPositionRaw : parentRaw.TransformPoint(localPositionRaw); }
            set { localPositionRaw = parentRaw == null ? value : parentRaw.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentRaw == null ? localRotationRaw : parentRaw.rotation * localRotationRaw; }
            set { localRotationRaw = (parentRaw == null ? value : Quaternion.Inverse(parentRaw.rotation) * value).normalized; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        internal Vector3 lossyScale { get { return parentRaw == null ? localScaleRaw : Vector3.Scale(parentRaw.lossyScale, localScaleRaw); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

        internal Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPositionRaw + localRotationRaw * Vector3.Scale(localScaleRaw, p);
            return parentRaw == null ? local : parentRaw.TransformPoint(local);
        }
        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentRaw == null ? p : parentRaw.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotationRaw) * (inParent - localPositionRaw);
            return new Vector3(Div(v.x, localScaleRaw.x), Div(v.y, localScaleRaw.y), Div(v.z, localScaleRaw.z));
        }
        internal Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        public void Translate(float x, float y, float z, Space space) { Translate(new Vector3(x, y, z), space); }
        public void Translate(Vector3 d, Space space) { position += space == Space.Self ? TransformDirection(d) : d; }
        public void Rotate(Vector3 axis, float angle, Space space)
        {
            if (space == Space.Self) localRotation = localRotationRaw * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);

        /// <summary>
        /// anchoredPosition is just the x and y of localPosition here; Unity measures it from the
        /// anchor reference point, so the two agree only while that point lies on the parent's
        /// pivot, as with the default centred anchors and pivot.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        RectTransform parentRect { get { return parentRaw as RectTransform; } }
        Vector2 parentSize
        {
            get
            {
                RectTransform p = parentRect;
                return p == null ? new Vector2(Screen.width, Screen.height) : p.rect.size;
            }
        }
        public Rect rect
        {
            get
            {
                Vector2 ps = parentSize;
                float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * ps.x;
                float h = sizeDelta.y + (anchorMax.y - anchorMin.y) * ps.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = parentSize;
            if (axis == Axis.Horizontal) sizeDelta = new Vector2(size - (anchorMax.x - anchorMin.x) * ps.x, sizeDelta.y);
            else sizeDelta = new Vector2(sizeDelta.x, size - (anchorMax.y - anchorMin.y) * ps.y);
        }
    }
}
