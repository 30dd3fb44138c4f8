/*
 * Checks first person: the head and head gear cast only shadows, near clip and foliage fade change
 * while it lasts, look-down and seated turn limits apply, the body turns with the view at set
 * points, arrows aim from the crosshair and the ship controls sit at a fixed spot.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class FirstPersonTests : WorldTest
{
    private ShadowCastingMode Mode(string name) =>
        Resources.FindObjectsOfTypeAll<Renderer>().First(r => r.gameObject.name == name).shadowCastingMode;

    [Fact]
    public void HeadIsHiddenInFirstPersonAndRestoredAfter()
    {
        W.Frame();
        Press(KeyCode.C);
        Assert.Equal(ShadowCastingMode.ShadowsOnly, Mode("Face"));
        Assert.Equal(ShadowCastingMode.ShadowsOnly, Mode("Helmet"));
        Assert.Equal(ShadowCastingMode.On, Mode("Body"));
        Assert.True(W.Player.m_visible);

        Press(KeyCode.C);
        Assert.Equal(ShadowCastingMode.On, Mode("Face"));
        Assert.Equal(ShadowCastingMode.On, Mode("Helmet"));
    }

    [Fact]
    public void NewHeadGearIsHiddenOnceTheGameUpdatesTheGear()
    {
        W.Frame();
        Press(KeyCode.C);
        var hood = new GameObject("Hood");
        hood.transform.SetParent(W.Player.m_head, false);
        var renderer = hood.AddComponent<Renderer>();
        W.Frame();
        Assert.Equal(ShadowCastingMode.On, renderer.shadowCastingMode);

        W.Player.m_visEquipment.UpdateLodgroup();
        W.Frame();
        // Gear added under the head stays visible until UpdateLodgroup runs, and the next frame
        // hides it.
        Assert.Equal(ShadowCastingMode.ShadowsOnly, renderer.shadowCastingMode);
    }

    [Fact]
    public void NearClipIsCloseOnlyInFirstPerson()
    {
        W.Frame();
        Press(KeyCode.C);
        Assert.Equal(0.05f, W.Camera.m_camera.nearClipPlane);
        Press(KeyCode.C);
        // Leaving first person puts the near clip back to 0.4.
        Assert.Equal(0.4f, W.Camera.m_camera.nearClipPlane, 3);
    }

    [Fact]
    public void FoliageFadeIsOffInFirstPersonAndRestoredAfter()
    {
        var material = new Material();
        int camCull = Shader.PropertyToID("_CamCull");
        material.SetFloat(camCull, 1f);
        W.Frame();
        Press(KeyCode.C);
        Run(200);
        Assert.Equal(0f, material.GetFloat(camCull));
        Press(KeyCode.C);
        Assert.Equal(1f, material.GetFloat(camCull));
        UnityEngine.Object.Destroy(material);
    }

    [Fact]
    public void LookingDownStopsAtTheLimitAndTighterWhileSeated()
    {
        W.Frame();
        Run(1, mouse: new Vector2(0f, -80f));
        Assert.Equal(80f, W.Player.m_lookPitch, 3);

        Press(KeyCode.C);
        Run(1, mouse: new Vector2(0f, -5f));
        // Third person stops at 80 degrees down, first person at 65 even with 5 more, and seated
        // at 60.
        Assert.Equal(65f, W.Player.m_lookPitch, 3);
        Near(W.Player.m_eye.forward, W.Player.m_lookDir);

        W.Player.m_attached = true;
        Run(1, mouse: new Vector2(0f, -5f));
        Assert.Equal(60f, W.Player.m_lookPitch, 3);
    }

    [Fact]
    public void SeatedViewTurnsNoFurtherThanTheSeatedAngle()
    {
        W.Player.m_attached = true;
        W.Frame();
        Press(KeyCode.C);
        Run(1, mouse: new Vector2(170f, 0f));
        Assert.Equal(135f, W.Player.m_lookYaw.eulerAngles.y, 2);
    }

    [Fact]
    public void BodyTurnsWithTheViewPastTheTurnAngleOrWhenMoving()
    {
        W.Frame();
        Press(KeyCode.C);
        Run(1, mouse: new Vector2(30f, 0f));
        Assert.Equal(0f, W.Player.transform.eulerAngles.y, 2);
        Run(1, mouse: new Vector2(40f, 0f));
        Assert.Equal(70f, W.Player.transform.eulerAngles.y, 2);
        Run(1, mouse: new Vector2(-20f, 0f));
        Run(1, new[] { KeyCode.W });
        // 30 degrees of view leaves the body still and 70 turns it to match. Turning back 20
        // leaves it at 70 until moving forward brings it to the view's 50.
        Assert.Equal(50f, W.Player.transform.eulerAngles.y, 2);
    }

    [Fact]
    public void ArrowFliesToWhatTheCrosshairHits()
    {
        Box(new Vector3(0f, 1.9f, 10f), new Vector3(4f, 4f, 1f));
        W.Frame();
        Press(KeyCode.Alpha2);
        Run(1, new[] { KeyCode.Mouse0 });
        W.Frame();
        Near(Vector3.forward, W.Arrows[0]);

        Press(KeyCode.C);
        Run(1, new[] { KeyCode.Mouse0 });
        var camera = W.Camera.transform.position;
        W.Frame();
        var bow = new Vector3(-0.3f, 1.4f, 0.4f);
        // The box front is at z 9.5. In third person the arrow flies straight ahead; in first
        // person it goes from the bow at (-0.3, 1.4, 0.4) to the point on that face in line with
        // the camera.
        Near((new Vector3(camera.x, camera.y, 9.5f) - bow).normalized, W.Arrows[1], 0.001f);
    }

    [Fact]
    public void ShipControlsSitAtTheFixedSpotInFirstPerson()
    {
        W.Player.m_standingOnShip = W.Ship;
        W.Player.m_attached = true;
        W.Frame();
        Assert.NotEqual(new Vector3(960f, 270f, 0f), W.Hud.m_shipControlsRoot.transform.position);
        Press(KeyCode.C);
        Press(KeyCode.C);
        // Two cycle presses reach first person here, because the first goes to ship view while the
        // player stands on a ship.
        Near(new Vector3(960f, 270f, 0f), W.Hud.m_shipControlsRoot.transform.position);
    }
}
