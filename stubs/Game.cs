// Stand-in for the game the plug-in is loaded into: the characters, camera, HUD, input and menus
// the plug-in calls, each doing the game's plain work in a small form. The methods its patches
// target are real methods, kept from inlining so the patches apply.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HitData
{
    public float m_damage;
    public float GetTotalDamage() => m_damage;
}

public class PieceTable { }

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public class SharedData
        {
            public string m_name = "";
            public PieceTable m_buildPieces;
            public bool m_bowDraw;
        }
    }
}

public interface IDoodadController { }

public class Ship : MonoBehaviour { }

public class Sadle : MonoBehaviour, IDoodadController
{
    public Character m_character;
    public Character GetCharacter() => m_character;
}

public class Container : MonoBehaviour { }

public class Character : MonoBehaviour
{
    public Transform m_eye;
    public Vector3 m_moveDir;
    public Vector3 m_lookDir = Vector3.forward;
    public float m_health = 100f;
    public bool m_attached;
    public bool m_riding;
    public bool m_inAttack;
    public Ship m_standingOnShip;
    public bool m_visible = true;

    public bool IsDead() => m_health <= 0f;
    public bool IsAttached() => m_attached;
    public bool IsRiding() => m_riding;
    public bool InAttack() => m_inAttack;
    public Ship GetStandingOnShip() => m_standingOnShip;
    public void SetVisible(bool visible) => m_visible = visible;

    public virtual void Message(MessageHud.MessageType type, string msg)
    {
        if (MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg, 0, null, false, false);
    }

    /// <summary>
    /// Only lowers health and ignores both flags, where the game also shows damage text, plays
    /// effects and handles death.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects)
    {
        m_health -= hit.GetTotalDamage();
    }
}

public class Humanoid : Character
{
    public ItemDrop.ItemData m_rightItem;
    public bool m_attackHeld;

    public ItemDrop.ItemData GetRightItem() => m_rightItem;
    public bool IsDrawingBow() => m_attackHeld && m_rightItem != null && m_rightItem.m_shared.m_bowDraw;

