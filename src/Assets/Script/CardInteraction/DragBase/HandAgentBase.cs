/*
 * Keeps the visual state of an agent in hand. This is its arranged local position, rotation and
 * sorting order, the DOTween tweens that carry it back there, and a 2D box collider that can be
 * enlarged for a while. Callers set the Arranaged values and then call the tween or restore
 * methods to return to them. The drag handler calls KillPositionTween before it writes positions
 * directly. Interactable switches the AgentEventHanderBase on the same object, and
 * UpdateSelectTarget scales the agent from the drag delta in MoveDeltaWorldPos.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace Assets.Script.CardInteraction.DragBase
{
    public class HandAgentBase : MonoBehaviour
    {
        /// <summary>
        /// Identifier carried by the events HandItemManager fires when this agent is picked or
        /// used.
        /// </summary>
        public int LogicId;
        /// <summary>
        /// Passed with the use event in HandItemManager.UseItem.
        /// </summary>
        public int SortId=0;
        protected BoxCollider2D collider;
        /// <summary>
        /// Captured the first time ExpandCollider finds the collider; RestoreCollider returns to
        /// it.
        /// </summary>
        protected Vector2 orginalColliderSize = Vector2.zero;

        protected Tweener positionTweener;
        protected Tweener rotationTweener;
        protected Tweener scalTweener;

        /// <summary>
        /// Pointer delta since pick-up, written each drag frame by AgentEventHanderBase.OnDrag and
        /// read by UpdateSelectTarget.
        /// </summary>
        public Vector3 MoveDeltaWorldPos;

        private Vector3 arranagedPosition = Vector3.zero;
        private Vector3 arranagedRotation = Vector3.zero;
        /// <summary>
        /// Write-only from outside; RestoreArranagedSortingOrder applies it after a temporary
        /// order.
        /// </summary>
        private int arranagedSortingOrder;

        /// <summary>
        /// The collider is looked up on the first call, and its size is recorded only then. Each
        /// expanded axis becomes 9999 units and the other keeps its original size; for example,
        /// original (1,1.5) with expandX false and expandY true gives (1,9999).
        /// </summary>
        public void ExpandCollider(bool expandX, bool expandY)
        {
            if (null == collider)
            {
                collider = GetComponentInChildren<BoxCollider2D>();
                if (null != collider)
                {
                    orginalColliderSize = collider.size;
                }
            }

            if (null == collider)
            {
                return;
            }

            Vector2 expandedSize = new Vector2(expandX ? 9999f : orginalColliderSize.x, expandY ? 9999f : orginalColliderSize.y);
            collider.size = expandedSize;
        }

        /// <summary>
        /// Does nothing until ExpandCollider has located a collider.
        /// </summary>
        public void RestoreCollider()
        {
            if (null == collider)
            {
                return;
            }
            collider.size = orginalColliderSize;
        }

        public Tweener PositionTweener
        {
            get
            {
                return positionTweener;
            }
            set
            {
                positionTweener = value;
            }
        }

        public Tweener RotationTweener
        {
            get
            {
                return rotationTweener;
            }
            set
            {
                rotationTweener = value;
            }
        }

        public bool Interactable
        {
            // Reads as false when there is no event handler (HandCardEventHandler or HandItemEventAction).
            get { var eventHandler = GetComponent<AgentEventHanderBase>(); if (null != eventHandler) return eventHandler.enabled; return false; }
            set
            {
                var eventHandler = GetComponent<AgentEventHanderBase>();
                if (null != eventHandler)
                {
                    eventHandler.enabled = value;
                }
            }
        }

        /// <summary>
        /// Returns true only when a live, playing position tween was killed; a finished or paused
        /// tween is left as it is and false is returned.
        /// </summary>
        public bool KillPositionTween()
        {
            if (positionTweener != null)
            {
                if (positionTweener.IsActive() && positionTweener.IsPlaying())
                {
                    positionTweener.Kill();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the position instantly to the arranged position plus the offset, with no tween.
        /// </summary>
        public void MoveToPositionRelative(Vector3 deltaPosition)
        {

            transform.localPosition = arranagedPosition + deltaPosition;
        }

        public Vector3 ArranagedPosition
        {
            get
            {
                return arranagedPosition;
            }
            set
            {
                arranagedPosition = value;
            }
        }

        /// <summary>
        /// A playing rotation tween is killed first, so the new one starts from the current
        /// rotation; RotateMode.Fast takes the shortest path.
        /// </summary>
        public void TweenToArrangedRotation(float duration, bool keepUncompletedTweenDuration)
        {
            if (rotationTweener != null)
            {
                if (rotationTweener.IsActive() && rotationTweener.IsPlaying())
                {
                    rotationTweener.Kill();
                }

            }
            rotationTweener = transform.DOLocalRotate(arranagedRotation, duration, RotateMode.Fast);
        }

        public Vector3 ArranagedRotation
        {
            get
            {
                return arranagedRotation;
            }
            set
            {
                arranagedRotation = value;
            }
        }

        /// <summary>
        /// With keepUncompletedTweenDuration, the remaining time of an interrupted tween acts as a
        /// floor. A 0.5s tween killed at 0.2s has 0.3s left, so a requested 0.2s becomes 0.3s,
        /// while a requested 0.4s stays 0.4s.
        /// </summary>
        public virtual void TweenToArranagedPosition(float duration, bool keepUncompletedTweenDuration)
        {
            float validDuration = duration;
            if (positionTweener != null)
            {
                if (positionTweener.IsActive() && positionTweener.IsPlaying())
                {
                    if (keepUncompletedTweenDuration)
                    {
                        float uncompletedDuration = positionTweener.Duration(true) - positionTweener.fullPosition;
                        validDuration = Mathf.Max(uncompletedDuration, duration);
                    }
                    positionTweener.Kill();
                }

            }
            positionTweener = transform.DOLocalMove(arranagedPosition, validDuration, false);
        }

        /// <summary>
        /// The target is relative to the arranged position, so repeated calls with the same delta
        /// go to the same place.
        /// </summary>
        public void TweenToPositionRelative(Vector3 deltaPosition, float duration)
        {
            if (positionTweener != null)
            {
                if (positionTweener.IsActive() && positionTweener.IsPlaying())
                {
                    positionTweener.Kill();
                }

            }
            positionTweener = transform.DOLocalMove(arranagedPosition + deltaPosition, duration, false);
        }

        /// <summary>
        /// The target is relative to the current local position, so repeated calls add their
        /// offsets together.
        /// </summary>
        public void TweenToPositionMoveTo(Vector3 deltaPosition, float duration)
        {
            if (positionTweener != null)
            {
                if (positionTweener.IsActive() && positionTweener.IsPlaying())
                {
                    positionTweener.Kill();
                }

            }
            positionTweener = transform.DOLocalMove(transform.localPosition + deltaPosition, duration, false);
        }

        public int ArranagedSortingOrder
        {
            set
            {
                arranagedSortingOrder = value;
            }
        }

        /// <summary>
        /// Returns false and changes nothing when the object has no SortingGroup.
        /// </summary>
        public bool SetTempSortingOrder(int tempSortingOrder)
        {
            var sortingGroup = GetComponent<SortingGroup>();
            if (null != sortingGroup)
            {
                sortingGroup.sortingOrder = tempSortingOrder;
                return true;
            }
            return false;
        }

        public virtual void PlayEnterSelectTarget()
        {
        }

        public virtual void UpdateSelectTarget()
        {
            // Scale falls linearly as the drag rises: 1.2 at zero, 1.1 at 0.3, and held at 0.8
            // from 1.2 upward; a downward drag would give more than 1.2 and is clamped back to
            // 1.2.
            float offsetY = MoveDeltaWorldPos.y;
            float offsetYMax = 0.3f;
            float scale = 1.2f - (offsetY / offsetYMax) * 0.1f;
            scale = Mathf.Clamp(scale, 0.8f, 1.2f);
            transform.localScale = Vector3.one * scale;
        }

        public bool RestoreArranagedSortingOrder()
        {
            var sortingGroup = GetComponent<SortingGroup>();
            if (null != sortingGroup)
            {
                sortingGroup.sortingOrder = arranagedSortingOrder;
                return true;
            }
            return false;
        }
    }
}
