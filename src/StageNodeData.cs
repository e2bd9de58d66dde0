/*
 * Describes one stage: its ID, grid size, level and node list. Parser rebuilds it from XML,
 * validating only the root ID and keeping numX, numY and level as read. It adds each child element
 * that SingleNodeData.ParserData accepts. InitNodeStageByCreate fills a new stage and derives its
 * file name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security;

public class StageNodeData
{
	public string Id = string.Empty;
	public string MaxNumX = "10";
	public string MaxNumY = "0";
	public string level = string.Empty;

	public string FillName = string.Empty;

	public List<SingleNodeData> mNodeList = new List<SingleNodeData>();

	public StageNodeData()
	{
	}

	public void InitNodeStageByCreate(int ID, int xNum, int yNum , int t_level)
	{
		Id = ID.ToString();
		MaxNumX = xNum.ToString();
		MaxNumY = yNum.ToString();
		level = t_level.ToString();

		// Example: ID 7 gives MapNodeConfig_7.xml.
		FillName = string.Format("{0}_{1}.xml", "MapNodeConfig", this.Id);
	}

    public static StageNodeData Parser(string xmlText, bool baseInfoOnly)
    {
        var nodeDoc = new StageNodeData();
        SecurityElement xml = XmlReadHandle.ReadString(xmlText);

        nodeDoc.Id = XmlReadHandle.GetAttribute(xml, "ID");
        int ID = 0;
        if (false == int.TryParse(nodeDoc.Id, out ID) || ID <= 0)
        {
            Log.Error("Bad StageNode XML: Wrong ID");
            return null;
        }

		nodeDoc.MaxNumX = XmlReadHandle.GetAttribute(xml, "numX");

		nodeDoc.MaxNumY = XmlReadHandle.GetAttribute(xml, "numY");

		nodeDoc.level = XmlReadHandle.GetAttribute (xml, "level");


        // parse single node
        ArrayList NodeInfos = xml.Children;
        if (null != NodeInfos)
        {
            foreach (SecurityElement child in NodeInfos)
            {
                if (null == child) continue;

                var node = SingleNodeData.ParserData(child);
                // Rejected children are skipped after ParserData logs them, so one bad node
                // doesn't fail the stage.
                if (null == node) continue;

                nodeDoc.mNodeList.Add(node);
            }
        }

        return nodeDoc;
    }

	/// <summary>
	/// Linear search; returns the first node at that position in list order, or null.
	/// </summary>
	public SingleNodeData returnSelectNodeData(int floor , int sort)
	{
		foreach (SingleNodeData data in mNodeList) {
			if (data.isSamPosition (floor, sort)) {
				return data;
			}
		}
		return null;
	}

	public void ExportStageDataToXml()
	{
	}
}
