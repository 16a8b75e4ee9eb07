// Stand-in for Unity's Transform and RectTransform, without rotation or scale: a RectTransform's
// anchors, pivot, offsets, size and position agree with each other and with its parent's rect.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        private List<Transform> _children = new List<Transform>();

        public Transform parent => _parent;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 position => (_parent == null ? Vector3.zero : _parent.position) + LocalOrigin;

        internal virtual Vector3 LocalOrigin => Vector3.zero;

        /// <summary>
        /// worldPositionStays is ignored, and the local values always stay as they are; Unity keeps
        /// them that way only for false and otherwise adjusts them to keep the world position.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
        }

        public void SetAsLastSibling()
        {
            _parent?._children.Remove(this);
            _parent?._children.Add(this);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return point - position;
        }

        public IEnumerator GetEnumerator()
        {
            // Iterates a copy, so reparenting or destroying children during the loop skips none;
            // Unity walks the live child list.
            return _children.ToArray().GetEnumerator();
        }

        internal override Component CopyFor()
        {
            Transform copy = (Transform)base.CopyFor();
            copy._parent = null;
            copy._children = new List<Transform>();
            return copy;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Scale(sizeDelta, pivot); }
            set
            {
                Vector2 max = offsetMax;
                sizeDelta = max - value;
                anchoredPosition = value + Scale(sizeDelta, pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 min = offsetMin;
                sizeDelta = value - min;
                anchoredPosition = min + Scale(sizeDelta, pivot);
            }
        }

        /// <summary>
        /// Relative to the pivot; the size is the anchors' share of the parent's rect plus
        /// sizeDelta (a root's is its sizeDelta).
        /// </summary>
        public Rect rect
        {
            get
            {
                RectTransform owner = parent as RectTransform;
                Rect area = owner == null ? new Rect(0f, 0f, 0f, 0f) : owner.rect;
                Vector2 size = Scale(anchorMax - anchorMin, new Vector2(area.width, area.height)) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        internal override Vector3 LocalOrigin
        {
            get
            {
                RectTransform owner = parent as RectTransform;
                if (owner == null) return Vector3.zero;
                Rect area = owner.rect;
                Vector2 anchor = anchorMin + Scale(anchorMax - anchorMin, pivot);
                return new Vector3(area.xMin + anchor.x * area.width + anchoredPosition.x, area.yMin + anchor.y * area.height + anchoredPosition.y, 0f);
            }
        }

        /// <summary>
        /// Bottom-left, top-left, top-right, bottom-right.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Vector3 origin = position;
            Rect area = rect;
            corners[0] = origin + new Vector3(area.xMin, area.yMin, 0f);
            corners[1] = origin + new Vector3(area.xMin, area.yMax, 0f);
            corners[2] = origin + new Vector3(area.xMax, area.yMax, 0f);
            corners[3] = origin + new Vector3(area.xMax, area.yMin, 0f);
        }

        private static Vector2 Scale(Vector2 left, Vector2 right)
        {
            return new Vector2(left.x * right.x, left.y * right.y);
        }
    }
}
