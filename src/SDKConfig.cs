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
        // The first instance becomes Ins. Later instances still run the SDK setup below.
        if (instance == null)
        {
            instance = this;
        }

        SDKSender.SetSenderImpl(new SDKSender_Android_HJ());

        this.gameObject.AddComponent<SDKReceiver_Android_HJ>();

        // The startup event is sent before InitSDK, so it is recorded even if initialization
        // fails.
        SDKSender.SendSDKCommand("EventPoint", "GAME_INIT_ST");
        SDKSender.InitSDK();
    }

}
