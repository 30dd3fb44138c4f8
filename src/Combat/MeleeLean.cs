/*
 * While the local player attacks, the upper body leans toward where the melee aim points, easing in
 * and back out over a short time so the swing follows the view up or down.
 */
using UnityEngine;

namespace BetterCamera.Combat;

internal static class MeleeLean
{
    /// <summary>Share of the aim's pitch the spine takes.</summary>
    private const float Share = 0.5f;

    /// <summary>Seconds the lean takes to settle.</summary>
    private const float Smoothing = 0.15f;

    private static float _lean;
    private static float _velocity;

    public static void Apply(Player player, float dt)
    {
        Animator? animator = player.m_visual != null ? player.m_visual.GetComponent<Animator>() : null;
        Transform? spine = animator != null ? animator.GetBoneTransform(HumanBodyBones.Spine) : null;
        if (spine == null)
            return;

        float target = player.InAttack() && !player.IsDrawingBow()
            ? MeleeAim.Pitch(player, spine.position) * Share
            : 0f;
        _lean = Mathf.SmoothDamp(_lean, target, ref _velocity, Smoothing, float.PositiveInfinity, dt);
        if (Mathf.Abs(_lean) < 0.01f)
            return;

        // A positive angle about the body's right axis bends forward, so looking up leans back.
        spine.rotation = Quaternion.AngleAxis(-_lean, player.transform.right) * spine.rotation;
    }
}
