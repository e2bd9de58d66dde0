using UnityEngine;

/// <summary>
/// Logging facade over Debug; a message with no arguments is logged as is, not formatted.
/// </summary>
public static class Log
{
    public static void Error(string format, params object[] args)
    {
        Debug.LogError(Format(format, args));
    }

    public static void Error(Object context, string format, params object[] args)
    {
        Debug.LogError(Format(format, args), context);
    }

    public static void Warning(string format, params object[] args)
    {
        Debug.LogWarning(Format(format, args));
    }

    public static void Warning(Object context, string format, params object[] args)
    {
        Debug.LogWarning(Format(format, args), context);
    }

    private static string Format(string format, object[] args)
    {
        return (args == null || args.Length == 0) ? format : string.Format(format, args);
    }
}
