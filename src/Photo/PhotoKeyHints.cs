using System.Collections.Generic;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.UI;

namespace BetterCamera.Photo;

/// The photo mode keys, shown in the bottom right in place of the game's own building, combat
/// and fishing key hints, which are hidden while photo mode is on. Keyboard only, since it
/// borrows the keyboard key art.
internal static class PhotoKeyHints
{
    private const string ContainerName = "BetterCamera_PhotoHints";

    /// Key names which are not in KeyHints.m_keys. Replaced with the current binding at draw
    /// time, so rebinding a photo mode key in the config shows up here.
    private const string ScrollIcon = "@scroll";
    private const string ToggleKey = "@toggle";
    private const string RollLeftKey = "@rollleft";
    private const string RollRightKey = "@rollright";
    private const string ResetKey = "@reset";
    private const string HideUiKey = "@hideui";
    private const string HideCharacterKey = "@hidecharacter";
    private const string ReturnKey = "@return";

    private const float LabelFontSize = 16f;
    private const float IconHeight = 32f;
    private const float IconScale = 1.8f;

    private const float RowSpacing = 12f;

    /// <summary>
    /// Rows appear top to bottom in this order. A key starting with @ is replaced by its binding,
    /// and a $KEY_ name is localised. Anything else is shown as written.
    /// </summary>
    private static readonly List<Hint> Hints = new List<Hint>
    {
        new Hint { Keys = new[] { ToggleKey }, Label = () => "$bettercamera_photo_hint_exit" },
        new Hint { Keys = new[] { "F11" }, Label = () => "$bettercamera_photo_hint_screenshot" },
        new Hint { Keys = new[] { HideUiKey }, Label = () => "$bettercamera_photo_hint_hud" },
        new Hint { Keys = new[] { HideCharacterKey }, Label = () => PhotoCharacter.IsHidden
            ? "$bettercamera_photo_hint_show_character"
            : "$bettercamera_photo_hint_hide_character" },
        new Hint { Keys = new[] { ReturnKey }, Label = () => "$bettercamera_photo_hint_return" },
        new Hint { Keys = new[] { ResetKey }, Label = () => "$bettercamera_photo_hint_reset" },
        new Hint { Keys = new[] { RollLeftKey, RollRightKey }, Separator = "/", Label = () => "$bettercamera_photo_hint_roll" },
        new Hint { Keys = new[] { "Left Alt", ScrollIcon }, Label = () => "$bettercamera_photo_hint_speed" },
        new Hint { Keys = new[] { ScrollIcon }, Label = () => "$bettercamera_photo_hint_zoom" },
        new Hint { Keys = new[] { "$KEY_SecondaryAttack" }, Label = () => PhotoMode.Following
            ? "$bettercamera_photo_hint_unfollow"
            : "$bettercamera_photo_hint_follow" },
        new Hint { Keys = new[] { "$KEY_Attack" }, Label = () => PhotoMode.LookingAt
            ? "$bettercamera_photo_hint_unlook"
            : "$bettercamera_photo_hint_look" },
        new Hint { Keys = new[] { "$KEY_Run" }, Label = () => "$bettercamera_photo_hint_fast" },
        new Hint { Keys = new[] { "$KEY_Jump", "$KEY_Crouch" }, Separator = "/", Label = () => "$bettercamera_photo_hint_updown" },
        new Hint { Keys = new[] { "$KEY_Forward", "$KEY_Left", "$KEY_Backward", "$KEY_Right" }, Separator = null, Label = () => "$bettercamera_photo_hint_move" },
    };

    /// Every label the hints can take, for finding the longest of them, so the label column is
    /// wide enough for any of them.
    private static readonly string[] AllLabels =
    {
        "$bettercamera_photo_hint_exit",
        "$bettercamera_photo_hint_screenshot",
        "$bettercamera_photo_hint_hud",
        "$bettercamera_photo_hint_hide_character",
        "$bettercamera_photo_hint_show_character",
        "$bettercamera_photo_hint_return",
        "$bettercamera_photo_hint_reset",
        "$bettercamera_photo_hint_roll",
        "$bettercamera_photo_hint_speed",
        "$bettercamera_photo_hint_zoom",
        "$bettercamera_photo_hint_follow",
        "$bettercamera_photo_hint_unfollow",
        "$bettercamera_photo_hint_look",
        "$bettercamera_photo_hint_unlook",
        "$bettercamera_photo_hint_fast",
        "$bettercamera_photo_hint_updown",
        "$bettercamera_photo_hint_move",
    };

