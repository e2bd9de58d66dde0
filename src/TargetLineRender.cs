using System.Collections.Generic;
using UnityEngine;

public class TargetLineRender : MonoBehaviour 
{
	List<LineRenderer> lineRenderers;

	public Vector3 start;
	public List<Vector3> ends;

	public bool IsStart;

	public int pointAmount = 50;
    public float parabolaHeight = 1;
    public string LineRenderPrefab = string.Empty;

    /// <summary>
    /// Ends starts empty unless already assigned, so no lines are made until ends are added and
    /// IsStart is set.
    /// </summary>
    void Start () 
	{
		lineRenderers = new List<LineRenderer>();
		if (ends == null)
		{
			ends = new List<Vector3> ();
		}
		CreateLineRendersIfNeed ();
	}

	public void Clear()
	{
		if (lineRenderers != null) 
		{
			lineRenderers.Clear ();
		}

		if (ends != null) 
		{
			ends.Clear ();
		}

		// Destroys every child, including renderers from the prefab, so the next draw loads new
		// ones.
		GameObjectHelper.DestroyAllChildGameObject (gameObject);
	}

	void CreateLineRendersIfNeed ()
	{
		// Rebuilds only when counts differ; the first ends.Count child renderers are reused and
		// extra ones are turned off.
		if (lineRenderers.Count != ends.Count) 
		{
			lineRenderers.Clear ();
			LineRenderer[] renderers = GetComponentsInChildren<LineRenderer> ();
			if (renderers.Length > ends.Count) 
			{
				for (int i = 0; i < renderers.Length; i++) 
				{
					if (i < ends.Count) 
					{
						lineRenderers.Add (renderers [i]);
					} 
					else 
					{
						renderers [i].enabled = false;
					}
				}
			} 
			else 
			{
				foreach (var item in renderers) 
				{
					lineRenderers.Add (item);
				}

				int newCount = ends.Count - lineRenderers.Count;

				if (newCount > 0) 
				{
					for (int i = 0; i < newCount; i++) 
					{
						// A failed prefab load or one missing a LineRenderer leaves the counts
						// unequal, and Update then skips drawing.
						GameObject go = ResourceMgr.Load<GameObject> (LineRenderPrefab);
                        if (go != null)
                        {
                            GameObject newLineRenderGo = GameObject.Instantiate(go);
                            newLineRenderGo.transform.SetParent(transform, false);
                            LineRenderer newLineRender = newLineRenderGo.GetComponentInChildren<LineRenderer>();
                            if (newLineRender != null)
                            {
                                lineRenderers.Add(newLineRender);
                            }
                            else
                            {
                                // Nothing to draw with, so the copy is not kept for the next try.
                                GameObject.Destroy(newLineRenderGo);
                            }
                        }
                    }
				}
			}
		}
	}

	void Update () 
	{
		if (!IsStart) 
		{
			if (lineRenderers.Count == 0)
				return;
			
			foreach (var item in lineRenderers) 
			{
				item.enabled = false;
			}

			// Clearing the list makes the next start rebuild it and turn the renderers back on.
			lineRenderers.Clear ();
			return;
		}
			
		if (lineRenderers.Count != ends.Count) 
		{
			CreateLineRendersIfNeed ();

			foreach (var item in lineRenderers) 
			{
				item.enabled = true;
			}
		}

		if (lineRenderers.Count != ends.Count)
			return;

		for (int i = 0; i < ends.Count; i++) 
		{
			Vector3 tempEnd = ends [i];
			LineRenderer renderer = lineRenderers [i];

			// positionCount follows pointAmount, so lowering it leaves no old points at the tail.
			if (renderer.positionCount != pointAmount) 
			{
				renderer.positionCount = pointAmount;
			}

			for (int j = 0; j < pointAmount; j++) 
			{
				if (j == 0) 
				{
					renderer.SetPosition (0, start);
				} 
				else if (j == pointAmount -1) 
				{
					renderer.SetPosition (j, tempEnd);
				} 
				else 
				{
					// Divides by pointAmount - 1, the number of steps, so the points in between lead
					// evenly up to the final point.
					Vector3 curDir = (tempEnd - start) / (float)(pointAmount - 1) * j;
					Vector3 tempEndPos = start + curDir;
                    if (parabolaHeight > 0)
                    {
                        float shift = ((float)j / (float)(pointAmount - 1));
                        // Power goes from -1 to 1, so the lift 1 - power² peaks at parabolaHeight
                        // halfway and falls to 0 at the end point.
                        float power = Mathf.Lerp(-1.0f, 1.0f, shift);
                        tempEndPos.y = tempEndPos.y + parabolaHeight * (1f - power * power);
                    }
                    renderer.SetPosition (j, tempEndPos);
				}
			}
		}
	}
}
