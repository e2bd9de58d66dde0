/*
 * Empty component that requires a Renderer and also runs in the editor.
 */
using UnityEngine;
[ExecuteInEditMode, RequireComponent(typeof(Renderer))]
public class MeshLightmapSetting : MonoBehaviour
{
}
