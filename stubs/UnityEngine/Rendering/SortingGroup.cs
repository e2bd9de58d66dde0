// Stand-in for UnityEngine.Rendering's SortingGroup and enums (UnityEngine.CoreModule), written from the callers in src/.
namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        string layerName = "Default";
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName
        {
            get { return SortingLayers.Name(sortingLayerID) ?? layerName; }
            set { layerName = value; sortingLayerID = SortingLayers.Id(value); }
        }
    }

    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum DefaultReflectionMode { Skybox, Custom }
}