    /// Built from clones of the vanilla keyboard hint objects.
    private static GameObject _container = null!;
    private static RectTransform _stack = null!;
    private static RectTransform _keyboard = null!;
    /// <summary>
    /// Once the layout is found to be unexpected, Create is not tried again unless Reset clears
    /// this.
    /// </summary>
    private static bool _createFailed;

    /// Set whenever the stack gains content and cleared once its layout has been rebuilt.
    private static bool _layoutDirty;

    internal static void AfterUpdateHints(KeyHints keyHints)
    {
        // is not null tests the reference and == null tests Unity's destroyed state. Together they
        // are true only for a container the game has destroyed, so every cached reference is
        // dropped and rebuilt.
        if (_container is not null && _container == null)
        {
            Reset();
        }

        if (!PhotoMode.Active || ZInput.IsGamepadActive() || !keyHints.m_keyHintsEnabled || InventoryGui.IsVisible())
        {
            SetContainerActive(false);

            return;
        }

        if (_container == null)
        {
            if (_createFailed || !Create(keyHints))
            {
                return;
            }
        }

        // Hidden every call so they stay hidden while photo mode is on.
        keyHints.m_buildHints.SetActive(false);
        keyHints.m_combatHints.SetActive(false);
        keyHints.m_fishingHints.SetActive(false);

        foreach (var hint in Hints)
        {
            var label = hint.Label();

            // Labels are only localised when they change, such as follow turning into unfollow.
            if (label != hint.ShownLabel)
            {
                hint.ShownLabel = label;
                hint.LabelText.text = Localization.instance.Localize(label);
            }
        }

        SetContainerActive(true);

        if (_layoutDirty)
        {
            // SetActive only marks the layout dirty, so the stack has to be rebuilt here before
            // it is aligned.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_stack);
            _layoutDirty = false;
        }

        Align();
    }

    private static void SetContainerActive(bool active)
    {
        if (_container != null && _container.activeSelf != active)
        {
            _container.SetActive(active);
            // Only becoming active needs a rebuild; hiding leaves the flag as it is.
            _layoutDirty |= active;
        }
    }

    private static void Align()
    {
        var corners = new Vector3[4];
        // Unity returns the corners in the order bottom left, top left, top right, bottom right,
        // so index 3 is the bottom right.
        _keyboard.GetWorldCorners(corners);

        // The layout group's padding is in pixels but the corners are world space, so it has to
        // come out via lossyScale.
        var layout = _keyboard.GetComponent<HorizontalLayoutGroup>();
        // For example, 10 pixels of padding at a lossyScale of 0.5 is 5 world units.
        var rightPadding = layout != null ? layout.padding.right * _keyboard.lossyScale.x : 0f;
        var bottomPadding = layout != null ? layout.padding.bottom * _keyboard.lossyScale.y : 0f;

        // The stack's pivot is its bottom right, so this places that corner inside the keyboard
        // hints' padding.
        _stack.position = new Vector3(corners[3].x - rightPadding, corners[3].y + bottomPadding, corners[3].z);
    }

