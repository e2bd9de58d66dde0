/*
 * Hides an object without deactivating it by moving it 9999 units down each local axis, then moves
 * it back on request. The hidden flag makes repeated calls harmless and stops a second hide from
 * overwriting the saved position.
 */
using UnityEngine;
public class MultiRenderingObject : MonoBehaviour
{
	public int SubObjectIndex;
	private static Vector3 localPositionOffset = new Vector3(-9999f, -9999f, -9999f);
	private Vector3 orginalLocalPosition;
	private bool hidden;
	public void HideFromRendering()
	{
		if (this.hidden)
		{
			return;
		}
		this.orginalLocalPosition = base.transform.localPosition;
		base.transform.localPosition = this.orginalLocalPosition + MultiRenderingObject.localPositionOffset;
		this.hidden = true;
	}
	public void ShowForRendering()
	{
		// Only a hidden object has a saved position to go back to.
		if (!this.hidden)
		{
			return;
		}
		base.transform.localPosition = this.orginalLocalPosition;
		this.hidden = false;
	}
}
