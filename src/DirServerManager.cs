/*
 * Keeps a static reference to itself and, once started, answers the GetDirServerList event by
 * downloading the given URL and firing one of two Lua events with the result.
 */
using UnityEngine; 

public class DirServerManager : MonoBehaviour
{
    private static DirServerManager instance = null;   
    public static DirServerManager Ins
    {
        get
        {
            return instance;
        }
    }

    public DirServerManager()
    {
        // Set in the constructor, so the last instance constructed wins.
        instance = this;
    }

    private Coroutine dirTask = null;

    public string debugServerListAddr = "203.0.113.10";
    public int debugServerListPort = 19889;
    public string debugActorListAddr = "203.0.113.10";
    public int debugActorListPort = 19887;
    public bool isStaticIpDebug = false;
    public string isStaticServerIp = string.Empty;
    public int isStaticServerPort = 0;

    // Use this for initialization
    void Start()
    {
        // HttpHelper.GetDirServerList(url, eventname, failevent) from Lua: the list text goes to
        // eventname, the error to failevent.
        new Eventer.Scope(this).Listen("GetDirServerList", delegate (object[] args) {
            DownloadManager.Ins.Download((string)args[0], delegate (string error, string url, UnityEngine.Networking.UnityWebRequest www) {
                if (string.IsNullOrEmpty(error)) LuaFunSet.FireEvent((string)args[1], www.downloadHandler.text);
                else LuaFunSet.FireEvent((string)args[2], error);
            });
        });
    }

}
