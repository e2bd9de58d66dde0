/*
 * Bridges C# to a few global Lua functions: Init looks them up in LuaManager's current state, and
 * the other methods call them to fire events, fetch table strings or run the init callback. Event
 * calls pack the event name followed by its arguments into one shared static buffer that grows but
 * never shrinks, so calls must come from one thread at a time. Until Init runs, and again after
 * Unload, the FireEvent overloads return without doing anything, and GetTableString returns an
 * empty string before Init.
 */
using UnityEngine;
using System;
using LuaInterface;
using System.Reflection;
using System.Runtime.InteropServices;

public static class LuaFunSet
{
    //------------------------------------------------------------------
    private static LuaFunction luaInitCallBack = null;
    private static LuaFunction fireEvent = null;
    private static LuaFunction getTableString = null;
    /// <summary>
    /// Reused argument buffers: oneParam for single-value calls, allParam for name-plus-arguments
    /// calls; allParam starts at ten slots and is replaced by a larger array only when an event
    /// needs more.
    /// </summary>
    private static object[] oneParam = new object[1];
    private static object[] allParam = new object[10];

    //------------------------------------------------------------------
    private static string[] UIEventCallbackNames = new string[]
    {
        "LuaCallback0",
        "LuaCallback1",
        "LuaCallback2",
        "LuaCallback3",
    };

    //------------------------------------------------------------------

    private static string CheckStringResult(object[] rets, string callerMethodName)
    {
        // Anything other than exactly one string result, including a null result array, logs the
        // caller's name and yields an empty string, so callers never receive null.
        if (rets == null
        ||  rets.Length != 1
        || !(rets[0] is string))
        {
            Log.Error("Lua Return is NOT [string] in [{0}]", callerMethodName);
            return string.Empty;
        }

        return rets[0] as string;
    }
    //------------------------------------------------------------------
    public static void FireEvent(string name, params object[] arg)
    {
        // Silent no-op before Init binds the Lua function or after Unload clears it.
        if (null == fireEvent) {
            return;
        }

        // A null array, passed explicitly for the params argument, sends the event name alone.
        if (null == arg) {
            oneParam[0] = name;
            fireEvent.Call(null, 1, oneParam);
        }
        else
        {
            // One extra slot for the name: three arguments give argLength 4, laid out as [name,
            // a0, a1, a2].
            int argLength = arg.Length + 1;  

            // The buffer is shared, so entries past argLength can still hold values from earlier,
            // longer events.
            if (argLength > allParam.Length)
            {
                allParam = new object[argLength];
            }

            allParam[0] = name;

            for (int i = 1; i < argLength; i++)
            {
                allParam[i] = arg[i - 1];
            }

            fireEvent.Call(null, argLength, allParam);
        }
    }


    // 最大参数为 maxArgs 个
    //------------------------------------------------------------------
    public static void FireEvent(string name, int maxArgs, object[] arg)
    {
        if (null == fireEvent) {
            return;
        }

        // Caps the forwarded arguments at maxArgs: with four arguments and maxArgs 1, argLength is
        // 2 and only [name, arg[0]] is filled. arg must not be null, since its Length is read
        // directly.
        int argLength = Math.Min(arg.Length,maxArgs) + 1;

        if (argLength > allParam.Length)
        {
            allParam = new object[argLength];
        }

        allParam[0] = name;

        for (int i = 1; i < argLength; i++)
        {
            allParam[i] = arg[i - 1];
        }

        fireEvent.Call(null, argLength, allParam);
    }

    //------------------------------------------------------------------
    public static void FireEvent(string name, object arg)
    {
        if (null == fireEvent) {
            return;
        }

        // Always two slots, name then the single argument; allParam never drops below ten slots,
        // so index 1 always exists.
        allParam[0] = name;
        allParam[1] = arg;
        fireEvent.Call(null, 2, allParam);
    }

