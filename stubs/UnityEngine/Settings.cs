// Stand-in for UnityEngine's SystemInfo, QualitySettings, RenderSettings, LightmapSettings, Terrain and LODGroup (UnityEngine.CoreModule, TerrainModule): state only; the device facts come from the host.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel { get; set; } = Environment.MachineName;
        public static string operatingSystem { get; set; } = RuntimeInformation.OSDescription;
        public static int systemMemorySize { get; set; } = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
        public static bool supportsImageEffects { get; set; } = true;

        public static string deviceUniqueIdentifier { get; set; } =
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
    }

    public static class QualitySettings
    {
        static int s_Level = 3;

        /// <summary>
        /// In this stub this is a fixed list of six level names; Unity returns the levels set up in
        /// the project's quality settings.
        /// </summary>
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static float lodBias { get; set; } = 1f;
        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() { return s_Level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        /// <summary>
        /// In this stub only the stored index changes: applyExpensiveChanges is ignored and no
        /// rendering setting follows the level, unlike Unity, which applies the chosen level's
        /// settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_Level = Mathf.Clamp(index, 0, names.Length - 1); }
    }

    public static class RenderSettings
    {
        public static AmbientMode ambientMode { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        public static Color ambientSkyColor { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Material skybox { get; set; }
        public static DefaultReflectionMode defaultReflectionMode { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
        public static int defaultReflectionResolution { get; set; } = 128;
    }

    public static class LightmapSettings
    {
        public static LightmapsMode lightmapsMode { get; set; }
    }

    public class Terrain : Behaviour
    {
        public enum MaterialType
        {
            BuiltInStandard,
            BuiltInLegacyDiffuse,
            BuiltInLegacySpecular,
            Custom
        }

        static readonly List<Terrain> s_All = new List<Terrain>();

        public float basemapDistance = 1000f;
        public float heightmapPixelError = 5f;
        public float detailObjectDistance = 80f;
        public bool castShadows = true;
        public ReflectionProbeUsage reflectionProbeUsage;
        public MaterialType materialType;
        public Material materialTemplate;

        public Terrain()
        {
            s_All.Add(this);
        }

        public static Terrain activeTerrain
        {
            get
            {
                s_All.RemoveAll(t => t == null);
                return s_All.Find(t => t.isActiveAndEnabled);
            }
        }
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        LOD[] m_LODs = new LOD[0];

        public LOD[] GetLODs() { return (LOD[])m_LODs.Clone(); }
        public void SetLODs(LOD[] lods) { m_LODs = (LOD[])lods.Clone(); }
        /// <summary>
        /// Empty in this stub; Unity recomputes the group's bounds from its renderers.
        /// </summary>
        public void RecalculateBounds() { }
    }
}
