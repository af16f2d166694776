using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Expects three AudioSources on this object: 0 the audible song, 1 the dud sound, 2 the
/// beat-detection copy.
/// </summary>
public class SoundManagerScript : MonoBehaviour
{
    public static AudioSource songSelectedAudioSource;
    public static AudioSource beatDetectionAudioSource;

    private float timer;
    private bool beatDetectionSourcePlayed = false;
    private bool isPlaying;

    void Start()
    {
        AudioSource[] audioSources = GetComponents<AudioSource>();

        songSelectedAudioSource = audioSources[0];
        beatDetectionAudioSource = audioSources[2];
        isPlaying = false;

        timer = 0;
    }

    void Update()
    {
        if (GameScript.gameBeingPlayed)
        {
            //play the base audio track once
            if (!GameScript.bpmMode && !beatDetectionAudioSource.isPlaying && timer > GameScript.gameStartCubeSpawnDelay && !beatDetectionSourcePlayed)
            {
                beatDetectionAudioSource.Play();
                beatDetectionSourcePlayed = true;
            }

            timer += Time.deltaTime;//magic number if you stop using the wavFiles, keep this

            //once it hits the last note at the speed it's going, play the main audio track
            if (timer >= (-4.35f / GameScript.cubeSpeed) + GameScript.gameStartCubeSpawnDelay && !isPlaying) //this amount of seconds is the length of the base audio clip
            {
                songSelectedAudioSource.Play();
                isPlaying = true;
            }
        }
        else
        {
            timer = 0;
            isPlaying = false;
            beatDetectionSourcePlayed = false;
        }
    }

    //called by other scripts
    public void SetAudioClip(string selectedSongFullPath)
    {
        StartCoroutine(LoadSongCoroutine(selectedSongFullPath));
    }

    IEnumerator LoadSongCoroutine(string selectedSongFullPath)
    {
        UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(selectedSongFullPath, AudioType.UNKNOWN);

        yield return www.SendWebRequest();

        // Both sources get their own clip from the same download so they can play independently.
        songSelectedAudioSource.clip = DownloadHandlerAudioClip.GetContent(www);
        beatDetectionAudioSource.clip = DownloadHandlerAudioClip.GetContent(www);
        www.Dispose();

        GetComponent<MyAudioProcessor>().SetSong();
    }

    public void StopSong()
    {
        timer = 0;
        isPlaying = false;
        beatDetectionSourcePlayed = false;

        songSelectedAudioSource.Stop();
        beatDetectionAudioSource.Stop();
    }
}
