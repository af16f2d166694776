// The host's part (Unity's scene editor would hold this): the objects the scripts look up by name, tag,
// field or parent chain, wired as design.md lists them, with a blank placeholder for missing sound.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using UnityEngine.XR.Interaction.Toolkit;

public class Scene
{
    public readonly GameScript game;
    public readonly AudioSource[] sources;
    public readonly SpawnScript spawner;
    public readonly TMP_Dropdown songDropdown;
    public readonly Slider bpmSlider, delaySlider;
    public readonly Collider leftFist, rightFist;
    public readonly InputDevice leftDevice = new InputDevice { role = InputDeviceRole.LeftHanded };
    public readonly InputDevice rightDevice = new InputDevice { role = InputDeviceRole.RightHanded };
    public readonly Rigidbody leftBag, rightBag;

    /// <summary>Empties the engine's scene and builds this one; its first frame is the caller's.</summary>
    public Scene()
    {
        // Clears the engine first: every GameObject constructor adds itself to the engine's scene,
        // so an earlier scene's objects would otherwise still be found by name and tag.
        Engine.Reset();
        game = new GameObject("GameController").AddComponent<GameScript>();

        var soundManager = new GameObject("Sound Manager");
        // The order is read by index: 0 is the song, 1 the dud, and 2 the copy the beat detector
        // listens to.
        sources = new[] { soundManager.AddComponent<AudioSource>(), soundManager.AddComponent<AudioSource>(), soundManager.AddComponent<AudioSource>() };
        // 4410 samples at 44100 Hz make a silent clip of 0.1 s, so the dud plays for five frames.
        sources[1].clip = AudioClip.Create("Dud", 4410, 1, 44100, false);
        game.soundManagerScript = soundManager.AddComponent<SoundManagerScript>();
        var processor = soundManager.AddComponent<MyAudioProcessor>();
        processor.audioSource = sources[2];

        var spawnerObject = new GameObject("Spawner");
        spawner = processor.spawner = spawnerObject.AddComponent<SpawnScript>();
        spawner.spawnPosition = Make("Spawn Point", spawnerObject).transform;
        spawner.spawnPosition.position = new Vector3(0, 0, 4.35f);
        // Prefabs stay out of the scene. Tagging the particle prefab lets its clones, which
        // Instantiate gives the same tag, be counted by tag.
        var particles = Engine.Prefab("Particles");
        particles.tag = "Particles";
        // Each cube prefab gets its own MoveCube pointing at the shared particle prefab, and
        // Instantiate copies that field to every clone.
        spawner.redCube = Cube("Red Cube", particles);
        spawner.blueCube = Cube("Blue Cube", particles);
        spawner.gameScript = game;

        game.leftController = Controller("Left Controller", out leftFist);
        game.rightController = Controller("Right Controller", out rightFist);
        // Reset emptied the connected list, so the two devices are added again for each scene.
        InputDevices.connected.Add(leftDevice);
        InputDevices.connected.Add(rightDevice);

        game.mainMenu = new GameObject("Main Menu");
        // Only the main menu starts active; the others are invisible to Find until shown.
        game.inGameMenu = Make("In Game Menu", null, active: false);
        game.pauseMenu = Make("Pause Menu", null, active: false);
        game.endMenu = Make("End Menu", null, active: false);
        var dropdown = Make("Song Dropdown", game.mainMenu);
        dropdown.AddComponent<Canvas>();
        songDropdown = game.songDropdown = dropdown.AddComponent<TMP_Dropdown>();
        dropdown.AddComponent<DropDownRayCast>();
        // The BPM slider starts at 120 to agree with its label's text.
        bpmSlider = Make("BPMSlider", game.mainMenu, "HideUI").AddComponent<Slider>();
        bpmSlider.value = 120;
        game.BPMTB = Label("BPMTB", bpmSlider.gameObject, "120 BPM");
        delaySlider = Make("FirstBeatDelaySlider", game.mainMenu, "HideUI").AddComponent<Slider>();
        game.FirstBeatDelayTB = Label("FirstBeatDelayTB", delaySlider.gameObject, "0s");
        // Score labels start empty, and the view leaves empty texts out.
        Label("InGameScoreDisplayTB", game.inGameMenu, "");
        Label("FinalScoreDisplayTB", game.endMenu, "");

        // Each bag has a Rigidbody of mass 1, so an impulse on a still bag sets its velocity to
        // the force itself.
        leftBag = Make("Punching BagL", null, "PunchingBagTag").AddComponent<Rigidbody>();
        rightBag = Make("Punching BagR", null, "PunchingBagTag").AddComponent<Rigidbody>();
        Make("Front Object", null, "Front Object");
    }

    private static GameObject Make(string name, GameObject parent, string tag = "Untagged", bool active = true)
    {
        // Tag and active state are set before parenting; a null parent leaves the object at the
        // top level.
        var made = new GameObject(name) { tag = tag, activeSelf = active };
        made.transform.parent = parent?.transform;
        return made;
    }

    private static TMP_Text Label(string name, GameObject parent, string text)
    {
        var label = Make(name, parent).AddComponent<TMP_Text>();
        label.text = text;
        return label;
    }

    private static GameObject Cube(string name, GameObject particles)
    {
        var cube = Engine.Prefab(name);
        cube.tag = "BoxTag";
        cube.AddComponent<MoveCube>().particles = particles;
        return cube;
    }

    /// <summary>A controller with its rays and haptics, and a "Fist" three levels below it.</summary>
    private static GameObject Controller(string name, out Collider fist)
    {
        var controller = new GameObject(name);
        controller.AddComponent<ActionBasedController>();
        controller.AddComponent<XRInteractorLineVisual>();
        // The chain runs Controller, Hand, Glove, Fist. The collider sits on the Fist, and Host
        // hands it to a cube on a punch.
        fist = Make("Fist", Make("Glove", Make("Hand", controller))).AddComponent<Collider>();
        return controller;
    }
}
