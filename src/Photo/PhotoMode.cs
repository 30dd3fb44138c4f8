/*
 * Runs a photo mode on top of the game's free fly camera. Entering sets the game's free fly flag
 * and takes the starting angles from the current view. From then on a patch sends each free fly
 * update to UpdateCamera, which reads the mouse, wheel and keys, moves the camera by a velocity
 * that may be smoothed, anchors it to a followed object, keeps it in range of the player's eye,
 * sweeps it against solid layers and aims it at a held object. UpdateInput, called from the
 * player's update, handles entering, leaving and the one-press keys. All state is static and reset
 * on entering, and Exit restores the HUD, the character and the game's control of the camera.
 */
using System.Globalization;
using BepInEx.Configuration;
using BetterCamera.Camera;
using BetterCamera.Core;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace BetterCamera.Photo;

/// <summary>
/// A free camera for taking pictures, built on the game's own free fly camera: the character
/// stands still where it was, the UI can be hidden, the camera's distance from the character is
/// limited, and the camera can collide with solid things.
/// </summary>
internal static class PhotoMode
{
    /// <summary>
    /// The name UpdateInput passes to SafePatcher.IsOn, and the one the photo mode patches give
    /// their Feature attribute.
    /// </summary>
    public const string Feature = "Photo mode";

    /// <summary>The controls menu entry, queried through the game's own input system.</summary>
    private const string ButtonName = "BetterCamera_PhotoMode";

    /// <summary>The factor the field of view changes by with each scroll notch.</summary>
    private const float FovStep = 1.1f;

    /// <summary>The factor the fly speed changes by with each Alt scroll notch.</summary>
    private const float SpeedStep = 1.2f;

    /// <summary>
    /// Bounds for the fly speed, shared by the config range and the Alt scroll. MaxSpeed, 100, is
    /// also the factor the Alt scroll's rounding multiplies and divides by.
    /// </summary>
    private const float MinSpeed = 0.25f;
    private const float MaxSpeed = 100f;

    /// <summary>Degrees per second the camera rolls while a roll key is held.</summary>
    private const float RollSpeed = 45f;

    /// <summary>
    /// How far up or down the camera can pitch, kept short of straight up and down so the view
    /// never flips over.
    /// </summary>
    private const float MaxPitch = 89f;

    /// <summary>
    /// All of these are set in BindConfig and are null until it has run, so it must come before any
    /// update that reads them.
    /// </summary>
    private static ConfigEntry<float> _maxDistance = null!;
    private static ConfigEntry<bool> _collisions = null!;
    private static ConfigEntry<float> _startSpeed = null!;
    private static ConfigEntry<float> _fastMultiplier = null!;
    private static ConfigEntry<float> _smoothing = null!;
    private static ConfigEntry<bool> _exitOnDamage = null!;

    /// <summary>
    /// The raw on flag. Other code reads it through Active, which can turn it off, and Exit checks
    /// it first, so a second Exit does nothing.
    /// </summary>
    private static bool _active;

    /// <summary>The camera's angles, zoom and fly speed while flying.</summary>
    private static float _yaw;
    /// <summary>
    /// Degrees, kept within plus or minus MaxPitch. Positive pitch looks down, as in Unity's Euler
    /// angles.
    /// </summary>
    private static float _pitch;
    /// <summary>
    /// Degrees around the view axis. The roll left key raises it, and it has no bound.
    /// </summary>
    private static float _roll;
    /// <summary>
    /// The vertical field of view in degrees, written to both cameras each frame.
    /// </summary>
    private static float _fov;
    /// <summary>
    /// Metres per second before the run multiplier. It starts from the saved config and is written
    /// back to it on each Alt scroll.
    /// </summary>
    private static float _speed;

    /// <summary>
    /// The world velocity in metres per second that is actually applied, equal to the goal when
    /// there is no smoothing.
    /// </summary>
    private static Vector3 _velocity;
    /// <summary>
    /// Only the state Vector3.SmoothDamp carries between frames.
    /// </summary>
    private static Vector3 _acceleration;
    /// <summary>
    /// Set by OnDamaged, acted on by UpdateInput, and cleared only by Enter.
    /// </summary>
    private static bool _damaged;

    /// <summary>
    /// The user's own HUD hidden state before entering. Exit puts it back whatever the hide key did
    /// meanwhile.
    /// </summary>
    private static bool _hudWasHidden;

