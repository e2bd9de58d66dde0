using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

//数值上下波动动效 需要挂载到Text组件上
public class RollLabelNum : MonoBehaviour
{
    /// <summary>
    /// 扩展 
    /// 1.可以利用 Text 的技术框架 显示 非 整数 数字。。
    /// </summary>
    Sequence mScoreSequence;

    void Start()
    {
        // A started sequence takes no more tweens, so each call makes a new one that first waits
        // out what is left of the one before (this one at first); tweens play one after another
        // and are not replaced. One made by a call before Start is kept, so later calls queue
        // after it.
        mScoreSequence = mScoreSequence ?? DOTween.Sequence();
        mScoreSequence.SetAutoKill(false);
    }

    /// <summary>
    /// 按照time 为时间 把数字 从 fromNum 变化为 toNum
    /// </summary>
    /// <param name="title"></param>
    /// <param name="time"></param>
    /// <param name="toNum"></param>
    public void PlayerNumChange(string title, int fromNum, int toNum, float time, string endStr,string eventName)
    {
        Text text = gameObject.GetComponent<Text>();
        if (null == text)
        {
            Log.Error("此功能需要 控件 text 支持");
        }
        mScoreSequence = DOTween.Sequence().AppendInterval(mScoreSequence.Duration() - mScoreSequence.Elapsed()).Append(
            DOTween.To(
                value =>
                {
                    // Floor keeps intermediate values as whole numbers, for example 12.7 shows as
                    // 12.
                    double currentValue = System.Math.Floor(value);
                    text.text = title + currentValue + string.Empty + endStr;
                },
                fromNum,
                toNum, time
                ).OnComplete(() =>
                {
                    // The tween counts in floats, exact only up to 16777216, so the end shows toNum
                    // itself.
                    text.text = title + toNum + string.Empty + endStr;
                    // Fires when this tween finishes, not when the whole sequence finishes.
                    LuaFunSet.FireEvent(eventName, null);
                }
                )
            );

    }

}
