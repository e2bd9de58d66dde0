/*
 * Restricts which objects tutorial input may target. TutorialManager, reached through Ins, turns
 * comma-separated name, parent and instance lists into ColliderNameInfo entries keyed by object
 * name. CheckEventAssignEnable then accepts a target only if its name is listed. When a parent or
 * instance is set, the target must also be the named child of that actor or sit below an ancestor
 * with that parent name. ClearEventMode empties the map and resets the mode.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColliderNameInfo
{
    string name;
    string parent;
    int uuid;
    string instanceId;

    public string Name
    {
        get { return name; }
        set { name = value; }
    }
    public string Parent
    {
        get { return parent; }
        set { parent = value; }
    }
    public int Uuid
    {
        get { return uuid; }
        set { uuid = value; }
    }
    public string InstanceId
    {
        get { return instanceId; }
        set { instanceId = value; }
    }
    /// <summary>
    /// Finds the parent with GameObject.Find, then the child under it, or searches globally when no
    /// parent is given; either miss logs and returns null.
    /// </summary>
    private GameObject FindObjByParent(string name, string parent)
    {
        GameObject parentObj = null;
        if (parent != null && parent != string.Empty)
        {
            parentObj = GameObject.Find(parent);
            if (parentObj == null)
            {
                Log.Error("SetColliderInfo error parent not found parent = " + parent);
                return null;
            }
        }
        GameObject childObj = null;
        {
            if (parentObj == null)
            {
                childObj = GameObject.Find(name);
            }
            else
            {
                childObj = GameObjectHelper.FindChildByName(parentObj, name);
            }
        }

        if (childObj == null)
        {
            Log.Error("SetColliderInfo error child not found childName = " + name);
            return null;
        }
       return childObj;
    }

    public void SetColliderInfo(string name, string parent ,string instanceId)
    {
        this.name = name;
        this.parent = parent;
        this.instanceId = instanceId;
    }

    /// <summary>
    /// Entries made by SetEventAssignMode always have Parent and InstanceId set to text, so for
    /// them this is true when either list gave a non-empty entry.
    /// </summary>
    public bool HasParent()
    {
        return !string.IsNullOrEmpty(parent) || (instanceId != string.Empty);
    }
}

public class TutorialManager : MonoBehaviourX
{
    static TutorialManager ins = null;
    public static TutorialManager Ins
    {
        get { return ins; }
    }

    /// <summary>
    /// A second instance replaces the first after logging an error, so Ins points at the most
    /// recent one.
    /// </summary>
    void Awake()
    {
        if (ins != null)
        {
            Debug.LogError("TutorialManager Recreate!!");
        }
        ins = this;
    }
    /// <summary>
    /// Ins is cleared only if it still points here, so destroying a replaced instance leaves the
    /// newer one in place.
    /// </summary>
    void OnDestroy()
    {
        DestroyScope();
        if (ins == this)
        {
            ins = null;
        }
    }

    [SerializeField]
    EventModeType curEventMode;
    Dictionary<string, ColliderNameInfo> assignObjNameMap = new Dictionary<string, ColliderNameInfo>();

    public EventModeType CurEventMode
    {
        get { return curEventMode; }
        set { curEventMode = value; }
    }

    public Dictionary<string, ColliderNameInfo> AssignObjNameMap
    {
        get { return assignObjNameMap; }
        set { assignObjNameMap = value; }
    }

    /// <summary>
    /// Lists are matched by index and each entry is trimmed; missing parent or instance entries
    /// become empty. Example: objName "a, b", parent "p", instance "" gives a with parent p and b
    /// with no parent, neither with an instance.
    /// </summary>
    public void SetEventAssignMode(string objName, string parent, string instance)
    {
        CurEventMode = EventModeType.ASSIGN;
        AssignObjNameMap.Clear();

        string[] objList = objName.Split(',');
        string[] parentList = parent.Split(',');
        string[] instanceList = instance.Split(',');
        for(int i = 0; i < objList.Length; ++i)
        {
            ColliderNameInfo info = new ColliderNameInfo();
            string str = objList[i].Trim();
            info.Name = str;
            if (parentList.Length > i)
            {
                info.Parent = parentList[i].Trim();
            }
            else
            {
                info.Parent = string.Empty;
            }
            if (instanceList.Length > i)
            {
                info.InstanceId = instanceList[i].Trim();
            }
            else
            {
                info.InstanceId = string.Empty;
            }
            // A repeated name overwrites the earlier entry.
            AssignObjNameMap[str] = info;
        }

    }

    public void ClearEventMode()
    {
        CurEventMode = EventModeType.NONE;
        AssignObjNameMap.Clear();
    }

    public void EndCurTutorial()
    {
        LuaFunSet.FireEvent("ForceCloseTutorial");
    }

    /// <summary>
    /// Targets not in the map are refused. With an instance id, the named child of that actor must
    /// be the same object as the target.
    /// </summary>
    public bool CheckEventAssignEnable(GameObject targetObj)
    {
        ColliderNameInfo info = null;
        if (AssignObjNameMap.TryGetValue(targetObj.name, out info) && info != null)
        {
            if (info.HasParent())
            {
                if(!string.IsNullOrEmpty(info.InstanceId))
                {
                    GameObject opearteObj = ActorManager.Ins.GetActor(info.InstanceId);
                    GameObject findObj = GameObjectHelper.FindChildByName(opearteObj, info.Name);
                    return findObj == targetObj;
                }

                // The ancestor walk below needs at least one parent, so a root object with a
                // parent requirement is refused.
                if (targetObj.transform.parent == null)
                {
                    return false;
                }
                GameObject parent = null;
                GameObject current = targetObj;
                // Climbs from the direct parent up to and including the root, accepting at the
                // first ancestor whose name equals Parent. Example: btn under Panel under UIRoot,
                // with Parent UIRoot, checks Panel, then UIRoot, and returns true.
                while (true)
                {
                    parent = current.transform.parent.gameObject;
                    if (parent.name == info.Parent)
                    {
                        return true;
                    }
                    current = parent;
                    if (parent.transform.parent == null)
                    {
                        break;
                    }
                }
            }
            //只指定obj命令，不指定父级
            else if (info != null)
            {
                // An entry with neither parent nor instance accepts any object with that name.
                return true;
            }
        }
        return false;
    }
}
