// The game's part, as the example plays it: a stand-in world with a local player, camera, HUD,
// chat, inventory and key hints, the plug-in loaded as BepInEx would load it, and frames that set
// the input and run the game's updates in the order the game does.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BetterCamera;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Creates the scene objects and assigns each game singleton to them, then loads the plug-in. Frame
/// then sets one frame's input and runs the updates in a fixed order.
/// </summary>
public sealed class World
{
    public readonly Player Player;
    public readonly GameCamera Camera;
    public readonly Hud Hud;
    public readonly Chat Chat;
    public readonly InventoryGui Inventory;
    public readonly KeyHints KeyHints;
    public readonly MessageHud Messages;
    public readonly Minimap Minimap;
    public readonly CharacterAnimEvent AnimEvent;
    public readonly Ship Ship;
    public readonly Transform Spine;
    /// <summary>
    /// The hammer has a piece table and the bow draws. These three items fill hotbar slots 1 to 3.
    /// </summary>
    public readonly ItemDrop.ItemData Hammer = Item("$item_hammer", build: true);
    public readonly ItemDrop.ItemData Bow = Item("$item_bow", bow: true);
    public readonly ItemDrop.ItemData Sword = Item("$item_sword");
    public BetterCameraPlugin Plugin { get; private set; }
    /// <summary>The direction of the last melee swing the game started.</summary>
    public Vector3 LastSwing { get; private set; }
    /// <summary>The directions of the arrows the bow has loosed.</summary>
    public readonly List<Vector3> Arrows = new List<Vector3>();
    /// <summary>
    /// _attackLeft is the number of seconds left in the current sword swing. _drawing records
    /// whether the bow was being drawn last frame, so its release can be detected.
    /// </summary>
    private float _attackLeft;
    private bool _drawing;

    public World(string configFolder)
    {
        // Player.m_debugMode is static, so it is reset here, and each World starts out of debug
        // mode until a "debug" token sets it.
        ZInput.instance = new ZInput();
        Player.m_debugMode = false;
        // The 400 by 400 box, one metre thick and centred at -0.5, has its top surface at y 0.
        var ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("terrain") };
        ground.AddComponent<BoxCollider>().size = new Vector3(400f, 1f, 400f);
        ground.transform.position = new Vector3(0f, -0.5f, 0f);

        Player = new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer = Player;
        // The eye sits at 1.7 m. The head sits at the spine's 1.1 m plus 0.5, so 1.6 m above the
        // player's origin.
        Player.m_eye = Child(Player.transform, "Eye", new Vector3(0f, 1.7f, 0f));
        var visual = Child(Player.transform, "Visual", Vector3.zero);
        Player.m_visual = visual.gameObject;
        var animator = visual.gameObject.AddComponent<Animator>();
        Spine = Child(visual, "Spine", new Vector3(0f, 1.1f, 0f));
        Player.m_head = Child(Spine, "Head", new Vector3(0f, 0.5f, 0f));
        // Face, Body and Helmet each get a Renderer, so Visual holds three renderers for the
        // output to count.
        Child(Player.m_head, "Face", Vector3.zero).gameObject.AddComponent<Renderer>();
        Child(Spine, "Body", Vector3.zero).gameObject.AddComponent<Renderer>();
        Player.m_visEquipment = Player.gameObject.AddComponent<VisEquipment>();
        var helmet = Child(Player.m_head, "Helmet", new Vector3(0f, 0.1f, 0f));
        helmet.gameObject.AddComponent<Renderer>();
        Player.m_visEquipment.m_helmetItemInstance = helmet.gameObject;
        AnimEvent = visual.gameObject.AddComponent<CharacterAnimEvent>();
        AnimEvent.m_character = Player;
        AnimEvent.m_animator = animator;
        // A workbench out of the player's build range, so building needs the photo camera near it.
        new GameObject("Workbench").AddComponent<CraftingStation>().transform.position = new Vector3(0f, 0f, 24f);
        Ship = new GameObject("Ship").AddComponent<Ship>();
        Ship.transform.position = new Vector3(0f, 0f, 1f);

        Camera = new GameObject("Main Camera").AddComponent<GameCamera>();
        Camera.m_camera = Camera.gameObject.AddComponent<UnityEngine.Camera>();
        Camera.m_skyCamera = new GameObject("Sky Camera").AddComponent<UnityEngine.Camera>();
        // Each instance field is pointed at the new object, so static lookups such as
        // GameCamera.instance find it.
        GameCamera.instance = Camera;

