using System;
using BepInEx.Configuration;
using BetterCamera.Camera;
using BetterCamera.Combat;
using BetterCamera.FirstPerson;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace BetterCamera.Photo;

/// <summary>
/// A free camera for taking pictures of your character, in place of the game's
/// free fly: movement, the mouse and the FOV are handled here. Entering hides the
/// HUD; taking damage can end it.
/// </summary>
internal static class PhotoMode
{
    private const string ButtonName = "BetterCamera_PhotoMode";
    private static string ButtonQueryName => ButtonName + "!norvedor.bettercamera";
    /// <summary>
    /// Each scroll notch divides the FOV by this. At 60, one notch in gives about 54.5 and one
    /// notch out gives 66.
    /// </summary>
    private const float FovStep = 1.1f;
    /// <summary>
    /// Each Alt+scroll notch multiplies or divides the speed by this, so 5 becomes 6 or about 4.17.
    /// </summary>
    private const float SpeedStep = 1.2f;
    private const float MinSpeed = 0.25f;
    private const float MaxSpeed = 100f;
    /// <summary>
    /// Degrees per second while a roll key is held.
    /// </summary>
    private const float RollSpeed = 45f;
    /// <summary>
    /// Pitch stays within plus or minus 89 degrees, short of looking straight up or down.
    /// </summary>
    private const float MaxPitch = 89f;
    /// <summary>
    /// The return key places the camera this many metres behind the eye and ReturnHeight above it.
    /// </summary>
    private const float ReturnDistance = 3f;
    private const float ReturnHeight = 0.5f;

    private static ConfigEntry<KeyCode> _toggleKey;
    private static ConfigEntry<float> _maxDistance;
    private static ConfigEntry<float> _startSpeed;
    private static ConfigEntry<float> _fastMultiplier;
    private static ConfigEntry<float> _smoothing;
    private static ConfigEntry<bool> _exitOnDamage;
    private static ConfigEntry<KeyCode> _rollLeftKey;
    private static ConfigEntry<KeyCode> _rollRightKey;
    private static ConfigEntry<KeyCode> _resetKey;
    private static ConfigEntry<KeyCode> _hideUiKey;
    private static ConfigEntry<KeyCode> _hideCharacterKey;
    private static ConfigEntry<KeyCode> _returnKey;

    /// <summary>
    /// Read through Active, which also clears this when the camera is gone or free fly was switched
    /// off elsewhere.
    /// </summary>
    private static bool _active;
    private static float _yaw;
    private static float _pitch;
    private static float _roll;
    private static float _fov;
    private static float _speed;
    /// <summary>
    /// This and the two fields after it are smoothing state carried from frame to frame. Enter and
    /// the return key zero the movement parts.
    /// </summary>
    private static Vector3 _velocity;
    private static Vector3 _acceleration;
    private static Quaternion _rotationVelocity = Quaternion.identity;
    /// <summary>
    /// Set by OnDamaged and read by UpdateInput. Only Enter clears it.
    /// </summary>
    private static bool _damaged;
    /// <summary>
    /// The user's own HUD hide state from before entering, put back by Exit.
    /// </summary>
    private static bool _hudWasHidden;
    private static Transform _lookAt;
    /// <summary>
    /// Kept in the local space of _lookAt, so the aimed spot moves and turns with the target.
    /// </summary>
    private static Vector3 _lookAtPoint;
    private static Transform _follow;
    /// <summary>
    /// Camera position minus the followed object's position, in world space.
    /// </summary>
    private static Vector3 _followOffset;

    /// <summary>Whether photo mode is on. Drops out on its own if the camera is no longer ours.</summary>
    public static bool Active
    {
        get
        {
            // Leaves through Exit, so the HUD and the character are put back.
            if (_active && (GameCamera.instance == null || !GameCamera.instance.m_freeFly))
            {
                Exit(null, null);
            }

            return _active;
        }
    }

