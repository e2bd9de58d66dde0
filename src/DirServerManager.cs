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
        
    }

}
