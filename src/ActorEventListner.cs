/*
 * Routes pointer clicks on an actor to a serializable event that passes the clicked GameObject to
 * its listeners. In Awake the holder creates the event if the inspector left it null, subscribes
 * printActor from an ActorEventListner when one is found, and adds a listener that logs this
 * object's name as a warning.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using CallBackList = System.Collections.Generic.List<System.Action<UnityEngine.GameObject>>;


[System.Serializable]
public class ActorEvent : UnityEvent<GameObject>
{

}


public class ActorEventHolder : MonoBehaviour , IPointerClickHandler
{
	public ActorEvent OnClick;

	private void Awake()
	{
		if(OnClick == null)
		{
			OnClick = new ActorEvent();
		}

		// GetComponent looks only on this GameObject, so a listener placed on a parent or child is
		// not subscribed.
		var _ActorEventListner = this.GetComponent<ActorEventListner>();
		if(null != _ActorEventListner)
		{
			UnityAction<GameObject> action = _ActorEventListner.printActor;
			OnClick.AddListener(action);
		}
		
		OnClick.AddListener((GameObject go)=>{UnityEngine.Debug.LogWarning(name);});
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		UnityEngine.Debug.LogFormat("Actor [{0}] OnPointerEnter [{1}]" , this.name , eventData.ToString());
		if( null != OnClick)
		{
			OnClick.Invoke(this.gameObject);
		}
	}

	// Use this for initialization
	void Start()
	{
		
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}
}



public class ActorEventListner : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}

	public void printActor(GameObject Actor)
	{
		UnityEngine.Debug.LogFormat("Actor is [{0}]" , Actor.name);
	}
}
