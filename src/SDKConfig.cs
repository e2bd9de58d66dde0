/*
 * Scene component that wires up the SDK on Awake: it installs a sender implementation, attaches
 * the matching receiver to its own GameObject, and starts initialisation.
 */
using UnityEngine;

public class SDKConfig : MonoBehaviour
{
    private static SDKConfig instance;
    public static SDKConfig Ins
    {
        get
        {
            return instance;
        }
    }

    void Awake()
    {
        // Only the first instance is kept in Ins, but every Awake still installs a sender and adds
        // a receiver.
        if (instance == null)
        {
            instance = this;
        }

        // The dev SDK (login and payment panels) in the editor, the phone's SDK otherwise.
        if (Application.isEditor)
        {
            SDKSender.SetSenderImpl(new SDKSender_Dev());
            this.gameObject.AddComponent<SDKReceiver_Dev>();
        }
        else
        {
            SDKSender.SetSenderImpl(new SDKSender_Android_HJ());
            this.gameObject.AddComponent<SDKReceiver_Android_HJ>();
        }

        SDKSender.SendSDKCommand("EventPoint", "GAME_INIT_ST");
        SDKSender.InitSDK();
    }

}
