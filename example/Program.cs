// Starts the plug-in through the game's part. Each argument is one frame, or the name of a script
// file with one frame per line. A frame lists keys pressed this frame (J), keys held (~W),
// mouse=x,y, scroll=v, a repeat count (*30), and game events: hit=10, say=text, ship (step on or
// off the ship's helm), debug (the game's debug mode on). Lines starting with # are skipped; lines
// "[Section] Key = Value" are written to the config file before the plug-in loads. Prints what the
// user would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

// Each argument that names an existing file adds all of that file's lines, and any other argument
// is one line by itself. Lines whose first non-space character is # are dropped here, before
// either settings or frames are read, so a commented-out "[Section]" line never reaches the
// config.
var lines = args.SelectMany(a => File.Exists(a) ? File.ReadAllLines(a) : new[] { a })
    .Where(l => !l.TrimStart().StartsWith("#")).ToList();
// Without BETTERCAMERA_CONFIG, each run gets a new temporary folder named with a fresh GUID, so
// settings from an earlier run are not read back.
var folder = Environment.GetEnvironmentVariable("BETTERCAMERA_CONFIG")
             ?? Path.Combine(Path.GetTempPath(), "bettercamera-example-" + Guid.NewGuid().ToString("N"));
Directory.CreateDirectory(folder);
// Settings must be on disk before World is built, because its constructor loads the plug-in. Only
// lines with "[" in the very first column count. For example, "[Camera] Field Of View = 90" is
// written as a "[Camera]" line and then a "Field Of View = 90" line. Because the file is appended
// to, every settings line writes its own section header.
foreach (var setting in lines.Where(l => l.StartsWith("[")))
    File.AppendAllText(Path.Combine(folder, BetterCamera.BetterCameraPlugin.PluginGUID + ".cfg"),
        setting.Substring(0, setting.IndexOf(']') + 1) + "\n" + setting.Substring(setting.IndexOf(']') + 1).Trim() + "\n");
