/*
 * Holds an empty hook whose calls compile only under UNITY_EDITOR.
 */
using System.Diagnostics;
using UnityEngine;

public class VfsManagerEditorHelper : MonoBehaviour
{
    [Conditional("UNITY_EDITOR")]
    public static void SetupEditorHelper()
    {
    }
}
