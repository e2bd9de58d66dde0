/*
 * Lets code react to a GameObject being enabled or disabled through delegate fields. Get reuses
 * the object's listener or adds one, so repeated calls share one component and its delegates.
 */
using UnityEngine;

/// <summary>
/// Listener class used to get a GameObject's enable and disable events.
/// </summary>

public class EventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
    public VoidDelegate onEnable;
    public VoidDelegate onDisable;
    void OnEnable()
    {
        if(onEnable != null)
        {
            onEnable(gameObject);
        }
    }

    void OnDisable()
    {
        if (onDisable != null)
        {
            onDisable(gameObject);
        }
    }

	static public EventListener Get (GameObject go) 
	{
		EventListener listener = go.GetComponent<EventListener>();
		if (listener == null) listener = go.AddComponent<EventListener>();
		return listener;
	}
}
