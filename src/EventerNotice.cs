/*
 * Fires the Lua event eventName once on Start. When delay exceeds 0.01 it waits delay seconds via
 * Invoke; otherwise it fires at once.
 */
using UnityEngine;

public class EventerNotice : MonoBehaviour {

	public string	eventName;
	public float	delay;
	
	void Start() {
		if (delay > 0.01f)
			Invoke("CallEvent", delay);
		else
			LuaFunSet.FireEvent(eventName, null);
	}
	
	void CallEvent() {
		LuaFunSet.FireEvent(eventName, null);
	}
}
