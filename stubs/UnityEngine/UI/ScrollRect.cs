// Stand-in for UnityEngine.UI's ScrollRect (UnityEngine.UI), written from the callers in src/.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Moves content inside the view by drags and scrolls, kept within the view's bounds (clamped movement).
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public float scrollSensitivity = 1f;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        Vector2 m_PointerStart, m_ContentStart;
        bool m_Dragging;

        RectTransform viewRect { get { return viewport != null ? viewport : (RectTransform)transform; } }

        // View and content bounds in the view's space; content smaller than the view is padded to its size.
        void Bounds(Vector2 move, out Vector2 viewMin, out Vector2 viewMax, out Vector2 min, out Vector2 max)
        {
            RectTransform view = viewRect;
            Rect v = view.rect;
            viewMin = v.min;
            viewMax = v.max;
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            min = new Vector2(float.MaxValue, float.MaxValue);
            max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 corner in corners)
            {
                Vector2 p = view.InverseTransformPoint(corner);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            min += move;
            max += move;
            Vector2 excess = (viewMax - viewMin) - (max - min);
            Vector2 pivot = content.pivot;
            if (excess.x > 0)
            {
                min.x -= excess.x * pivot.x;
                max.x += excess.x * (1 - pivot.x);
            }
            if (excess.y > 0)
            {
                min.y -= excess.y * pivot.y;
                max.y += excess.y * (1 - pivot.y);
            }
        }

        float GetNormalized(int axis)
        {
            Vector2 viewMin, viewMax, min, max;
            Bounds(Vector2.zero, out viewMin, out viewMax, out min, out max);
            float hidden = (max[axis] - min[axis]) - (viewMax[axis] - viewMin[axis]);
            if (hidden <= 0.001f)
            {
                return viewMin[axis] > min[axis] ? 1f : 0f;
            }
            return (viewMin[axis] - min[axis]) / hidden;
        }

        void SetNormalized(float value, int axis)
        {
            Vector2 viewMin, viewMax, min, max;
            Bounds(Vector2.zero, out viewMin, out viewMax, out min, out max);
            float hidden = (max[axis] - min[axis]) - (viewMax[axis] - viewMin[axis]);
            Vector2 pos = content.anchoredPosition;
            if (axis == 0)
            {
                pos.x += viewMin.x - value * hidden - min.x;
            }
            else
            {
                pos.y += viewMin.y - value * hidden - min.y;
            }
            SetContentAnchoredPosition(pos);
        }

        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalized(value.x, 0);
                SetNormalized(value.y, 1);
            }
        }

        // The shift that brings content moved by delta back inside the view.
        Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 viewMin, viewMax, min, max;
            Bounds(delta, out viewMin, out viewMax, out min, out max);
            Vector2 offset = Vector2.zero;
            if (horizontal)
            {
                if (min.x > viewMin.x) offset.x = viewMin.x - min.x;
                else if (max.x < viewMax.x) offset.x = viewMax.x - max.x;
            }
            if (vertical)
            {
                if (max.y < viewMax.y) offset.y = viewMax.y - max.y;
                else if (min.y > viewMin.y) offset.y = viewMin.y - min.y;
            }
            return offset;
        }

        void SetContentAnchoredPosition(Vector2 position)
        {
            Vector2 current = content.anchoredPosition;
            if (!horizontal) position.x = current.x;
            if (!vertical) position.y = current.y;
            if (position != current)
            {
                content.anchoredPosition = position;
                // The event fires at once on each change. Unity's ScrollRect raises onValueChanged
                // from LateUpdate, once per frame after the bounds or position changed, so a drag
                // and a set in the same frame give one call there but two here.
                onValueChanged.Invoke(normalizedPosition);
            }
        }

        void MoveTo(Vector2 position)
        {
            SetContentAnchoredPosition(position + CalculateOffset(position - content.anchoredPosition));
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null)
            {
                return;
            }
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStart);
            m_ContentStart = content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            Vector2 local;
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()
                || !RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out local))
            {
                return;
            }
            MoveTo(m_ContentStart + local - m_PointerStart);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                // Only the drag flag is cleared. Unity's ScrollRect keeps the content moving by
                // inertia after a drag and, in its default elastic mode, lets it pass the view's
                // edge and springs it back; here content never leaves the bounds and stops when
                // the pointer stops.
                m_Dragging = false;
            }
        }

        // Scroll events count down as positive, the UI counts up; a single-axis view takes the larger delta.
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || content == null)
            {
                return;
            }
            Vector2 delta = data.scrollDelta;
            delta.y *= -1;
            if (vertical && !horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
                delta.x = 0;
            }
            if (horizontal && !vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
                delta.y = 0;
            }
            MoveTo(content.anchoredPosition + delta * scrollSensitivity);
        }
    }
}
