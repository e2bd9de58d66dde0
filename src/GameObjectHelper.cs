using System.Runtime.CompilerServices;
using UnityEngine;

public static class GameObjectHelper
{
    /// <summary>
    /// Depth-first search of root's descendants (inactive ones too) for the first one named name.
    /// </summary>
    public static GameObject FindChildByName(GameObject root, string name)
    {
        if (root == null)
        {
            return null;
        }
        Transform parent = root.transform;
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == name)
            {
                return child.gameObject;
            }
            GameObject found = FindChildByName(child.gameObject, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Path relative to root, e.g. "Body/Hand".
    /// </summary>
    public static GameObject FindChildByPath(GameObject root, string path)
    {
        if (root == null || string.IsNullOrEmpty(path))
        {
            return null;
        }
        Transform child = root.transform.Find(path);
        return child == null ? null : child.gameObject;
    }

    /// <summary>
    /// Path from a scene root, e.g. "_ROOT/UI_SYSTEM/_UI_ROOT"; objects below the (active) root may
    /// be inactive.
    /// </summary>
    public static GameObject Find(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        string[] parts = path.Trim('/').Split(new char[] { '/' }, 2);
        GameObject root = GameObject.Find(parts[0]);
        if (root == null || parts.Length == 1)
        {
            return root;
        }
        return FindChildByPath(root, parts[1]);
    }

    /// <summary>
    /// Instantiates the prefab at resPath under parent, keeping its local (RectTransform) layout.
    /// </summary>
    public static GameObject AddChildUGUIPrefab(GameObject parent, string resPath)
    {
        GameObject prefab = ResourceMgr.Load<GameObject>(resPath);
        if (parent == null || prefab == null)
        {
            return null;
        }
        GameObject go = Object.Instantiate<GameObject>(prefab, parent.transform, false);
        go.name = prefab.name;
        return go;
    }

    /// <summary>
    /// A new child object of parent holding a new T.
    /// </summary>
    public static T AddChild<T>(GameObject parent) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        if (parent != null)
        {
            go.transform.SetParent(parent.transform, false);
            go.layer = parent.layer;
        }
        return go.AddComponent<T>();
    }

    public static T AddMissingComponent<T>(GameObject go) where T : Component
    {
        T comp = go.GetComponent<T>();
        if (comp == null)
        {
            comp = go.AddComponent<T>();
        }
        return comp;
    }

    public static void DestroyGameObject(GameObject go)
    {
        if (go != null)
        {
            go.transform.SetParent(null, false);
            Object.Destroy(go);
        }
    }

    public static void DestroyAllChildGameObject(GameObject go)
    {
        if (go == null)
        {
            return;
        }
        Transform parent = go.transform;
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            DestroyGameObject(parent.GetChild(i).gameObject);
        }
    }

    public static void ChangeLayer(GameObject go, int layer)
    {
        if (go == null)
        {
            return;
        }
        go.layer = layer;
        Transform parent = go.transform;
        for (int i = 0; i < parent.childCount; i++)
        {
            ChangeLayer(parent.GetChild(i).gameObject, layer);
        }
    }

    public static void ChangeLayerByName(GameObject go, string layerName)
    {
        int layer = LayerMask.NameToLayer(layerName);
        if (layer >= 0)
        {
            ChangeLayer(go, layer);
        }
    }

    private static readonly ConditionalWeakTable<ParticleSystem, float[]> particleBase = new ConditionalWeakTable<ParticleSystem, float[]>();

    /// <summary>
    /// Sets the start size and speed of the particle systems under go (inactive ones too) to
    /// scale times their values at the first call, so repeated calls do not compound.
    /// </summary>
    public static void SetParticleScale(GameObject go, float scale)
    {
        if (go == null)
        {
            return;
        }
        foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>(true))
        {
            ParticleSystem.MainModule main = ps.main;
            float[] b = particleBase.GetValue(ps, p => new float[] { p.main.startSizeMultiplier, p.main.startSpeedMultiplier });
            main.startSizeMultiplier = b[0] * scale;
            main.startSpeedMultiplier = b[1] * scale;
        }
    }
}