    /// Built from the keyboard key objects themselves rather than replacing KeyHints' own
    /// references, so the vanilla key hints keep working for every other mode.
    private static bool Create(KeyHints keyHints)
    {
        // These names come from the game's build hints hierarchy. If any are missing, no hints are
        // shown.
        var keyboard = keyHints.m_buildHints.transform.Find("Keyboard");
        var copyRow = keyboard != null ? keyboard.Find("Copy") : null;
        var rotateRow = keyboard != null ? keyboard.Find("rotate") : null;
        var labelTemplate = copyRow != null ? copyRow.Find("Text") : null;
        var separatorTemplate = copyRow != null ? copyRow.Find("Text (1)") : null;
        var keyTemplate = copyRow != null ? copyRow.Find("key_bkg") : null;
        var mouseScrollTemplate = rotateRow != null ? rotateRow.Find("mousew_icon") : null;
        var rowLayout = copyRow != null ? copyRow.GetComponent<HorizontalLayoutGroup>() : null;

        if (labelTemplate == null || separatorTemplate == null || keyTemplate == null
            || mouseScrollTemplate == null || rowLayout == null)
        {
            _createFailed = true;
            Jotunn.Logger.LogWarning("Vanilla key hints layout not as expected, not showing photo mode key hints.");

            return false;
        }

        var container = new GameObject(ContainerName, typeof(RectTransform)).GetComponent<RectTransform>();
        container.SetParent(keyHints.transform, false);

        var stack = CreateStack(container);
        var longestLabel = LongestLabel();

        foreach (var hint in Hints)
        {
            // A copy of the Copy row keeps its row layout and look. Its children are removed so
            // that only the label and key group remain.
            var rowObject = Object.Instantiate(copyRow.gameObject, stack, false);
            rowObject.name = "BetterCamera_PhotoHint";
            rowObject.SetActive(true);

            for (var i = rowObject.transform.childCount - 1; i >= 0; i--)
            {
                // DestroyImmediate in reverse order, so the children are gone before new ones are
                // added and the indices stay valid.
                Object.DestroyImmediate(rowObject.transform.GetChild(i).gameObject);
            }

            // The label is added first and the key group second. EqualiseWidths relies on child 0
            // and child 1 being these. Every label starts as the longest text so the column is
            // measured wide enough.
            hint.LabelText = AddText(labelTemplate, rowObject.transform, longestLabel);
            hint.LabelText.alignment = TMPro.TextAlignmentOptions.Right;
            // Null forces the first update to set the real text.
            hint.ShownLabel = null;

            var keyGroup = CreateKeyGroup(rowObject.transform, rowLayout);
            hint.Row = rowObject;

            for (var i = 0; i < hint.Keys.Length; i++)
            {
                if (i > 0 && hint.Separator != null)
                {
                    AddText(separatorTemplate, keyGroup, hint.Separator);
                }

                if (hint.Keys[i] == ScrollIcon)
                {
                    AddScrollIcon(mouseScrollTemplate, keyGroup);
                }
                else
                {
                    var keyImage = Object.Instantiate(keyTemplate.gameObject, keyGroup, false);
                    keyImage.SetActive(true);
                    keyImage.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = KeyText(hint.Keys[i]);
                }
            }
        }

        // The layout is rebuilt so preferred widths are current before they are measured.
        LayoutRebuilder.ForceRebuildLayoutImmediate(stack);
        EqualiseWidths();

        // Clear the longest label that was only there for measuring; the real labels are set on
        // the next update.
        foreach (var hint in Hints)
        {
            hint.LabelText.text = "";
        }

        _container = container.gameObject;
        _stack = stack;
        _keyboard = (RectTransform)keyboard;
        // Dirty so the first frame that shows the hints rebuilds the stack before aligning it.
        _layoutDirty = true;

        return true;
    }

    private static string KeyText(string key) => key switch
    {
        ToggleKey => PhotoMode.ToggleKey.ToString(),
        RollLeftKey => PhotoMode.RollLeftKey.ToString(),
        RollRightKey => PhotoMode.RollRightKey.ToString(),
        ResetKey => PhotoMode.ResetKey.ToString(),
        HideUiKey => PhotoMode.HideUiKey.ToString(),
        HideCharacterKey => PhotoMode.HideCharacterKey.ToString(),
        ReturnKey => PhotoMode.ReturnKey.ToString(),
        // Game key names such as $KEY_Attack are localised to the bound key; plain text such as
        // F11 is passed through as it is.
        _ => Localization.instance.Localize(key),
    };

    private static string LongestLabel()
    {
        var longest = "";

        foreach (var label in AllLabels)
        {
            var localized = Localization.instance.Localize(label);

            // Compared by number of characters, not by rendered width.
            if (localized.Length > longest.Length)
            {
                longest = localized;
            }
        }

        return longest;
    }

    /// Grows upwards and leftwards from its bottom right corner.
    private static RectTransform CreateStack(RectTransform parent)
    {
        var stack = new GameObject("BetterCamera_PhotoHints_Stack", typeof(RectTransform)).GetComponent<RectTransform>();
        stack.SetParent(parent, false);
        stack.pivot = new Vector2(1f, 0f);

        var layout = stack.gameObject.AddComponent<VerticalLayoutGroup>();
        layout.spacing = RowSpacing;
        layout.childAlignment = TextAnchor.LowerRight;
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandWidth = false;
        layout.childForceExpandHeight = false;

        var fitter = stack.gameObject.AddComponent<ContentSizeFitter>();
        fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        return stack;
    }

