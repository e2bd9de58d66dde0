using UnityEngine;

/// <summary>
/// Forwards system input and application lifecycle events to Lua.
/// </summary>
public class SystemInput : MonoBehaviour
{
    /// <summary>
    /// In Unity, Escape also fires for the Android back button. Input arriving before Lua starts is
    /// dropped, not queued.
    /// </summary>
    void Update()
    {
        if (!ZBSingleton<LuaManager>.Ins.IsLuaStarted())
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            LuaFunSet.FireEvent("SystemInput", "androidBackKey");
        }

       
    }

    void OnApplicationPause(bool bPaused)
    {
        if (ZBSingleton<LuaManager>.Ins.IsLuaStarted())
        {
            // True means the app went to the background.
            if (true == bPaused)
            {
                //App to background
                LuaFunSet.FireEvent("AppPause", null);
            }
            else
            {
                //App to foreground
                LuaFunSet.FireEvent("AppResume", null);
            }
        }
    }
    // call when app player gains or loses focus
    void OnApplicationFocus(bool bFocus)
    { 
        // Unlike Update and pause, this fires without checking IsLuaStarted. Losing focus sends
        // nothing.
        if (bFocus)
        {
            // resume
            LuaFunSet.FireEvent("AppFocus");
        }
        else
        {
            // pause
        }
    }
}
