// Stands in for the Unity engine: Transform and RectTransform, a parent/children hierarchy with
// local and world position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        Transform parentField;
        readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        internal Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Transform parent { get { return parentField; } set { SetParent(value); } }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform p)
        {
            if (p == parentField) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            if (parentField) parentField.children.Remove(this);
            parentField = p;
            if (p) p.children.Add(this);
            position = pos;
            rotation = rot;
            localScale = p ? Div(scale, p.lossyScale) : scale;
            if (was != gameObject.activeInHierarchy) Engine.Activation(gameObject, !was);
        }

        internal void Detach()
        {
            if (parentField) parentField.children.Remove(this);
            parentField = null;
        }

        internal IEnumerable<Transform> Children() { return children.ToArray(); }

        static Vector3 Div(Vector3 a, Vector3 b) { return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z); }

        internal Vector3 lossyScale { get { return parentField ? Vector3.Scale(parentField.lossyScale, localScale) : localScale; } }

        Vector3 ToParent(Vector3 p) { return localPosition + localRotation * Vector3.Scale(localScale, p); }
        Vector3 FromParent(Vector3 p) { return Div(Quaternion.Inverse(localRotation) * (p - localPosition), localScale); }
        internal Vector3 ToWorld(Vector3 p) { p = ToParent(p); return parentField ? parentField.ToWorld(p) : p; }
        internal Vector3 FromWorld(Vector3 p) { return FromParent(parentField ? parentField.FromWorld(p) : p); }

        public Vector3 position
        {
            get { return parentField ? parentField.ToWorld(localPosition) : localPosition; }
            set { localPosition = parentField ? parentField.FromWorld(value) : value; }
        }

        public Quaternion rotation
        {
            get { return parentField ? parentField.rotation * localRotation : localRotation; }
            set { localRotation = parentField ? Quaternion.Inverse(parentField.rotation) * value : value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 forward { get { return rotation * new Vector3(0, 0, 1); } }
        public Vector3 up { get { return rotation * new Vector3(0, 1, 0); } }
        internal Vector3 right { get { return rotation * new Vector3(1, 0, 0); } }

        public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }
        public void Rotate(float xAngle, float yAngle, float zAngle) { localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle); }
        public void Translate(Vector3 translation) { position += rotation * translation; }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; }

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (parent is RectTransform p)
                {
                    Rect pr = p.rect;
                    size = new Vector2(size.x + pr.width * (anchorMax.x - anchorMin.x), size.y + pr.height * (anchorMax.y - anchorMin.y));
                }
                // The pivot is fixed at the centre here, so the rect always runs from minus half
                // the size to plus half; Unity offsets the rect by the RectTransform's pivot.
                return new Rect(-size.x / 2, -size.y / 2, size.x, size.y);
            }
        }
    }
}
