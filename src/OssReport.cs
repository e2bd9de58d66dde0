/*
 * Unity component whose only behaviour is stopping its coroutines when disabled.
 */
using UnityEngine;
using UnityEngine.Networking;

public class OssReport : MonoBehaviour 
{
    public void OnEnable()
    {
    }

    public void OnDisable()
    {
        StopAllCoroutines();
    }
}
