/*
 * Times and places the falling cubes. FixedUpdate advances a static timer while
 * GameScript.gameBeingPlayed is true and first waits out the start delay. In BPM mode it then
 * spawns one cube every spawnTime seconds, and it ends the song once spawning has stopped and the
 * travel time has passed. GameScript's UI callbacks set its static fields, and RestartGame and
 * QuitGame reset them.
 */
using UnityEngine;

public class SpawnScript : MonoBehaviour
{
    public Transform spawnPosition;

    public GameObject redCube;
    public GameObject blueCube;

    public static float timer = 0;
    public static double spawnTime = .5;
    public static float firstBeatSpawnDelay = 0;
    public static float spawnRange = .75f;
    
    public static bool firstBlockPlaced = false;
    public static bool ok2spawn = true;

    public GameScript gameScript;

    private void FixedUpdate()
    {
        if (GameScript.gameBeingPlayed)
        {
            timer += Time.deltaTime;

            if (!firstBlockPlaced)
            {
                if (timer >= firstBeatSpawnDelay + GameScript.gameStartCubeSpawnDelay)//magic number if you stop using the mp3 file, keep this
                {
                    if (GameScript.bpmMode)
                    {
                        SpawnObject();
                    }
                    ResetTimer();
                    firstBlockPlaced = true;
                }
            }
            else if (timer >= spawnTime && ok2spawn)
            {
                // In beat-detection mode MyAudioProcessor spawns the cubes instead, but the timer
                // still runs here so the song end is still detected.
                if(GameScript.bpmMode)
                {
                    SpawnObject();
                }

                ResetTimer();

                // Spawning stops once playback is within one cube travel time of the clip's end,
                // e.g. at speed -3 that margin is 4.35 / 3 = 1.45 s.
                if (SoundManagerScript.songSelectedAudioSource.time > SoundManagerScript.songSelectedAudioSource.clip.length - (-4.35f / GameScript.cubeSpeed))
                {
                    ok2spawn = false;
                }
            }
            else if (timer >= 3f + (-4.35f / GameScript.cubeSpeed))
            {
                ResetTimer();

                gameScript.EndOfSong();
                firstBlockPlaced = false;
                ok2spawn = true;
            }
        }
    }

    public void SpawnObject()
    {
        int leftOrRight = Random.Range(0, 2);
        float x = Random.Range(.25f, spawnRange);

        if (leftOrRight == 0)
        {
            x *= -1;
        }

        float y = Random.Range(.75f, 1.75f);
        float z = spawnPosition.position.z;

        // Moves the shared spawn transform itself; only its z carries over between spawns.
        spawnPosition.position = new Vector3(x, y, z);

        if (Random.Range(0, 2) == 0)
        {
            Instantiate(redCube, spawnPosition.position, spawnPosition.rotation);
        }
        else
        {
            Instantiate(blueCube, spawnPosition.position, spawnPosition.rotation);
        }
    }

    public static void ResetTimer()
    {
        timer = 0;
    }
}
