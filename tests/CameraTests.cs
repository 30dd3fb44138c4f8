/*
 * Checks the camera views: the cycle key between first person and a distance of 4, the ship view,
 * Alt+scroll as field of view, chat placement, head bob and the bow offset.
 */
using UnityEngine;
using Xunit;

public class CameraTests : WorldTest
{
    [Fact]
    public void CycleKeyStepsToFirstPersonAtTheHeadAndBack()
    {
        W.Frame();
        Press(KeyCode.C);
        Assert.Equal(0f, W.Camera.m_distance);
        // First person sits at head height 1.9 and z 0.08, and the third-person view used below is
        // 4 m behind at height 2.2.
        Near(new Vector3(0f, 1.9f, 0.08f), W.Camera.transform.position);
        // The key press must not also count as the game's ToggleWalk button.
        Assert.False(ZInput.GetButtonDown("ToggleWalk"));

        Press(KeyCode.C);
        Assert.Equal(4f, W.Camera.m_distance);
        Near(new Vector3(0f, 2.2f, -4f), W.Camera.transform.position);
    }

    [Fact]
    public void OnAShipTheCycleTurnsAroundAPointAboveIt()
    {
        W.Ship.transform.position = new Vector3(0f, 0f, 2f);
        W.Player.m_standingOnShip = W.Ship;
        W.Frame();
        Press(KeyCode.C);
        Assert.Equal(4f, W.Camera.m_distance);
        // With the ship at z 2 the view turns 4 m behind a point 3 m above it, giving z -2 and
        // height 3. The next two presses go to first person and then back to the normal view.
        Near(new Vector3(0f, 3f, -2f), W.Camera.transform.position);

        Press(KeyCode.C);
        Assert.Equal(0f, W.Camera.m_distance);
        Press(KeyCode.C);
        Near(new Vector3(0f, 2.2f, -4f), W.Camera.transform.position);
    }

    [Fact]
    public void AltScrollChangesFieldOfViewNotZoom()
    {
        W.Frame();
        Run(1, new[] { KeyCode.LeftAlt }, scroll: 1f);
        Assert.Equal(4f, W.Camera.m_distance);
        // One Alt+scroll step divides the field of view of 65 by 1.1, about 59.09, on both
        // cameras. Plain scroll below zooms from 4 to 3 and keeps the new field of view.
        Assert.Equal(65f / 1.1f, W.Camera.m_camera.fieldOfView, 3);
        Assert.Equal(65f / 1.1f, W.Camera.m_skyCamera.fieldOfView, 3);

        Run(1, scroll: 1f);
        Assert.Equal(3f, W.Camera.m_distance);
        Assert.Equal(65f / 1.1f, W.Camera.m_camera.fieldOfView, 3);
    }

    [Fact]
    public void SwitchedOffShipViewAndAltScrollAreLeftToTheGame()
    {
        Setting("Features", "Ship view", false);
        Setting("Features", "Alt+scroll doesn't zoom", false);
        W.Player.m_standingOnShip = W.Ship;
        W.Frame();
        Press(KeyCode.C);
        Assert.Equal(0f, W.Camera.m_distance);

        Press(KeyCode.C);
        Run(1, new[] { KeyCode.LeftAlt }, scroll: 1f);
        Assert.Equal(3f, W.Camera.m_distance);
        Assert.Equal(65f, W.Camera.m_camera.fieldOfView);
    }

    [Fact]
    public void AltScrollIsLeftToTheGameWhileAMenuIsOpen()
    {
        W.Frame();
        Menu.s_visible = true;
        Run(1, new[] { KeyCode.LeftAlt }, scroll: 1f);
        Menu.s_visible = false;
        Assert.Equal(3f, W.Camera.m_distance);
        Assert.Equal(65f, W.Camera.m_camera.fieldOfView);
    }

    [Fact]
    public void OwnChatShowsAtTheTopInFirstPerson()
    {
        W.Frame();
        Press(KeyCode.C);
        W.Chat.Say(W.Player, "hello");
        W.Frame();
        var gui = W.Chat.m_worldTexts[0].m_gui;
        Assert.True(gui.activeSelf);
        Near(new Vector3(960f, 972f, 0f), gui.transform.position);
    }

    [Fact]
    public void HeadBobZeroSmoothsTheHead()
    {
        W.Frame();
        Press(KeyCode.C);
        W.Player.m_head.localPosition += new Vector3(0f, 0.1f, 0f);
        W.Frame();
        float rise = W.Camera.transform.position.y - 1.9f;
        // With head bob 0 the camera follows a 0.1 raise only partly in one frame. With 1, as
        // below, it goes straight to 2.0.
        Assert.InRange(rise, 0.001f, 0.05f);
    }

    [Fact]
    public void HeadBobOneFollowsTheHead()
    {
        Setting("First Person", "Head Bob", 1);
        W.Frame();
        Press(KeyCode.C);
        W.Player.m_head.localPosition += new Vector3(0f, 0.1f, 0f);
        W.Frame();
        Assert.Equal(2f, W.Camera.transform.position.y, 3);
    }

    [Fact]
    public void DrawingABowMovesTheCameraAside()
    {
        W.Frame();
        Press(KeyCode.C);
        Press(KeyCode.Alpha2);
        Run(1, new[] { KeyCode.Mouse0 });
        Near(new Vector3(0.15f, 1.93f, 0.08f), W.Camera.transform.position);
    }
}
