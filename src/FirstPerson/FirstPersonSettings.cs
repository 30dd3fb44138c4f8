/*
 * Binds the first-person options to the BepInEx config file and exposes their current values, with
 * Active telling whether first person is in use. BindConfig must run before any property is read,
 * since every property reads a ConfigEntry that stays null until then. Properties return the live
 * entry values, so changes to the config take effect at the next read, and the two offsets are
 * built as fresh vectors on each call.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace BetterCamera.FirstPerson
{
    internal static class FirstPersonSettings
    {
        private static ConfigEntry<float> _turnAngle;
        private static ConfigEntry<float> _cameraHeight;
        private static ConfigEntry<float> _cameraForward;
        private static ConfigEntry<float> _headBob;
        private static ConfigEntry<float> _bowAimRight;
        private static ConfigEntry<float> _bowAimUp;
        private static ConfigEntry<float> _headNod;
        private static ConfigEntry<float> _maxLookDown;
        private static ConfigEntry<float> _seatedTurnAngle;
        private static ConfigEntry<float> _seatedMaxLookDown;
        private static ConfigEntry<float> _seatedMaxLookDownSideways;

        /// <summary>
        /// A fixed value, not bound to the config like the others.
        /// </summary>
        public const float NearClip = 0.05f;

        /// <summary>
        /// Degrees from 0 to 180, read on every call, so a changed config value applies at the next
        /// use.
        /// </summary>
        public static float TurnAngle => _turnAngle.Value;

        /// <summary>
        /// Height goes in y and forward distance in z, while x stays 0, so the defaults give (0,
        /// 0.3, 0.08).
        /// </summary>
        public static Vector3 CameraOffset => new Vector3(0f, _cameraHeight.Value, _cameraForward.Value);

        public static float HeadBob => _headBob.Value;

        /// <summary>
        /// Right goes in x and up in y, while z stays 0, so the defaults give (0.15, 0.03, 0).
        /// Negative values, which the ranges allow, move the camera left or down.
        /// </summary>
        public static Vector3 BowAimOffset => new Vector3(_bowAimRight.Value, _bowAimUp.Value, 0f);

        public static float HeadNod => _headNod.Value;

        public static float MaxLookDown => _maxLookDown.Value;

        public static float SeatedTurnAngle => _seatedTurnAngle.Value;

        public static float SeatedMaxLookDown => _seatedMaxLookDown.Value;

        public static float SeatedMaxLookDownSideways => _seatedMaxLookDownSideways.Value;

        public static void BindConfig(ConfigFile config)
        {
            // Each Bind takes a section, key, default and description. The AcceptableValueRange in
            // the description is what BepInEx uses to clamp values outside the range.
            _turnAngle = config.Bind(
                "First Person",
                "Body Turn Angle",
                60f,
                new ConfigDescription(
                    "Degrees you can look to the side while standing still before your body turns to follow. " +
                    "While moving, your body always faces where you look.",
                    new AcceptableValueRange<float>(0, 180)));

            _cameraHeight = config.Bind(
                "First Person",
                "Camera Height",
                0.3f,
                new ConfigDescription(
                    "How far above your head's pivot (the top of the neck) the first-person camera sits, in metres. Raise it if your character feels short. The camera follows the head as the animations move it.",
                    new AcceptableValueRange<float>(0f, 0.4f)));

            // The range reaches down to -0.1, which puts the camera behind the head pivot.
            _cameraForward = config.Bind(
                "First Person",
                "Camera Forward",
                0.08f,
                new ConfigDescription(
                    "How far in front of your head's pivot the first-person camera sits, in metres, along where you look (see Head Nod for looking up and down).",
                    new AcceptableValueRange<float>(-0.1f, 0.3f)));

            _headNod = config.Bind(
                "First Person",
                "Head Nod",
                0.25f,
                new ConfigDescription(
                    "How much your head tilts when you look up or down, moving the camera with it. 1 tilts the camera's height and forward offset with the view, which drops the camera to your shoulders when you look down; 0 keeps it at eye height and only turns the view.",
                    new AcceptableValueRange<float>(0f, 1f)));

            _headBob = config.Bind(
                "First Person",
                "Head Bob",
                0f,
                new ConfigDescription(
                    "How much the camera bobs and sways with your head as you walk, run and attack. 0 (the default) keeps the view steady; 1 follows the head fully.",
                    new AcceptableValueRange<float>(0f, 1f)));

            _bowAimRight = config.Bind(
                "First Person",
                "Bow Aim Right",
                0.15f,
                new ConfigDescription(
                    "How far the camera moves right while drawing a bow, in metres, so the bow (held in front of your face) sits beside the crosshair instead of covering it. Arrows still fly to the crosshair.",
                    new AcceptableValueRange<float>(-0.3f, 0.3f)));

            _bowAimUp = config.Bind(
                "First Person",
                "Bow Aim Up",
                0.03f,
                new ConfigDescription(
                    "How far the camera moves up while drawing a bow, in metres.",
                    new AcceptableValueRange<float>(-0.2f, 0.2f)));

            // The allowed range is 30 to 89 degrees, while the seated limit below allows 0 to 89.
            _maxLookDown = config.Bind(
                "First Person",
                "Max Look Down",
                65f,
                new ConfigDescription(
                    "The furthest you can look down in first person, in degrees below level, so the camera doesn't see inside your armour and body (vanilla 89).",
                    new AcceptableValueRange<float>(30, 89)));

            // This is a limit for each side, so the default of 135 allows a 270 degree sweep in
            // total.
            _seatedTurnAngle = config.Bind(
                "First Person",
                "Seated Turn Angle",
                135f,
                new ConfigDescription(
                    "While seated (at the helm, on a chair or riding), how far you can look to either side, in degrees, so you can look over your shoulders without seeing inside your body.",
                    new AcceptableValueRange<float>(30, 180)));

            _seatedMaxLookDown = config.Bind(
                "First Person",
                "Seated Max Look Down",
                60f,
                new ConfigDescription(
                    "While seated and facing forward, the furthest you can look down, in degrees below level.",
                    new AcceptableValueRange<float>(0, 89)));

            // This is the only range that goes below zero. A negative value means the view must
            // stay above level when looking well to the side.
            _seatedMaxLookDownSideways = config.Bind(
                "First Person",
                "Seated Max Look Down Sideways",
                15f,
                new ConfigDescription(
                    "While seated and looking well to the side, the furthest you can look down, in degrees below level. Turning while looking down lifts the view towards this, so the camera doesn't see inside your body.",
                    new AcceptableValueRange<float>(-30, 89)));
        }

        /// <summary>
        /// True only when a game camera exists, free-fly is off, its distance is zero or less, and
        /// a local player exists.
        /// </summary>
        public static bool Active
        {
            get
            {
                GameCamera gameCamera = GameCamera.instance;
                // Unity objects are tested through their implicit bool conversion, so destroyed
                // objects also count as absent.
                return gameCamera && !gameCamera.m_freeFly && gameCamera.m_distance <= 0f && Player.m_localPlayer;
            }
        }
    }
}