    /// A child group for the keys, so the key column can be sized separately from the label.
    private static Transform CreateKeyGroup(Transform row, HorizontalLayoutGroup template)
    {
        var group = new GameObject("Keys", typeof(RectTransform));
        group.transform.SetParent(row, false);

        var layout = group.AddComponent<HorizontalLayoutGroup>();
        layout.spacing = template.spacing;
        layout.childAlignment = TextAnchor.MiddleLeft;
        layout.childControlWidth = template.childControlWidth;
        layout.childControlHeight = template.childControlHeight;
        layout.childForceExpandWidth = false;
        layout.childForceExpandHeight = false;

        // The group asks for the icon height itself, so the row is tall enough for the keys.
        ((RectTransform)group.transform).sizeDelta = new Vector2(0f, IconHeight);

        var groupElement = group.AddComponent<LayoutElement>();
        // Minimum and preferred are both set so the layout cannot shrink the row below the key
        // height.
        groupElement.minHeight = groupElement.preferredHeight = IconHeight;

        return group.transform;
    }

    /// Keeps the mouse wheel sprite's own aspect ratio, sized from the icon height and scaled
    /// up to stand out beside the keys.
    private static void AddScrollIcon(Transform template, Transform parent)
    {
        var iconObject = Object.Instantiate(template.gameObject, parent, false);
        iconObject.SetActive(true);

        var image = iconObject.GetComponent<Image>();
        image.preserveAspect = true;

        // Falls back to 0.6 without a sprite. A sprite 60 wide and 100 tall also gives 0.6.
        var aspectRatio = image.sprite != null
            ? image.sprite.rect.width / image.sprite.rect.height
            : 0.6f;

        var layout = iconObject.GetComponent<LayoutElement>()
            ?? iconObject.AddComponent<LayoutElement>();
        // The layout ignores localScale, so the scaled width is reserved here. With the 0.6 ratio
        // that is 32 × 0.6 × 1.8 = 34.56. The height is not scaled, so the row stays IconHeight
        // tall.
        layout.minWidth = layout.preferredWidth = IconHeight * aspectRatio * IconScale;
        layout.minHeight = layout.preferredHeight = IconHeight;
        layout.flexibleWidth = layout.flexibleHeight = 0f;

        iconObject.transform.localScale = new Vector3(IconScale, IconScale, 1f);
    }

    /// Each column is as wide as the widest hint's own content in it, so the columns line up
    /// top to bottom.
    private static void EqualiseWidths()
    {
        // Column 0 is the label and column 1 is the key group.
        for (var column = 0; column < 2; column++)
        {
            var widest = 0f;

            foreach (var hint in Hints)
            {
                // Each row's own preferred width, measured after the layout rebuild in Create.
                widest = Mathf.Max(widest, LayoutUtility.GetPreferredWidth((RectTransform)hint.Row.transform.GetChild(column)));
            }

            foreach (var hint in Hints)
            {
                var columnObject = hint.Row.transform.GetChild(column).gameObject;
                var layout = columnObject.GetComponent<LayoutElement>()
                    ?? columnObject.AddComponent<LayoutElement>();
                layout.minWidth = widest;
                layout.preferredWidth = widest;
            }
        }
    }

    /// Copies an existing text element rather than creating one from scratch, so it picks up
    /// the game's font and colours without having to reference any of those.
    private static TMPro.TextMeshProUGUI AddText(Transform template, Transform parent, string text)
    {
        var textObject = Object.Instantiate(template.gameObject, parent, false);
        textObject.SetActive(true);

        // The copy carries the original's layout element, which would fix its width; the width
        // is set per column instead.
        var layout = textObject.GetComponent<LayoutElement>();

        if (layout != null)
        {
            Object.DestroyImmediate(layout);
        }

        var textMesh = textObject.GetComponent<TMPro.TextMeshProUGUI>();
        // Auto sizing would override the font size set here.
        textMesh.enableAutoSizing = false;
        textMesh.fontSize = LabelFontSize;
        // Keep every label on a single line.
        textMesh.textWrappingMode = TMPro.TextWrappingModes.NoWrap;

        textMesh.text = text;

        return textMesh;
    }

    private static void Reset()
    {
        // Called once the container has been destroyed, so the next update builds it again.
        // _createFailed is cleared so that Create runs again.
        _container = null!;
        _stack = null!;
        _keyboard = null!;
        _createFailed = false;

        foreach (var hint in Hints)
        {
            hint.LabelText = null!;
            hint.ShownLabel = null;
            hint.Row = null!;
        }
    }

    private sealed class Hint
    {
        public string[] Keys = null!;
        /// <summary>
        /// Placed between keys. Null shows them side by side without one.
        /// </summary>
        public string? Separator = "+";
        public System.Func<string> Label = null!;

        public TMPro.TextMeshProUGUI LabelText = null!;
        public string? ShownLabel;
        public GameObject Row = null!;
    }
}
