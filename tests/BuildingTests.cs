/*
 * Checks the hammer in photo mode. Flying out to a wall and clicking places a piece there from the
 * camera, and with building switched off the tool is put away and no piece is placed.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BuildingTests : WorldTest
{
    private void FlyOutWithHammer()
    {
        Box(new Vector3(0f, 2.2f, 16f), new Vector3(10f, 10f, 1f), "piece");
        W.Frame();
        Press(KeyCode.Alpha1);
        Press(KeyCode.J);
        Run(120, new[] { KeyCode.W });
    }

    [Fact]
    public void BuildsFromTheCameraWithItsReachAndStationRange()
    {
        FlyOutWithHammer();
        Near(new Vector3(0f, 2.2f, 6f), W.Camera.transform.position, 0.1f);
        Press(KeyCode.Mouse0);
        Assert.True(W.Camera.m_freeFly);
        var piece = Assert.Single(W.Player.m_placedPieces);
        // The camera flies to z 6 and the wall at z 16 is one deep, so the piece lands on its near
        // face at 15.5, 9.5 m out.
        Assert.Equal(15.5f, piece.transform.position.z, 1);
    }

    [Fact]
    public void BuildingSwitchedOffPutsTheToolAwayAndRefusesIt()
    {
        Setting("Photo Mode", "Allow Building", false);
        FlyOutWithHammer();
        Assert.Null(W.Player.GetRightItem());
        Press(KeyCode.Alpha1);
        Assert.Null(W.Player.GetRightItem());
        Press(KeyCode.Mouse0);
        Assert.Empty(W.Player.m_placedPieces);
        Assert.Equal("Center: Building is off in photo mode", W.Messages.m_shown.Last());

        Press(KeyCode.J);
        Press(KeyCode.Alpha1);
        Assert.Same(W.Hammer, W.Player.GetRightItem());
    }
}
