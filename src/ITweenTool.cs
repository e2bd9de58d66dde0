/*
 * Gives scripts one static entry point for object and UI animation, wrapping SA_iTween for shakes,
 * punches, moves and scales, and DOTween for fills, fades, local moves and DOTweenAnimation
 * components. Each method that takes a GameObject returns without effect when it is null or
 * destroyed. Completion hooks call LuaFunSet.FireEvent with a caller-given name, so an event
 * string links a finished tween back to script code. DoScale is the only method that hands back
 * its Tweener, which PauseTweenAnim can later pause.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using DG.Tweening.Core;
using SA.Common.Animation;
using UnityEngine.Events;

public class ITweenTool
{
    public static void ShakePosition(GameObject go,Vector3 amount, float time)
    {
        if(null == go)
        {
            return;
        }       
        SA_iTween.ShakePosition(go, amount, time);
    }

    public static void MoveBy(GameObject go, Vector3 amount, float time)
    {
        if (null == go)
        {
            return;
        }
        SA_iTween.MoveBy(go, amount, time);
    }


    public static void PunchPosition(GameObject go, Vector3 amount, float time)
    {
        if (null == go)
        {
            return;
        }
        SA_iTween.PunchPosition(go, amount, time);
    }


    public static void PunchScale(GameObject go, Vector3 amount, float time)
    {
        if (null == go)
        {
            return;
        }
        SA_iTween.PunchScale(go, amount, time);
    }

    public static void ScaleTo(GameObject go, float scale, float time)
    {
        if (null == go)
        {
            return;
        }
        // Scales all three axes alike: a scale of 2 aims at (2, 2, 2), whatever the object's
        // current proportions.
        SA_iTween.ScaleTo(go, Vector3.one * scale, time);
    }

    public static void DoFillAmoutAnim(GameObject go, float endValue, float duration)
    {
        if (null == go)
        {
            return;
        }

        // The fill tween needs an Image on this very object, because children are not searched.
        Image image = go.GetComponent<Image>();
        if (null == image)
        {
            Log.Error("DoFillAmout无法找到Image 在{0}上", go.name);
            return;
        }

        image.DOFillAmount(endValue, duration);
    }

    public static void StopSATween(GameObject go)
    {
        if (null == go)
        {
            return;
        }
        SA_iTween.Stop(go);
    }

    /// <summary>
    /// Hooks only the first DOTweenAnimation found. Each call adds another listener, so calling it
    /// twice for the same object makes one completion fire the event twice.
    /// </summary>
    public static void DoTweenAnimCompile(GameObject obj, string funcName)
    {
        if (obj)
        {
            DOTweenAnimation anim = obj.GetComponent<DOTweenAnimation>();
            if (anim != null && anim.onComplete != null)
                anim.onComplete.AddListener(() =>
                {
                    LuaFunSet.FireEvent(funcName);
                });
        }
    }

    public static void DoTweenAnimCompileById(GameObject obj, string funcName, string tweenId)
    {
        if (obj)
        {
            // Hooks every DOTweenAnimation whose id equals tweenId, so several components sharing
            // an id each fire the event when they complete.
            DOTweenAnimation[] anim = obj.GetComponents<DOTweenAnimation>();
            for (int i = 0; i < anim.Length; i++)
            {
                if (tweenId == anim[i].id && anim != null && anim[i].onComplete != null)
                    anim[i].onComplete.AddListener(() =>
                    {
                        LuaFunSet.FireEvent(funcName);
                    });
            }

        }
    }
    public static void DoTweenSetAutoKill(GameObject obj, bool isAutoKill)
    {
        if (obj)
        {
            DOTweenAnimation anim = obj.GetComponent<DOTweenAnimation>();
            if (anim != null)
            {
                anim.autoKill = isAutoKill;
            }
        }
    }

    public static void DoTweenSetAutoKillById(GameObject obj, bool isAutoKill, string tweenId)
    {
        if (obj)
        {
            DOTweenAnimation[] anim = obj.GetComponents<DOTweenAnimation>();
            for (int i = 0; i < anim.Length; i++)
            {
                if (anim != null && anim[i].id == tweenId)
                {
                    anim[i].autoKill = isAutoKill;
                }
            }
        }
    }

    public static void PlayeTweenAnim(GameObject obj, string tweenId)
    {
        if (obj)
        {
            DOTweenAnimation anim = obj.GetComponent<DOTweenAnimation>();
            if (anim != null)
            {
                // An empty id plays through DOPlay with no id filter, while any other id limits
                // DOPlayById to tweens with that id.
                if (tweenId == string.Empty)
                {
                    anim.DOPlay();
                }
                else
                {
                    anim.DOPlayById(tweenId);
                }                     
            }
        }
    }

    public static void DoLocalMove(GameObject go, float x, float y, float z, float duration)
    {
        if (go)
        {
            // Moves in the parent's space. The false leaves snapping off, so fractional
            // coordinates are used as given.
            go.transform.DOLocalMove(new Vector3(x, y, z), duration, false);
        }

    }

    public static void DoLocalMoveWithDelayTime(GameObject go, float x, float y, float z, float duration, float delayTime)
    {
        if (go)
        {
            go.transform.DOLocalMove(new Vector3(x, y, z), duration, false).SetDelay(delayTime);
        }

    }

    public static void DoLocalMoveFrom(GameObject go, float x, float y, float z, float duration, float delayTime)
    {
        if (go)
        {
            // From() turns (x, y, z) into the starting point, so after the delay the object moves
            // from there back to the position it had when called.
            go.transform.DOLocalMove(new Vector3(x, y, z), duration, false).SetDelay(delayTime).From();
        }
    }

    /// <summary>
    /// Returns null when the object is missing or has no RectTransform, so callers must check the
    /// result before using it. An empty eventName adds no completion callback.
    /// </summary>
    public static Tweener DoScale(GameObject obj, float scale, float duration, string eventName, float delayTime)
    {
        Tweener tween = null;
        if (obj)
        {
            RectTransform target = obj.GetComponent<RectTransform>();
            if (target)
            {
                tween = target.DOScale(scale, duration).SetDelay(delayTime);

                if (eventName != string.Empty)
                {
                    tween.OnComplete(() =>
                    {
                        LuaFunSet.FireEvent(eventName);
                    });
                }
            }
        }

        return tween;
    }

    public static void DoTweenAnimRestart(GameObject obj, string tweenId)
    {
        if (obj)
        {
            DOTweenAnimation anim = obj.GetComponent<DOTweenAnimation>();
            if (anim != null)
            {
                if (tweenId == string.Empty)
                {
                    // An empty id restarts with no id filter; otherwise only tweens with tweenId
                    // restart.
                    anim.DORestart(false);
                }
                else
                {
                    anim.DORestartById(tweenId);
                }
            }
        }
    }

    public static void DoTweenAnimRewind(GameObject obj)
    {
        if (obj)
        {
            DOTweenAnimation anim = obj.GetComponent<DOTweenAnimation>();
            if (anim != null)
            {
                anim.DORewind();
            }
        }
    }

    public static void DoTweenFade(GameObject obj, float alpha, float time, string eventName)
    {
        if (obj)
        {
            // Every active Graphic under the object, itself included, gets its own fade. Each fade
            // fires the event on completion, so a panel holding one Image and two Texts raises
            // eventName three times. Passing "none" skips the callback.
            Component[] arr = obj.GetComponentsInChildren<Component>();
            foreach (var element in arr)
            {
                if (element is Graphic)
                {
                    Tweener fade = (element as Graphic).DOFade(alpha, time);
                    if (eventName != "none")
                    {
                        fade.OnComplete(() =>
                        {
                            LuaFunSet.FireEvent(eventName);
                        });
                    }
                }
            }
        }
    }

    public static void SetTweenLoop(GameObject obj, string tweenId, int time)
    {

        if (obj)
        {
            DOTweenAnimation[] anim = obj.GetComponents<DOTweenAnimation>();
            if (anim != null)
            {
                for (int i = 0; i < anim.Length; i++)
                {
                    if (tweenId == anim[i].id)
                    {
                        // Only the loops field of matching components changes; no tween is
                        // restarted here.
                        anim[i].loops = time;
                    }
                }
            }
        }
    }

    public static void PauseObjTweenAnim(GameObject obj)
    {
        if (obj)
        {
            // Pauses through every DOTweenAnimation component on the object, not just the first.
            DOTweenAnimation[] anim = obj.GetComponents<DOTweenAnimation>();
            if (anim != null)
            {
                for (int i = 0; i < anim.Length; i++)
                {
                    anim[i].DOPause();
                }
            }
        }
    }

    public static void PauseTweenAnim(Tweener tween)
    {
        if (tween != null)
        {
            tween.Pause();
        }
    }

    public static void  RotateAndRotateBack(GameObject go, float x, float y, float z, float duration)
    {
        if (go)
        {
            Sequence sequence = DOTween.Sequence();
            // The return rotation starts inside a callback instead of being appended, so it runs
            // as its own tween after the sequence ends. It turns to zero rotation rather than back
            // to the starting angle.
            sequence.Append(go.transform.DORotate(new Vector3(x, y, z), duration, RotateMode.Fast)).
            AppendCallback(()=> { go.transform.DORotate(Vector3.zero, duration, RotateMode.Fast); });
           
        }
      
    }
}
