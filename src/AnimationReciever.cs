/*
 * Fires the Lua event FinishedBlood with the text of BloodTag whenever Finished is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimationReciever : MonoBehaviour
{
    public Text BloodTag;

    // Use this for initialization
    void Start()
    {

    }

    public void Finished()
    {
        LuaFunSet.FireEvent("FinishedBlood", BloodTag.text);
    }
}
