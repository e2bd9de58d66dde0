// Stand-in for UnityEngine.SceneManagement (UnityEngine.CoreModule): named empty scenes holding root GameObjects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal class SceneInfo
    {
        static int s_next;
        public readonly int handle = ++s_next;
        public string name;
        public int buildIndex;
        public bool loaded = true;
    }

    public struct Scene
    {
        internal SceneInfo m_info;
        internal Scene(SceneInfo info) { m_info = info; }
        public string name => m_info?.name;
        /// <summary>
        /// In this stub the path is always built as Assets/Scenes/ plus the scene name plus .unity,
        /// unlike Unity, which gives the scene asset's real path.
        /// </summary>
        public string path => m_info == null ? "" : "Assets/Scenes/" + m_info.name + ".unity";
        public int buildIndex => m_info?.buildIndex ?? -1;
        public bool isLoaded => m_info != null && m_info.loaded;
        public int handle => m_info?.handle ?? 0;
        public int rootCount => GetRootGameObjects().Length;
        public bool IsValid() { return m_info != null; }
        public GameObject[] GetRootGameObjects() { var s = m_info; return GameObject.s_all.Where(g => !g.m_destroyed && g.m_transform.m_parent == null && g.m_scene == s && s != null).ToArray(); }
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }
        public static bool operator ==(Scene a, Scene b) { return a.m_info == b.m_info; }
        public static bool operator !=(Scene a, Scene b) { return a.m_info != b.m_info; }
        public override bool Equals(object o) { return o is Scene s && s == this; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        static readonly List<SceneInfo> s_scenes = new List<SceneInfo>();
        static SceneInfo s_active, s_ddol;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static SceneInfo ActiveInfo { get { if (s_active == null) Reset(); return s_active; } }
        internal static SceneInfo DontDestroyScene => s_ddol ?? (s_ddol = new SceneInfo { name = "DontDestroyOnLoad", buildIndex = -1 });
        internal static IEnumerable<GameObject> AllRoots()
        {
            return GameObject.s_all.Where(g => !g.m_destroyed && g.m_transform.m_parent == null && g.m_scene != null && g.m_scene.loaded).ToList();
        }
        internal static void Reset()
        {
            s_scenes.Clear();
            s_active = new SceneInfo { name = "Main", buildIndex = 0 };
            s_scenes.Add(s_active);
        }

        public static int sceneCount { get { var _ = ActiveInfo; return s_scenes.Count; } }
        public static Scene GetActiveScene() { return new Scene(ActiveInfo); }
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.m_info == null || !s_scenes.Contains(scene.m_info)) return false;
            var old = ActiveInfo;
            s_active = scene.m_info;
            if (old != s_active) activeSceneChanged?.Invoke(new Scene(old), scene);
            return true;
        }
        public static Scene GetSceneAt(int index) { var _ = ActiveInfo; return new Scene(s_scenes[index]); }
        public static Scene GetSceneByName(string name) { var _ = ActiveInfo; return new Scene(s_scenes.FirstOrDefault(s => s.name == name)); }

        public static void LoadScene(string sceneName) { LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }
        public static void LoadScene(int sceneBuildIndex) { LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadSceneAsync(sceneBuildIndex, mode); }
        /// <summary>
        /// In this stub a scene loaded by index is named Scene followed by the index; Unity takes
        /// its name from the build settings.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { return Load("Scene" + sceneBuildIndex, sceneBuildIndex, mode); }
        /// <summary>
        /// In this stub any name or index is accepted, a name gives build index -1, and the new
        /// scene starts with no objects; Unity reports an error for a scene missing from the build
        /// settings and creates the scene's saved contents.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { return Load(sceneName, -1, mode); }

        static AsyncOperation Load(string name, int index, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            op.Poll(() =>
            {
                if (!op.allowSceneActivation) { op.m_progress = 0.9f; return false; }
                var old = ActiveInfo;
                if (mode == LoadSceneMode.Single)
                    foreach (var s in s_scenes.ToArray()) Unload(s);
                var info = new SceneInfo { name = name, buildIndex = index };
                s_scenes.Add(info);
                if (mode == LoadSceneMode.Single)
                {
                    s_active = info;
                    Time.LevelLoaded();
                    activeSceneChanged?.Invoke(new Scene(old), new Scene(info));
                }
                sceneLoaded?.Invoke(new Scene(info), mode);
                return true;
            });
            return op;
        }

        static void Unload(SceneInfo s)
        {
            foreach (var go in new Scene(s).GetRootGameObjects()) FrameLoop.DestroyNow(go);
            s.loaded = false;
            s_scenes.Remove(s);
            sceneUnloaded?.Invoke(new Scene(s));
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { var _ = ActiveInfo; return UnloadSceneAsync(new Scene(s_scenes.FirstOrDefault(s => s.buildIndex == sceneBuildIndex))); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene.m_info == null || !s_scenes.Contains(scene.m_info) || s_scenes.Count <= 1)
            {
                Debug.LogError("Unloading the last loaded scene or an invalid scene is not supported.");
                return null;
            }
            var op = new AsyncOperation();
            op.Poll(() =>
            {
                if (!s_scenes.Contains(scene.m_info)) return true;
                Unload(scene.m_info);
                if (s_active == scene.m_info) SetActiveScene(new Scene(s_scenes[0]));
                return true;
            });
            return op;
        }
    }
}
