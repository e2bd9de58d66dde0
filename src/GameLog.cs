/*
 * Sends Luanet messages to Unity's error log; the other levels do nothing.
 */
using UnityEngine;
public static class GameLog
{
    public static void Luanet(string log)
    {
        Debug.LogError(log);

    }
    public static void Warning(string str)
    {
    }
    public static void Procedure(string str)
    {
    }

}
