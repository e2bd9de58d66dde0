using System;

public class TimeMgr
{
    /// <summary>
    /// Formats unix seconds as a UTC date (callers add their own zone offset).
    /// </summary>
    public string GetServerDateFormat(uint seconds, string format)
    {
        return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime.ToString(format);
    }
}
