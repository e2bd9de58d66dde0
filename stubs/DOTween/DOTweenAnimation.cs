// Stand-in for DOTween Pro's DOTweenAnimation component (DG.Tweening), written from the callers in src/.
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DG.Tweening.Core
{
    /// <summary>
    /// Only these types exist in this stub, unlike DOTween Pro's longer list with rotation punches
    /// and shakes; None and any other value make CreateTween build nothing.
    /// </summary>
    public enum DOTweenAnimationType
    {
        None = 0, Move = 1, LocalMove = 2, Rotate = 3, LocalRotate = 4, Scale = 5, Color = 6, Fade = 7, Text = 8,
        PunchPosition = 9, PunchScale = 11, ShakePosition = 12
    }
}

namespace DG.Tweening
{
    // A tween set up in the inspector (prefab fields); its tween targets this GameObject.
    public class DOTweenAnimation : MonoBehaviour
    {
        public DOTweenAnimationType animationType;
        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType;
        public string id = string.Empty;
        public bool isFrom;
        public bool isIndependentUpdate;
        public bool isActive = true;
        public bool autoPlay = true;
        public bool autoKill = true;
        public Vector3 endValueV3;
        public float endValueFloat;
        public Color endValueColor = new Color(1f, 1f, 1f, 1f);
        public string endValueString = string.Empty;
        // As in DOTween Pro: without hasOnComplete the event is dropped when the tween is made.
        public bool hasOnComplete;
        public UnityEvent onComplete = new UnityEvent();
        public Tween tween;

        void Awake()
        {
            if (isActive)
                CreateTween();
        }

        void OnDestroy()
        {
            if (tween != null)
                tween.Kill(false);
            tween = null;
        }

        public void CreateTween()
        {
            Transform tr = transform;
            Tweener t = null;
            switch (animationType)
            {
                case DOTweenAnimationType.Move: t = tr.DOMove(endValueV3, duration); break;
                case DOTweenAnimationType.LocalMove: t = tr.DOLocalMove(endValueV3, duration); break;
                case DOTweenAnimationType.Rotate: t = tr.DORotate(endValueV3, duration); break;
                case DOTweenAnimationType.LocalRotate: t = tr.DOLocalRotate(endValueV3, duration); break;
                case DOTweenAnimationType.Scale: t = tr.DOScale(endValueV3, duration); break;
                case DOTweenAnimationType.PunchPosition: t = tr.DOPunchPosition(endValueV3, duration); break;
                case DOTweenAnimationType.PunchScale: t = tr.DOPunchScale(endValueV3, duration); break;
                case DOTweenAnimationType.ShakePosition: t = tr.DOShakePosition(duration, endValueV3); break;
                case DOTweenAnimationType.Color:
                case DOTweenAnimationType.Fade:
                    // Colour and fade look only for a UI Graphic here, so without one no tween is
                    // made; DOTween Pro also tweens SpriteRenderers, Renderer materials and other
                    // targets.
                    Graphic g = GetComponent<Graphic>();
                    if (g != null)
                        t = animationType == DOTweenAnimationType.Color ? g.DOColor(endValueColor, duration) : g.DOFade(endValueFloat, duration);
                    break;
                case DOTweenAnimationType.Text:
                    Text text = GetComponent<Text>();
                    if (text != null)
                        t = text.DOText(endValueString, duration);
                    break;
            }
            if (t == null)
                return;
            if (isFrom)
                t.From();
            t.target = gameObject;
            t.id = id;
            t.loops = loops;
            t.loopType = loopType;
            t.SetDelay(delay).SetEase(easeType).SetAutoKill(autoKill).SetUpdate(isIndependentUpdate);
            Tween created = t;
            t.onKill = () =>
            {
                if (tween == created)
                    tween = null;
            };
            if (hasOnComplete)
            {
                if (onComplete != null)
                    t.OnComplete(onComplete.Invoke);
            }
            else
            {
                onComplete = null;
            }
            t.isPlaying = autoPlay;
            tween = t;
        }

        public void DOPlay()
        {
            foreach (var t in Mine(null))
                t.Play();
        }

        public void DOPlayById(string id)
        {
            foreach (var t in Mine(id))
                t.Play();
        }

        /// <summary>
        /// fromHere is ignored in this stub, unlike DOTween Pro, where it first re-evaluates a
        /// relative tween from the current position.
        /// </summary>
        public void DORestart(bool fromHere = false)
        {
            foreach (var t in Mine(null))
                t.Restart(true);
        }

        public void DORestartById(string id)
        {
            foreach (var t in Mine(id))
                t.Restart(true);
        }

        public void DORewind()
        {
            foreach (var t in Mine(null))
                t.Rewind(true);
        }

        public void DOPause()
        {
            foreach (var t in Mine(null))
                t.isPlaying = false;
        }

        // The tweens of every DOTweenAnimation on this GameObject, with the id if one is given.
        System.Collections.Generic.List<Tween> Mine(string byId)
        {
            GameObject go = gameObject;
            return DOTween.Find(t => ReferenceEquals(t.target, go) && (byId == null || Equals(t.id, byId)));
        }
    }
}
