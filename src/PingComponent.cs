/*
 * Measures round-trip time to the scene server. While the server is valid, a coroutine stores a
 * timestamp under a new id every two seconds. Each ServerPingRsp that matches a stored id turns
 * the elapsed ticks into milliseconds, keeps the value and reports it to script through
 * PingServerInfo. Losing the server or the network stops the coroutine and disables the OssReport
 * component, which a valid server adds or re-enables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LuaInterface;
using Object = UnityEngine.Object;


public class PingComponent : MonoBehaviourX
{
    private uint pingId = 1;
    /// <summary>
    /// Maps each ping id to the DateTime ticks when it was recorded; an entry is removed when its
    /// response arrives.
    /// </summary>
    private Dictionary<uint, long> pingList = new Dictionary<uint, long>();
    private void SetupOssReportComponent()
    {
        OssReport ossReport = this.gameObject.GetComponent<OssReport>();
        if (ossReport == null)
        {
            this.gameObject.AddComponent<OssReport>();
        }
        else
        {
            ossReport.enabled = true;
        }
    }
    private void DisalbeOssReportComponent()
    {
        OssReport ossReport = this.gameObject.GetComponent<OssReport>();
        if (ossReport != null)
        {
            ossReport.enabled = false;
        }
        
    }    
    void Start()
    {

        scope.Listen("SceneServerValid", args =>
        {
            SetupOssReportComponent();
            // Stopping before starting keeps only one UpdatePing loop running if the event
            // repeats.
            StopCoroutine("UpdatePing");
            StartCoroutine("UpdatePing");
        });
        scope.Listen("SceneServerInvalid", args => {
            StopCoroutine("UpdatePing");
            DisalbeOssReportComponent();
        });
        scope.Listen("NetworkDisconnect", args => { 
            StopCoroutine("UpdatePing");
            DisalbeOssReportComponent();
        });

        scope.Listen("NetworkNeedRelogin",args => {
            StopCoroutine("UpdatePing"); 
            DisalbeOssReportComponent();
        });
        scope.Listen("ServerPingRsp", args => {
            // The id must arrive boxed as uint. Unknown or repeated ids fail the lookup below and
            // are ignored.
            var id = (uint)args[0];
            long begin = 0;
            if (!this.pingList.TryGetValue(id, out begin))
            {
                return;
            }
            this.pingList.Remove(id);		
            var end = DateTime.Now.Ticks;
            // Ticks are 100 ns, so dividing by 10000 gives milliseconds: 1,500,000 ticks is 150
            // ms.
            int ms = (int)((end - begin)/10000);
            _lastPingValue = ms;
            LuaFunSet.FireEvent("PingServerInfo", 2, ms, GameManager.Ins.debugUIDebugInfo);
        });
    }

    private static int _lastPingValue = 0;

    /// <summary>
    /// Returns the latest measured ping and resets it to 0, so a 0 means no response came in since
    /// the last read.
    /// </summary>
    public static int PickPingValueAndClear
    {
        get
        {
            var tmp = _lastPingValue;
            _lastPingValue = 0;
            return tmp;
        }
    }
    IEnumerator UpdatePing()
    {
        while (true)
        {
            // The id is incremented before use, so the first recorded id is 2.
            this.pingId++;
            this.pingList[this.pingId] = DateTime.Now.Ticks;
            yield return new WaitForSeconds(2);
        }
    }
}
