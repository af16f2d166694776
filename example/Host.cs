// The host's part (Unity's player would do this): runs the scene's frames and turns a player's typed
// actions into the UI events, button presses and punches Unity would deliver, printing what the player sees.
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.XR.Interaction.Toolkit;

public class Host
{
    public const string usage = "usage: song N | bpmmode on|off | bpm X | delay X | speed X | range X | start | resume | restart"
        + " | quit | back | exit | press left|right | punch left|right | wait S (a control only while it is shown)";

    public readonly Scene scene = new Scene();
    public bool exited;

    public Host()
    {
        // Turns true when Application.Quit raises quitting; Main then stops reading lines.
        Application.quitting += () => exited = true;
        // Runs the scene's first frame, in which each behaviour gets Start, before any action is
        // read, since Scene leaves that frame to its caller.
        Engine.Frame();
    }

    public static void Main()
    {
        var host = new Host();
        // Pairs each option with its index, which is the number "song N" takes.
        var songs = host.scene.songDropdown.options.Select((option, i) => i + " " + option.text).ToList();
        Console.WriteLine(songs.Count == 0 ? "No songs in Songs/" : "Songs: " + string.Join(", ", songs));
        // Reads until input ends or the game has quit.
        for (string line; !host.exited && (line = Console.ReadLine()) != null;)
        {
            Console.WriteLine(host.Act(line));
        }
    }

    /// <summary>
    /// Find only sees objects active in the hierarchy, so a menu that is switched off, or sits
    /// under an inactive parent, counts as not shown.
    /// </summary>
    private static bool Shown(params string[] names) => names.Any(name => GameObject.Find(name) != null);

    /// <summary>Carries out one action, as Unity delivers it, and gives the view after it.</summary>
    public string Act(string line)
    {
        var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var verb = words.FirstOrDefault();
        var arg = words.Length == 2 ? words[1] : null;
        // Parses with the invariant culture, so "0.5" reads as a half in any locale. number stays
        // false for a null or non-numeric arg.
        var number = float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var x);
        var side = arg == "left" || arg == "right";
        var game = scene.game;
        var button = new[] { "start", "resume", "restart", "quit", "back", "exit" }.Contains(verb);
        // Button verbs must come alone, and every other verb needs exactly one argument. "start
        // now", a bare "bpm" and an empty line, whose verb and arg are both null, all give the
        // usage.
        if (words.Length > 2 || (arg == null) != button)
        {
            return usage;
        }
        switch (verb)
        {
            // The index is truncated, so "song 1.7" picks option 1. It must fall within the list,
            // so no index passes when no songs are listed.
            case "song" when number && Shown("Main Menu") && x >= 0 && x < scene.songDropdown.options.Count:
                game.SetSelectedSong((int)x);
                break;
            case "bpmmode" when (arg == "on" || arg == "off") && Shown("Main Menu"):
                game.SetGameMode(arg == "on");
                break;
            case "bpm" when number && Shown("BPMSlider"):
                // Sets the slider first, as a drag would, then gives the game's handler the same
                // value, so the two agree.
                scene.bpmSlider.value = x;
                game.SetSongBPM(x);
                break;
            case "delay" when number && Shown("FirstBeatDelaySlider"):
                scene.delaySlider.value = x;
                game.SetFirstBeatDelay(x);
                break;
            case "speed" when number && Shown("Main Menu"):
                game.SetCubeSpeed(x);
                break;
            case "range" when number && Shown("Main Menu"):
                game.SetSpawnRange(x);
                break;
            case "start" when Shown("Main Menu"):
                game.StartGame();
                break;
            case "resume" when Shown("Pause Menu"):
                game.ResumeGame();
                break;
            case "restart" when Shown("Pause Menu", "End Menu"):
                game.RestartGame();
                break;
            case "quit" when Shown("Pause Menu"):
                game.QuitGame();
                break;
            case "back" when Shown("End Menu"):
                game.BacktoMainMenu();
                break;
            // Exit is accepted on any menu and returns at once, with no frame run and no view.
            case "exit":
                game.ExitGame();
                return "Bye";
            case "press" when side:
                var device = arg == "left" ? scene.leftDevice : scene.rightDevice;
                // The button is held for one frame only, so a script polling it sees a single
                // press. The view is returned directly, since falling through would run a second
                // frame.
                device.primaryButton = true;
                Engine.Frame();
                device.primaryButton = false;
                return View();
            case "punch" when side:
                // Picks the cube with the smallest z, the one furthest from the spawn point at z
                // 4.35. With no cube, the punch hits nothing, though a frame still runs.
                var cube = GameObject.FindGameObjectsWithTag("BoxTag").OrderBy(c => c.transform.position.z).FirstOrDefault();
                // Delivers the fist's collider to the cube's behaviours as the trigger callback on
                // contact.
                cube?.SendMessage("OnTriggerEnter", arg == "left" ? scene.leftFist : scene.rightFist);
                break;
            case "wait" when number && x >= 0:
                // Runs x divided by the 0.02 s frame length, rounded, as a count of frames: "wait
                // 1.1" runs 55, and "wait 0" runs none but still gives a view.
                for (var frames = Math.Round(x / Engine.frameLength); frames > 0; frames--)
                {
                    Engine.Frame();
                }
                return View();
            default:
                return usage;
        }
        // Every other accepted action runs one frame, so what its handlers set off shows in the
        // view.
        Engine.Frame();
        return View();
    }

    /// <summary>Menus shown, labels shown, cubes, particles, sources playing, rays, and rumble since the last view.</summary>
    public string View()
    {
        var menus = new[] { "Main Menu", "In Game Menu", "Pause Menu", "End Menu" }.Where(name => Shown(name));
        var labels = Engine.Active().SelectMany(o => o.GetComponents<TMP_Text>()).Select(label => label.text).Where(text => text != "");
        var cubes = GameObject.FindGameObjectsWithTag("BoxTag");
        // Names match the sources by index, in the order Scene adds them: song, dud,
        // beat-detection copy.
        var playing = new[] { "song", "dud", "beat detection" }.Where((name, i) => scene.sources[i].isPlaying);
        var rays = scene.game.leftController.GetComponent<XRInteractorLineVisual>().enabled;
        return string.Join(" | ", string.Join(", ", menus), string.Join(", ", labels),
            $"cubes: {cubes.Count(c => c.name.StartsWith("Red"))} red, {cubes.Count(c => c.name.StartsWith("Blue"))} blue",
            "particles: " + GameObject.FindGameObjectsWithTag("Particles").Length, "playing: " + string.Join(", ", playing),
            "rays " + (rays ? "on" : "off"), "rumble:" + Rumble("left", scene.game.leftController, scene.leftDevice)
            + Rumble("right", scene.game.rightController, scene.rightDevice));
    }

    private static string Rumble(string side, GameObject controller, InputDevice device)
    {
        var rumble = "";
        foreach (var impulse in new[] { controller.GetComponent<ActionBasedController>().lastImpulse, device.lastImpulse }.Where(i => i != null))
        {
            rumble += $" {side} {impulse.Value.amplitude} for {impulse.Value.duration}s";
        }
        // Clears both impulses after reading, so each rumble appears in one view only.
        controller.GetComponent<ActionBasedController>().lastImpulse = device.lastImpulse = null;
        return rumble;
    }
}
