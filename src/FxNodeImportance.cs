/*
 * Tags an effect object with an importance level, inspector range 0 to 10, default 10.
 */
using UnityEngine;
using Color = UnityEngine.Color;

public class FxNodeImportance : MonoBehaviour
{
    [Range(0, 10)]
    public uint Importance = 10;
}
