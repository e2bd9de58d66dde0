using UnityEngine;

/// <summary>The objects the boot scene holds, wired as the scene would wire them.</summary>
public static class BootScene
{
    /// <summary>Lays out the boot scene; returns the GameManager object.</summary>
    public static GameObject Build()
    {
        return null;
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
    }
}
