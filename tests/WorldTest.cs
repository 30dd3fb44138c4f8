/*
 * Serves as the base class for tests, giving each one its own temporary folder and a world that is
 * created on first use of W. Because of that, Setting calls must come before anything touches W or
 * the input helpers. Dispose unloads the world, destroys every GameObject, clears the held and
 * pressed input, and deletes the folder. Parallel runs are disabled for the assembly because these
 * tests share the Unity scene and the static input state.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh world for each test, through the example's game part: settings written before the
/// plug-in loads, frames of input, and everything torn down after.
/// </summary>
public abstract class WorldTest : IDisposable
{
    /// <summary>
    /// A new GUID per test instance keeps config files from separate tests apart.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "bettercamera-tests-" + Guid.NewGuid().ToString("N"));
    private World _world;

    protected World W => _world ??= new World(_folder);

    protected string ConfigPath => Path.Combine(_folder, "norvedor.bettercamera.cfg");

    /// <summary>Written to the config file before the plug-in loads.</summary>
    protected void Setting(string section, string key, object value)
    {
        Directory.CreateDirectory(_folder);
        // Each call appends its own section header, so a repeated section name is written again.
        File.AppendAllText(ConfigPath, $"[{section}]\n{key} = {value}\n");
    }

    protected void Press(params KeyCode[] keys) => W.Frame(keys);

    protected void Run(int frames, KeyCode[] held = null, Vector2 mouse = default, float scroll = 0f)
    {
        // A frame count of zero or less runs no frames, and every frame gets the same held keys,
        // mouse and scroll.
        for (int i = 0; i < frames; i++) W.Frame(null, held, mouse, scroll);
    }

    /// <summary>
    /// Passes only when the Euclidean distance is strictly below the tolerance.
    /// </summary>
    protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");

    protected GameObject Box(Vector3 position, Vector3 size, string layer = "Default")
    {
        var box = new GameObject("Box") { layer = LayerMask.NameToLayer(layer) };
        box.AddComponent<BoxCollider>().size = size;
        box.transform.position = position;
        return box;
    }

    public void Dispose()
    {
        _world?.Unload();
        foreach (var o in Resources.FindObjectsOfTypeAll<GameObject>()) UnityEngine.Object.DestroyImmediate(o);
        BepInEx.UnityInput.Current.Pressed.Clear();
        BepInEx.UnityInput.Current.Held.Clear();
        if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
    }
}