// After this, every remaining line describes one frame, or a run of frames.
lines.RemoveAll(l => l.StartsWith("["));
BepInEx.Logging.ManualLogSource.Written += line => System.Console.WriteLine(line);
var world = new World(folder);
System.Console.WriteLine($"config: {world.Plugin.Config.ConfigFilePath}");
// frame counts every frame run, including repeats. shown and arrows remember how many messages and
// arrows were already printed, so each line prints only the new ones.
int frame = 0, shown = 0, arrows = 0;
string lastHints = "";
foreach (var line in lines)
{
    var pressed = new List<KeyCode>();
    var held = new List<KeyCode>();
    var mouse = Vector2.zero;
    float scroll = 0f;
    int repeat = 1;
    // Tokens are split on spaces, so say= carries a single word. value is everything after the
    // first '='.
    foreach (var token in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
    {
        var value = token.Contains('=') ? token.Substring(token.IndexOf('=') + 1) : "";
        // Any token that matches no prefix is parsed as a KeyCode name, ignoring case, so an
        // unknown name throws. hit, say, ship and debug act at once while the line is read, before
        // any of its frames run.
        if (token.StartsWith("*")) repeat = int.Parse(token.Substring(1));
        else if (token.StartsWith("~")) held.Add(Enum.Parse<KeyCode>(token.Substring(1), true));
        else if (token.StartsWith("mouse="))
        {
            var xy = value.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            mouse = new Vector2(xy[0], xy[1]);
        }
        else if (token.StartsWith("scroll=")) scroll = float.Parse(value, CultureInfo.InvariantCulture);
        else if (token.StartsWith("hit=")) world.Player.ApplyDamage(new HitData { m_damage = float.Parse(value, CultureInfo.InvariantCulture) }, true, true);
        else if (token.StartsWith("say=")) world.Chat.Say(world.Player, value);
        else if (token == "debug") Player.m_debugMode = true;
        else if (token == "ship")
        {
            // ship toggles the state: off a ship it puts the player on the World's ship and
            // attached to it, and on a ship it clears both.
            bool on = world.Player.GetStandingOnShip() == null;
            world.Player.m_standingOnShip = on ? world.Ship : null;
            world.Player.m_attached = on;
        }
        else pressed.Add(Enum.Parse<KeyCode>(token, true));
    }

    // Only the first repeat sees the pressed keys as pressed. Later repeats add them to the held
    // keys, so "J *30" presses J once and then holds it for 29 more frames. Mouse and scroll
    // values repeat on every frame.
    for (int i = 0; i < repeat; i++)
    {
        world.Frame(i == 0 ? pressed : null, held.Concat(i == 0 ? Array.Empty<KeyCode>() : pressed), mouse, scroll);
        frame++;
    }

    // The state is printed once per input line, after all of its repeats.
    var cam = world.Camera.transform;
    var state = new List<string>
    {
        $"frame {frame}: camera {cam.position} rot {cam.eulerAngles} fov {world.Camera.m_camera.fieldOfView:F1} distance {world.Camera.m_distance:F1}",
    };
    // First person is a zoom distance of zero or less outside free fly.
    if (world.Camera.m_distance <= 0f && !world.Camera.m_freeFly) state.Add("first person");
    if (world.Camera.m_freeFly) state.Add("photo mode");
    if (world.Hud.m_userHidden) state.Add("UI hidden");
    var renderers = new List<Renderer>();
    world.Player.m_visual.GetComponentsInChildren(true, renderers);
    // A renderer counts as drawn when it is enabled and does not cast shadows only. The character
    // counts as hidden when the player is invisible or nothing is drawn.
    int drawn = renderers.Count(r => r.enabled && r.shadowCastingMode != UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly);
    if (!world.Player.m_visible || drawn == 0) state.Add("character hidden");
    else if (drawn < renderers.Count) state.Add($"character parts drawn {drawn} of {renderers.Count}");
    if (world.Player.InAttack()) state.Add($"swing {world.LastSwing}");
    // DeltaAngle turns the 0 to 360 euler value into -180 to 180, so 350 becomes -10. The pitch is
    // shown only at 0.05 degrees or more.
    float lean = Mathf.DeltaAngle(0f, world.Spine.localRotation.eulerAngles.x);
    if (Mathf.Abs(lean) >= 0.05f) state.Add($"spine pitch {lean:F1}");
    float body = world.Player.transform.eulerAngles.y;
    // The body's facing is shown only when its yaw is at least half a degree away from the look
    // yaw.
    if (Mathf.Abs(Mathf.DeltaAngle(body, world.Player.m_lookYaw.eulerAngles.y)) >= 0.5f) state.Add($"body facing {body:F0}");
    state.AddRange(world.Arrows.Skip(arrows).Select(arrow => $"arrow {arrow}"));
    arrows = world.Arrows.Count;
    if (world.Player.m_debugFly) state.Add("debug fly");
    if (world.Hud.m_shipHudRoot.activeSelf) state.Add($"sail indicator at {world.Hud.m_shipControlsRoot.transform.position}");
    if (world.Player.m_placedPieces.Count > 0) state.Add($"pieces placed {world.Player.m_placedPieces.Count}");
    if (InventoryGui.IsVisible()) state.Add("inventory open");
    if (world.Camera.m_screenShots > 0) state.Add($"screenshots {world.Camera.m_screenShots}");
    foreach (var text in world.Chat.m_worldTexts.Where(t => t.m_gui.activeSelf))
        state.Add($"chat \"{text.m_text}\" at {text.m_gui.transform.position}");
    System.Console.WriteLine(string.Join(" | ", state));
    foreach (var message in world.Messages.m_shown.Skip(shown)) System.Console.WriteLine("  message " + message);
    shown = world.Messages.m_shown.Count;
    // The photo hints are found by child name. Only active text children are read, and the line is
    // printed only when the joined text changes, with "none" when it is empty.
    var hintRoot = world.KeyHints.transform.Find("BetterCamera_PhotoHints");
    var hintTexts = new List<TMPro.TextMeshProUGUI>();
    if (hintRoot != null && hintRoot.gameObject.activeSelf) hintRoot.gameObject.GetComponentsInChildren(false, hintTexts);
    var hints = string.Join(" ", hintTexts.Select(t => t.text).Where(t => t != ""));
    if (hints != lastHints) System.Console.WriteLine("  key hints: " + (hints == "" ? "none" : hints));
    lastHints = hints;
}

world.Unload();
System.Console.WriteLine("unloaded");
