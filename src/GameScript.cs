/*
 * Drives the menus and game state. Start lists the audio files in the Songs folder under the
 * working directory, fills the dropdown and loads the first song through SoundManagerScript. UI
 * callbacks then set static tuning values that SpawnScript, MoveCube and SoundManagerScript read
 * each frame. The static gameBeingPlayed flag is the shared switch: StartGame and RestartGame
 * raise it, while EndOfSong (called by SpawnScript) and QuitGame lower it, and the other scripts
 * run or reset their timers from it. Pausing leaves gameBeingPlayed true and freezes play through
 * Time.timeScale and AudioListener.pause, so ResumeGame has to undo both.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.XR;
using UnityEngine.XR.Interaction.Toolkit;

public class GameScript : MonoBehaviour
{
    public GameObject mainMenu;
    public GameObject endMenu;
    public GameObject inGameMenu;
    public GameObject pauseMenu;
    public GameObject leftController;
    public GameObject rightController;

    public TMP_Dropdown songDropdown;
    public TMP_Text BPMTB;
    public TMP_Text FirstBeatDelayTB;

    /// <summary>
    /// Seconds, counted on the spawn and sound timers, before the beat-detection track starts and
    /// before SpawnScript leaves its first phase.
    /// </summary>
    public static float gameStartCubeSpawnDelay = 2;
    public static int score = 0;
    /// <summary>
    /// Z velocity in units per second, read by each cube when it spawns. Other scripts divide 4.35
    /// by it to get a travel time, e.g. -4.35 / -3 = 1.45 s.
    /// </summary>
    public static int cubeSpeed = -3;

    /// <summary>
    /// True when SpawnScript spawns cubes on a fixed BPM timer; false when MyAudioProcessor spawns
    /// them from detected energy peaks.
    /// </summary>
    public static bool bpmMode = false;
    public static bool gameBeingPlayed = false;

    public static string selectedSongFullPath;
    public SoundManagerScript soundManagerScript;


    private bool isPaused;

    /// <summary>
    /// Sorted full paths in the same order as the dropdown options, so a dropdown index maps
    /// straight to a path in SetSelectedSong.
    /// </summary>
    private string[] filePaths;
    private List<string> songList;
    private List<InputDevice> controllers;
    private bool primaryButtonValue;
    /// <summary>
    /// Both arrays are cached in Start because FindGameObjectsWithTag only returns active objects;
    /// once these objects are hidden they could not be found again.
    /// </summary>
    private GameObject[] hideUIObjects;
    private GameObject[] frontObjects;

    void Start()
    {
        //add the songs to the list
        string folderPath = System.IO.Directory.GetCurrentDirectory() + "\\Songs\\";
        string[] mp3Files = System.IO.Directory.GetFiles(folderPath, "*.mp3");
        string[] wavFiles = System.IO.Directory.GetFiles(folderPath, "*.wav");
        string[] oggFiles = System.IO.Directory.GetFiles(folderPath, "*.ogg");
        string[] aiffFiles = System.IO.Directory.GetFiles(folderPath, "*.aiff");

        List<string> unsortedFilePathsList = new List<string>();
        unsortedFilePathsList.AddRange(mp3Files);
        unsortedFilePathsList.AddRange(wavFiles);
        unsortedFilePathsList.AddRange(oggFiles);
        unsortedFilePathsList.AddRange(aiffFiles);

        //sort the list
        unsortedFilePathsList.Sort();

        // Sorting the merged list orders songs by full path, so formats are interleaved
        // alphabetically rather than grouped by extension.
        filePaths = unsortedFilePathsList.ToArray();

        //populate the dropdown with the fileNames
        List<string> songList = new List<string>();

        foreach (string fullPath in filePaths)
        {
            // Takes the text after the last backslash and cuts off the extension, e.g.
            // ...\Songs\Intro.mp3 gives Intro.
            string[] splitPath = fullPath.Split('\\');
            string fileExtension = System.IO.Path.GetExtension(fullPath);
            string fileName = splitPath[splitPath.Length - 1].Substring(0, splitPath[splitPath.Length - 1].Length - fileExtension.Length);

            songList.Add(fileName);
        }

        //populate the dropdown
        songDropdown.AddOptions(songList);

        // If no songs are found, nothing is loaded and selectedSongFullPath is left as it was.
        if (filePaths.Length > 0)
        {
            selectedSongFullPath = filePaths[0];

            soundManagerScript.SetAudioClip("file:///" + selectedSongFullPath);
        }

        // The list is empty if no controller is connected yet; Update retries until a device shows
        // up.
        controllers = GetControllers();

        //hide all objects that have the tag HideUI
        hideUIObjects = GameObject.FindGameObjectsWithTag("HideUI");
        for (int i = 0; i < hideUIObjects.Length; i++)
        {
            hideUIObjects[i].SetActive(false);
        }

        frontObjects = GameObject.FindGameObjectsWithTag("Front Object");
        for (int i = 0; i < frontObjects.Length; i++)
        {
            frontObjects[i].SetActive(false);
        }
    }

    void Update()
    {
        if (controllers.Count == 0)
        {
            controllers = GetControllers();
        }

        // gameBeingPlayed stays true while paused, so pause polling and the score display keep
        // running.
        if (gameBeingPlayed)
        {
            UpdateInGameScore();

            CheckForPause();
        }
    }
    
    void UpdateInGameScore()
    {
        // Looks the text object up by name every frame, so it has to stay active and keep this
        // name during play.
        GameObject.Find("InGameScoreDisplayTB").GetComponent<TMP_Text>().text = "Score: " + score;
    }

    List<InputDevice> GetControllers()
    {
        List<InputDevice> controllers = new List<InputDevice>();
        // Left-handed devices come first, and right-handed ones are appended after them.
        InputDevices.GetDevicesWithRole(InputDeviceRole.LeftHanded, controllers);

        List<InputDevice> rightHandedControllers = new List<InputDevice>();
        InputDevices.GetDevicesWithRole(InputDeviceRole.RightHanded, rightHandedControllers);
        controllers.AddRange(rightHandedControllers);
        
        return controllers;
    }

    private void CheckForPause()
    {
        foreach (var device in controllers)
        {
            // Devices that report no primary button are skipped. The isPaused check stops a held
            // button from pausing again on every frame; only ResumeGame, RestartGame or QuitGame
            // clear it.
            if (device.TryGetFeatureValue(CommonUsages.primaryButton, out primaryButtonValue))
            {
                if (primaryButtonValue && !isPaused)
                {
                    VibrateController(device);
                    PauseGame();
                }
            }
        }
    }

    public void VibrateController(InputDevice controller)
    {
        try
        {
            // Channel 1, full amplitude, for 0.1 s. Any exception thrown while sending is ignored,
            // so the pause or hit handling that called this carries on.
            uint channel = 1;
            float amplitude = 1f;
            float duration = 0.1f;

            controller.SendHapticImpulse(channel, amplitude, duration);
        }
        catch (System.Exception)
        {
        }
    }

    private void PauseGame()
    {
        isPaused = true;

        // At a timeScale of 0, deltaTime-driven movement and timers stop in MoveCube, SpawnScript
        // and SoundManagerScript.
        Time.timeScale = 0f;
        AudioListener.pause = true;

        //destroy every tagged Particles
        GameObject[] particlesToDestroy = GameObject.FindGameObjectsWithTag("Particles");
        foreach (var particle in particlesToDestroy)
        {
            Destroy(particle);
        }

        //stop the audiosource that's playing because timeScale=0 still has sound played. plays when you resume like a pitched up or quicker paced noise
        AudioSource[] audioSources = soundManagerScript.GetComponents<AudioSource>();
        // Index 1 is the source that MoveCube plays for a bad hit, so the sound manager needs at
        // least two AudioSource components.
        if (audioSources[1].isPlaying)
        {
            audioSources[1].Stop();
        }

        for (int i = 0; i < frontObjects.Length; i++)
        {
            frontObjects[i].SetActive(false);
        }

        // The line visuals are turned on so the controllers show rays for the pause menu.
        // StartGame and ResumeGame turn them off again.
        leftController.GetComponent<XRInteractorLineVisual>().enabled = true;
        rightController.GetComponent<XRInteractorLineVisual>().enabled = true;

        pauseMenu.SetActive(true);
    }

    public void EndOfSong()
    {
        // Lowering the flag stops SpawnScript's timer, and it makes SoundManagerScript reset its
        // timer and flags on its next update.
        gameBeingPlayed = false;
        inGameMenu.SetActive(false);

        endMenu.SetActive(true);

        for (int i = 0; i < frontObjects.Length; i++)
        {
            frontObjects[i].SetActive(false);
        }

        // The score is shown here but not cleared; BacktoMainMenu and RestartGame reset it.
        GameObject.Find("FinalScoreDisplayTB").GetComponent<TMP_Text>().text = "Final Score: " + score;

        leftController.GetComponent<XRInteractorLineVisual>().enabled = true;
        rightController.GetComponent<XRInteractorLineVisual>().enabled = true;
    }

    //called by UI
    public void SetGameMode(bool newToggleStatus)
    {
        Debug.Log(newToggleStatus);

        // Repeated calls with the current value do nothing, so the delay slider is only read when
        // the mode actually changes.
        if (newToggleStatus != bpmMode) //only if it's a new toggle input, otherwise don't update stuff
        {
            bpmMode = newToggleStatus;

            if (bpmMode)//show
            {
                for (int i = 0; i < hideUIObjects.Length; i++)
                {
                    hideUIObjects[i].SetActive(true);

                    if (hideUIObjects[i].name == "FirstBeatDelaySlider")
                    {
                        // The slider is found by name and its value is rounded to two decimals,
                        // e.g. 0.456 becomes 45.6, then 46, then 0.46.
                        SpawnScript.firstBeatSpawnDelay = Mathf.Round(hideUIObjects[i].GetComponent<Slider>().value * 100) / 100;
                    }
                }
            }
            else//hide
            {
                // With the delay at zero, beat-detection mode waits only gameStartCubeSpawnDelay
                // before SpawnScript's first phase ends.
                SpawnScript.firstBeatSpawnDelay = 0;
                for (int i = 0; i < hideUIObjects.Length; i++)
                {
                    hideUIObjects[i].SetActive(false);
                }
            }
        }
    }

    //called by UI
    public void SetSelectedSong(int songIndex)
    {
        // Each selection starts a new asynchronous load, which also resets MyAudioProcessor's
        // energy history once the clip arrives.
        selectedSongFullPath = filePaths[songIndex];
        soundManagerScript.SetAudioClip("file:///" + selectedSongFullPath);
    }

    //called by UI
    public void SetSpawnRange(float newRange)
    {
        float spawnRange;

        // Values 1, 2 and 3 give 0.75, 1 and 1.25, and any other value gives 0.75. SpawnScript
        // uses the result as the largest sideways distance, with 0.25 as the smallest, e.g. 2 puts
        // x between 0.25 and 1 on either side.
        switch (newRange)
        {
            case 1:
                spawnRange = 0.75f;
                break;
            case 2:
                spawnRange = 1f;
                break;
            case 3:
                spawnRange = 1.25f;
                break;
            default:
                spawnRange = 0.75f;
                break;
        }

        SpawnScript.spawnRange = spawnRange;
    }

    //called by UI
    public void SetCubeSpeed(float newSpeed)
    {
        // The cast truncates before negating, e.g. 3.7 becomes 3 and then -3. Cubes read the speed
        // when they spawn, so cubes already moving keep their old speed.
        cubeSpeed = (int)(newSpeed) * -1;
    }

    public void SetSongBPM(float newBPM)
    {
        BPMTB.text = newBPM + " BPM";
        // Converts beats per minute to seconds between spawns, e.g. 120 BPM gives 0.5 s.
        SpawnScript.spawnTime = 60 / newBPM;
    }
    
    public void SetFirstBeatDelay(float newDelay)
    {
        // Rounds to two decimals, e.g. 1.234 becomes 1.23, so the label and the stored delay
        // agree.
        newDelay = Mathf.Round(newDelay * 100) / 100;
        FirstBeatDelayTB.text = newDelay + "s";
        SpawnScript.firstBeatSpawnDelay = newDelay;
    }

    //called by UI
    public void StartGame()
    {
        // Raising the flag starts the timers in SpawnScript and SoundManagerScript on their next
        // update.
        gameBeingPlayed = true;
        mainMenu.SetActive(false);
        inGameMenu.SetActive(true);


        for (int i = 0; i < frontObjects.Length; i++)
        {
            frontObjects[i].SetActive(true);
        }

        // A 0.7-amplitude pulse lasting 2 seconds on each controller.
        leftController.GetComponent<ActionBasedController>().SendHapticImpulse(0.7f, 2f);
        rightController.GetComponent<ActionBasedController>().SendHapticImpulse(0.7f, 2f);

        leftController.GetComponent<XRInteractorLineVisual>().enabled = false;
        rightController.GetComponent<XRInteractorLineVisual>().enabled = false;
    }

    //called by UI
    public void ExitGame()
    {
        Application.Quit();
    }

    //called by UI
    public void BacktoMainMenu()
    {
        score = 0;
        // The song may have played to its end; rewinding it keeps the next game's end-of-song check
        // from firing at once. The spawner clears its own timer and flags when the song ends.
        soundManagerScript.StopSong();
        endMenu.SetActive(false);
        mainMenu.SetActive(true);
    }

    //called by UI
    public void ResumeGame()
    {
        isPaused = false;
        Time.timeScale = 1f;
        AudioListener.pause = false;

        // Reverses PauseGame. Destroyed particles and the stopped source at index 1 are not
        // brought back.
        leftController.GetComponent<XRInteractorLineVisual>().enabled = false;
        rightController.GetComponent<XRInteractorLineVisual>().enabled = false;

        pauseMenu.SetActive(false);

        for (int i = 0; i < frontObjects.Length; i++)
        {
            frontObjects[i].SetActive(true);
        }
    }

    //called by UI
    public void RestartGame()
    {
        //destroy every tagged BoxTag
        GameObject[] boxesToDestroy = GameObject.FindGameObjectsWithTag("BoxTag");
        // Clears every object tagged BoxTag before play starts again.
        foreach (var box in boxesToDestroy)
        {
            Destroy(box);
        }

        //reset the score
        score = 0;

        isPaused = false;

        Time.timeScale = 1f;
        AudioListener.pause = false;

        // Stopping the song rewinds SoundManagerScript's timer and flags, so the beat-detection
        // track and the song each wait out their delays again.
        soundManagerScript.StopSong();

        // Putting SpawnScript back in its first phase makes the next cube wait the start delay
        // again. ok2spawn is turned back on in case the song had already passed its last spawn
        // point.
        SpawnScript.ResetTimer();
        SpawnScript.firstBlockPlaced = false;
        SpawnScript.ok2spawn = true;

        leftController.GetComponent<XRInteractorLineVisual>().enabled = false;
        rightController.GetComponent<XRInteractorLineVisual>().enabled = false;

        endMenu.SetActive(false);
        pauseMenu.SetActive(false);

        for (int i = 0; i < frontObjects.Length; i++)
        {
            frontObjects[i].SetActive(true);
        }

        // Coming from the end menu, gameBeingPlayed is false and has to be raised again; coming
        // from the pause menu, it is still true.
        if (!gameBeingPlayed)
        {
            gameBeingPlayed = true;
            inGameMenu.SetActive(true);
        }
    }

    //called by UI
    public void QuitGame()
    {
        score = 0;
        isPaused = false;

        // Does the same spawn and sound resets as RestartGame, but lowers the play flag and leaves
        // the rays on for the main menu.
        gameBeingPlayed = false;

        soundManagerScript.StopSong();

        SpawnScript.ResetTimer();
        SpawnScript.firstBlockPlaced = false;
        SpawnScript.ok2spawn = true;

        AudioListener.pause = false;

        GameObject[] boxesToDestroy = GameObject.FindGameObjectsWithTag("BoxTag");
        foreach (var box in boxesToDestroy)
        {
            Destroy(box);
        }

        Time.timeScale = 1f;
        inGameMenu.SetActive(false);
        pauseMenu.SetActive(false);
        mainMenu.SetActive(true);

        leftController.GetComponent<XRInteractorLineVisual>().enabled = true;
        rightController.GetComponent<XRInteractorLineVisual>().enabled = true;
    }
}