    /// <summary>
    /// What the camera looks at, and the point on it, in its own space. Picked by the attack
    /// button on whatever the camera's view is on, for a shot that stays on one thing while
    /// the camera flies around it.
    /// </summary>
    private static Transform? _lookAt;
    /// <summary>
    /// Kept in the object's local space, so the aim point moves and turns with the object.
    /// </summary>
    private static Vector3 _lookAtPoint;

    /// <summary>
    /// What the camera follows, and where the camera sits relative to it: picked the same way, by
    /// the alternative attack button, for a shot that stays with a boat or a piece wherever it goes.
    /// </summary>
    private static Transform? _follow;
    /// <summary>
    /// A world-space offset that is refreshed each frame after collision. It carries the camera
    /// along when the object moves, but not round when the object turns.
    /// </summary>
    private static Vector3 _followOffset;

    /// <summary>Set while reading the wheel's steps for another reason than to act on them.</summary>
    private static bool _readingScroll;

    /// <summary>The cached layer mask a ray from the camera picks its object from.</summary>
    private static int _rayMask;

    /// <summary>
    /// Where the return key puts the camera: this far behind the character's eye, and this much
    /// above it.
    /// </summary>
    private const float ReturnDistance = 3f;
    private const float ReturnHeight = 0.5f;

    /// <summary>Kept between the camera and anything it collided with, so the near clip plane cannot poke through.</summary>
    private const float CollisionMargin = 0.05f;

    /// <summary>The cached layer mask of what the camera collides with.</summary>
    private static int _solidMask;

    /// <summary>The name the game's input knows the controls menu entry by.</summary>
    private static string ButtonQueryName => ButtonName + "!" + BetterCameraPlugin.PluginGUID;

    /// <summary>
    /// Leaves photo mode through Exit, putting back the HUD and the character, when the game's free
    /// fly has been switched off elsewhere or the camera is gone, except while PhotoBuilding has
    /// suspended free fly, so any read of Active can end photo mode.
    /// </summary>
    public static bool Active
    {
        get
        {
            if (_active && !PhotoBuilding.FreeFlySuspended &&
                (GameCamera.instance == null || !GameCamera.instance.m_freeFly))
            {
                Exit(null, null);
            }

            return _active;
        }
    }

    /// <summary>
    /// All of these are bound in BindConfig and are null until then.
    /// </summary>
    public static KeyBinding ToggleKey { get; private set; } = null!;
    public static KeyBinding RollLeftKey { get; private set; } = null!;
    public static KeyBinding RollRightKey { get; private set; } = null!;
    public static KeyBinding ResetKey { get; private set; } = null!;
    public static KeyBinding HideUiKey { get; private set; } = null!;
    public static KeyBinding HideCharacterKey { get; private set; } = null!;
    public static KeyBinding ReturnKey { get; private set; } = null!;

    /// <summary>Whether the camera is holding the object the game's attack button put it on.</summary>
    public static bool LookingAt => _lookAt != null;

    /// <summary>Whether the camera is holding the object the game's second attack button put it on.</summary>
    public static bool Following => _follow != null;

