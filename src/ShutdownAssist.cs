/*
 * Teardown helpers: one unloads every scene except the first, the other destroys everything under
 * the UI root.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ShutdownAssist
{
    /// <summary>
    /// 卸载所有的额外场景。请从大到小的释放，要不然显存会崩掉
    /// </summary>
    public static void UnloadAllScene()
    {
        List<string> unloadscenename = new List<string>();

        int scenecount = SceneManager.sceneCount;
        // Scene 0 is always kept. With 3 scenes loaded, indices 2 and then 1 are unloaded. The
        // names are gathered before any unload starts, so the loop walks a fixed list.
        if (scenecount <= 1)
        {
            //只有一个场景的时候跳过，不然会挂
            return;
        }

        for (int i = scenecount - 1; i > 0; i--)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            unloadscenename.Add(scene.name);
        }

        for (int i = 0; i < unloadscenename.Count; i++)
        {
            SceneManager.UnloadSceneAsync(unloadscenename[i]);
        }
    }

    /// <summary>
    /// 清空 UIroot 下所有对象
    /// </summary>
    public static void UnloadAllUI()
    {
        GameObject go = GameObjectHelper.Find("_ROOT/UI_SYSTEM/_UI_ROOT");
        if(go == null)
        {
            Log.Warning("Can't found _ROOT/UI_SYSTEM/_UI_ROOT");
            return;
        }

        // Destroys only the children; the _UI_ROOT object itself stays.
        GameObjectHelper.DestroyAllChildGameObject(go.gameObject);
    }
}
