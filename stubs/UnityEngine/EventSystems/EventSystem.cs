// Stand-in for UnityEngine.EventSystems' EventSystem, raycasters and event data (UnityEngine.UI), written from the callers in src/.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        protected override void OnEnable()
        {
            // The last enabled system becomes current, and disabling it leaves current null even
            // if other systems are still enabled; Unity keeps a list and makes the next remaining
            // system current.
            current = this;
        }

        protected override void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }

        // Asks every active raycaster, then orders the hits front to back as Unity does.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            BaseRaycaster.s_Active.RemoveAll(m => m == null);
            foreach (BaseRaycaster module in BaseRaycaster.s_Active.ToArray())
            {
                if (module.IsActive())
                {
                    module.Raycast(eventData, raycastResults);
                }
            }
            raycastResults.Sort(Compare);
        }

        static int Compare(RaycastResult l, RaycastResult r)
        {
            if (l.module != r.module)
            {
                Camera lc = l.module.eventCamera, rc = r.module.eventCamera;
                if (lc != null && rc != null && lc.depth != rc.depth)
                {
                    return rc.depth.CompareTo(lc.depth);
                }
                if (l.module.sortOrderPriority != r.module.sortOrderPriority)
                {
                    return r.module.sortOrderPriority.CompareTo(l.module.sortOrderPriority);
                }
                if (l.module.renderOrderPriority != r.module.renderOrderPriority)
                {
                    return r.module.renderOrderPriority.CompareTo(l.module.renderOrderPriority);
                }
            }
            // Sorting layer ids stand for their layer order here.
            if (l.sortingLayer != r.sortingLayer)
            {
                return r.sortingLayer.CompareTo(l.sortingLayer);
            }
            if (l.sortingOrder != r.sortingOrder)
            {
                return r.sortingOrder.CompareTo(l.sortingOrder);
            }
            if (l.depth != r.depth && l.module == r.module)
            {
                return r.depth.CompareTo(l.depth);
            }
            if (l.distance != r.distance)
            {
                return l.distance.CompareTo(r.distance);
            }
            return l.index.CompareTo(r.index);
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> s_Active = new List<BaseRaycaster>();

        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority { get { return int.MinValue; } }
        public virtual int renderOrderPriority { get { return int.MinValue; } }

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        protected override void OnEnable()
        {
            if (!s_Active.Contains(this))
            {
                s_Active.Add(this);
            }
        }

        protected override void OnDisable()
        {
            s_Active.Remove(this);
        }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
    }

    public abstract class AbstractEventData
    {
        protected bool m_Used;

        public virtual bool used { get { return m_Used; } }

        public virtual void Use()
        {
            m_Used = true;
        }
    }

    public class BaseEventData : AbstractEventData
    {
        /// <summary>
        /// The event system argument is dropped; Unity keeps it to expose the current input module
        /// and selected object.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public GameObject pointerPress;
        public GameObject pointerDrag;
        public RaycastResult pointerCurrentRaycast;
        public RaycastResult pointerPressRaycast;
        public bool eligibleForClick;
        public int pointerId = -1;
        public Vector2 position;
        public Vector2 delta;
        public Vector2 pressPosition;
        public Vector2 scrollDelta;
        public bool dragging;
        public InputButton button;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Camera pressEventCamera { get { return pointerPressRaycast.module == null ? null : pointerPressRaycast.module.eventCamera; } }
    }
}
