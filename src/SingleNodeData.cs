/*
 * Represents one node of a stage map, placed by floor and sort, with all values kept as strings.
 * ParserData builds a node from an XML element and marks it created-active. StageNodeData finds
 * nodes with isSamPosition, and CheckConnect tests whether another node lies on the next floor in
 * an adjacent slot.
 */
using UnityEngine;
using System.Security;

public class SingleNodeData {
    public string Id = string.Empty;
    public string nodeType = string.Empty;
    public string sort = string.Empty;
    public string floor = string.Empty;
	public string param1 = string.Empty;
	public string param2 = string.Empty;
    public string connect = string.Empty;
	/// <summary>
	/// False for nodes made with the constructor; ParserData sets it true.
	/// </summary>
	public bool isCreateActive = false;

	private GameObject currentObject = null;

	public SingleNodeData(int t_floor, int t_sort)
	{
		floor = t_floor.ToString();
		sort  = t_sort.ToString();
	}

	public GameObject NodeRenderObject
	{
		get
		{
			return currentObject;
		}
		set
		{
			if (currentObject != value) 
			{
				currentObject = value;
			}
		}
	}

	/// <summary>
	/// Compares the ints as text against the stored strings.
	/// </summary>
	public bool isSamPosition(int mfloor, int mSort)
	{
		if (mfloor.ToString() == floor && mSort.ToString() == sort) {
			return true;
		} else {
			return false;
		}
	} 

	/// <summary>
	/// Values that fail to parse count as 0, and a node with the same Id is never connected. The
	/// other node must be exactly one floor higher and sit in one of two slots: sort-1 or sort on
	/// an odd floor, sort or sort+1 on an even floor.
	/// </summary>
	public bool CheckConnect(SingleNodeData data)
	{
		if (data != null && data.Id != this.Id) 
		{
			int mySort = 0;
			int.TryParse (this.sort, out mySort);
			int otherSort = 0;
			int.TryParse (data.sort, out otherSort);
			int myFloor = 0;
			int.TryParse (this.floor, out myFloor);
			int otherFloor = 0;
			int.TryParse (data.floor, out otherFloor);
			// Example: floor 3, sort 4 gives shift -1, so sorts 3 or 4 on floor 4 connect; floor
			// 2, sort 4 gives shift 0, so sorts 4 or 5 on floor 3 connect.
			int shift = -(myFloor%2);
			int lowSort = mySort + shift;
			int highSort = mySort + shift + 1;
			if (otherSort == lowSort || otherSort == highSort) {
				if (otherFloor == 1 + myFloor) {
					return true;
				}
			}
		}
		return false;
	}

    /// <summary>
    /// Returns null for a null element or a non-numeric or non-positive nodeId, nodeType, sort or
    /// floor. The 1,1 passed to the constructor is always overwritten. param1, param2 and connect
    /// are kept as read.
    /// </summary>
    public static SingleNodeData ParserData(SecurityElement data)
    {
        if (null == data)
        {
			Log.Error("load StageNode XML: null");
            return null;
        }

		SingleNodeData node = new SingleNodeData(1, 1);

		node.Id = XmlReadHandle.GetAttribute(data, "nodeId");
		int Id = 0;
        if (false == int.TryParse(node.Id, out Id) || Id <= 0)
        {
            Log.Error("Bad ode XML: Wrong ID");
            return null;
        }

		node.nodeType = XmlReadHandle.GetAttribute(data, "nodeType");
		int nodetype = 0;
		if (false == int.TryParse(node.nodeType, out nodetype) || nodetype <= 0)
		{
            Log.Error("Bad ode XML: Wrong nodeType");
            return null;
        }

		node.sort = XmlReadHandle.GetAttribute(data, "sort");
		int sort = 0;
		if (false == int.TryParse(node.sort, out sort) || sort <= 0)
		{
            Log.Error("Bad ode XML: Wrong sort");
            return null;
        }

		node.floor = XmlReadHandle.GetAttribute(data, "floor");
		int floor = 0;
		if (false == int.TryParse(node.floor, out floor) || floor <= 0)
		{
            Log.Error("Bad ode XML: Wrong floor");
            return null;
        }

		node.param1 = XmlReadHandle.GetAttribute(data, "param1");
		node.param2 = XmlReadHandle.GetAttribute(data, "param2");
		node.connect = XmlReadHandle.GetAttribute (data, "connect");
		node.isCreateActive = true;
        return node;
    }
}
