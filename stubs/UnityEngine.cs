// Stand-in for Unity's engine (UnityEngine), not Unity: only the members this project's scripts call, and
// Engine, which builds no scene itself but lets a host run frames over the objects it made.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Copies only the original's own components, with their fields, and none of its child
        /// objects, unlike Unity, which clones the whole hierarchy.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var source = original as GameObject;
            var copy = new GameObject(source.name + "(Clone)") { tag = source.tag };
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (var component in source.components.Where(c => !(c is Transform)))
            {
                var added = copy.Add((Component)Activator.CreateInstance(component.GetType()));
                for (var type = component.GetType(); type.Assembly != typeof(Object).Assembly; type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        field.SetValue(added, field.GetValue(component));
                    }
                }
            }
            Engine.Wake();
            return copy as T;
        }

        /// <summary>
        /// Removes a GameObject from the scene at once and does nothing for a component, unlike
        /// Unity, which destroys either after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Engine.scene.Remove(obj as GameObject);
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public bool activeSelf = true;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = Add(new Transform());
            Engine.scene.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            Engine.Wake();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = Add(new T());
            Engine.Wake();
            return component;
        }

        internal T Add<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// A method no behaviour has is skipped silently in this stub, unlike Unity, whose default
        /// option logs an error when nothing receives the message.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (var behaviour in GetComponents<MonoBehaviour>())
            {
                behaviour.Send(methodName, value);
            }
        }

        public static GameObject Find(string name) => Engine.Active().FirstOrDefault(o => o.name == name);

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Active().Where(o => o.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                coroutines.Add(routine);
            }
        }

        internal void Send(string methodName, params object[] args)
        {
            try
            {
                GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }
    }

    /// <summary>The frame loop a host drives; a frame is 0.02 s of game time.</summary>
    public static class Engine
    {
        public const float frameLength = 0.02f;
        public static readonly List<GameObject> scene = new List<GameObject>();

        public static IEnumerable<GameObject> Active() => scene.Where(o => o.activeInHierarchy);

        /// <summary>Starts over: an empty scene, time at 0, audio unpaused, no devices.</summary>
        public static void Reset()
        {
            scene.Clear();
            Time.time = 0;
            Time.timeScale = 1;
            AudioListener.pause = false;
            XR.InputDevices.connected.Clear();
        }

        /// <summary>Makes a prefab: an object kept out of the scene, for Instantiate to copy.</summary>
        public static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            scene.Remove(prefab);
            return prefab;
        }

        /// <summary>Runs Awake once on each behaviour of an active scene object that has not had it.</summary>
        internal static void Wake()
        {
            foreach (var behaviour in Active().SelectMany(o => o.GetComponents<MonoBehaviour>()).Where(b => !b.awoken).ToList())
            {
                behaviour.awoken = true;
                behaviour.Send("Awake");
            }
        }

        public static void Frame()
        {
            // deltaTime is always 0.02 s times timeScale here, unlike Unity, where it is the
            // measured time of the frame.
            Time.deltaTime = frameLength * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (var source in Active().SelectMany(o => o.GetComponents<AudioSource>()).Where(s => s.isPlaying && !AudioListener.pause))
            {
                source.time = Math.Min(source.time + frameLength, source.clip.length);
                source.isPlaying = source.time < source.clip.length;
            }
            Each(b => !b.started, b => { b.started = true; b.Send("Start"); });
            if (Time.timeScale != 0)
            {
                // FixedUpdate runs exactly once per frame here, unlike Unity, where a frame may
                // run it zero or several times to keep a fixed timestep.
                Each(b => true, b => b.Send("FixedUpdate"));
            }
            Each(b => true, b => b.Send("Update"));
            Each(b => true, b =>
            {
                foreach (var routine in b.coroutines.ToList())
                {
                    if (!(routine.Current is AsyncOperation operation && !operation.isDone) && !routine.MoveNext())
                    {
                        b.coroutines.Remove(routine);
                    }
                }
            });
        }

        private static void Each(Func<MonoBehaviour, bool> which, Action<MonoBehaviour> act)
        {
            foreach (var behaviour in Active().SelectMany(o => o.GetComponents<MonoBehaviour>()).ToList())
            {
                if (behaviour.enabled && behaviour.gameObject.activeInHierarchy && scene.Contains(behaviour.gameObject) && which(behaviour))
                {
                    act(behaviour);
                }
            }
        }
    }

    public class AsyncOperation
    {
        public bool isDone = true;
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Transform parent;

        /// <summary>Rotations stay identity here, so self space is world space.</summary>
        public void Translate(Vector3 translation) => position = position + translation;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public static class Time
    {
        public static float time, deltaTime, timeScale = 1;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Mathf
    {
        public static float Round(float f) => (float)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder;
    }

    public class Collider : Component { }

    public enum ForceMode { Impulse }

    public class Rigidbody : Component
    {
        public float mass = 1;
        public Vector3 velocity;

        public void AddForce(float x, float y, float z, ForceMode mode) => velocity = velocity + new Vector3(x, y, z) * (1 / mass);
    }

    public static class Application
    {
        public static event Action quitting;
        public static void Quit() => quitting?.Invoke();
    }

    public enum AudioType { UNKNOWN }

    public static class AudioListener
    {
        public static bool pause;
    }

    public class AudioClip : Object
    {
        public int frequency, channels;
        /// <summary>Interleaved samples, channels times samples long.</summary>
        internal float[] data;
        public int samples => data.Length / channels;
        public float length => (float)samples / frequency;

        /// <summary>A silent clip.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying;
        public float time;

        public void Play()
        {
            time = 0;
            isPlaying = clip != null;
        }

        public void Stop()
        {
            time = 0;
            isPlaying = false;
        }

        /// <summary>This channel's samples that played last, up to time; a mono clip plays on both channels.</summary>
        public void GetOutputData(float[] samples, int channel)
        {
            var end = (int)(time * clip.frequency);
            for (int i = 0; i < samples.Length; i++)
            {
                var at = end - samples.Length + i;
                samples[i] = at < 0 || at >= clip.samples ? 0 : clip.data[at * clip.channels + Math.Min(channel, clip.channels - 1)];
            }
        }
    }
}
