/*
 * Unity asset holding the raw word list that ChatDirtyWords loads and groups.
 */
using UnityEngine;

public class DirtyWordsList : ScriptableObject
{
    public string[] dirtyWords;
}
