/*
 * Process-wide state: version records, service URLs, a bug-report size limit, a round-robin CDN
 * picker and a string parameter store.
 */
using System;
using System.Collections.Generic;
using LuaInterface;

public class GlobeVar {
    public static VersionData binaryVersion = new VersionData();
    public static VersionData localVersion = new VersionData();
    public static VersionData serverVersion = new VersionData();
    public static VersionData loginVersion = new VersionData();

    public static string serverVersionMD5 = string.Empty;

    static string _cdnUrl = string.Empty;

    public static string v2GameId = "YOUR_V2_GAME_ID";


    static string bugReportUrl = string.Empty;

    /// <summary>
    /// 200 * 1024 = 204,800, i.e. 200 KiB.
    /// </summary>
    public static int bugMaxLen = 200 * 1024;

    public static string BugReportUrl {
        get { return GlobeVar.bugReportUrl; }
        set { GlobeVar.bugReportUrl = value; }
    }

    public static string serverListUrl = string.Empty;

    public static string serverPort = string.Empty;

    public static string actorListUrl = string.Empty;

    public static string noticeServerUrl = string.Empty;

    public static string sdkLoginUrl = string.Empty;

    static Dictionary<string, string> pars = new Dictionary<string, string>();

    public static void setCdnUrl(string url) {
        _cdnUrl = url;
    }

    static int _cdnIndex = 0;

    /// <summary>
    /// Each read returns the next entry of the semicolon-separated CDN list, wrapping to the first
    /// entry after the last; for example, a;b yields a, b, a. An empty list string splits into one
    /// empty entry, so the result is then empty, and a trailing semicolon adds an empty entry.
    /// </summary>
    public static string pickCdnUrl {
        get {
            var cdnList = _cdnUrl.Split(';');
            if (cdnList.Length == 0) {
                return string.Empty;
            }

            // This check also recovers the index when a new, shorter list has been set.
            if (_cdnIndex >= cdnList.Length) {
                _cdnIndex = 0;
            }

            var cdnUrl = cdnList[_cdnIndex];
            _cdnIndex += 1;
            return cdnUrl;
        }
    }

    /// <summary>
    /// Null or empty keys are ignored; a repeated key overwrites the earlier value.
    /// </summary>
    public static void SetParam(string key, string value) {
        if (!string.IsNullOrEmpty(key)) {
            pars[key] = value;
        }
    }

    public static string GetParam(string key) {
        var v = string.Empty;
        if (pars.TryGetValue(key, out v)) 
        {
            return v;
        }
        return string.Empty;
    }
}
