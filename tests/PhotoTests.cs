/*
 * Checks photo mode: entering and leaving with messages, flying speed and limits, roll, zoom and
 * reset, hiding the interface and character, look-at and follow, returning behind the character,
 * leaving on damage, screenshots, key hints, and that inventory and hotbar keys still work.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PhotoTests : WorldTest
{
    private void Enter()
    {
        W.Frame();
        Press(KeyCode.J);
        Assert.True(W.Camera.m_freeFly);
    }

    [Fact]
    public void ToggleKeyEntersAndLeavesWithMessages()
    {
        Enter();
        Press(KeyCode.J);
        Assert.False(W.Camera.m_freeFly);
        Assert.Equal(new[] { "TopLeft: Photo mode on", "TopLeft: Photo mode off" }, W.Messages.m_shown);
    }

    [Fact]
    public void NoEntryWhileAMenuIsOpenOrTheGameAlreadyFlies()
    {
        W.Frame();
        Console.s_visible = true;
        Press(KeyCode.J);
        Console.s_visible = false;
        W.Camera.m_freeFly = true;
        Press(KeyCode.J);
        W.Camera.m_freeFly = false;
        W.Frame();
        // Entry is refused while the console is open and while the game's own free fly is on, and
        // no message is shown either time.
        Assert.Empty(W.Messages.m_shown);
    }

    [Fact]
    public void FliesAtItsSpeedFasterWithRunAndAltScrollSetsTheSpeed()
    {
        Enter();
        Run(60, new[] { KeyCode.W });
        Near(new Vector3(0f, 2.2f, 1f), W.Camera.transform.position, 0.05f);
        Run(15, new[] { KeyCode.W, KeyCode.LeftShift });
        // From z -4, 60 frames of W reach z 1, which is 5 m. 15 frames with Shift add 5 more, four
        // times the rate.
        Near(new Vector3(0f, 2.2f, 6f), W.Camera.transform.position, 0.05f);

        Run(1, new[] { KeyCode.LeftAlt }, scroll: 1f);
        Assert.Equal("Center: Camera speed: 6.0 m/s", W.Messages.m_shown.Last());
        // Alt+scroll in photo mode steps the fly speed, shown as 6.0, and leaves the field of view
        // alone.
        Assert.Equal(65f, W.Camera.m_camera.fieldOfView);
    }

    [Fact]
    public void StaysWithinMaxDistanceOfThePlayer()
    {
        Setting("Photo Mode", "Max Distance", 5);
        Enter();
        Run(120, new[] { KeyCode.W });
        // Flying on for 120 frames stops 5 m from the eye, the configured maximum.
        Assert.Equal(5f, (W.Camera.transform.position - W.Player.m_eye.position).magnitude, 2);
    }

    [Fact]
    public void StopsAtWalls()
    {
        Box(new Vector3(0f, 2.2f, 0f), new Vector3(10f, 10f, 1f));
        Enter();
        Run(60, new[] { KeyCode.W });
        // The wall's near face is at z -0.5, so the camera stays between its start and that face.
        Assert.InRange(W.Camera.transform.position.z, -4f, -0.5f);
    }

    [Fact]
    public void RollsAndResetLevelsAndUnzooms()
    {
        Enter();
        Run(1, scroll: 1f);
        Run(60, new[] { KeyCode.Q });
        Assert.Equal(45f, W.Camera.transform.eulerAngles.z, 1);
        Assert.Equal(65f / 1.1f, W.Camera.m_camera.fieldOfView, 2);

        Press(KeyCode.R);
        Assert.Equal(0f, Mathf.DeltaAngle(0f, W.Camera.transform.eulerAngles.z), 2);
        // 60 frames of Q roll 45 degrees. R levels the roll and puts the zoomed 65/1.1 field of
        // view back to 65.
        Assert.Equal(65f, W.Camera.m_camera.fieldOfView, 2);
    }

    [Fact]
    public void HidesTheUiAndLeavingRestoresIt()
    {
        Enter();
        Assert.Equal(Vector3.zero, W.Hud.m_healthPanel.localScale);
        Assert.Equal(Vector3.zero, W.Minimap.m_smallRoot.transform.localScale);
        Assert.Equal(Hud.s_whiteHalfAlpha, W.Hud.m_crosshair.color);
        Press(KeyCode.U);
        Assert.True(W.Hud.m_userHidden);

        Press(KeyCode.J);
        Assert.False(W.Hud.m_userHidden);
        Assert.Equal(Vector3.one, W.Hud.m_healthPanel.localScale);
        Assert.Equal(Vector3.one, W.Minimap.m_smallRoot.transform.localScale);

        // Free fly switched off elsewhere ends photo mode with the same restore.
        Press(KeyCode.J);
        Press(KeyCode.U);
        Press(KeyCode.H);
        Assert.False(W.Player.m_visual.GetComponentsInChildrenList()[0].enabled);
        W.Camera.m_freeFly = false;
        W.Frame();
        // The restore also undoes U and re-enables the renderers hidden by H.
        Assert.False(W.Hud.m_userHidden);
        Assert.Equal(Vector3.one, W.Hud.m_healthPanel.localScale);
        Assert.All(W.Player.m_visual.GetComponentsInChildrenList(), r => Assert.True(r.enabled));
    }

    [Fact]
    public void HidesAndShowsTheCharacter()
    {
        Enter();
        Press(KeyCode.H);
        Assert.All(W.Player.m_visual.GetComponentsInChildrenList(), r => Assert.False(r.enabled));
        Press(KeyCode.H);
        W.Frame();
        Assert.All(W.Player.m_visual.GetComponentsInChildrenList(), r => Assert.True(r.enabled));
    }

    [Fact]
    public void LookAtKeepsTheObjectInViewAndFollowKeepsTheOffset()
    {
        var box = Box(new Vector3(0f, 2.2f, 6f), Vector3.one);
        Enter();
        Press(KeyCode.Mouse0);
        Run(30, new[] { KeyCode.D });
        // Clicking locks on the box's near face at z 5.5, and after strafing with D for 30 frames
        // the camera still points at it.
        Near((new Vector3(0f, 2.2f, 5.5f) - W.Camera.transform.position).normalized, W.Camera.transform.forward);

        Press(KeyCode.Mouse1);
        Vector3 before = W.Camera.transform.position;
        box.transform.position += new Vector3(0f, 0f, 3f);
        W.Frame();
        // Following keeps the offset, so moving the box 3 m moves the camera by the same 3 m in
        // one frame.
        Near(before + new Vector3(0f, 0f, 3f), W.Camera.transform.position);
    }

    [Fact]
    public void ReturnKeyBringsTheCameraBehindTheCharacter()
    {
        Enter();
        Run(60, new[] { KeyCode.A }, new Vector2(40f, 0f));
        Press(KeyCode.C);
        // After flying and turning, C puts the camera back behind the character at (0, 2.2, -3),
        // looking at the eye.
        Near(new Vector3(0f, 2.2f, -3f), W.Camera.transform.position);
        Near((W.Player.m_eye.position - W.Camera.transform.position).normalized, W.Camera.transform.forward);
    }

    [Fact]
    public void DamageLeavesPhotoModeUnlessSwitchedOff()
    {
        Enter();
        W.Player.ApplyDamage(new HitData { m_damage = 5f }, true, true);
        W.Frame();
        // A hit ends photo mode, and the reason is shown at the top left.
        Assert.False(W.Camera.m_freeFly);
        Assert.Equal("TopLeft: Photo mode ended: you were hit", W.Messages.m_shown.Last());
    }

    [Fact]
    public void DamageIsIgnoredWithExitOnDamageOff()
    {
        Setting("Photo Mode", "Exit On Damage", false);
        Enter();
        W.Player.ApplyDamage(new HitData { m_damage = 5f }, true, true);
        W.Frame();
        Assert.True(W.Camera.m_freeFly);
    }

    [Fact]
    public void ScreenshotRunsOnlyOnF11()
    {
        Enter();
        W.Camera.ScreenShot();
        // Calling the game's screenshot directly takes none; only the F11 press counts.
        Assert.Equal(0, W.Camera.m_screenShots);
        Press(KeyCode.F11);
        Assert.Equal(1, W.Camera.m_screenShots);
    }

    [Fact]
    public void KeyHintsShowThePhotoKeys()
    {
        Enter();
        var hints = W.KeyHints.transform.Find("BetterCamera_PhotoHints");
        Assert.True(hints.gameObject.activeSelf);
        var texts = hints.gameObject.GetComponentsInChildrenList<TMPro.TextMeshProUGUI>().Select(t => t.text).ToList();
        Assert.Contains("J", texts);
        Assert.Contains("Leave photo mode", texts);
        // The plug-in's hints replace the build hints while photo mode is on.
        Assert.False(W.KeyHints.m_buildHints.activeSelf);

        Press(KeyCode.J);
        Assert.False(hints.gameObject.activeSelf);
    }

    [Fact]
    public void InventoryOpensAndClosesInPhotoMode()
    {
        Enter();
        Run(2);
        Press(KeyCode.Tab);
        Assert.True(InventoryGui.IsVisible());
        Run(2);
        Press(KeyCode.Tab);
        Assert.False(InventoryGui.IsVisible());
    }

    [Fact]
    public void HotbarKeysStillUseTheirSlot()
    {
        Enter();
        Press(KeyCode.Alpha3);
        // Alpha3 still equips the sword from its slot while flying.
        Assert.Same(W.Sword, W.Player.GetRightItem());
    }
}

/// <summary>
/// Wraps GetComponentsInChildren with inactive objects included, so hidden parts are still
/// collected. The plain overload lists renderers.
/// </summary>
internal static class ChildrenExtensions
{
    public static System.Collections.Generic.List<T> GetComponentsInChildrenList<T>(this GameObject go)
    {
        var list = new System.Collections.Generic.List<T>();
        go.GetComponentsInChildren(true, list);
        return list;
    }

    public static System.Collections.Generic.List<Renderer> GetComponentsInChildrenList(this GameObject go) =>
        go.GetComponentsInChildrenList<Renderer>();
}
