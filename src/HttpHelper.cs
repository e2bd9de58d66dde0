using System;
using System.Net.Sockets;
using UnityEngine;
using System.Text.RegularExpressions;

/// <summary>
/// http相关
/// </summary>
public static class HttpHelper
{
    public static void GetNoticeInfo(string url, int timeout,string eventname)
    {
        Eventer.Fire("GetNoticeInfo", url, timeout, eventname);
    }

    public static void GetDirServerList(string url, string eventname, string failevent)
    {
        Eventer.Fire("GetDirServerList", url, eventname, failevent);
    }
    /// <summary>
    /// 将字符串转换为unicode字符
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static char ParseUnicode(string s) 
    {
        return Convert.ToChar(Convert.ToInt32(s, 16));
    }

    /// <summary>
    /// 将一个UTF8编码的字符串反转泽UTF8字符
    /// </summary>
    /// <param name="utf8str"></param>
    /// <returns></returns>
    public static string ParseFromUTF8String(string utf8str)
    {
        // Matches a backslash, u or U and four hex digits; other text is left as it is.
        var re = new Regex("\\\\[uU]([0-9a-fA-F]{4})", RegexOptions.IgnoreCase);
        return re.Replace(utf8str, m => ParseUnicode(m.Groups[1].Value).ToString());
    }

    public static string GetServerURL()
    {
        return GlobeVar.serverListUrl;
    }

    public static string GetServerPort()
    {
        return GlobeVar.serverPort;
    }
}
