/*
 * Records Lua callback ids against a GameObject and fires a LuaCallbackDispose event for each id
 * when the object is destroyed or when disposal is called directly.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventListenerCleaner : MonoBehaviour{
	List<double> luaFunctionIdList = new List<double>(2);

	public void DisposeLuaFunctionCallback(){
		if(null == luaFunctionIdList)
			return;

		int count = luaFunctionIdList.Count;
		for(int i = 0; i < count; ++ i){
			LuaFunSet.FireEvent("LuaCallbackDispose", luaFunctionIdList[i]);
		}
		// A null list makes later disposal calls return early and makes Trace drop new ids, so
		// each id is released only once.
		luaFunctionIdList = null;
	}

	// A destroyed object releases the callbacks bound to it.
	void OnDestroy(){
		DisposeLuaFunctionCallback();
	}

	static public void Trace(GameObject go, double newLuaFunctionCallbackId){
		EventListenerCleaner cleaner = go.GetComponent<EventListenerCleaner>();
		if(cleaner == null)
			cleaner = go.AddComponent<EventListenerCleaner>();
		if(null != cleaner.luaFunctionIdList)
			cleaner.luaFunctionIdList.Add(newLuaFunctionCallbackId);
	}
}
