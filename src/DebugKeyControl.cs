/*
 * Forwards F9 and F8 presses to LuaFunSet as GetKeyDown events; a caller must run Update every
 * frame.
 */
using UnityEngine;

public class DebugKeyControl 
{

    static public void Update()
    {
       if (Input.GetKeyDown(KeyCode.F9))
            LuaFunSet.FireEvent("GetKeyDown", "F9");

        if (Input.GetKeyDown(KeyCode.F8)) 
            LuaFunSet.FireEvent("GetKeyDown", "F8");
    }
}
