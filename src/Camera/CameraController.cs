/*
 * The gameplay camera. The cycle key steps between third person, the vehicle view (on a ship or a
 * mount) and first person, which is the game's own zoom at distance zero. Alt + scroll changes the
 * field of view instead of the zoom. After the game's camera update, first person moves the camera
 * to the head with the configured offset, nod, bob and bow offset, and hands the frame to
 * FirstPersonBody. The vehicle view raises the camera's pivot above the vehicle.
 */
using BepInEx.Configuration;
using BetterCamera.Core;
using BetterCamera.FirstPerson;
using BetterCamera.Patches;
using BetterCamera.Photo;
using UnityEngine;

namespace BetterCamera.Camera;

internal static class CameraController
{
    /// <summary>The factor the field of view changes by with each Alt scroll notch.</summary>
    private const float FovStep = 1.1f;
    private const float MinFov = 30f;
    private const float MaxFov = 120f;

    /// <summary>Seconds the steady first person camera takes to catch up with the head.</summary>
    private const float HeadSmoothing = 0.2f;

    private static KeyBinding _cycleKey = null!;
    private static ConfigEntry<float> _fov = null!;
    private static ConfigEntry<float> _vehicleHeight = null!;

    private static bool _vehicleView;
    private static float _thirdPersonDistance;
    private static bool _readingScroll;
    private static Vector3 _steadyHead;
    private static Vector3 _headVelocity;
    private static bool _headKnown;

    /// <summary>The field of view outside photo mode.</summary>
    public static float GameplayFov => _fov.Value;

    /// <summary>The local player is on a ship or a mount and the vehicle view is chosen.</summary>
    public static bool UsesVehicleView =>
        _vehicleView && Player.m_localPlayer != null && Vehicle(Player.m_localPlayer) != null;

    public static void BindConfig(ConfigFile config)
    {
        _cycleKey = KeyBinding.Bind(config, "Keybinds", "Camera Cycle", KeyCode.C, KeyModifier.None,
            "Steps the camera from third person to the vehicle view (on a ship or a mount) to first person and back.");
        _fov = config.Bind("Camera", "Field Of View", 65f,
            new ConfigDescription("The field of view outside photo mode, in degrees. Alt + scroll changes it.",
                new AcceptableValueRange<float>(MinFov, MaxFov)));
        _vehicleHeight = config.Bind("Camera", "Vehicle View Height", 3f,
            new ConfigDescription("In the vehicle view, how far above the ship or mount the camera turns around, in metres.",
                new AcceptableValueRange<float>(0f, 10f)));
    }

    public static void Reset()
    {
        _vehicleView = false;
        _readingScroll = false;
        _headKnown = false;
    }

    /// <summary>True while the game takes typed input or a menu or map is open.</summary>
    public static bool Blocked() =>
        (Chat.instance != null && Chat.instance.HasFocus()) || Console.IsVisible() || Menu.IsVisible()
        || Minimap.IsOpen() || TextInput.IsVisible() || InventoryGui.IsVisible();

    public static bool CycleKeyDown(Player? player) =>
        player != null && player == Player.m_localPlayer && !PhotoMode.Active && !Blocked() && _cycleKey.IsDown();

    /// <summary>Alt is held, so the wheel belongs to the field of view this frame.</summary>
    public static bool FovScrollActive(Player? player) =>
        !_readingScroll && SafePatcher.IsOn(ZInput_GetMouseScrollWheel_Patch.Feature)
        && player != null && player == Player.m_localPlayer && !PhotoMode.Active && !Blocked()
        && (ZInput.GetKey(KeyCode.LeftAlt, true) || ZInput.GetKey(KeyCode.RightAlt, true));

    public static void UpdateInput(Player player)
    {
        GameCamera camera = GameCamera.instance;
        if (camera == null)
            return;

        if (CycleKeyDown(player))
            Cycle(player, camera);

        if (FovScrollActive(player))
        {
            // The flag is raised only for this read, so the scroll patch lets the wheel through.
            _readingScroll = true;
            float scroll = ZInput.GetMouseScrollWheel();
            _readingScroll = false;
            if (scroll != 0f)
                _fov.Value = Mathf.Clamp(scroll > 0f ? _fov.Value / FovStep : _fov.Value * FovStep, MinFov, MaxFov);
        }
    }

    private static void Cycle(Player player, GameCamera camera)
    {
        if (camera.m_distance <= 0f)
        {
            // First person goes back to the third person zoom it came from.
            camera.m_distance = _thirdPersonDistance > 0f ? _thirdPersonDistance : camera.m_maxDistance / 2f;
            _vehicleView = false;
        }
        else if (!_vehicleView && SafePatcher.IsOn("Ship view") && Vehicle(player) != null)
        {
            _vehicleView = true;
        }
        else
        {
            _thirdPersonDistance = camera.m_distance;
            camera.m_distance = 0f;
            _vehicleView = false;
        }
    }

    /// <summary>The ship the player stands on or the mount they ride, or null.</summary>
    private static Transform? Vehicle(Player player)
    {
        if (player.IsRiding() && player.m_doodadController is Sadle saddle && saddle.GetCharacter() != null)
            return saddle.GetCharacter().transform;
        Ship ship = player.GetStandingOnShip();
        return ship != null ? ship.transform : null;
    }

    public static void BeforeUpdate(GameCamera camera)
    {
        // Photo mode owns the field of view while it flies; leaving it returns to this one.
        if (!camera.m_freeFly && camera.m_camera != null)
            camera.m_camera.fieldOfView = camera.m_skyCamera.fieldOfView = GameplayFov;
    }

    public static Vector3 Pivot(Player player, Vector3 eyePivot)
    {
        if (!_vehicleView || (GameCamera.instance != null && GameCamera.instance.m_distance <= 0f))
            return eyePivot;
        Transform? vehicle = Vehicle(player);
        return vehicle != null ? vehicle.position + Vector3.up * _vehicleHeight.Value : eyePivot;
    }

    public static void AfterUpdate(GameCamera camera, float dt)
    {
        Player player = Player.m_localPlayer;
        bool firstPerson = FirstPersonSettings.Active;
        if (firstPerson && player.m_head != null)
            PlaceAtHead(camera, player, dt);
        else
            _headKnown = false;

        FirstPersonBody.Update(player, firstPerson);
    }

    private static void PlaceAtHead(GameCamera camera, Player player, float dt)
    {
        Vector3 head = player.m_head.position;
        if (!_headKnown)
        {
            _steadyHead = head;
            _headVelocity = Vector3.zero;
            _headKnown = true;
        }
        else
        {
            _steadyHead = Vector3.SmoothDamp(_steadyHead, head, ref _headVelocity, HeadSmoothing, float.PositiveInfinity, dt);
        }

        // Head Bob 0 follows the smoothed head, 1 the head as the animation moves it.
        Vector3 pivot = Vector3.Lerp(_steadyHead, head, FirstPersonSettings.HeadBob);
        Quaternion view = camera.transform.rotation;
        float pitch = Mathf.DeltaAngle(0f, view.eulerAngles.x);
        Quaternion nod = Quaternion.Euler(pitch * FirstPersonSettings.HeadNod, view.eulerAngles.y, 0f);
        Vector3 position = pivot + nod * FirstPersonSettings.CameraOffset;
        if (player.IsDrawingBow())
            position += view * FirstPersonSettings.BowAimOffset;

        camera.transform.position = position;
    }
}
