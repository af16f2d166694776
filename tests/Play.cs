/*
 * Gives each test a new temporary working directory with an empty Songs folder, and in Dispose
 * restores the previous directory and the assignable static fields of GameScript's assembly from a
 * snapshot taken once, when Play is first used. Song writes click tracks into Songs, Run drives a
 * Host through player actions, and Cube spawns a prefab and runs a frame. Tests run one at a time
 * because the working directory and statics belong to the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NAudio.Wave;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A folder with Songs/ as the current directory, and the scripts' statics set back afterwards.</summary>
public sealed class Play : IDisposable
{
    private static readonly Dictionary<FieldInfo, object> statics = typeof(GameScript).Assembly.GetTypes()
        .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
        .ToDictionary(f => f, f => f.GetValue(null));
    private readonly string home = Directory.GetCurrentDirectory();
    private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public Play()
    {
        Directory.CreateDirectory(Path.Combine(folder, "Songs"));
        Directory.SetCurrentDirectory(folder);
    }

    /// <summary>A stereo WAV of silence with a 20 ms tone burst at each click time.</summary>
    public void Song(string name, float seconds, int rate = 44100, params float[] clicks)
    {
        using (var writer = new WaveFileWriter(Path.Combine(folder, "Songs", name), new WaveFormat(rate, 16, 2)))
        {
            // Loops over sample frames, so 2 seconds at 44100 gives 88200 frames, each written
            // once per channel.
            for (int i = 0; i < seconds * rate; i++)
            {
                var t = (float)i / rate;
                // A click plays a 440 Hz sine at half amplitude for 20 ms from its start time,
                // about 882 frames at 44100.
                var sample = clicks.Any(c => t >= c && t < c + 0.02f) ? 0.5f * (float)Math.Sin(2 * Math.PI * 440 * t) : 0;
                writer.WriteSample(sample);
                writer.WriteSample(sample);
            }
        }
    }

    /// <summary>The example's host, its scene built and its first frame run, after the player's actions.</summary>
    public Host Run(params string[] actions)
    {
        var host = new Host();
        foreach (var action in actions)
        {
            // Fails the test if an action returns Host.usage.
            Assert.NotEqual(Host.usage, host.Act(action));
        }
        return host;
    }

    public static GameObject[] Cubes => GameObject.FindGameObjectsWithTag("BoxTag");

    public static GameObject Cube(GameObject prefab, float z)
    {
        var cube = UnityEngine.Object.Instantiate(prefab, new Vector3(0.5f, 1, z), Quaternion.identity);
        Engine.Frame();
        return cube;
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(home);
        // The folder is removed only after switching back, because it was the working directory.
        Directory.Delete(folder, true);
        // Constants and readonly fields are skipped, so only assignable fields are set back.
        foreach (var field in statics.Where(f => !f.Key.IsLiteral && !f.Key.IsInitOnly))
        {
            field.Key.SetValue(null, field.Value);
        }
    }
}
