/*
 * Wraps Unity's log, warning and error calls that take a context object, so selecting the console
 * entry highlights the given GameObject.
 */
using UnityEngine;

/// <summary>
/// Log 输出处理
/// </summary>
public static  class LogHelper
{
    public static void LogWithGameObject(string content, GameObject go)
    {
        Debug.Log(content, go);
    }

    public static void LogWarningWithGameObject(string content, GameObject go)
    {
        Debug.LogWarning(content, go);
    }

    public static void LogErrorWithGameObject(string content, GameObject go)
    {
        Debug.LogError(content, go);
    }
}
