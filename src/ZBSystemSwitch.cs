using UnityEngine;

/// <summary>
/// Holds a chatSystem reference assigned in the Unity inspector.
/// </summary>
public class ZBSystemSwitch : MonoBehaviour
{
    public GameObject chatSystem;

    // Use this for initialization
    void Start()
    {
        
    }
}