        Messages = new GameObject("MessageHud").AddComponent<MessageHud>();
        MessageHud.instance = Messages;
        Hud = new GameObject("Hud").AddComponent<Hud>();
        Hud.instance = Hud;
        Hud.m_healthPanel = Panel("Health").transform;
        Hud.m_staminaBar2Root = Panel("Stamina").transform;
        Hud.m_eitrBarRoot = Panel("Eitr").transform;
        Hud.m_adrenalineBarRoot = Panel("Adrenaline").transform;
        Hud.m_pieceHealthRoot = Panel("PieceHealth").transform;
        Hud.m_shipHudRoot = Panel("ShipHud");
        Hud.m_shipControlsRoot = Panel("ShipControls");
        Hud.m_mountPanel = Panel("Mount");
        Hud.m_pieceSelectionWindow = Panel("PieceSelection");
        // The piece selection window and the large map start inactive. The other panels start
        // active.
        Hud.m_pieceSelectionWindow.SetActive(false);
        Hud.m_hoverName = Panel("HoverName").AddComponent<TextMeshProUGUI>();
        Hud.m_crosshair = Panel("Crosshair").AddComponent<Image>();
        Minimap = new GameObject("Minimap").AddComponent<Minimap>();
        Minimap.instance = Minimap;
        Minimap.m_smallRoot = Panel("SmallMap");
        Minimap.m_largeRoot = Panel("LargeMap");
        Minimap.m_largeRoot.SetActive(false);
        Chat = new GameObject("Chat").AddComponent<Chat>();
        Chat.instance = Chat;
        Inventory = new GameObject("Inventory").AddComponent<InventoryGui>();
        InventoryGui.instance = Inventory;
        KeyHints = new GameObject("KeyHints").AddComponent<KeyHints>();
        KeyHints.instance = KeyHints;
        KeyHints.m_buildHints = BuildHints();
        KeyHints.m_combatHints = Panel("CombatHints");
        KeyHints.m_fishingHints = Panel("FishingHints");
        // The static visibility flags are cleared, so no console, menu or text input is open at
        // the start.
        Console.s_visible = Menu.s_visible = TextInput.s_visible = false;
        // The plug-in loads last, once every object above exists.
        Load(configFolder);
    }

    /// <summary>Loads the plug-in as BepInEx does: config folder, component, Awake.</summary>
    public void Load(string configFolder)
    {
        // The folder is set before the component is added, so the plug-in created next picks it
        // up.
        BaseUnityPlugin.ConfigFolder = configFolder;
        Plugin = new GameObject("BetterCamera").AddComponent<BetterCameraPlugin>();
        // Awake and OnDestroy may be non-public, so they are reached through Call.
        Call(Plugin, "Awake");
    }

    public void Unload() => Call(Plugin, "OnDestroy");

    /// <summary>
    /// One frame: keys pressed this frame, keys held from before, mouse movement and wheel, then
    /// the game's updates, late updates and the hotbar and attack it runs.
    /// </summary>
    public void Frame(IEnumerable<KeyCode> pressed = null, IEnumerable<KeyCode> held = null,
        Vector2 mouse = default, float scroll = 0f, float dt = 1f / 60f)
    {
        // Both key sets are rebuilt every frame, so any key not listed this frame is up.
        var input = UnityInput.Current;
        input.Pressed.Clear();
        input.Held.Clear();
        foreach (var key in pressed ?? Array.Empty<KeyCode>()) input.Pressed.Add(key);
        foreach (var key in held ?? Array.Empty<KeyCode>()) input.Held.Add(key);
        ZInput.s_mouseDelta = mouse;
        Input.mouseScrollDelta = new Vector2(0f, scroll);
        Time.deltaTime = dt;
        // Time.Step advances the clock by deltaTime, which is 1/60 s by default.
        Time.Step();

        ZInput.instance.Update();
        // The slot is cleared before the updates, so a hotbar item is used only in a frame where a
        // number key set the slot.
        Player.m_usedHotbarSlot = 0;
        // The plug-in's Update runs before the player's own update. The camera's LateUpdate runs
        // after the player's FixedUpdate, and the animation late update runs after the camera's.
        Call(Plugin, "Update");
        Player.Update();
        UseHotbar();
        Attack(dt);
        Inventory.Update();
        Hud.Update();
        KeyHints.UpdateHints();
        Player.FixedUpdate();
        Camera.LateUpdate();
        AnimEvent.CustomLateUpdate(dt);
        Chat.LateUpdate();
    }

    /// <summary>The game's hotbar: 1 a hammer, 2 a bow, 3 a sword, 4 empty hands.</summary>
    private void UseHotbar()
    {
        var items = new[] { Hammer, Bow, Sword };
        // Slot 2 gives items[1], the bow. Slot 4 unequips the right-hand item, and 0 or any other
        // slot does nothing.
        int slot = Player.m_usedHotbarSlot;
        if (slot >= 1 && slot <= 3) Player.EquipItem(items[slot - 1]);
        else if (slot == 4) Player.UnequipItem(Player.GetRightItem());
    }

    /// <summary>
    /// The game's attacks: letting go of the attack button with the bow drawn looses an arrow from
    /// the bow in the left hand; the attack button swings a held sword for half a second.
    /// </summary>
    private void Attack(float dt)
    {
        bool drawing = Player.IsDrawingBow();
        // An arrow is loosed when drawing goes from true to false while the player takes input.
        // The aim starts 0.3 m to the player's left, 1.4 m up and 0.4 m ahead, turned by the
        // body's rotation.
        if (_drawing && !drawing && Player.TakeInput())
            Arrows.Add(Player.GetAimDir(Player.transform.position + Player.transform.rotation * new Vector3(-0.3f, 1.4f, 0.4f)));
        _drawing = drawing;
        _attackLeft -= dt;
        // The swing timer counts down by dt and ends the attack once it reaches zero.
        if (_attackLeft <= 0f) Player.m_inAttack = false;
        // A swing needs the Attack button pressed this frame, input taken, the sword in the right
        // hand and no attack already running.
        if (!ZInput.GetButtonDown("Attack") || !Player.TakeInput() || Player.GetRightItem() != Sword || Player.InAttack())
            return;
        Player.m_inAttack = true;
        // A swing lasts 0.5 s, which is 30 frames at the default 1/60 s step.
        _attackLeft = 0.5f;
        // The direction comes from an Attack whose only field set is its character. The other
        // output is discarded.
        new Attack { m_character = Player }.GetMeleeAttackDir(out _, out var dir);
        LastSwing = dir;
    }

    /// <summary>
    /// build gives the item an empty PieceTable, and no table otherwise.
    /// </summary>
    private static ItemDrop.ItemData Item(string name, bool build = false, bool bow = false) => new ItemDrop.ItemData
    {
        m_shared = new ItemDrop.ItemData.SharedData
            { m_name = name, m_buildPieces = build ? new PieceTable() : null, m_bowDraw = bow },
    };

    private static Transform Child(Transform parent, string name, Vector3 localPosition)
    {
        var child = new GameObject(name).transform;
        // Passing false keeps local values, so localPosition is measured from the parent.
        child.SetParent(parent, false);
        child.localPosition = localPosition;
        return child;
    }

    private static GameObject Panel(string name) => new GameObject(name, typeof(RectTransform));

    /// <summary>The game's build hints, whose rows the photo key hints copy.</summary>
    private static GameObject BuildHints()
    {
        var hints = Panel("BuildHints");
        // The hierarchy is Keyboard, then Copy holding two texts and a key background with a Key
        // text, then a rotate row holding a mouse-wheel icon.
        var keyboard = UiChild(hints, "Keyboard", typeof(HorizontalLayoutGroup));
        var copy = UiChild(keyboard, "Copy", typeof(HorizontalLayoutGroup));
        UiChild(copy, "Text", typeof(TextMeshProUGUI));
        UiChild(copy, "Text (1)", typeof(TextMeshProUGUI));
        UiChild(UiChild(copy, "key_bkg", typeof(Image)), "Key", typeof(TextMeshProUGUI));
        UiChild(UiChild(keyboard, "rotate", typeof(HorizontalLayoutGroup)), "mousew_icon", typeof(Image));
        return hints;
    }

    private static GameObject UiChild(GameObject parent, string name, Type component)
    {
        var child = new GameObject(name, typeof(RectTransform), component);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>
    /// The method is looked up by name among public and non-public instance methods. If no method
    /// has that name, the lookup returns null and Invoke throws a NullReferenceException.
    /// </summary>
    private static void Call(object target, string method) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!
            .Invoke(target, null);
}
