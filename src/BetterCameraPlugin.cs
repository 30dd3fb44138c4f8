/*
 * Plugin entry point. On load it binds each feature's settings, loads translations, applies
 * Harmony patches through SafePatcher and starts watching for config reloads. Each frame it hands
 * the local player to the camera and photo mode input handlers. On unload it leaves photo mode,
 * removes its patches and restores the first-person body.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Utils;
using BetterCamera.Camera;
using BetterCamera.Combat;
using BetterCamera.Core;
using BetterCamera.FirstPerson;
using BetterCamera.Photo;
using BetterCamera.UI;

namespace BetterCamera;

[BepInPlugin(PluginGUID, PluginName, PluginVersion)]
[BepInDependency(Jotunn.Main.ModGuid)]
[NetworkCompatibility(CompatibilityLevel.NotEnforced, VersionStrictness.None)]
public class BetterCameraPlugin : BaseUnityPlugin
{
    public const string PluginGUID = "norvedor.bettercamera";
    public const string PluginName = "Better Camera";
    public const string PluginVersion = "0.8.0";

    private Harmony _harmony;

    private void Awake()
    {
        CameraController.BindConfig(Config);
        ShipHud.BindConfig(Config);
        FirstPersonSettings.BindConfig(Config);
        PhotoMode.BindConfig(Config);
        MeleeAim.BindConfig(Config);
        PhotoBuilding.BindConfig(Config);
        // Every ConfigEntry is bound before patching, so patched code never finds an unbound
        // setting.
        Translations.Load();
        _harmony = new Harmony(PluginGUID);
        SafePatcher.PatchAll(_harmony, Config, Logger);
        ConfigReload.Watch(this, Logger);
    }

    private void OnDestroy()
    {
        ConfigReload.Stop();
        // Photo mode is left while the patches are still in place, before UnpatchSelf.
        PhotoMode.Exit(Player.m_localPlayer, null);
        _harmony?.UnpatchSelf();
        FirstPersonBody.Restore();
    }

    private void Update()
    {
        // While SafePatcher reports the mod as off, no per-frame input is handled at all, so photo
        // mode is left rather than kept with no key to leave it.
        if (!SafePatcher.ModEnabled)
        {
            PhotoMode.Exit(Player.m_localPlayer, null);
            return;
        }
        Player player = Player.m_localPlayer;
        if (player == null)
        {
            // Everything the mod owns is per-character, so reset it while
            // there is no local player.
            PhotoMode.Exit(null, null);
            CameraController.Reset();
            return;
        }
        CameraController.UpdateInput(player);
        PhotoMode.UpdateInput(player);
    }
}
