/*
 * Fades every renderer under this object in or out by driving fade properties on per-renderer
 * material instances, then puts the recorded shared materials back when the time runs out.
 * StartFade records each renderer's shared materials and sets the start tick, duration and
 * direction on the fade-capable instances. Update compares elapsed level time with the duration
 * and calls FinishFade, which restores and destroys materials, hides the renderers after a
 * fade-out and removes the component. The shader property IDs are resolved once and shared by all
 * instances.
 */
using System.Collections.Generic;
using UnityEngine;
public class ActorFadeController : MonoBehaviour
{
	private static bool idInit;
	/// <summary>
	/// Public and static, so a change here applies to the materials of every later fade on any
	/// instance.
	/// </summary>
	public static int fadeRenderQueue = 2999;
	private static int idFadeInTick;
	private static int idFadeInDuration;
	private static int idFadeDirection;
	private static int idDestBlend;
	private float fadeDuration = 1f;
	private float fadeDirection = 1f;
	private bool fading;
	private float startTick;
	private bool m_NeedCreated;
	private Dictionary<Renderer, Material[]> sharedMaterialsRecord = new Dictionary<Renderer, Material[]>();
	private List<Material> createdMaterials = new List<Material>();
	public void Awake()
	{
		// The IDs are static, so only the first Awake of any instance looks them up; StartFade
		// relies on them being set.
		if (!ActorFadeController.idInit)
		{
			ActorFadeController.idFadeInTick = Shader.PropertyToID("_FadeInTick");
			ActorFadeController.idFadeInDuration = Shader.PropertyToID("_FadeInDuration");
			ActorFadeController.idFadeDirection = Shader.PropertyToID("_FadeDirection");
			ActorFadeController.idDestBlend = Shader.PropertyToID("_DestBlend");
			ActorFadeController.idInit = true;
		}
	}
	public void StartFade(float duration, bool isFadeIn, bool needCreated = true)
	{
		this.fading = true;
		this.fadeDuration = duration;
		// +1 means fade in and -1 fade out; FinishFade only checks the sign to decide whether to
		// hide the renderers.
		this.fadeDirection = ((!isFadeIn) ? -1f : 1f);
		this.m_NeedCreated = needCreated;
		// Uses the same clock as Update: with a start at 5.0 and duration 1, the fade ends on the
		// first frame after 6.0.
		this.startTick = Time.timeSinceLevelLoad;
		// Passing true also collects renderers on inactive children, so they are prepared as well.
		Renderer[] componentsInChildren = base.GetComponentsInChildren<Renderer>(true);
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			Renderer renderer = componentsInChildren[i];
			if (!(renderer is ParticleSystemRenderer))
			{
				// Switched on so that a renderer hidden by an earlier fade-out can fade back in.
				renderer.enabled = true;
				if (renderer.sharedMaterials != null)
				{
					// A fade started over a running one keeps the originals recorded first.
					if (needCreated && !this.sharedMaterialsRecord.ContainsKey(renderer))
					{
						this.sharedMaterialsRecord.Add(renderer, renderer.sharedMaterials);
					}
					for (int j = 0; j < renderer.sharedMaterials.Length; j++)
					{
						Material material = renderer.sharedMaterials[j];
						if (null != material)
						{
							if (material.HasProperty(ActorFadeController.idFadeInTick))
							{
								// Renderer.materials returns per-renderer instances, so these
								// settings leave the shared asset used by other objects untouched.
								Material fadeMaterial = renderer.materials[j];
								fadeMaterial.SetFloat(ActorFadeController.idFadeInTick, Time.timeSinceLevelLoad);
								fadeMaterial.SetFloat(ActorFadeController.idFadeInDuration, this.fadeDuration);
								fadeMaterial.SetFloat(ActorFadeController.idFadeDirection, this.fadeDirection);
								fadeMaterial.SetFloat(ActorFadeController.idDestBlend, 10f);
								fadeMaterial.EnableKeyword("FADING_IN");
								fadeMaterial.renderQueue = ActorFadeController.fadeRenderQueue;
								// Renderer.materials copied every slot the renderer did not own yet, so
								// those copies are kept for FinishFade to destroy; one it owned already
								// is recorded as its original and put back.
								if (needCreated && !this.createdMaterials.Contains(fadeMaterial))
								{
									foreach (Material copy in renderer.materials)
									{
										if (System.Array.IndexOf(this.sharedMaterialsRecord[renderer], copy) < 0 && !this.createdMaterials.Contains(copy))
										{
											this.createdMaterials.Add(copy);
										}
									}
								}
							}
						}
						else
						{
							// A null slot is logged with the renderer's name and skipped; the
							// remaining slots are still processed.
							Log.Warning(renderer, "[{0}]的材质集中存在空材质，请美术修复", new object[]
							{
								renderer.name
							});
						}
					}
				}
			}
		}
		// With nothing recorded to restore, the component removes itself at once; without
		// needCreated nothing is recorded and the fade still runs to its end.
		if (needCreated && this.sharedMaterialsRecord.Count < 1)
		{
			Object.Destroy(this);
		}
	}
	public void FinishFade()
	{
		if (this.m_NeedCreated)
		{
			foreach (KeyValuePair<Renderer, Material[]> keyValuePair in this.sharedMaterialsRecord)
			{
				// A renderer destroyed during the fade compares equal to null under Unity's
				// equality and is skipped.
				if (null != keyValuePair.Key)
				{
					keyValuePair.Key.sharedMaterials = keyValuePair.Value;
				}
			}
			foreach (Material created in this.createdMaterials)
			{
				// Once the originals are back, the copies that Renderer.materials made are no
				// longer referenced by these renderers.
				Object.Destroy(created);
			}
		}
		if (this.fadeDirection < 0f)
		{
			// Without the true flag, only renderers on active objects are disabled.
			Renderer[] componentsInChildren = base.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i].enabled = false;
			}
		}
		this.fading = false;
		Object.Destroy(this);
	}
	private void Update()
	{
		if (!this.fading)
		{
			return;
		}
		if (Time.timeSinceLevelLoad - this.startTick > this.fadeDuration)
		{
			this.FinishFade();
		}
	}
}