    /// <summary>
    /// Binds every key and setting. The toggle is also registered with Jotunn on the same config
    /// entry, so rebinding it in the controls menu changes the entry the toggle reads.
    /// </summary>
    public static void BindConfig(ConfigFile config)
    {
        ToggleKey = KeyBinding.Bind(config, "Keybinds", "Photo Mode", KeyCode.J, KeyModifier.None,
            "Turns photo mode on and off: a free camera for taking pictures while your character " +
            "stands still. Rebindable from the in-game controls menu.");

        InputManager.Instance.AddButton(BetterCameraPlugin.PluginGUID, new ButtonConfig
        {
            Name = ButtonName,
            Config = ToggleKey.KeyEntry
        });

        RollLeftKey = KeyBinding.Bind(config, "Keybinds", "Photo Mode Roll Left", KeyCode.Q, KeyModifier.None,
            "In photo mode, tilts the camera to the left.");

        RollRightKey = KeyBinding.Bind(config, "Keybinds", "Photo Mode Roll Right", KeyCode.E, KeyModifier.None,
            "In photo mode, tilts the camera to the right.");

        ResetKey = KeyBinding.Bind(config, "Keybinds", "Photo Mode Reset", KeyCode.R, KeyModifier.None,
            "In photo mode, levels the camera and resets the zoom.");

        HideUiKey = KeyBinding.Bind(config, "Keybinds", "Photo Mode Hide UI", KeyCode.U, KeyModifier.None,
            "In photo mode, hides or shows what's left of the UI (hotbar, key hints, status effects, " +
            "crosshair and messages). The map and health are always hidden in photo mode.");

        HideCharacterKey = KeyBinding.Bind(config, "Keybinds", "Photo Mode Hide Character", KeyCode.H, KeyModifier.None,
            "In photo mode, hides or shows your character, for shots of the scenery.");

        ReturnKey = KeyBinding.Bind(config, "Keybinds", "Photo Mode Return", KeyCode.C, KeyModifier.None,
            "In photo mode, brings the camera back to just behind your character, looking at them.");

        // Measured from the player's eye in KeepNearPlayer, from 5 to 1000 metres.
        _maxDistance = config.Bind("Photo Mode", "Max Distance", 100f,
            new ConfigDescription("How far the photo mode camera can fly from your character, in metres.",
                new AcceptableValueRange<float>(5f, 1000f)));

        _collisions = config.Bind("Photo Mode", "Collisions", true,
            "The camera stops at walls, the ground and other solid things, and slides along them, " +
            "instead of flying through them.");

        // Its range is the same MinSpeed to MaxSpeed the Alt scroll clamps to.
        _startSpeed = config.Bind("Photo Mode", "Speed", 5f,
            new ConfigDescription("How fast the camera flies in photo mode, in metres per second. " +
                                  "Alt + scroll changes it while flying, and the new speed is kept for next time.",
                new AcceptableValueRange<float>(MinSpeed, MaxSpeed)));

        _fastMultiplier = config.Bind("Photo Mode", "Fast Multiplier", 4f,
            new ConfigDescription("How much faster the camera flies while holding the run key.",
                new AcceptableValueRange<float>(1f, 20f)));

        // A value of 0 skips the smoothing in UpdateCamera for both position and rotation.
        _smoothing = config.Bind("Photo Mode", "Smoothing", 0f,
            new ConfigDescription("Seconds the camera takes to catch up with your movement and turning, " +
                                  "for smooth shots. 0 follows your input exactly.",
                new AcceptableValueRange<float>(0f, 2f)));

        _exitOnDamage = config.Bind("Photo Mode", "Exit On Damage", true,
            "Leaves photo mode when your character takes damage, so you can defend yourself.");
    }

    /// <summary>
    /// Reads the toggle, and while photo mode runs, the keys it reads besides the camera's own.
    /// Called from the player's update, which carries on while the free camera holds the player
    /// still.
    /// </summary>
    public static void UpdateInput(Player player)
    {
        // With the feature turned off, photo mode is left without a message; Exit does nothing if
        // it is not on.
        if (!SafePatcher.IsOn(Feature))
        {
            Exit(player, null);
            return;
        }

        // Death or a flagged hit ends photo mode before any key is read, and the hit only counts
        // when Exit On Damage is set.
        if (Active && (player.IsDead() || (_exitOnDamage.Value && _damaged)))
        {
            Exit(player, "$bettercamera_photo_damage");
            return;
        }

        // The put-away holds even while the camera's keys are blocked.
        if (Active)
        {
            PhotoBuilding.PutAwayBlockedTool(player);
        }

        // While the camera controller blocks input or the build menu is open, no key below is
        // read, entering included.
        if (CameraController.Blocked() || Hud.IsPieceSelectionVisible())
        {
            return;
        }

        // Each key that acts returns at once, so at most one of these presses is handled per
        // frame, in this order of priority.
        if (Active)
        {
            if (ToggleKey.IsDown())
            {
                Exit(player, "$bettercamera_photo_off");
                return;
            }

            // Flips the game's own user hidden flag, which Exit later sets back to _hudWasHidden.
            if (HideUiKey.IsDown() && Hud.instance != null)
            {
                Hud.instance.m_userHidden = !Hud.instance.m_userHidden;
                return;
            }

            if (HideCharacterKey.IsDown())
            {
                PhotoCharacter.Toggle();
                return;
            }

            if (ReturnKey.IsDown())
            {
                ReturnToCharacter(player);
                return;
            }

            // The hotbar is only read on frames when no other photo key acted.
            UpdateHotbar(player);
        }
        else if (ZInput.GetButtonDown(ButtonQueryName) && ToggleKey.Accepts())
        {
            // Entering listens for the rebindable Jotunn button, while leaving checks
            // ToggleKey.IsDown.
            Enter(player);
        }
    }

