/*
 * On Start, waits delayTime seconds, then fires eventName through Eventer and through Lua.
 */
using UnityEngine;

public class DelayFireEvent : MonoBehaviour {
    public string eventName = string.Empty;
    public float delayTime;

    void Start() {
        Invoke("CallEvent", delayTime);
    }

    void CallEvent() {
        Eventer.Fire(eventName);
        LuaFunSet.FireEvent(eventName, null);
    }
}
