/*
 * Checks the plug-in's life cycle: features switched off stay unpatched, the master switch patches
 * nothing, the config file is saved and reloaded while running, plus modifier combos, text tokens
 * and cleanup when the player goes or the plug-in unloads.
 */
using System.Diagnostics;
using System.IO;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class CoreTests : WorldTest
{
    [Fact]
    public void SwitchedOffFeatureStaysUnpatchedWhileOthersApply()
    {
        Setting("Features", "Look-down limit", false);
        W.Frame();
        Assert.False(Patched(AccessTools.Method(typeof(Player), nameof(Player.SetMouseLook))));
        Assert.True(Patched(AccessTools.Method(typeof(Player), nameof(Player.AlwaysRotateCamera))));

        Press(KeyCode.C);
        Run(1, mouse: new Vector2(0f, -80f));
        // With the limit off the pitch reaches the full 80 degrees in first person, where the
        // limit would stop it at 65.
        Assert.Equal(80f, W.Player.m_lookPitch, 3);
    }

    private static bool Patched(System.Reflection.MethodBase method) =>
        Harmony.GetPatchInfo(method)?.Owners.Count > 0;

    [Fact]
    public void ModSwitchedOffPatchesNothingAndReadsNoKeys()
    {
        Setting("General", "Enabled", false);
        Press(KeyCode.J);
        Assert.False(Harmony.HasAnyPatches("norvedor.bettercamera"));
        Assert.False(W.Camera.m_freeFly);
    }

    [Fact]
    public void ModSwitchedOffInTheFileLeavesPhotoMode()
    {
        W.Frame();
        Press(KeyCode.J);
        // The replaced text only matches when the file has Enabled = True just before the
        // [Features] section, with \n line endings.
        File.WriteAllText(ConfigPath, File.ReadAllText(ConfigPath).Replace("Enabled = True\n\n[Features]", "Enabled = False\n\n[Features]"));
        FramesUntilReloaded(() => !W.Camera.m_freeFly);
        Assert.False(W.Camera.m_freeFly);
    }

    /// <summary>Runs frames until the reloaded file shows, or five seconds pass.</summary>
    private void FramesUntilReloaded(System.Func<bool> reloaded)
    {
        var clock = Stopwatch.StartNew();
        // The reload happens on later frames, so this polls every 20 ms. Running out of time does
        // not fail here; the caller's assert does.
        while (!reloaded() && clock.ElapsedMilliseconds < 5000)
        {
            System.Threading.Thread.Sleep(20);
            W.Frame();
        }
    }

    [Fact]
    public void SettingSetInGameIsSavedAndTheChangedFileReloaded()
    {
        W.Frame();
        Run(1, new[] { KeyCode.LeftAlt }, scroll: 1f);
        // The test builds the expected text in invariant culture, so the file must hold 65/1.1
        // with a dot as decimal mark.
        string saved = "Field Of View = " + (65f / 1.1f).ToString(System.Globalization.CultureInfo.InvariantCulture);
        Assert.Contains(saved, File.ReadAllText(ConfigPath));

        File.WriteAllText(ConfigPath, File.ReadAllText(ConfigPath).Replace(saved, "Field Of View = 80"));
        FramesUntilReloaded(() => W.Camera.m_camera.fieldOfView == 80f);
        Assert.Equal(80f, W.Camera.m_camera.fieldOfView);
    }

    [Fact]
    public void ComboKeyActsOnlyWithItsModifier()
    {
        Setting("Keybinds", "Photo Mode Modifier", "Alt");
        W.Frame();
        Press(KeyCode.J);
        Assert.False(W.Camera.m_freeFly);

        W.Frame(new[] { KeyCode.J }, new[] { KeyCode.LeftAlt });
        Assert.True(W.Camera.m_freeFly);
        Press(KeyCode.J);
        // Once in photo mode a plain J still does nothing, so leaving also needs the modifier.
        Assert.True(W.Camera.m_freeFly);
    }

    [Fact]
    public void CombosSkipDebugKeys()
    {
        Setting("Keybinds", "Photo Mode", "Z");
        Setting("Keybinds", "Photo Mode Modifier", "Alt");
        W.Frame();
        Player.m_debugMode = true;

        Press(KeyCode.Z);
        Assert.True(W.Player.m_debugFly);
        W.Frame(new[] { KeyCode.Z }, new[] { KeyCode.LeftAlt });
        Assert.True(W.Player.m_debugFly);
        Assert.True(W.Camera.m_freeFly);
        // Z alone toggles the game's debug fly. With Alt held the combo enters photo mode and
        // leaves debug fly and debug mode as they were.
        Assert.True(Player.m_debugMode);
    }

    [Fact]
    public void TokensResolveToEnglish()
    {
        W.Frame();
        Assert.Equal("Camera speed: 4.2 m/s", Localization.instance.Localize("$bettercamera_photo_speed", "4.2"));
    }

    [Fact]
    public void LosingTheLocalPlayerLeavesPhotoMode()
    {
        W.Frame();
        Press(KeyCode.J);
        Player.m_localPlayer = null;
        W.Frame();
        Assert.False(W.Camera.m_freeFly);
        // Only the entry message is shown; leaving this way adds none.
        Assert.Single(W.Messages.m_shown);
    }

    [Fact]
    public void UnloadingLeavesPhotoModeRemovesPatchesAndRestoresTheBody()
    {
        W.Frame();
        Press(KeyCode.C);
        var face = W.Player.m_head.Find("Face").GetComponent<Renderer>();
        Assert.Equal(UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly, face.shadowCastingMode);
        W.Camera.m_distance = 4f;
        Press(KeyCode.J);

        W.Unload();
        Assert.False(W.Camera.m_freeFly);
        Assert.False(Harmony.HasAnyPatches("norvedor.bettercamera"));
        Assert.Equal(UnityEngine.Rendering.ShadowCastingMode.On, face.shadowCastingMode);
    }
}
