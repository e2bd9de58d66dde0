/*
 * Empty component marked ExecuteInEditMode, with no fields or methods.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class SerializedLightmapSetting : MonoBehaviour
{
}
