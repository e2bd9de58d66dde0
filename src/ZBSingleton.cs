/*
 * Keeps single instances in two ways: a lazily made static for plain classes, and a MonoBehaviour
 * that survives scene loads and destroys later copies.
 */
using UnityEngine;

/// <summary>
/// 包含单件的知识
/// </summary>
public class ZBSingleton<T> where T:new()
{
    private static T instance;

    public static T Ins
    {
        get
        {
            if(object.ReferenceEquals(instance,null))
            {
                instance = (default(T) == null) ? new T() : default(T);
            }
            return instance;
        }
    }

}



/// <summary>
/// 继承自Mono的单例  请保证不会有两个相同的类继承自此脚本
/// </summary>
public class SingletonStableProperty:MonoBehaviour
{
    /// <summary>
    /// Static in a non-generic class, so every subclass shares this one field, and the first
    /// surviving object of any subclass blocks all the others.
    /// </summary>
    static GameObject ins = null;
    void Awake()
    {
        if (ins == null)
        {
            DontDestroyOnLoad(gameObject);
            ins = gameObject;
        }
        else
        {
            Debug.Log("<color=red>SingletonStableProperty Recreate, Destroy it! name=" + name + "</color>");
            DestroyImmediate(gameObject);
        }
    }
}
