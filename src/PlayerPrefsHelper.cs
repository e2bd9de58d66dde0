/*
 * Wraps Unity PlayerPrefs so that a null or empty key never reaches it. For such a key, the
 * getters return a default (empty string, 0 or false), and the setters and the delete do nothing.
 * Any other key goes straight to PlayerPrefs.
 */
using System.Text;
using UnityEngine;

/// <summary>
/// 本地数据存储
/// </summary>
public static class PlayerPrefsHelper
{
    /// <summary>
    /// 获取本地存储字符串
    /// </summary>
    public static string GetString(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        // PlayerPrefs returns an empty string for a key that was never stored, so an absent key
        // looks like an empty value; use HasKey to tell them apart.
        return PlayerPrefs.GetString(key);
    }

    /// <summary>
    /// 设置本地存储字符串
    /// </summary>
    public static void SetString(string key, string value)
    {

        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        PlayerPrefs.SetString(key, value);
    }

    /// <summary>
    /// 获取本地存储数值
    /// </summary>
    public static int GetInt(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return 0;
        }

        // A missing key also yields 0 here, the same as the guard above.
        return PlayerPrefs.GetInt(key);
    }

    /// <summary>
    /// 设置本地存储数值
    /// </summary>
    public static void SetInt(string key, int value)
    {

        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        PlayerPrefs.SetInt(key, value);
    }
    /// <summary>
    /// 检测Perf是否含有该键
    /// </summary>
    public static bool HasKey(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return false;
        }

        // Returns false for a null or empty key even if some other call stored data under it.
        return PlayerPrefs.HasKey(key);
    }



    /// <summary>
    /// 删除该键
    /// </summary>
    public static void DeleteKey(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        // Deleting a key that does not exist is allowed by PlayerPrefs.
        PlayerPrefs.DeleteKey(key);
    }
}
