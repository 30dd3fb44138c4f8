/*
 * Startup binds the settings of each feature, loads translations, then applies the Harmony
 * patches. Each frame, input goes to the camera controller and then photo mode, or both are
 * cleared while there is no local player. Shutdown exits photo mode, unpatches, then restores the
 * first-person body.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Utils;

namespace BetterCamera;

[BepInPlugin(PluginGUID, PluginName, PluginVersion)]
[BepInDependency("com.jotunn.jotunn")]
[NetworkCompatibility(CompatibilityLevel.NotEnforced, VersionStrictness.None)]
public class BetterCameraPlugin : BaseUnityPlugin
{
    public const string PluginGUID = "norvedor.bettercamera";
    public const string PluginName = "Better Camera";
    public const string PluginVersion = "0.5.4";

    private Harmony _harmony = null!;

    private void Awake()
    {
        // Bound before PatchAll, so the entries exist before any patched method runs.
        Camera.CameraController.BindConfig(Config);
        UI.ShipHud.BindConfig(Config);
        FirstPerson.FirstPersonSettings.BindConfig(Config);
        Photo.PhotoMode.BindConfig(Config);
        Combat.MeleeAim.BindConfig(Config);

        Core.Translations.Load();

        _harmony = new Harmony(PluginGUID);
        _harmony.PatchAll();
    }

    private void OnDestroy()
    {
        Photo.PhotoMode.Exit(Player.m_localPlayer, null);

        _harmony?.UnpatchSelf();

        FirstPerson.FirstPersonBody.Restore();
    }

    private void Update()
    {
        var player = Player.m_localPlayer;

        // Clearing every frame without a player keeps photo mode and camera state from carrying
        // over to the next player.
        if (player == null)
        {
            Photo.PhotoMode.Exit(null, null);
            Camera.CameraController.Reset();

            return;
        }

        Camera.CameraController.UpdateInput(player);
        Photo.PhotoMode.UpdateInput(player);
    }
}