    /// <summary>
    /// The hotbar keys, using that slot by the game's own means, unless building is on or the
    /// building input already read the keys this frame.
    /// </summary>
    private static void UpdateHotbar(Player player)
    {
        // Skipped while building, or when the building input already read the keys this frame, so
        // one press is not used twice.
        if (PhotoBuilding.IsActive(player) || PhotoBuilding.InputFrame == Time.frameCount)
        {
            return;
        }

        // Covers slots 1 to 8 and uses only the first one pressed. Both of its bindings are reset
        // so nothing reading them later this frame sees the press again.
        for (int slot = 1; slot <= 8; slot++)
        {
            string primary = "Hotbar" + slot.ToString(CultureInfo.InvariantCulture);
            if (!ZInput.GetButtonDown(primary) && !ZInput.GetButtonDown(primary + "Alt"))
            {
                continue;
            }

            ZInput.ResetButtonStatus(primary);
            ZInput.ResetButtonStatus(primary + "Alt");
            player.UseHotbarItem(slot);
            return;
        }
    }

    private static void Enter(Player player)
    {
        GameCamera camera = GameCamera.instance;
        // Refuses while free fly is already on, so photo mode never takes over a free fly it did
        // not turn on, and also when the player is dead.
        if (camera == null || camera.m_freeFly || player.IsDead())
        {
            return;
        }

        // The angles from where the camera is, so that entering photo mode never snaps the view.
        Vector3 angles = camera.transform.eulerAngles;
        _yaw = angles.y;
        // eulerAngles.x runs from 0 to 360, and DeltaAngle turns it into -180 to 180 before the
        // clamp: 350 becomes -10, ten degrees up.
        _pitch = Mathf.Clamp(Mathf.DeltaAngle(0f, angles.x), -MaxPitch, MaxPitch);
        _roll = 0f;
        // Zoom and speed start over each time, and the roll starts level.
        _fov = CameraController.GameplayFov;
        _speed = _startSpeed.Value;

        // Clears the motion and both smoothing states, so nothing carries over from the last
        // session.
        _velocity = Vector3.zero;
        _acceleration = Vector3.zero;
        _rotationVelocity = Quaternion.identity;

        _lookAt = null;
        _follow = null;

        // A hit taken before entering never ends this session.
        _damaged = false;
        _hudWasHidden = Hud.instance != null && Hud.instance.m_userHidden;

        // Setting the game's free fly flag is what routes its free fly update to UpdateCamera
        // through the patch. _active is set with it so Active's check passes.
        camera.m_freeFly = true;
        _active = true;

        player.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$bettercamera_photo_on"));
    }

    public static void OnDamaged()
    {
        // Records a hit only while photo mode is active, and the flag stays set until the next
        // Enter.
        _damaged |= Active;
    }

