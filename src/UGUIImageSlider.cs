using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UGUIImageSlider : MonoBehaviour
{
    private Sequence mScoreSequence;

    void Start()
    {
        mScoreSequence = DOTween.Sequence();
        // Kept alive after finishing so later calls can keep appending; PlayImageFillAmount before
        // Start would find no sequence.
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
            mScoreSequence.Append(DOTween.To(value =>
            {
                slider.fillAmount = value;
            }, fromNum, toNum, time).OnComplete(() =>
            {
                LuaFunSet.FireEvent(eventName, key);
            }));
        }
    }
}