    public static KeyCode ToggleKey => _toggleKey.Value;
    public static KeyCode RollLeftKey => _rollLeftKey.Value;
    public static KeyCode RollRightKey => _rollRightKey.Value;
    public static KeyCode ResetKey => _resetKey.Value;
    public static KeyCode HideUiKey => _hideUiKey.Value;
    public static KeyCode HideCharacterKey => _hideCharacterKey.Value;
    public static KeyCode ReturnKey => _returnKey.Value;

    /// <summary>Whether photo mode is looking at a point rather than along its own pitch.</summary>
    public static bool LookingAt => _lookAt != null;

    /// <summary>Whether photo mode is following an object.</summary>
    public static bool Following => _follow != null;

    /// <summary>Binds the photo mode settings and registers the toggle as a rebindable button.</summary>
    public static void BindConfig(ConfigFile config)
    {
        _toggleKey = config.Bind("Keybinds", "Photo Mode", KeyCode.J, "Turns photo mode on and off: a free camera for taking pictures while your character stands still. Rebindable from the in-game controls menu.");
        // Entering goes through this Jotunn button, while leaving and the other photo keys read
        // the raw key values.
        InputManager.Instance.AddButton("norvedor.bettercamera", new ButtonConfig
        {
            Name = ButtonName,
            Config = _toggleKey
        });

        _rollLeftKey = config.Bind("Keybinds", "Photo Mode Roll Left", KeyCode.Q, "In photo mode, tilts the camera to the left.");
        _rollRightKey = config.Bind("Keybinds", "Photo Mode Roll Right", KeyCode.E, "In photo mode, tilts the camera to the right.");
        _resetKey = config.Bind("Keybinds", "Photo Mode Reset", KeyCode.R, "In photo mode, levels the camera and resets the zoom.");
        _hideUiKey = config.Bind("Keybinds", "Photo Mode Hide UI", KeyCode.U, "In photo mode, hides or shows what's left of the UI (key hints, status effects, crosshair and messages). The hotbar, map and health are always hidden in photo mode.");
        _hideCharacterKey = config.Bind("Keybinds", "Photo Mode Hide Character", KeyCode.H, "In photo mode, hides or shows your character, for shots of the scenery.");
        _returnKey = config.Bind("Keybinds", "Photo Mode Return", KeyCode.C, "In photo mode, brings the camera back to just behind your character, looking at them.");

        _maxDistance = config.Bind("Photo Mode", "Max Distance", MaxSpeed, new ConfigDescription(
            "How far the photo mode camera can fly from your character, in metres.",
            new AcceptableValueRange<float>(5.0f, 1000.0f)));
        // The start speed uses the same range that Alt+scroll clamps to.
        _startSpeed = config.Bind("Photo Mode", "Speed", 5.0f, new ConfigDescription(
            "How fast the camera flies when photo mode starts, in metres per second. Alt + scroll changes it while flying.",
            new AcceptableValueRange<float>(MinSpeed, MaxSpeed)));
        _fastMultiplier = config.Bind("Photo Mode", "Fast Multiplier", 4.0f, new ConfigDescription(
            "How much faster the camera flies while holding the run key.",
            new AcceptableValueRange<float>(1.0f, 20.0f)));
        _smoothing = config.Bind("Photo Mode", "Smoothing", 0.0f, new ConfigDescription(
            "Seconds the camera takes to catch up with your movement and turning, for smooth shots. 0 follows your input exactly.",
            new AcceptableValueRange<float>(0.0f, 2.0f)));
        _exitOnDamage = config.Bind("Photo Mode", "Exit On Damage", true,
            "Leaves photo mode when your character takes damage, so you can defend yourself.");
    }

