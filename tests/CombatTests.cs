/*
 * Checks melee aim. A swing while looking up 80 degrees is aimed up only to a 45-degree limit, or
 * level when the feature is off, and the spine leans back during the attack and then straightens.
 */
using UnityEngine;
using Xunit;

public class CombatTests : WorldTest
{
    private void SwingLookingUp()
    {
        W.Frame();
        Press(KeyCode.Alpha3);
        Run(1, mouse: new Vector2(0f, 80f));
        Press(KeyCode.Mouse0);
    }

    [Fact]
    public void MeleeAttackFollowsTheViewUpToTheLimit()
    {
        SwingLookingUp();
        // sin 45° is about 0.707, the upward part of a unit swing at the limit.
        Assert.Equal(System.Math.Sin(System.Math.PI / 4), W.LastSwing.y, 3);
        Assert.True(W.LastSwing.z > 0f);
    }

    [Fact]
    public void MeleeAimSwitchedOffSwingsLevel()
    {
        Setting("Features", "Melee aim with view", false);
        SwingLookingUp();
        Near(Vector3.forward, W.LastSwing);
    }

    [Fact]
    public void UpperBodyLeansBackWhileAttackingUpAndReturnsAfter()
    {
        SwingLookingUp();
        Run(10);
        Assert.True(W.Spine.forward.y > 0.1f, $"spine forward {W.Spine.forward}");
        Run(60);
        Near(Vector3.forward, W.Spine.forward, 0.02f);
    }
}
