using UnityEngine;

/// <summary>
/// Energy-based beat detector: a frame counts as a beat when its stereo energy exceeds 1.4 times
/// the recent average.
/// </summary>
public class MyAudioProcessor : MonoBehaviour
{
    public AudioSource audioSource;

    private int samplingRate;

    private float[] currentSamplesL;
    private float[] currentSamplesR;

    private int sampleSize = 1024;
    private int energyGroupAmount;
    private float[] energyHistory;

    private float pastEnergyAvg;
    private float instantEnergy;
    private float variance;

    private float constantC = 1.4f;// es el K mostrado en la diapositiva

    private float MIN_BEAT_SEPARATION = .25f;

    public SpawnScript spawner;

    private float lastBeatTime;
    private int initialHistoryCount;

    void Start()
    {
        lastBeatTime = Time.time;
    }

    /// <summary>
    /// Runs only outside BPM mode and only while the beat-detection source plays, which starts
    /// ahead of the audible song.
    /// </summary>
    void Update()
    {
        if (audioSource.isPlaying && !GameScript.bpmMode)
        {
            //Reading and storing current instant PCM data
            audioSource.GetOutputData(currentSamplesL, 0);
            audioSource.GetOutputData(currentSamplesR, 1);

            //Calculating the instant energy
            instantEnergy = 0;
            for (int i = 0; i < sampleSize; i++)
            {
                instantEnergy += currentSamplesL[i]*currentSamplesL[i] + currentSamplesR[i]*currentSamplesR[i];
            }

            //Calculating average past 1 second energy
            pastEnergyAvg = 0;
            for (int i = 0; i < energyGroupAmount; i++)
            {
                pastEnergyAvg += energyHistory[i];
            }

            // Until the history fills, averages over the energies stored so far so early frames aren't
            // compared against zeros; the first frame has none, so its average is NaN and it is no beat.
            float count = (initialHistoryCount < energyGroupAmount) ? initialHistoryCount : energyGroupAmount;

            pastEnergyAvg /= count;

            initialHistoryCount++;

            //Saving and updating energy history
            for (int i = (energyGroupAmount-1); i > 0; i--)
            {
                energyHistory[i] = energyHistory[i - 1];
            }

            energyHistory[0] = instantEnergy;

            //Comparing instant energy with local energy average
            if (instantEnergy > constantC * pastEnergyAvg && Time.time - lastBeatTime > MIN_BEAT_SEPARATION)
            {
                lastBeatTime = Time.time;
                spawner.SpawnObject();
            }
        }
    }

    /// <summary>
    /// Must run after a clip loads; arrays are null before that. History length is sample rate over
    /// block size, e.g. 44100 / 1024 gives 43.
    /// </summary>
    public void SetSong()
    {
        samplingRate = audioSource.clip.frequency;
        energyGroupAmount = samplingRate / sampleSize;

        energyHistory = new float[energyGroupAmount];
        currentSamplesL = new float[sampleSize];
        currentSamplesR = new float[sampleSize];
        lastBeatTime = Time.time;
        initialHistoryCount = 0;
    }

    private void DebugFunction()
    {
        string historyText = "";
        for (int i = 1; i < energyGroupAmount; i++)
        {
            historyText += Mathf.FloorToInt(energyHistory[i]).ToString();
            historyText += " ";
        }

        Debug.Log("Avg: " + Mathf.FloorToInt(pastEnergyAvg).ToString() + " Instant: " + Mathf.FloorToInt(instantEnergy).ToString());
        Debug.Log(historyText);
    }
}
