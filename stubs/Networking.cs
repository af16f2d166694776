// Stand-in for Unity's UnityEngine.Networking, not Unity: a request for a file:/// URL, decoded into an
// AudioClip by the served packages NAudio.Core (.wav, .aiff), NLayer (.mp3) and NVorbis (.ogg).
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public string url;

        public AsyncOperation SendWebRequest() => new AsyncOperation();

        /// <summary>Releases the request; its content can't be read after this.</summary>
        public void Dispose() => url = null;
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest { url = uri };
    }

    public static class DownloadHandlerAudioClip
    {
        /// <summary>Decodes the file behind the request's URL, by its extension, into a clip of its own.</summary>
        public static AudioClip GetContent(UnityWebRequest www)
        {
            var path = www.url.Substring("file:///".Length).Replace('\\', '/');
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".mp3":
                    using (var mp3 = new NLayer.MpegFile(path))
                        return Clip(path, mp3.SampleRate, mp3.Channels, mp3.ReadSamples);
                case ".ogg":
                    using (var ogg = new NVorbis.VorbisReader(path))
                        return Clip(path, ogg.SampleRate, ogg.Channels, ogg.ReadSamples);
                default:
                    using (var wave = path.EndsWith(".wav", StringComparison.OrdinalIgnoreCase) ? (WaveStream)new WaveFileReader(path) : new AiffFileReader(path))
                        return Clip(path, wave.WaveFormat.SampleRate, wave.WaveFormat.Channels, wave.ToSampleProvider().Read);
            }
        }

        private static AudioClip Clip(string path, int frequency, int channels, Func<float[], int, int, int> read)
        {
            var data = new List<float>();
            var buffer = new float[4096 * channels];
            for (int count; (count = read(buffer, 0, buffer.Length)) > 0;)
            {
                data.AddRange(new ArraySegment<float>(buffer, 0, count));
            }
            var clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), 0, channels, frequency, false);
            clip.data = data.ToArray();
            return clip;
        }
    }
}
