/*
 * Add and Clear have empty bodies and do nothing when called.
 */
using UnityEngine;
public class ResCacheMgr
{
    public static void Add(string path)
    {
    }

    public static void Clear()
    {
    }
}
