/*
 * Checks the game end to end through the host. Each test declares song files with Play.Song inside
 * a using block, then builds a Host with Play.Run and a list of typed actions. It then asserts on
 * the returned views, the game's static fields and the scene's objects. Time moves only through
 * Host actions or direct Engine.Frame calls, at 0.02 s a frame, so each duration in an action or
 * loop is a frame count. Play.Cubes gives the live cubes, and Play.Cube places a copy of a cube
 * prefab at a given z.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class JobTests
{
    private static bool Shown(string name) => GameObject.Find(name) != null;

    /// <summary>
    /// Reads the detector's private energyHistory array by reflection, since its length is visible
    /// nowhere else.
    /// </summary>
    private static float EnergyHistoryLength(Scene scene) => ((float[])typeof(MyAudioProcessor)
        .GetField("energyHistory", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
        .GetValue(scene.game.soundManagerScript.GetComponent<MyAudioProcessor>())).Length;

    [Fact]
    public void SongListIsSortedAndTheFirstLoaded()
    {
        using var play = new Play();
        play.Song("b.wav", 1);
        play.Song("a.wav", 2);
        // A file that is not audio must be left out of the list. The options come out sorted, and
        // the first, a.wav, is loaded, hence a 2 s clip.
        System.IO.File.WriteAllText("Songs/notes.txt", "");
        var scene = play.Run().scene;
        Assert.Equal(new[] { "a", "b" }, scene.songDropdown.options.Select(o => o.text.TrimStart('/')));
        Assert.Equal(2, scene.sources[0].clip.length, 2);
    }

    [Fact]
    public void EmptySongsFolderSelectsNothing()
    {
        using var play = new Play();
        var scene = play.Run().scene;
        Assert.Empty(scene.songDropdown.options);
        // With no songs, nothing is selected and the song source has no clip.
        Assert.Null(GameScript.selectedSongFullPath);
        Assert.Null(scene.sources[0].clip);
    }

    [Fact]
    public void ChosenSongLoadsIntoBothSourcesAndResetsTheDetector()
    {
        using var play = new Play();
        play.Song("a.wav", 2);
        play.Song("b.wav", 1, 22050);
        var host = play.Run("song 1");
        var sources = host.scene.sources;
        Assert.EndsWith("b.wav", GameScript.selectedSongFullPath);
        // The song and the beat-detection copy get separate clip objects, both of b.wav at 22050
        // Hz and 1 s long.
        Assert.NotSame(sources[0].clip, sources[2].clip);
        Assert.All(new[] { sources[0].clip, sources[2].clip }, c => { Assert.Equal(22050, c.frequency); Assert.Equal(1, c.length, 2); });
        // One history entry per 1024 samples of a second: 22050 / 1024 is 21 in integer division.
        Assert.Equal(22050 / 1024, EnergyHistoryLength(host.scene));
    }

    [Fact]
    public void BpmModeShowsSettingsAndTakesTheDelayBeatDetectionDropsIt()
    {
        using var play = new Play();
        var host = play.Run();
        // Set straight on the slider without calling any handler. Turning BPM mode on must pick it
        // up, rounded to 0.46, and turning it off must zero the delay.
        host.scene.delaySlider.value = 0.456f;
        host.Act("bpmmode on");
        Assert.True(Shown("BPMSlider") && Shown("FirstBeatDelaySlider"));
        Assert.Equal(0.46f, SpawnScript.firstBeatSpawnDelay);
        host.Act("bpmmode off");
        Assert.False(Shown("BPMSlider") || Shown("FirstBeatDelaySlider"));
        Assert.Equal(0, SpawnScript.firstBeatSpawnDelay);
    }

    [Fact]
    public void BpmAndDelaySetLabelsIntervalAndRoundedDelay()
    {
        using var play = new Play();
        var host = play.Run("bpmmode on", "bpm 150");
        var view = host.Act("delay 0.456");
        Assert.Contains("150 BPM, 0.46s", view);
        // 150 beats a minute is 60 / 150 = 0.4 s between spawns.
        Assert.Equal(0.4, SpawnScript.spawnTime, 5);
        Assert.Equal(0.46f, SpawnScript.firstBeatSpawnDelay);
    }

    [Fact]
    public void SpeedIsTruncatedAndNegatedRangeStepsFallBackToNarrowest()
    {
        using var play = new Play();
        var host = play.Run("speed 4.7");
        // 4.7 becomes -4, truncated then negated; range 3 gives 1.25 and range 5 gives 0.75.
        Assert.Equal(-4, GameScript.cubeSpeed);
        host.Act("range 3");
        Assert.Equal(1.25f, SpawnScript.spawnRange);
        host.Act("range 5");
        Assert.Equal(0.75f, SpawnScript.spawnRange);
    }

    [Fact]
    public void StartShowsTheGameRumblesAndStartsBeatCopyThenSong()
    {
        using var play = new Play();
        play.Song("a.wav", 10);
        var host = play.Run();
        var view = host.Act("start");
        Assert.True(Shown("In Game Menu") && Shown("Front Object") && !Shown("Main Menu"));
        // Starting turns the rays off and rumbles each controller at 0.7 for 2 s.
        Assert.Contains("rays off | rumble: left 0.7 for 2s right 0.7 for 2s", view);
        // Nothing plays for the first 1.9 s, the beat-detection copy is going by 2.1 s, and the
        // song joins it by 3.5 s.
        Assert.Contains("playing:  |", host.Act("wait 1.9"));
        Assert.Contains("playing: beat detection |", host.Act("wait 0.2"));
        Assert.Contains("playing: song, beat detection", host.Act("wait 1.4"));
    }

    [Fact]
    public void BpmModeSpawnsAfterTheDelaysOnEachBeatWithinTheRange()
    {
        using var play = new Play();
        play.Song("a.wav", 10);
        var host = play.Run("bpmmode on", "delay 0.5", "start", "wait 2.4");
        // With a 0.5 s delay, no cube exists by 2.4 s, one exists by 2.6 s and three by 3.6 s.
        Assert.Empty(Play.Cubes);
        host.Act("wait 0.2");
        Assert.Single(Play.Cubes);
        host.Act("wait 1");
        Assert.Equal(3, Play.Cubes.Length);
        Assert.All(Play.Cubes, c =>
        {
            // Cubes spawn 0.25 to 0.75 either side of centre in x and 0.75 to 1.75 up in y.
            Assert.InRange(System.Math.Abs(c.transform.position.x), 0.25f, 0.75f);
            Assert.InRange(c.transform.position.y, 0.75f, 1.75f);
        });
    }

    [Fact]
    public void BeatDetectionSpawnsOnEachClickAndNotInSilence()
    {
        using var play = new Play();
        play.Song("a.wav", 3, 44100, 0, 0.5f, 1, 1.5f);
        var host = play.Run("start");
        var spawned = new HashSet<GameObject>();
        // 300 frames are 6 s, longer than the 3 s song. The set counts each cube once, however
        // many frames it lives.
        for (int frame = 0; frame < 300; frame++)
        {
            Engine.Frame();
            spawned.UnionWith(Play.Cubes);
        }
        Assert.Equal(4, spawned.Count);
    }

    [Fact]
    public void CubeFliesAtTheSpeedAndOneThatPassesCostsAndBursts()
    {
        using var play = new Play();
        play.Song("a.wav", 10);
        var host = play.Run("speed 5", "start");
        var cube = Play.Cube(host.scene.spawner.redCube, 4.35f);
        // One frame at speed 5 moves the cube 5 × 0.02 = 0.1 toward lower z.
        Assert.Equal(4.25f, cube.transform.position.z, 3);
        // By 1.1 s the unpunched cube has passed: it is gone, one particle burst is left and the
        // score has dropped by 25.
        Assert.Contains("cubes: 0 red, 0 blue | particles: 1", host.Act("wait 1.1"));
        Assert.Equal(-25, GameScript.score);
    }

    [Fact]
    public void PunchWithTheRightHandAtTheHitZoneScoresRumblesAndSwingsBags()
    {
        using var play = new Play();
        play.Song("a.wav", 10);
        var host = play.Run("start", "wait 0.1");
        Play.Cube(host.scene.spawner.redCube, 0.6f);
        var view = host.Act("punch left");
        // The hit scores 10, bursts the cube and rumbles only the left controller at full strength
        // for 0.1 s. It also pushes the bags 0.25 in opposite directions along x.
        Assert.Equal(10, GameScript.score);
        Assert.Contains("cubes: 0 red, 0 blue | particles: 1 | playing:  | rays off | rumble: left 1 for 0.1s", view);
        Assert.Equal(-0.25f, host.scene.leftBag.velocity.x);
        Assert.Equal(0.25f, host.scene.rightBag.velocity.x);
    }

    [Fact]
    public void PunchWithTheWrongHandBeforeTheHitZoneCostsAndLeavesBagsStill()
    {
        using var play = new Play();
        play.Song("a.wav", 10);
        var host = play.Run("start");
        Play.Cube(host.scene.spawner.redCube, 3);
        var view = host.Act("punch right");
        Assert.Equal(-25, GameScript.score);
        // A miss costs 25, plays the dud and still rumbles the punching hand, but moves no bag.
        Assert.Contains("particles: 1 | playing: dud | rays off | rumble: right 1 for 0.1s", view);
        Assert.Equal(0, host.scene.leftBag.velocity.x);
        Assert.Equal(0, host.scene.rightBag.velocity.x);
    }

    [Fact]
    public void ScoreIsShownWhilePlaying()
    {
        using var play = new Play();
        play.Song("a.wav", 10);
        var host = play.Run("start");
        GameScript.score = 35;
        // One frame is enough for the in-game label to show the new score.
        Assert.StartsWith("In Game Menu | Score: 35 |", host.Act("wait 0.02"));
    }

    [Fact]
    public void PrimaryButtonPausesTimeAudioAndShowsThePauseMenu()
    {
        using var play = new Play();
        play.Song("a.wav", 10);
        var host = play.Run("start");
        Play.Cube(host.scene.spawner.blueCube, 3);
        host.Act("punch left");
        var view = host.Act("press right");
        // Pausing shows the pause menu over the in-game one and turns the rays back on. The right
        // rumble comes from the press, since the punch's rumble was reported and cleared by the
        // previous view.
        Assert.Equal("In Game Menu, Pause Menu | Score: -25 | cubes: 0 red, 0 blue | particles: 0 | playing:  | rays on | rumble: right 1 for 0.1s", view);
        Assert.Equal(0, Time.timeScale);
        Assert.True(AudioListener.pause);
        Assert.False(Shown("Front Object"));
    }

    [Fact]
    public void ControllerConnectingAfterTheStartCanPause()
    {
        using var play = new Play();
        play.Song("a.wav", 10);
        // Builds the scene without a Host and disconnects both devices before the first frame and
        // the start, reconnecting them later. The right device's button must still pause.
        var scene = new Scene();
        var devices = UnityEngine.XR.InputDevices.connected.ToList();
        UnityEngine.XR.InputDevices.connected.Clear();
        Engine.Frame();
        scene.game.StartGame();
        Engine.Frame();
        UnityEngine.XR.InputDevices.connected.AddRange(devices);
        Engine.Frame();
        scene.rightDevice.primaryButton = true;
        Engine.Frame();
        Assert.True(Shown("Pause Menu"));
    }

    [Fact]
    public void PausedCubesSpawningAndSongStayPut()
    {
        using var play = new Play();
        play.Song("a.wav", 10);
        var host = play.Run("bpmmode on", "start", "wait 3.6", "press left");
        var before = Play.Cubes.Select(c => c.transform.position.z).ToList();
        var songTime = host.scene.sources[0].time;
        var timer = SpawnScript.timer;
        host.Act("wait 2");
        // Two seconds of pause leave cube positions, song time and the spawn timer unchanged.
        Assert.Equal(before, Play.Cubes.Select(c => c.transform.position.z));
        Assert.Equal(songTime, host.scene.sources[0].time);
        Assert.Equal(timer, SpawnScript.timer);
    }

    [Fact]
    public void ResumeUnfreezesAndHidesThePauseMenu()
    {
        using var play = new Play();
        play.Song("a.wav", 10);
        var host = play.Run("start");
        var cube = Play.Cube(host.scene.spawner.redCube, 4);
        host.Act("press left");
        var view = host.Act("resume");
        Assert.StartsWith("In Game Menu | Score: 0 | cubes: 1 red, 0 blue | particles: 0 | playing:  | rays off", view);
        Assert.Equal(1, Time.timeScale);
        Assert.False(AudioListener.pause);
        Assert.True(Shown("Front Object"));
        // Time runs again, so the cube placed at z 4 has moved below 3.9, and another press pauses
        // again.
        Assert.True(cube.transform.position.z < 3.9f);
        Assert.Contains("Pause Menu", host.Act("press left"));
    }

    [Fact]
    public void RestartFromPauseClearsCubesScoreAndStartsOver()
    {
        using var play = new Play();
        play.Song("a.wav", 10);
        var host = play.Run("bpmmode on", "start", "wait 4", "punch right", "press left");
        // Restarting clears cubes and score at once and shows nothing playing yet.
        Assert.Equal("In Game Menu | Score: 0 | cubes: 0 red, 0 blue | particles: 0 | playing:  | rays off | rumble:", host.Act("restart"));
        // The start-over repeats the opening: no cube by 1.9 s, and by 3.5 s the song is playing
        // again from near 0, with four cubes out.
        host.Act("wait 1.9");
        Assert.Empty(Play.Cubes);
        Assert.Contains("playing: song", host.Act("wait 1.6"));
        Assert.Equal(4, Play.Cubes.Length);
        Assert.InRange(host.scene.sources[0].time, 0, 0.1f);
    }

    [Fact]
    public void RestartFromTheEndMenuTurnsPlayBackOn()
    {
        using var play = new Play();
        play.Song("a.wav", 2);
        var host = play.Run("start", "wait 12");
        Assert.True(Shown("End Menu"));
        host.Act("restart");
        Assert.True(GameScript.gameBeingPlayed);
        Assert.True(Shown("In Game Menu") && !Shown("End Menu"));
    }

    [Fact]
    public void QuitFromPauseGoesToTheMainMenu()
    {
        using var play = new Play();
        play.Song("a.wav", 10);
        var host = play.Run("bpmmode on", "start", "wait 4", "press left");
        Assert.StartsWith("Main Menu | 120 BPM, 0s | cubes: 0 red, 0 blue | particles: 0 | playing:  | rays on", host.Act("quit"));
        Assert.Equal(0, GameScript.score);
        Assert.Equal(1, Time.timeScale);
        Assert.False(AudioListener.pause || GameScript.gameBeingPlayed);
    }

    [Fact]
    public void SpawningStopsNearTheSongsEndThenTheEndMenuShowsTheFinalScore()
    {
        using var play = new Play();
        play.Song("a.wav", 4);
        var host = play.Run("bpmmode on", "start");
        var spawned = new HashSet<GameObject>();
        int? spawnedWhenStopped = null;
        for (int frame = 0; frame < 600 && GameScript.gameBeingPlayed; frame++)
        {
            Engine.Frame();
            spawned.UnionWith(Play.Cubes);
            // Remembers how many cubes had spawned at the first frame where ok2spawn was false.
            // None may spawn after it, and each unpunched cube costs 25 in the final score.
            spawnedWhenStopped = spawnedWhenStopped ?? (SpawnScript.ok2spawn ? (int?)null : spawned.Count);
        }
        Assert.Equal(spawnedWhenStopped, spawned.Count);
        Assert.True(spawned.Count > 3);
        Assert.StartsWith($"End Menu | Final Score: {-25 * spawned.Count} |", host.View());
    }

    [Fact]
    public void BackFromTheEndMenuResetsTheScoreAndTheSong()
    {
        using var play = new Play();
        play.Song("a.wav", 6);
        var host = play.Run("start", "wait 14");
        // A score set on the end menu must be cleared by back, and a fresh start plays the song
        // again.
        GameScript.score = 40;
        Assert.StartsWith("Main Menu |", host.Act("back"));
        Assert.Equal(0, GameScript.score);
        host.Act("start");
        Assert.Contains("In Game Menu | Score: 0 | cubes: 0 red, 0 blue | particles: 0 | playing: song", host.Act("wait 8"));
    }

    [Fact]
    public void ExitQuitsTheGame()
    {
        using var play = new Play();
        var host = play.Run("exit");
        Assert.True(host.exited);
    }

    [Fact]
    public void DropdownCanvasDrawsOverOtherUi()
    {
        using var play = new Play();
        var scene = play.Run().scene;
        Assert.Equal(3, scene.songDropdown.GetComponent<Canvas>().sortingOrder);
        var noCanvas = new GameObject("No Canvas").AddComponent<DropDownRayCast>();
        // DropDownRayCast must not add a Canvas to an object that lacks one.
        Assert.Null(noCanvas.GetComponent<Canvas>());
    }
}