    /// <summary>
    /// Can be called at any time, since it returns at once unless the flag is on. A null player or
    /// token leaves without a message.
    /// </summary>
    public static void Exit(Player? player, string? messageToken)
    {
        if (!_active)
        {
            return;
        }

        _active = false;
        _lookAt = null;
        _follow = null;

        GameCamera? camera = GameCamera.instance;
        if (camera != null)
        {
            // Hands the camera back to the game's own update.
            camera.m_freeFly = false;
        }

        // Puts back what UpdateCamera's PhotoHud.Hide and PhotoCharacter.Apply change every frame.
        PhotoHud.Restore();
        PhotoCharacter.Reset();

        if (Hud.instance != null)
        {
            Hud.instance.m_userHidden = _hudWasHidden;
        }

        if (player != null && messageToken != null)
        {
            player.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize(messageToken));
        }
    }

    /// <summary>
    /// The game's opening and closing of the inventory, reproduced for while photo mode is on.
    /// </summary>
    public static void UpdateInventory(InventoryGui gui)
    {
        // Does nothing outside photo mode, or while chat, the console, the menu, the map or text
        // input is open.
        Player player = Player.m_localPlayer;
        if (!Active || player == null || player.IsDead() ||
            (Chat.instance != null && Chat.instance.HasFocus()) ||
            Console.IsVisible() || Menu.IsVisible() || Minimap.IsOpen() || TextInput.IsVisible())
        {
            return;
        }

        if (InventoryGui.IsVisible())
        {
            bool close = ZInput.GetButtonDown("Inventory") || ZInput.GetKeyDown(KeyCode.Escape) ||
                         ZInput.GetButtonDown("Use");
            // The shown-frames check keeps the press that opened the inventory from closing it
            // again. The buttons are reset so the press reaches nothing else.
            if (gui.m_shownFrames > 1 && close)
            {
                ZInput.ResetButtonStatus("Inventory");
                ZInput.ResetButtonStatus("Use");
                gui.Hide();
            }
        }
        else if (gui.m_hiddenFrames > 1 && ZInput.GetButtonDown("Inventory"))
        {
            ZInput.ResetButtonStatus("Inventory");
            gui.Show(null);
        }
    }

    /// <summary>
    /// Runs in place of the game's free fly update once per camera update while Active. Input comes
    /// first, then velocity, the follow anchor, the range clamp and collision, and rotation comes
    /// last, so a held object is aimed at from the final position.
    /// </summary>
    public static void UpdateCamera(GameCamera camera, float dt)
    {
        Transform tr = camera.transform;

        // The game's own fly input, read once for every branch below: the mouse look with its
        // sensitivity and its invert, the scroll for the field of view, and the run key for the
        // fast multiplier. The speed itself from the scroll with Alt, and the roll from its keys,
        // here, since the fly speed is ours and the roll the game's camera never had.
        Vector3 move = Vector3.zero;
        float multiplier = 1f;

        bool building = PhotoBuilding.IsActive();

        // While building, nothing is held or followed and the camera stays level.
        if (building)
        {
            _lookAt = null;
            _follow = null;
            _roll = 0f;
        }

        // When input is blocked, move stays zero and the multiplier stays 1, but smoothing still runs,
        // so a smoothed camera coasts to a stop.
        if (!CameraController.Blocked() && !Hud.IsPieceSelectionVisible())
        {
            move = ReadInput(camera, dt, building, out bool running);
            multiplier = running && !building ? _fastMultiplier.Value : 1f;
        }

        PhotoHud.Hide();
        PhotoCharacter.Apply(Player.m_localPlayer);

        Quaternion yawPitch = Quaternion.Euler(0f, _yaw, 0f) * Quaternion.Euler(_pitch, 0f, 0f);
        // The current camera rotation with its roll taken back off, so a tilted view still moves
        // forward and sideways as if level. With smoothing on, this is the smoothed rotation, and
        // with a held object it follows the look-at direction.
        Quaternion target = camera.transform.rotation * Quaternion.Euler(0f, 0f, -_roll);

        // The game's own strafing controls, move in the camera's frame and fly up or down with
        // the jump keys, just at our speed instead of the game's.
        move = Vector3.ClampMagnitude(move, 1f);
        // Forward follows the pitch, so flying forward while looking down descends, while jump and
        // crouch are always straight up and down. Forward plus right has length 1.41 and is
        // clamped to 1 first.
        Vector3 goal = target * new Vector3(move.x, 0f, move.z) + Vector3.up * move.y;
        // For example, a speed of 5 with a run multiplier of 4 gives a goal of 20 metres per
        // second.
        goal *= _speed * multiplier;

        _velocity = _smoothing.Value <= 0f
            ? goal
            : Vector3.SmoothDamp(_velocity, goal, ref _acceleration, _smoothing.Value, float.PositiveInfinity, dt);

        // A followed object carries the camera along at the offset it was kept at.
        Vector3 anchor = tr.position;
        if (_follow != null)
        {
            // While following, the step starts from the object's current position plus the kept
            // offset instead of from the camera.
            anchor = _follow.position + _followOffset;
        }
        else
        {
            // Unity's null check is also true for a destroyed object, so this drops a reference to
            // a followed object that no longer exists.
            _follow = null;
        }

        Vector3 position = anchor + _velocity * dt;

        // The range clamp runs first, and the collision sweep then goes from the anchor to the
        // clamped point.
        position = Collide(camera, anchor, KeepNearPlayer(position));

        // A held object keeps its distance from the camera, saved where it stopped rather than
        // where it was asked for, so a wall the camera was stopped at does not drag it along.
        if (_follow != null)
        {
            _followOffset = position - _follow.position;
        }

        tr.position = position;

        // Pointed at a held object, the camera looks at it instead of where the mouse put it.
        Quaternion rotation = yawPitch;
        if (_lookAt != null)
        {
            Vector3 toward = _lookAt.TransformPoint(_lookAtPoint) - position;
            // Within 1 cm (0.0001 squared), the direction is too short to look along, so the mouse
            // angles are kept.
            if (toward.sqrMagnitude > 0.0001f)
            {
                rotation = Quaternion.LookRotation(toward, Vector3.up);
            }
        }
        else
        {
            // As with the follow target, this drops a destroyed held object.
            _lookAt = null;
        }

        // Roll goes last, around the camera's own forward axis.
        rotation *= Quaternion.Euler(0f, 0f, _roll);
        // Utils.SmoothDamp is the game's quaternion version. _rotationVelocity carries its state
        // and 9999 is the speed cap.
        tr.rotation = _smoothing.Value <= 0f
            ? rotation
            : Utils.SmoothDamp(tr.rotation, rotation, ref _rotationVelocity, _smoothing.Value, 9999f, dt);

        // The zoom, on both the world camera and the sky camera.
        camera.m_camera.fieldOfView = _fov;
        camera.m_skyCamera.fieldOfView = _fov;

        // Pins the near clip plane to the camera's minimum, which is also what CollisionRadius
        // sizes the camera sphere from.
        if (camera.m_camera.nearClipPlane != camera.m_nearClipPlaneMin)
        {
            camera.m_camera.nearClipPlane = camera.m_nearClipPlaneMin;
        }
    }

    /// <summary>One frame of the game's own fly controls, and where the fly speed and the roll change through them.</summary>
    private static Vector3 ReadInput(GameCamera camera, float dt, bool building, out bool running)
    {
        // The mouse delta is scaled by the game's own sensitivity, and invert flips the vertical.
        Vector2 mouse = ZInput.GetMouseDelta() * PlayerController.m_mouseSens;
        if (PlayerController.m_invertMouse)
        {
            mouse.y *= -1f;
        }

        // While an object is held, the mouse does not turn the view; letting go rebuilds the
        // angles from where the camera looks.
        if (_lookAt == null)
        {
            _yaw += mouse.x;
            // Moving the mouse up lowers the pitch, which looks up.
            _pitch = Mathf.Clamp(_pitch - mouse.y, -MaxPitch, MaxPitch);
        }

        // The flag is raised only for this read, so SpeedScrollActive reports false during it.
        _readingScroll = true;
        float scroll = ZInput.GetMouseScrollWheel();
        _readingScroll = false;
        if (scroll != 0f)
        {
            // Only the sign of the wheel counts: one step per frame however far the wheel turned.
            float direction = scroll > 0f ? 1f : -1f;
            // With Alt held, each notch multiplies or divides the speed by 1.2. Going up from 5
            // gives exactly 6. Going down gives 5 / 1.2 = 4.1667, which becomes 416.67 after the
            // multiply, rounds to 417 and ends as 4.17, clamped to 0.25 to 100 and saved.
            if (AltHeld())
            {
                // Rounded to hundredths, so the speed keeps to values that show up as themselves
                // in the saved configuration.
                _speed = Mathf.Clamp(Mathf.Round(_speed * Mathf.Pow(SpeedStep, direction) * MaxSpeed) /
                                     MaxSpeed, MinSpeed, MaxSpeed);
                _startSpeed.Value = _speed;
                ShowSpeed();
            }
            else if (!building)
            {
                // Scrolling up narrows the view and scrolling down widens it: 65 / 1.1 = 59.1
                // degrees, clamped to the game's free fly limits. Without Alt, the wheel does not
                // zoom while building.
                _fov = Mathf.Clamp(_fov / Mathf.Pow(FovStep, direction),
                    camera.m_freeFlyMinFov, camera.m_freeFlyMaxFov);
            }
        }

        // While building, roll, reset, picking and running are all off.
        running = false;
        if (!building)
        {
            ReadPhotoKeys(camera, dt);
            running = ZInput.GetButton("Run");
        }

        // The game's own movement buttons; the caller clamps the diagonals to length one.
        Vector3 move = Vector3.zero;
        if (ZInput.GetButton("Forward")) { move += Vector3.forward; }
        if (ZInput.GetButton("Backward")) { move += Vector3.back; }
        if (ZInput.GetButton("Left")) { move += Vector3.left; }
        if (ZInput.GetButton("Right")) { move += Vector3.right; }
        if (ZInput.GetButton("Jump")) { move += Vector3.up; }
        if (ZInput.GetButton("Crouch")) { move += Vector3.down; }

        return move;
    }

    /// <summary>Left or right alt, held: the modifier that turns the scroll onto the speed.</summary>
    private static bool AltHeld()
    {
        return ZInput.GetKey(KeyCode.LeftAlt, true) || ZInput.GetKey(KeyCode.RightAlt, true);
    }

    /// <summary>
    /// Whether the scroll right now is the speed scroll: Alt held while building, outside of
    /// photo mode's own reading of the wheel.
    /// </summary>
    internal static bool SpeedScrollActive()
    {
        // Read from outside this class. It is true only while building with Alt held, and never
        // during photo mode's own read of the wheel.
        return !_readingScroll && AltHeld() && PhotoBuilding.IsActive();
    }

    private static void ReadPhotoKeys(GameCamera camera, float dt)
    {
        if (RollLeftKey.IsHeld())
        {
            // 45 degrees per second each way, and holding both keys cancels out.
            _roll += RollSpeed * dt;
        }

        if (RollRightKey.IsHeld())
        {
            _roll -= RollSpeed * dt;
        }

        // Levels the roll and restores the gameplay zoom, but keeps the fly speed.
        if (ResetKey.IsDown())
        {
            _roll = 0f;
            _fov = CameraController.GameplayFov;
        }

        // Attack picks or releases the look-at target and secondary attack the followed one, and
        // both can be held at once.
        if (ZInput.GetButtonDown("Attack"))
        {
            ToggleLookAt(camera.transform);
        }

        if (ZInput.GetButtonDown("SecondaryAttack"))
        {
            ToggleFollow(camera.transform);
        }
    }

    /// <summary>Shows the fly speed after each Alt scroll notch.</summary>
    private static void ShowSpeed()
    {
        if (MessageHud.instance == null)
        {
            return;
        }

        // Formatted to one decimal in the player's culture, so 4.17 shows as 4.2.
        string message = Localization.instance.Localize("$bettercamera_photo_speed",
            _speed.ToString("0.0", CultureInfo.CurrentCulture));
        MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, message, 0, null, true, false);
    }

    /// <summary>The layers a ray from the camera picks the held or followed object from.</summary>
    private static int RayMask
    {
        get
        {
            // Built on first use, with 0 standing for not yet built. Unlike the collision mask, it
            // includes characters and view blockers, so a creature can be picked.
            if (_rayMask == 0)
            {
                _rayMask = LayerMask.GetMask("Default", "static_solid", "terrain",
                    "vehicle", "character", "piece", "character_net", "viewblock");
            }

            return _rayMask;
        }
    }

    /// <summary>
    /// Points the camera at what it is looking at, picked by a ray from the camera, or lets go of
    /// it again.
    /// </summary>
    private static void ToggleLookAt(Transform camera)
    {
        if (_lookAt != null)
        {
            _lookAt = null;

            // Rather than from wherever the view had stopped, the flight continues from where
            // the camera is looking now, so that letting go never turns the screen.
            Vector3 toward = camera.forward;
            _yaw = Quaternion.LookRotation(toward).eulerAngles.y;
            // The pitch is the negated arcsine of forward.y: looking 30 degrees up, forward.y is
            // 0.5 and the pitch is -30. The inner clamp keeps Asin defined when rounding pushes y
            // just past 1.
            _pitch = Mathf.Clamp(-Mathf.Asin(Mathf.Clamp(toward.y, -1f, 1f)) * Mathf.Rad2Deg,
                -MaxPitch, MaxPitch);
            return;
        }

        // The ray reaches up to 10000 metres, and a miss picks nothing and leaves the camera free.
        if (Physics.Raycast(camera.position, camera.forward, out RaycastHit hit, 10000f, RayMask))
        {
            _lookAt = hit.collider.transform;
            _lookAtPoint = _lookAt.InverseTransformPoint(hit.point);
        }
    }

    /// <summary>
    /// Has the camera follow what it is looking at, its rigidbody where it has one, or stops
    /// following again.
    /// </summary>
    private static void ToggleFollow(Transform camera)
    {
        if (_follow != null)
        {
            _follow = null;
            return;
        }

        if (Physics.Raycast(camera.position, camera.forward, out RaycastHit hit, 10000f, RayMask))
        {
            // A hit on one collider of a body, such as a ship, follows the body itself.
            _follow = hit.collider.attachedRigidbody != null
                ? hit.collider.attachedRigidbody.transform
                : hit.collider.transform;
            // The offset is taken at the moment of picking, so the camera does not jump.
            _followOffset = camera.position - _follow.position;
        }
    }

    /// <summary>
    /// Brings the camera back to just behind and above the character, looking at its eye: the
    /// flight stops, and anything held or followed comes loose.
    /// </summary>
    private static void ReturnToCharacter(Player player)
    {
        GameCamera? camera = GameCamera.instance;
        if (camera == null || player.m_eye == null)
        {
            return;
        }

        Vector3 eye = player.m_eye.position;
        // Uses the horizontal facing, so the camera sits behind the character whatever its pitch.
        Vector3 ahead = Vector3.ProjectOnPlane(player.transform.forward, Vector3.up).normalized;
        Vector3 position = eye - ahead * ReturnDistance + Vector3.up * ReturnHeight;

        Vector3 toward = eye - position;
        _lookAt = null;
        _follow = null;
        _velocity = Vector3.zero;
        _acceleration = Vector3.zero;
        _yaw = Quaternion.LookRotation(toward).eulerAngles.y;
        // Here toward is 3 m forward and 0.5 m down, so the pitch is the negated atan2 of -0.5
        // over 3, about +9.5 degrees, looking slightly down.
        _pitch = Mathf.Clamp(-Mathf.Atan2(toward.y, new Vector2(toward.x, toward.z).magnitude) *
                             Mathf.Rad2Deg, -MaxPitch, MaxPitch);

        // Sets the transform directly and keeps the current roll; smoothing carries on from here
        // next frame.
        camera.transform.SetPositionAndRotation(position, Quaternion.Euler(_pitch, _yaw, _roll));
    }

    private static float CollisionRadius(UnityEngine.Camera camera)
    {
        float near = camera.nearClipPlane;
        float height = near * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float width = height * camera.aspect;
        // The distance from the camera to a corner of the near plane, plus the margin. With a near
        // plane of 0.1 m, 60 degrees and 16:9, the half height is 0.058 and the half width 0.103,
        // giving about 0.155 + 0.05 = 0.20 m.
        return Mathf.Sqrt(near * near + height * height + width * width) + CollisionMargin;
    }

    private static int SolidMask
    {
        get
        {
            if (_solidMask == 0)
            {
                // Leaves out characters and view blockers, so the camera flies through creatures
                // it can still pick.
                _solidMask = LayerMask.GetMask("Default", "static_solid", "terrain", "piece", "vehicle");
            }

            return _solidMask;
        }
    }

    /// <summary>
    /// Where the camera actually ends up, given a sphere of the camera's size and everything
    /// solid the flight is worth colliding with.
    /// </summary>
    private static Vector3 Collide(GameCamera camera, Vector3 start, Vector3 end)
    {
        // With collisions off or no camera, the clamped end point is taken as it is.
        if (!_collisions.Value || camera.m_camera == null)
        {
            return end;
        }

        float radius = CollisionRadius(camera.m_camera);
        Vector3 position = start;
        // The loop below stops once the remaining move is under 0.0001 m, which is 1e-8 squared.
        Vector3 move = end - start;

        // The leftover of a hit is slid along, and the slide can hit again, three times at most.
        for (int i = 0; i < 3 && move.sqrMagnitude > 0.00000001f; i++)
        {
            float distance = move.magnitude;
            Vector3 direction = move / distance;

            // Triggers are ignored, so only solid colliders stop the sphere.
            if (!Physics.SphereCast(position, radius, direction, out RaycastHit hit, distance, SolidMask,
                    QueryTriggerInteraction.Ignore))
            {
                return position + move;
            }

            // Stops 1 cm short of the hit, so the next sweep does not start touching the surface.
            float travelled = Mathf.Max(0f, hit.distance - 0.01f);
            position += direction * travelled;
            // A 1 m move that hits at 0.4 m travels 0.39 m and has 0.61 m left; the part of that
            // going into the surface is removed, and the rest slides along it.
            move = Vector3.ProjectOnPlane(direction * (distance - travelled), hit.normal);
        }

        // After three hits the rest of the move is dropped, and the camera stays at the last
        // contact.
        return position;
    }

    /// <summary>Scales the camera back into the configured distance, along the direction it came from.</summary>
    private static Vector3 KeepNearPlayer(Vector3 position)
    {
        Player player = Player.m_localPlayer;
        if (player == null)
        {
            // With no local player there is nothing to stay near.
            return position;
        }

        // Distance is measured from the eye, or from the player's origin when there is no eye.
        Vector3 eye = player.m_eye != null ? player.m_eye.position : player.transform.position;
        Vector3 offset = position - eye;
        float max = _maxDistance.Value;
        if (offset.sqrMagnitude <= max * max)
        {
            return position;
        }

        // For example, with a maximum of 100 and the camera 120 m out, it is pulled back to 100 m
        // on the same line from the eye.
        return eye + offset.normalized * max;
    }

    // The rotation smoothing's velocity, kept between frames.
    private static Quaternion _rotationVelocity = Quaternion.identity;
}
