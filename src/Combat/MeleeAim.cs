/*
 * Aims the local player's melee attacks where the view looks: from the attack's origin joint to
 * the point under the crosshair, or along the view when nothing is there, with the pitch held
 * within the configured limits.
 */
using BepInEx.Configuration;
using BetterCamera.FirstPerson;
using UnityEngine;

namespace BetterCamera.Combat;

internal static class MeleeAim
{
    private static ConfigEntry<float> _maxUp = null!;
    private static ConfigEntry<float> _maxDown = null!;

    public static void BindConfig(ConfigFile config)
    {
        _maxUp = config.Bind("Melee Aim", "Max Aim Up", 45f,
            new ConfigDescription("How far above level a melee attack can follow the view, in degrees.",
                new AcceptableValueRange<float>(0f, 89f)));
        _maxDown = config.Bind("Melee Aim", "Max Aim Down", 45f,
            new ConfigDescription("How far below level a melee attack can follow the view, in degrees.",
                new AcceptableValueRange<float>(0f, 89f)));
    }

    /// <summary>Degrees above level the view aims, held within the limits.</summary>
    public static float Pitch(Player player, Vector3 from) =>
        ClampedPitch(CrosshairAim.DirectionFrom(player, from, player.m_lookDir));

    private static float ClampedPitch(Vector3 aim)
    {
        float pitch = Mathf.Asin(Mathf.Clamp(aim.normalized.y, -1f, 1f)) * Mathf.Rad2Deg;
        return Mathf.Clamp(pitch, -_maxDown.Value, _maxUp.Value);
    }

    public static Vector3 Direction(Attack attack, Transform originJoint, Vector3 attackDir)
    {
        if (attack.m_character is not Player player)
            return attackDir;

        Vector3 from = originJoint != null ? originJoint.position : player.transform.position;
        Vector3 aim = CrosshairAim.DirectionFrom(player, from, player.m_lookDir);
        Vector3 flat = new Vector3(aim.x, 0f, aim.z);
        if (flat.sqrMagnitude < 0.0001f)
            flat = new Vector3(attackDir.x, 0f, attackDir.z);
        float yaw = Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg;
        return Quaternion.Euler(-ClampedPitch(aim), yaw, 0f) * Vector3.forward;
    }
}
