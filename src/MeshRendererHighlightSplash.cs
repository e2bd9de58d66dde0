/*
 * Makes a mesh pulse by changing the alpha of its _TintColor through a MaterialPropertyBlock, so
 * the shared material is left unchanged. Start reads the original color and creates the block only
 * if the material has that property. Update then recomputes the alpha every frame, and OnDisable
 * clears the block so the plain material shows again.
 */
using UnityEngine;
[RequireComponent(typeof(MeshRenderer))]
public class MeshRendererHighlightSplash : MonoBehaviour
{
	private static int tintColorId = 0;
	private float startTick;
	private Color orginalColor;
	private MaterialPropertyBlock propertyBlock;
	private MeshRenderer targetRenderer;
	private void Start()
	{
		this.targetRenderer = base.GetComponent<MeshRenderer>();
		if (null != this.targetRenderer)
		{
			Material sharedMaterial = this.targetRenderer.sharedMaterial;
			if (null != sharedMaterial)
			{
				MeshRendererHighlightSplash.tintColorId = Shader.PropertyToID("_TintColor");
				if (sharedMaterial.HasProperty(MeshRendererHighlightSplash.tintColorId))
				{
					this.orginalColor = sharedMaterial.GetColor(MeshRendererHighlightSplash.tintColorId);
					this.startTick = Time.realtimeSinceStartup;
					this.propertyBlock = new MaterialPropertyBlock();
					this.propertyBlock.SetColor(MeshRendererHighlightSplash.tintColorId, this.orginalColor);
					this.targetRenderer.SetPropertyBlock(this.propertyBlock);
				}
			}
		}
	}
	private void Update()
	{
		if (null == this.targetRenderer)
		{
			return;
		}
		if (null == this.propertyBlock)
		{
			return;
		}
		// Real time since startup, so the pulse keeps running when the time scale is changed.
		float elapsed = Time.realtimeSinceStartup - this.startTick;
		// PingPong runs from 0 to 0.6 and back, so the offset ranges from -0.2 to +0.4 with a 1.2
		// s period; at 0.9 s PingPong gives 0.3 and the offset is 0.1.
		float alphaOffset = Mathf.PingPong(elapsed, 0.6f) - 0.2f;
		Color color = this.orginalColor;
		color.a += alphaOffset;
		this.propertyBlock.SetColor(MeshRendererHighlightSplash.tintColorId, color);
		this.targetRenderer.SetPropertyBlock(this.propertyBlock);
	}
	private void OnDisable()
	{
		if (null == this.targetRenderer)
		{
			return;
		}
		this.targetRenderer.SetPropertyBlock(null);
	}
}
