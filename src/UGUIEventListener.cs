using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// UGUI侦听器
/// </summary>
public class UGUIEventListener : MonoBehaviour
{
    // Use this for initialization
	void Start () 
    {
	    
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}
