/*
 * Copies itself onto each direct child on Start, and each copy forwards child changes to its
 * parent, so a change deep in the hierarchy travels upward.
 */
using UnityEngine;

public class TransformChildrenChangedNotify : MonoBehaviour {

    void spread()
    {
        for (int i = 0; i < this.transform.childCount; ++i)
        {
            Transform child = this.transform.GetChild(i);
            GameObjectHelper.AddMissingComponent<TransformChildrenChangedNotify>(child.gameObject);
        }
    }

    void Start() {
        this.spread();
    }

    void OnTransformChildrenChanged()
    {
        //获得父对象
        if (null != transform.parent)
        {
            // SendMessage reaches every component on the parent that has this method, including
            // the parent's own copy, which passes the message on to its parent.
            transform.parent.SendMessage("OnTransformChildrenChanged");
        }
    }
}
