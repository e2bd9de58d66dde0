using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UGUIImageSlider : MonoBehaviour
{
    private Sequence mScoreSequence;

    void Start()
    {
        mScoreSequence = mScoreSequence ?? DOTween.Sequence();
        // A started sequence takes no more tweens, so each call queues in a new one that first
        // waits out what is left of the one before (this one at first); one made by a call before
        // Start is kept, so later calls queue after it.
        mScoreSequence.SetAutoKill(false);
    }

    public void PlayImageFillAmount(float fromNum, float toNum, float time,
        string eventName, string key)
    {
        var slider = this.gameObject.GetComponent<Image>();
        if(null == slider)
        {
            Log.Error("此功能需要 控件 image 支持");
            return;
        }
        // Non-filled images do nothing, and the event is never fired.
        if(slider.type == Image.Type.Filled)
        {
            mScoreSequence = DOTween.Sequence().AppendInterval(mScoreSequence.Duration() - mScoreSequence.Elapsed()).Append(DOTween.To(value =>
            {
                slider.fillAmount = value;
            }, fromNum, toNum, time).OnComplete(() =>
            {
                LuaFunSet.FireEvent(eventName, key);
            }));
        }
    }
}