    /// <summary>
    /// Enters and leaves photo mode, and handles the controls while it's on.
    /// </summary>
    public static void UpdateInput(Player player)
    {
        // Checked before the Blocked() return, so death or damage ends photo mode even while a
        // menu owns the input.
        if (Active && (player.IsDead() || (_exitOnDamage.Value && _damaged)))
        {
            Exit(player, "$bettercamera_photo_damage");
            return;
        }

        // Inventory, map, chat and the like own the mouse and the keyboard.
        if (Camera.CameraController.Blocked())
        {
            return;
        }

        if (Active)
        {
            // Only one photo key acts per frame, and the toggle key wins.
            if (ZInput.GetKeyDown(_toggleKey.Value, true))
            {
                Exit(player, "$bettercamera_photo_off");
            }
            else if (ZInput.GetKeyDown(_hideUiKey.Value, true) && Hud.instance != null)
            {
                Hud.instance.m_userHidden = !Hud.instance.m_userHidden;
            }
            else if (ZInput.GetKeyDown(_hideCharacterKey.Value, true))
            {
                PhotoCharacter.Toggle();
            }
            else if (ZInput.GetKeyDown(_returnKey.Value, true))
            {
                ReturnToCharacter(player);
            }
        }
        else if (ZInput.GetButtonDown(ButtonQueryName))
        {
            Enter(player);
        }
    }

    private static void Enter(Player player)
    {
        GameCamera camera = GameCamera.instance;
        // If m_freeFly is already on, the game's own free fly is running and photo mode does not
        // start.
        if (camera == null || camera.m_freeFly || player.IsDead())
        {
            return;
        }

        Vector3 angles = camera.transform.eulerAngles;
        _yaw = angles.y;
        // Euler x comes back as 0 to 360. DeltaAngle makes it signed, so 350 becomes -10 before
        // the clamp.
        _pitch = Mathf.Clamp(Mathf.DeltaAngle(0.0f, angles.x), -MaxPitch, MaxPitch);
        _roll = 0.0f;
        _fov = CameraController.GameplayFov;
        _speed = _startSpeed.Value;
        _velocity = Vector3.zero;
        _acceleration = Vector3.zero;
        _rotationVelocity = Quaternion.identity;
        _lookAt = null;
        _follow = null;
        // Damage taken before entering does not count.
        _damaged = false;
        // Recorded before anything in photo mode hides the HUD.
        _hudWasHidden = Hud.instance != null && Hud.instance.m_userHidden;

        // While this flag is set, the free fly update is routed to UpdateCamera. If it is cleared,
        // Active turns false.
        camera.m_freeFly = true;
        _active = true;
        player.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$bettercamera_photo_on"));
    }

    /// <summary>Called when the local player takes damage; fine to run outside photo mode.</summary>
    public static void OnDamaged()
    {
        // Records damage only while active, so hits taken before entering cannot end the next
        // session.
        _damaged |= Active;
    }