    /// <summary>
    /// Always puts the item in the right hand and returns true, where the game picks the slot by
    /// item type.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        m_rightItem = item;
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (m_rightItem == item) m_rightItem = null;
    }

    /// <summary>The game aims ranged attacks along the look direction.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector3 GetAimDir(Vector3 fromPoint) => m_lookDir;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public static bool m_debugMode;

    public Transform m_head;
    public GameObject m_visual;
    public VisEquipment m_visEquipment;
    public Quaternion m_lookYaw = Quaternion.identity;
    public float m_lookPitch;
    public float m_maxPlaceDistance = 5f;
    public IDoodadController m_doodadController;
    public bool m_debugFly;
    public int m_usedHotbarSlot;
    public GameObject m_hoveringPiece;
    public string m_copiedPiece;
    public readonly List<GameObject> m_placedPieces = new List<GameObject>();

    private static readonly int PieceMask = LayerMask.GetMask("piece", "Default", "static_solid", "terrain");

    public bool InPlaceMode() => m_rightItem != null && m_rightItem.m_shared.m_buildPieces != null;
    public Quaternion GetLookYaw() => m_lookYaw;
    public void UseHotbarItem(int index) => m_usedHotbarSlot = index;

    public override void Message(MessageHud.MessageType type, string msg) =>
        base.Message(type, Localization.instance.Localize(msg));

    public void UpdateEyeRotation() => m_eye.rotation = m_lookYaw * Quaternion.Euler(m_lookPitch, 0f, 0f);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMouseLook(Vector2 mouseLook)
    {
        m_lookYaw *= Quaternion.Euler(0f, mouseLook.x, 0f);
        m_lookPitch = Mathf.Clamp(m_lookPitch - mouseLook.y, -89f, 89f);
        UpdateEyeRotation();
        m_lookDir = m_eye.forward;
    }

    /// <summary>The player takes no input while the free fly camera or a menu has it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() =>
        !(GameCamera.instance != null && GameCamera.instance.m_freeFly) && !InventoryGui.IsVisible()
        && !Menu.IsVisible() && !Console.IsVisible() && !(Chat.instance != null && Chat.instance.HasFocus());

    /// <summary>The body turns with the view while attacking.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AlwaysRotateCamera() => InAttack();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (this != m_localPlayer) return;
        if (m_debugMode && ZInput.GetKeyDown(KeyCode.Z)) m_debugFly = !m_debugFly;
        if (!TakeInput())
        {
            m_moveDir = Vector3.zero;
            m_attackHeld = false;
            return;
        }

        Vector3 move = Vector3.zero;
        if (ZInput.GetButton("Forward")) move += Vector3.forward;
        if (ZInput.GetButton("Backward")) move += Vector3.back;
        if (ZInput.GetButton("Left")) move += Vector3.left;
        if (ZInput.GetButton("Right")) move += Vector3.right;
        m_moveDir = m_lookYaw * move.normalized;
        m_attackHeld = ZInput.GetButton("Attack");
        SetMouseLook(ZInput.GetMouseDelta() * PlayerController.m_mouseSens);
        if (AlwaysRotateCamera())
        {
            transform.rotation = m_lookYaw;
            UpdateEyeRotation();
        }
        for (int b = 1; b <= 8; b++)
            if (ZInput.GetButtonDown("Hotbar" + b)) UseHotbarItem(b);

        if (!InPlaceMode()) return;
        UpdateWearNTearHover();
        if (ZInput.GetButtonDown("Attack") && PieceRayTest(out Vector3 point))
        {
            if (CraftingStation.HaveBuildStationInRange("piece_workbench", transform.position) == null)
                Message(MessageHud.MessageType.Center, "$msg_missingstation");
            else
                PlacePiece(point);
        }
        if (ZInput.GetButtonDown("SecondaryAttack")) RemovePiece();
        if (ZInput.GetButtonDown("Use")) CopyPiece();
    }

    /// <summary>Hides the character while the camera sits in its head.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FixedUpdate()
    {
        if (GameCamera.instance != null) SetVisible(GameCamera.instance.m_distance > 0f || GameCamera.instance.m_freeFly);
    }

    private Vector3 AimDir => GameCamera.instance != null ? GameCamera.instance.transform.forward : m_lookDir;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool PieceRayTest(out Vector3 point)
    {
        bool hit = Physics.Raycast(m_eye.position, AimDir, out RaycastHit h, m_maxPlaceDistance, PieceMask);
        point = h.point;
        return hit;
    }

    /// <summary>
    /// Removes only pieces this player placed and refunds nothing, where the game can remove other
    /// built pieces in reach and gives back their resources.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool RemovePiece()
    {
        if (!Physics.Raycast(m_eye.position, AimDir, out RaycastHit h, m_maxPlaceDistance, PieceMask)
            || !m_placedPieces.Remove(h.collider.gameObject)) return false;
        Destroy(h.collider.gameObject);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CopyPiece()
    {
        if (Physics.Raycast(m_eye.position, AimDir, out RaycastHit h, m_maxPlaceDistance, PieceMask))
            m_copiedPiece = h.collider.gameObject.name;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateWearNTearHover()
    {
        m_hoveringPiece = Physics.Raycast(m_eye.position, AimDir, out RaycastHit h, m_maxPlaceDistance, PieceMask)
                          && m_placedPieces.Contains(h.collider.gameObject) ? h.collider.gameObject : null;
    }

    /// <summary>
    /// Builds a bare box named after the copied piece, or piece_wall, half a unit above the hit
    /// point, with no cost or placement check, unlike the game.
    /// </summary>
    private void PlacePiece(Vector3 point)
    {
        var piece = new GameObject(m_copiedPiece ?? "piece_wall") { layer = LayerMask.NameToLayer("piece") };
        piece.AddComponent<BoxCollider>();
        piece.transform.position = point + Vector3.up * 0.5f;
        m_placedPieces.Add(piece);
    }
}

public class VisEquipment : MonoBehaviour
{
    public GameObject m_helmetItemInstance;
    public GameObject m_hairItemInstance;
    public GameObject m_beardItemInstance;
    public int m_lodRendererCount;

    /// <summary>Gathers the renderers of the worn gear after it changes.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateLodgroup()
    {
        // Stores only the renderer count, where the game rebuilds its LOD group from these
        // renderers.
        var renderers = new List<Renderer>();
        gameObject.GetComponentsInChildren(false, renderers);
        m_lodRendererCount = renderers.Count;
    }
}

public class Attack
{
    public Humanoid m_character;
    public Transform m_attackOrigin;

    /// <summary>The game swings along the body's facing, level.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetMeleeAttackDir(out Transform originJoint, out Vector3 attackDir)
    {
        originJoint = m_attackOrigin != null ? m_attackOrigin : m_character.transform;
        attackDir = m_character.transform.forward;
    }
}

public class CharacterAnimEvent : MonoBehaviour
{
    public Character m_character;
    public Animator m_animator;

    /// <summary>The animation sets the spine's pose each frame.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CustomLateUpdate(float deltaTime)
    {
        Transform spine = m_animator != null ? m_animator.GetBoneTransform(HumanBodyBones.Spine) : null;
        if (spine != null) spine.localRotation = Quaternion.identity;
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "piece_workbench";
    public float m_rangeBuild = 20f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point) =>
        Resources.FindObjectsOfTypeAll<CraftingStation>().FirstOrDefault(s =>
            s.m_name == name && Vector3.Distance(s.transform.position, point) < s.m_rangeBuild);
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    public Camera m_camera;
    public Camera m_skyCamera;
    public bool m_freeFly;
    public float m_distance = 4f;
    public float m_minDistance = 0f;
    public float m_maxDistance = 8f;
    public float m_zoomSens = 1f;
    public float m_raycastWidth = 0.35f;
    public Vector3 m_3rdOffset = new Vector3(0f, 0.5f, 0f);
    public float m_nearClipPlaneMin = 0.1f;
    public float m_nearClipPlaneMax = 0.5f;
    public float m_freeFlyMinFov = 5f;
    public float m_freeFlyMaxFov = 120f;
    public float m_freeFlySpeed = 20f;
    public int m_screenShots;

    private static readonly int BlockMask = LayerMask.GetMask("Default", "static_solid", "terrain", "piece");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCamera(float dt)
    {
        if (m_freeFly)
        {
            UpdateFreeFly(dt);
            return;
        }
        Player player = Player.m_localPlayer;
        if (player == null) return;

        m_distance = Mathf.Clamp(m_distance - ZInput.GetMouseScrollWheel() * m_zoomSens, m_minDistance, m_maxDistance);
        Vector3 pivot = GetOffsetedEyePos();
        Quaternion rotation = player.m_eye.rotation;
        float distance = m_distance;
        CollideRay2(m_raycastWidth, player.m_eye.position, pivot, ref distance);
        transform.SetPositionAndRotation(pivot - rotation * Vector3.forward * distance, rotation);
        UpdateNearClipping();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateFreeFly(float dt)
    {
        Vector2 mouse = ZInput.GetMouseDelta() * PlayerController.m_mouseSens;
        Vector3 angles = transform.eulerAngles;
        transform.rotation = Quaternion.Euler(angles.x - mouse.y, angles.y + mouse.x, 0f);
        Vector3 move = Vector3.zero;
        if (ZInput.GetButton("Forward")) move += Vector3.forward;
        if (ZInput.GetButton("Backward")) move += Vector3.back;
        if (ZInput.GetButton("Left")) move += Vector3.left;
        if (ZInput.GetButton("Right")) move += Vector3.right;
        transform.position += transform.rotation * move * m_freeFlySpeed * dt;
    }

    /// <summary>Shortens distance so the camera stops before what lies between it and the eye.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool CollideRay2(float radius, Vector3 eyePos, Vector3 offsetedEyePos, ref float distance)
    {
        Vector3 end = offsetedEyePos - Player.m_localPlayer.m_eye.forward * distance;
        Vector3 ray = end - eyePos;
        if (ray.magnitude < 0.001f || !Physics.SphereCast(eyePos, radius, ray, out RaycastHit hit, ray.magnitude, BlockMask, QueryTriggerInteraction.Ignore))
            return false;
        distance = Mathf.Max(0f, distance - (ray.magnitude - hit.distance));
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private Vector3 GetOffsetedEyePos()
    {
        Player player = Player.m_localPlayer;
        return player.m_eye.position + (m_distance > 0f ? player.m_lookYaw * m_3rdOffset : Vector3.zero);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateNearClipping()
    {
        m_camera.nearClipPlane = Mathf.Clamp(m_distance * 0.1f, m_nearClipPlaneMin, m_nearClipPlaneMax);
    }

    /// <summary>
    /// Only counts calls, where the game saves a screenshot image.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ScreenShot() => m_screenShots++;

    /// <summary>The game's late update: the camera, then the screenshot key.</summary>
    public void LateUpdate()
    {
        UpdateCamera(Time.deltaTime);
        if (ZInput.GetButtonDown("Screenshot")) ScreenShot();
    }
}

public static class PlayerController
{
    public static float m_mouseSens = 1f;
    public static bool m_invertMouse;
}

public class ZInput
{
    public static ZInput instance;

    public class ButtonDef
    {
        internal Func<KeyCode> Key;
        public bool Pressed { get; internal set; }
        public bool Held { get; internal set; }
        public void ResetState() { Pressed = false; Held = false; }
    }

    private Dictionary<string, ButtonDef> m_buttons = new Dictionary<string, ButtonDef>();

    /// <summary>The mouse movement and gamepad state of this frame, set by the host.</summary>
    public static Vector2 s_mouseDelta;
    public static bool s_gamepadActive;

    public ZInput()
    {
        var keys = new Dictionary<string, KeyCode>
        {
            ["Forward"] = KeyCode.W, ["Backward"] = KeyCode.S, ["Left"] = KeyCode.A, ["Right"] = KeyCode.D,
            ["Jump"] = KeyCode.Space, ["Crouch"] = KeyCode.LeftControl, ["Run"] = KeyCode.LeftShift,
            ["Attack"] = KeyCode.Mouse0, ["SecondaryAttack"] = KeyCode.Mouse1, ["Inventory"] = KeyCode.Tab,
            ["Use"] = KeyCode.E, ["ToggleWalk"] = KeyCode.C, ["Screenshot"] = KeyCode.F11,
        };
        for (int b = 1; b <= 8; b++)
        {
            keys["Hotbar" + b] = KeyCode.Alpha1 + (b - 1);
            keys["Hotbar" + b + "Alt"] = KeyCode.None;
        }
        foreach (var pair in keys)
        {
            KeyCode key = pair.Value;
            m_buttons[pair.Key] = new ButtonDef { Key = () => key };
        }
        foreach (var pair in Pending) m_buttons[pair.Key] = new ButtonDef { Key = pair.Value };
    }

    private static readonly Dictionary<string, Func<KeyCode>> Pending = new Dictionary<string, Func<KeyCode>>();

    /// <summary>Adds a button read from a key that may change, as mods register them.</summary>
    public static void AddButton(string name, Func<KeyCode> key)
    {
        Pending[name] = key;
        if (instance != null) instance.m_buttons[name] = new ButtonDef { Key = key };
    }

    public string GetBoundKeyString(string name) =>
        m_buttons.TryGetValue(name, out var button) ? button.Key().ToString() : name;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        foreach (ButtonDef button in m_buttons.Values)
        {
            KeyCode key = button.Key();
            button.Pressed = key != KeyCode.None && BepInEx.UnityInput.Current.GetKeyDown(key);
            button.Held = key != KeyCode.None && BepInEx.UnityInput.Current.GetKey(key);
        }
    }

    private static ButtonDef Button(string name) =>
        instance != null && instance.m_buttons.TryGetValue(name, out var button) ? button : null;

    public static bool GetButtonDown(string name) => Button(name)?.Pressed ?? false;
    public static bool GetButton(string name) => Button(name)?.Held ?? false;
    public static void ResetButtonStatus(string name) => Button(name)?.ResetState();
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => BepInEx.UnityInput.Current.GetKeyDown(key);
    public static bool GetKey(KeyCode key, bool logWarning = true) => BepInEx.UnityInput.Current.GetKey(key);
    public static Vector2 GetMouseDelta() => s_mouseDelta;
    public static bool IsGamepadActive() => s_gamepadActive;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float GetMouseScrollWheel() => Input.mouseScrollDelta.y;
}

public class Localization
{
    public static Localization instance = new Localization();
    public string m_language = "English";

    /// <summary>Replaces each $token with its text, $KEY_ names with the bound key, and $1.. with the words.</summary>
    public string Localize(string text, params string[] words)
    {
        // Translates through Jotunn's LocalizationManager, where the game reads its own loaded
        // translation table.
        var localization = LocalizationManager.Instance.GetLocalization();
        string result = System.Text.RegularExpressions.Regex.Replace(text, @"\$([A-Za-z_][A-Za-z0-9_]*)", m =>
        {
            string token = m.Groups[1].Value;
            if (token.StartsWith("KEY_") && ZInput.instance != null) return ZInput.instance.GetBoundKeyString(token.Substring(4));
            return localization.TryTranslate(m_language, token, out string found) ? found : m.Value;
        });
        for (int i = 0; i < words.Length; i++) result = result.Replace("$" + (i + 1), words[i]);
        return result;
    }
}

public class MessageHud : MonoBehaviour
{
    public static MessageHud instance;
    public enum MessageType { TopLeft = 1, Center = 2 }
    public readonly List<string> m_shown = new List<string>();

    /// <summary>
    /// Ignores amount, icon and showTime and only records the line, where the game draws the
    /// message on screen.
    /// </summary>
    public void ShowMessage(MessageType type, string text, int amount, Sprite icon, bool localize, bool showTime) =>
        m_shown.Add($"{type}: {(localize ? Localization.instance.Localize(text) : text)}");
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public static Color s_whiteHalfAlpha = new Color(1f, 1f, 1f, 0.5f);

    public bool m_userHidden;
    public Transform m_healthPanel;
    public Transform m_staminaBar2Root;
    public Transform m_eitrBarRoot;
    public Transform m_adrenalineBarRoot;
    public Transform m_pieceHealthRoot;
    public GameObject m_shipHudRoot;
    public GameObject m_shipControlsRoot;
    public GameObject m_mountPanel;
    public GameObject m_pieceSelectionWindow;
    public TextMeshProUGUI m_hoverName;
    public Image m_crosshair;

    public static bool IsPieceSelectionVisible() =>
        instance != null && instance.m_pieceSelectionWindow != null && instance.m_pieceSelectionWindow.activeSelf;

    /// <summary>Names what the player looks at and lights the crosshair and piece health.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateCrosshair(Player player, float bowDrawPercentage)
    {
        // Ignores bowDrawPercentage, which the game uses to show bow draw progress in the
        // crosshair.
        GameObject hover = player.m_hoveringPiece;
        m_hoverName.text = hover != null ? hover.name : "";
        m_crosshair.color = hover != null ? Color.white : s_whiteHalfAlpha;
        m_pieceHealthRoot.gameObject.SetActive(hover != null);
    }

    /// <summary>Shows the sail and rudder indicator beside the helm while steering a ship.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateShipHud(Player player, float dt)
    {
        Ship ship = player.IsAttached() ? player.GetStandingOnShip() : null;
        m_shipHudRoot.SetActive(ship != null);
        if (ship == null || Utils.GetMainCamera() == null) return;
        m_shipControlsRoot.transform.position = Utils.GetMainCamera().WorldToScreenPoint(ship.transform.position + Vector3.up * 2f);
    }

    public void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        UpdateCrosshair(player, 0f);
        UpdateShipHud(player, Time.deltaTime);
    }
}

public class Minimap : MonoBehaviour
{
    public static Minimap instance;
    public GameObject m_smallRoot;
    public GameObject m_largeRoot;
    public static bool IsOpen() => instance != null && instance.m_largeRoot != null && instance.m_largeRoot.activeSelf;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focused;

    public class WorldTextInstance
    {
        public Character m_talker;
        public Vector3 m_position;
        public GameObject m_gui;
        public string m_text;
    }

    public readonly List<WorldTextInstance> m_worldTexts = new List<WorldTextInstance>();

    public bool HasFocus() => m_focused;

    public void Say(Character talker, string text)
    {
        var gui = new GameObject("WorldText", typeof(RectTransform));
        m_worldTexts.Add(new WorldTextInstance { m_talker = talker, m_text = text, m_gui = gui });
    }

    /// <summary>Puts each text on the screen above its talker's head.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateWorldTexts(float dt)
    {
        Camera camera = Utils.GetMainCamera();
        if (camera == null) return;
        foreach (WorldTextInstance text in m_worldTexts)
        {
            text.m_position = text.m_talker.m_eye.position + Vector3.up * 0.5f;
            Vector3 screen = camera.WorldToScreenPoint(text.m_position);
            text.m_gui.SetActive(screen.z > 0f);
            text.m_gui.transform.position = screen;
        }
    }

    public void LateUpdate() => UpdateWorldTexts(Time.deltaTime);
}

public static class Console
{
    public static bool s_visible;
    public static bool IsVisible() => s_visible;
}

public static class Menu
{
    public static bool s_visible;
    public static bool IsVisible() => s_visible;
}

public static class TextInput
{
    public static bool s_visible;
    public static bool IsVisible() => s_visible;
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public bool m_visible;
    public int m_shownFrames;
    public int m_hiddenFrames;

    public static bool IsVisible() => instance != null && instance.m_visible;
    /// <summary>
    /// Ignores the container, where the game opens it beside the inventory.
    /// </summary>
    public void Show(Container container) => m_visible = true;
    public void Hide() => m_visible = false;

    /// <summary>Opens and closes on the inventory key while the player takes input.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (m_visible) { m_shownFrames++; m_hiddenFrames = 0; }
        else { m_hiddenFrames++; m_shownFrames = 0; }
        Player player = Player.m_localPlayer;
        if (player == null || !player.TakeInput() && !m_visible) return;
        if (m_visible && m_shownFrames > 1 && (ZInput.GetButtonDown("Inventory") || ZInput.GetKeyDown(KeyCode.Escape)))
        {
            ZInput.ResetButtonStatus("Inventory");
            Hide();
        }
        else if (!m_visible && m_hiddenFrames > 1 && ZInput.GetButtonDown("Inventory"))
        {
            ZInput.ResetButtonStatus("Inventory");
            Show(null);
        }
    }
}

public class KeyHints : MonoBehaviour
{
    public static KeyHints instance;
    public bool m_keyHintsEnabled = true;
    public GameObject m_buildHints;
    public GameObject m_combatHints;
    public GameObject m_fishingHints;

    /// <summary>Shows the build hints in place mode and the combat hints otherwise.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHints()
    {
        Player player = Player.m_localPlayer;
        bool build = player != null && player.InPlaceMode();
        m_buildHints.SetActive(m_keyHintsEnabled && build);
        m_combatHints.SetActive(m_keyHintsEnabled && !build);
        // Fishing hints always stay hidden, where the game shows them while fishing.
        m_fishingHints.SetActive(false);
    }
}

public static class Utils
{
    public static Camera GetMainCamera() => GameCamera.instance != null ? GameCamera.instance.m_camera : null;

    public static Quaternion SmoothDamp(Quaternion rot, Quaternion target, ref Quaternion deriv, float time, float maxSpeed, float deltaTime)
    {
        if (Quaternion.Dot(rot, target) < 0f) target = new Quaternion(-target.x, -target.y, -target.z, -target.w);
        Vector3 v = new Vector3(deriv.x, deriv.y, deriv.z);
        float w = deriv.w;
        float x = Mathf.SmoothDamp(rot.x, target.x, ref v.x, time, maxSpeed, deltaTime);
        float y = Mathf.SmoothDamp(rot.y, target.y, ref v.y, time, maxSpeed, deltaTime);
        float z = Mathf.SmoothDamp(rot.z, target.z, ref v.z, time, maxSpeed, deltaTime);
        float ww = Mathf.SmoothDamp(rot.w, target.w, ref w, time, maxSpeed, deltaTime);
        deriv = new Quaternion(v.x, v.y, v.z, w);
        return Quaternion.Normalize(new Quaternion(x, y, z, ww));
    }
}
