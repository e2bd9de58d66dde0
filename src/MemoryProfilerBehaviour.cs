/*
 * Debug component that, every two seconds of unscaled time, logs Lua memory in KB and dumps
 * objects held through the Lua object translator, each part switched on by a public flag.
 */
using UnityEngine;
using LuaInterface;

public class MemoryProfilerBehaviour : MonoBehaviourX
{
	public bool LogLuaMemory = true;                // 打印 Lua 内存使用情况
	public bool LogDotNetObjectHoldByLua = true;    // 打印 .NET Bind对象列表
	public bool LogGameObjectsHoldByLua = false;
	public bool LogRegistryObjects = false;
    public bool LogLfMgrObjects = false;

	float lastPrintTick = 0.0f;
	void Update()
	{
		// Uses unscaledTime, so logging keeps running when Time.timeScale is zero.
		if (Time.unscaledTime - lastPrintTick > 2.0f)  // 间隔 2s 打印一次
		{
            if (LogLuaMemory)
            {
                LuaState luaState = LuaManager.Ins.GetLuaState();
                if (null != luaState)
                { Debug.LogFormat("[lua] memory in use: {0} KB", luaState.LuaGC(LuaGCOptions.LUA_GCCOUNT)); }
            }

            if (LogLfMgrObjects)
            {
            }

			if (LogDotNetObjectHoldByLua || LogGameObjectsHoldByLua || LogRegistryObjects)
			{
                // GetLuaState is not null-checked here, so these three flags need the Lua state to
                // exist.
                var objTranslator = LuaInterface.ObjectTranslator.FromState(LuaManager.Ins.GetLuaState().L);
				if(LogDotNetObjectHoldByLua)
				{ objTranslator.DebugDumpObjects(); }

				if (LogGameObjectsHoldByLua)
				{ objTranslator.DebugDumpGameObjects(); }

				if(LogRegistryObjects)
				{ objTranslator.DebugRegistry(); }
			}

			lastPrintTick = Time.unscaledTime;
		}
	}
}