    /// <summary>
    /// Leaves photo mode and puts everything back: the camera, the visibility and the
    /// HUD. Does nothing when photo mode is already off.
    /// </summary>
    /// <param name="player">The player to show the message to; may be null.</param>
    public static void Exit(Player player, string messageToken)
    {
        // Reads the field rather than Active, so the restore still runs when the camera is already
        // gone.
        if (!_active)
        {
            return;
        }

        _active = false;
        _lookAt = null;
        _follow = null;

        GameCamera camera = GameCamera.instance;
        if (camera != null)
        {
            camera.m_freeFly = false;
        }

        PhotoHud.Restore();
        PhotoCharacter.Reset();

        if (Hud.instance != null)
        {
            // Undoes the hide UI key by putting back the state saved on Enter.
            Hud.instance.m_userHidden = _hudWasHidden;
        }

        // A null token exits without showing a message.
        if (player != null && messageToken != null)
        {
            player.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize(messageToken));
        }
    }

    /// <summary>
    /// Lets the inventory key open and close the inventory while photo mode is on;
    /// escape and use close it too.
    /// </summary>
    public static void UpdateInventory(InventoryGui gui)
    {
        Player player = Player.m_localPlayer;
        // Chat, console, menu, map or text input keep the keys, so the inventory key is not
        // handled under them.
        if (!Active || player == null || player.IsDead()
            || (Chat.instance != null && Chat.instance.HasFocus())
            || Console.IsVisible() || Menu.IsVisible() || Minimap.IsOpen() || TextInput.IsVisible())
        {
            return;
        }

        if (InventoryGui.IsVisible())
        {
            bool pressed = ZInput.GetButtonDown("Inventory") || ZInput.GetKeyDown(KeyCode.Escape) || ZInput.GetButtonDown("Use");
            // Skips the frame the inventory opened on, so the press that opened it cannot close
            // it.
            if (gui.m_shownFrames > 1 && pressed)
            {
                // Reset so later readers this frame do not see the same press.
                ZInput.ResetButtonStatus("Inventory");
                ZInput.ResetButtonStatus("Use");
                gui.Hide();
            }
        }
        else if (gui.m_hiddenFrames > 1 && ZInput.GetButtonDown("Inventory"))
        {
            ZInput.ResetButtonStatus("Inventory");
            gui.Show(null, 1);
        }
    }

    /// <summary>
    /// Moves and aims the camera from the mouse and the keys, in place of the game's
    /// free fly.
    /// </summary>
    public static void UpdateCamera(GameCamera camera, float dt)
    {
        Transform transform = camera.transform;
        Vector3 direction = Vector3.zero;
        float multiplier = 1.0f;

        // With no input the direction stays zero, so the camera stops, or eases to a stop when
        // smoothing is on.
        if (!Camera.CameraController.Blocked())
        {
            direction = ReadInput(camera, dt, out bool running);
            multiplier = running ? _fastMultiplier.Value : 1.0f;
        }

        // Hiding is redone on every camera update, not only on entry.
        PhotoHud.Hide();
        PhotoCharacter.Apply(Player.m_localPlayer);

        // Yaw then pitch, with no roll. Roll is added after any look-at override.
        Quaternion aim = Quaternion.Euler(0.0f, _yaw, 0.0f) * Quaternion.Euler(_pitch, 0.0f, 0.0f);
        // Moves relative to the camera with the roll taken off. Diagonal keys are clamped to
        // length 1, so they are no faster than straight ones.
        Vector3 target = transform.rotation * Quaternion.Euler(0.0f, 0.0f, -_roll)
            * Vector3.ClampMagnitude(direction, 1.0f) * (_speed * multiplier);
        // Without smoothing, velocity jumps straight to the target. Otherwise SmoothDamp eases
        // toward it over about _smoothing seconds.
        _velocity = _smoothing.Value <= 0.0f ? target : Vector3.SmoothDamp(_velocity, target, ref _acceleration, _smoothing.Value, float.PositiveInfinity, dt);

        Vector3 position = transform.position;
        if (_follow != null)
        {
            // Keyboard movement changes the orbit offset too.
            _followOffset += _velocity * dt;
            position = _follow.position + _followOffset;
        }
        else
        {
            _follow = null;
            position += _velocity * dt;
        }

        // The radius clamp applies while following too, so a followed object can only drag the
        // camera to the edge of the radius.
        position = KeepNearPlayer(position);

        // The clamp above can overtake an orbit, so the offset is taken back from
        // where the camera actually ended up rather than where it was wanted.
        if (_follow != null)
        {
            _followOffset = position - _follow.position;
        }

        transform.position = position;

        Quaternion rotation = aim;
        if (_lookAt != null)
        {
            // The target point is recomputed from local space every frame, so a moving or turning
            // target stays framed.
            Vector3 direct = _lookAt.TransformPoint(_lookAtPoint) - position;
            // Within 1 cm of the point the direction is undefined, so the free yaw and pitch aim
            // is used instead.
            if (direct.sqrMagnitude > 0.0001f)
            {
                // Roll stays on top of the direct look.
                rotation = Quaternion.LookRotation(direct, Vector3.up);
            }
        }
        else
        {
            _lookAt = null;
        }

        rotation *= Quaternion.Euler(0.0f, 0.0f, _roll);

        // Rotation smoothing uses the same time as movement smoothing.
        transform.rotation = _smoothing.Value <= 0.0f
            ? rotation
            : Utils.SmoothDamp(transform.rotation, rotation, ref _rotationVelocity, _smoothing.Value, 9999.0f, dt);

        // The sky camera gets the same FOV so the sky matches the scene.
        camera.m_camera.fieldOfView = _fov;
        camera.m_skyCamera.fieldOfView = _fov;
    }

    private static Vector3 ReadInput(GameCamera camera, float dt, out bool running)
    {
        // The mouse delta is per frame, so it is not scaled by dt.
        Vector2 mouse = ZInput.GetMouseDelta() * PlayerController.m_mouseSens;
        if (PlayerController.m_invertMouse)
        {
            mouse.y *= -1.0f;
        }

        // Aiming at a point owns the view, so the mouse stops turning it.
        if (_lookAt == null)
        {
            _yaw += mouse.x;
            // Positive pitch looks down, so moving the mouse up lowers the pitch.
            _pitch = Mathf.Clamp(_pitch - mouse.y, -MaxPitch, MaxPitch);
        }

        float scroll = ZInput.GetMouseScrollWheel();
        if (scroll != 0.0f)
        {
            bool altHeld = ZInput.GetKey(KeyCode.LeftAlt) || ZInput.GetKey(KeyCode.RightAlt);
            // Only the sign counts, so each notch is one step however large the raw scroll value
            // is.
            float step = scroll > 0.0f ? 1.0f : -1.0f;
            if (altHeld)
            {
                _speed = Mathf.Clamp(_speed * Mathf.Pow(SpeedStep, step), MinSpeed, MaxSpeed);
                ShowSpeed();
            }
            else
            {
                // Dividing narrows the FOV on scroll up, which zooms in. Clamped to the game's
                // free fly FOV limits.
                _fov = Mathf.Clamp(_fov / Mathf.Pow(FovStep, step), camera.m_freeFlyMinFov, camera.m_freeFlyMaxFov);
            }
        }

        // Holding both roll keys cancels out. Roll has no limit.
        if (ZInput.GetKey(_rollLeftKey.Value, true))
        {
            _roll += RollSpeed * dt;
        }

        if (ZInput.GetKey(_rollRightKey.Value, true))
        {
            _roll -= RollSpeed * dt;
        }

        if (ZInput.GetKeyDown(_resetKey.Value, true))
        {
            _roll = 0.0f;
            _fov = CameraController.GameplayFov;
        }

        // Attack and secondary attack pick targets here instead of attacking.
        if (ZInput.GetButtonDown("Attack"))
        {
            ToggleLookAt(camera.transform);
        }

        if (ZInput.GetButtonDown("SecondaryAttack"))
        {
            ToggleFollow(camera.transform);
        }

        // Local-space direction, which UpdateCamera turns into world space.
        Vector3 move = Vector3.zero;
        if (ZInput.GetButton("Forward"))
        {
            move += Vector3.forward;
        }

        if (ZInput.GetButton("Backward"))
        {
            move += Vector3.back;
        }

        if (ZInput.GetButton("Left"))
        {
            move += Vector3.left;
        }

        if (ZInput.GetButton("Right"))
        {
            move += Vector3.right;
        }

        if (ZInput.GetButton("Jump"))
        {
            move += Vector3.up;
        }

        if (ZInput.GetButton("Crouch"))
        {
            move += Vector3.down;
        }

        running = ZInput.GetButton("Run");
        return move;
    }

    private static void ShowSpeed()
    {
        if (MessageHud.instance == null)
        {
            return;
        }

        // Uses the current culture so the decimal separator matches the player's locale.
        string message = Localization.instance.Localize("$bettercamera_photo_speed", _speed.ToString("0.0", System.Globalization.CultureInfo.CurrentCulture));
        MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, message, 0, null, true, false);
    }

    /// <summary>What aiming and following hit: terrain, buildings, vehicles, characters and pieces.</summary>
    private static int _rayMask;
    private static int RayMask
    {
        get
        {
            // 0 doubles as "not computed yet".
            if (_rayMask == 0)
            {
                _rayMask = LayerMask.GetMask("Default", "static_solid", "terrain", "vehicle", "character", "piece", "character_net", "viewblock");
            }

            return _rayMask;
        }
    }

    /// <summary>
    /// Aims at the object under the crosshair, or goes back to freeing the view when
    /// already aiming. The hit point is kept as the target moves, so the spot chosen
    /// stays where it was picked.
    /// </summary>
    private static void ToggleLookAt(Transform camera)
    {
        // Leaving look-at carries the current view over into free look, so the view does not jump.
        if (_lookAt != null)
        {
            _lookAt = null;
            Vector3 direction = camera.forward;
            _yaw = Quaternion.LookRotation(direction).eulerAngles.y;
            // A forward y of -0.5 gives a pitch of 30, which looks down.
            _pitch = Mathf.Clamp(-Mathf.Asin(Mathf.Clamp(direction.y, -1.0f, 1.0f)) * Mathf.Rad2Deg, -MaxPitch, MaxPitch);
            return;
        }

        // If nothing is hit within 10 km, look-at stays off.
        if (Physics.Raycast(camera.position, camera.forward, out RaycastHit hit, 10000.0f, RayMask))
        {
            _lookAt = hit.collider.transform;
            _lookAtPoint = _lookAt.InverseTransformPoint(hit.point);
        }
    }

    /// <summary>
    /// Orbits the object under the crosshair, remembering the offset so the camera
    /// moves with it rather than staying where it was when it was picked.
    /// </summary>
    private static void ToggleFollow(Transform camera)
    {
        if (_follow != null)
        {
            _follow = null;
            return;
        }

        if (Physics.Raycast(camera.position, camera.forward, out RaycastHit hit, 10000.0f, RayMask))
        {
            // Follows the rigidbody when there is one, so hitting any of its colliders tracks the
            // body itself.
            _follow = hit.collider.attachedRigidbody != null ? hit.collider.attachedRigidbody.transform : hit.collider.transform;
            _followOffset = camera.position - _follow.position;
        }
    }

    /// <summary>
    /// Points the camera at the character from behind them, for getting them back in
    /// frame without leaving photo mode.
    /// </summary>
    private static void ReturnToCharacter(Player player)
    {
        GameCamera camera = GameCamera.instance;
        if (camera == null || player.m_eye == null)
        {
            return;
        }

        Vector3 character = player.m_eye.position;
        // Flattened so the camera lands level behind the character even when they face up or down.
        Vector3 forward = Vector3.ProjectOnPlane(player.transform.forward, Vector3.up).normalized;
        // An eye at (0, 1.6, 0) facing +z gives a camera at (0, 2.1, -3).
        Vector3 position = character - forward * ReturnDistance + Vector3.up * ReturnHeight;
        Vector3 direct = character - position;

        // Back to free look rather than pinned on the character, so the mouse still
        // turns where the camera lands.
        _lookAt = null;
        _follow = null;
        _velocity = Vector3.zero;
        _acceleration = Vector3.zero;
        _yaw = Quaternion.LookRotation(direct).eulerAngles.y;
        // Negated so a camera above the eye gets a positive, downward pitch. 0.5 up over 3 back is
        // about 9.5 degrees.
        _pitch = Mathf.Clamp(-Mathf.Atan2(direct.y, new Vector2(direct.x, direct.z).magnitude) * Mathf.Rad2Deg, -MaxPitch, MaxPitch);
        // Sets the transform directly, so smoothing starts from here on the next update.
        camera.transform.SetPositionAndRotation(position, Quaternion.Euler(_pitch, _yaw, _roll));
    }

    /// <summary>
    /// Clamps the position to the configured radius around the character, so the
    /// camera stays near them.
    /// </summary>
    private static Vector3 KeepNearPlayer(Vector3 position)
    {
        Player player = Player.m_localPlayer;
        if (player == null)
        {
            return position;
        }

        // Measured from the eye when there is one, otherwise from the character's position.
        Vector3 target = player.m_eye != null ? player.m_eye.position : player.transform.position;
        Vector3 offset = position - target;
        float max = _maxDistance.Value;
        if (offset.sqrMagnitude <= max * max)
        {
            return position;
        }

        // Pulled onto the edge of the radius. At 150 m with a maximum of 100, the camera lands 100
        // m out along the same line.
        return target + offset.normalized * max;
    }
}