    public static string GetTableString(string key)
    {
        if (getTableString == null)  {
            return string.Empty;
        }
        // An unbound function and a non-string result both end as an empty string.
        oneParam[0] = key;
        var ret = getTableString.Call(oneParam);
        return CheckStringResult( ret, "GetTableString");
    }
    //------------------------------------------------------------------
    public static void PreloadLuaTables()
    {
        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
        stopwatch.Start();
        stopwatch.Stop();
        Debug.LogWarningFormat("[LuaFunSet] Preload Tables [{0}] ms",  stopwatch.ElapsedMilliseconds);
        stopwatch.Reset();
    }
    private static void initFunction(LuaState luaState,ref LuaFunction callback, string LuaFuncName) {
        callback = luaState.GetFunction(LuaFuncName);
    }

    public static void Init() {
        LuaState luaState = LuaManager.Ins.GetLuaState();
        // Reads LuaManager's current state, so LuaManager.Init must already have created it;
        // LuaManager.Init calls this again after replacing its state, so these references follow
        // the new state.
        luaInitCallBack = luaState.GetFunction("LuaInitCallBack");
        fireEvent = luaState.GetFunction("CSharpFireEvent");
        getTableString = luaState.GetFunction("GetTableString");
    }

    public static void CallLoadInitScene() {	
        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
        stopwatch.Start();
        // luaInitCallBack is called without a null check, so Init must have found LuaInitCallBack
        // first.
        luaInitCallBack.Call();
		stopwatch.Stop();
		UnityEngine.Debug.LogWarningFormat("[Lua Init] [{0}] ms", stopwatch.ElapsedMilliseconds);
	}

	/// <summary>
	/// Zero-parameter form: fires LuaCallback0 with the callback id as its only argument.
	/// </summary>
	public static void FireUIEvent(double luaCallbackId)
	{
		FireEvent(UIEventCallbackNames[0],luaCallbackId);
	}

	// args[0] 必须是 lua callback值
	public static void FireUIEvent( params object[] args )
	{
		// args[0] is the callback id, so the callback name is picked by the remaining count: [id,
		// x, y] gives maxParamCount 2 and fires LuaCallback2 with all of args, id included.
		// Accepted lengths are 1 to 4; an empty array gives -1 and is logged as an error.
		if (args != null)
		{
			int maxParamCount = args.Length - 1;

			if (maxParamCount >= 0 && maxParamCount < UIEventCallbackNames.Length)
			{
				FireEvent(UIEventCallbackNames[maxParamCount], args);
			}
			else
			{
				Debug.LogErrorFormat("BAD [FireUIEvent] Args Count [{0}]", maxParamCount);
			}
		}
		else
		{
			Debug.LogError("BAD [FireUIEvent] Missing callback id");
		}
	}

    public static Color MakeColorFromLuaTable(LuaTable coloringData, int index)
    {
        // Takes one row of the table by index; a missing row or a non-table entry falls back to
        // white.
        LuaTable rgbColor = coloringData[index] as LuaTable;
        if (rgbColor == null)
        {
            return Color.white; // shouldn't cause this, but we have to return something 
        }
        // Lua arrays are 1-based, so the components sit at 1, 2 and 3; Color(r, g, b) sets alpha
        // to 1.
        float r = (float)rgbColor.GetNumber(1);
        float g = (float)rgbColor.GetNumber(2);
        float b = (float)rgbColor.GetNumber(3);

        // Only the row table is released here; coloringData stays owned by the caller.
        rgbColor.Dispose();
        return new Color(r, g, b);
    }

    /// <summary>
    /// Copies one avatar part row from a Lua table: node name, normal and low prefab paths, and a
    /// part name derived from the node name.
    /// </summary>
    public class AvatarPartInfo
    {
        public string nodeName;
        public string partName;
        public string normalPrefab;
        public string lowPrefab;

        public AvatarPartInfo(LuaTable luaTableLine)
        {
            nodeName = luaTableLine["node_name"].ToString();
            normalPrefab = luaTableLine["prefab"].ToString();
            lowPrefab = luaTableLine["prefab_low"].ToString();

            if (!string.IsNullOrEmpty(nodeName))
            {
                // The part name is the text before the first underscore: "a_b_c" gives "a", and a
                // name with no underscore is kept whole.
                partName = nodeName.Split('_')[0];
            }
            else
            {
                partName = string.Empty;
            }
        }
    }


    public static void  Unload()
    {
        // Only fireEvent is cleared, so FireEvent calls stop while GetTableString and
        // CallLoadInitScene keep their references.
        fireEvent = null;
    }
}
