// Stand-in for the engine's audio: clips keep their samples, sources keep their settings and play silently
// (their play position follows the player loop's time), the microphone records silence.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21 }
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public class AudioClip : Object
    {
        float[] samplesData = new float[0];

        public delegate void PCMReaderCallback(float[] data);

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            var clip = new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
            clip.samplesData = stream ? new float[0] : new float[Math.Max(0, lengthSamples * channels)];
            return clip;
        }

        /// <summary>
        /// The callback is ignored: Unity calls it to fill the clip's samples, but here they stay
        /// zero.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback) => Create(name, lengthSamples, channels, frequency, stream);

        public bool GetData(float[] data, int offsetSamples)
        {
            for (int i = 0; i < data.Length; i++)
            {
                int j = offsetSamples * channels + i;
                data[i] = samplesData.Length == 0 ? 0 : samplesData[j % samplesData.Length];
            }
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        float startedAt;
        float pausedTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public int priority { get; set; } = 128;
        public float maxDistance { get; set; } = 500f;
        public bool isPlaying => playing && (loop || clip == null || time < clip.length);

        bool playing;

        public float time
        {
            get
            {
                float t = playing ? Time.time - startedAt : pausedTime;
                return clip != null && clip.length > 0 && loop ? t % clip.length : t;
            }
            set { startedAt = Time.time - value; pausedTime = value; }
        }

        public void Play() { playing = true; startedAt = Time.time; }
        public void Play(ulong delay) => Play();
        /// <summary>
        /// Does nothing, unlike Unity, which plays the clip once through this source.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot) { }
        public void PlayOneShot(AudioClip oneShot, float volumeScale) { }
        public void Stop() { playing = false; pausedTime = 0; }
        public void Pause() { if (playing) pausedTime = time; playing = false; }

        // Silent: the spectrum and the output are zero.
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) => Array.Clear(samples, 0, samples.Length);
        public void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);
        /// <summary>
        /// Does nothing, whereas Unity plays the clip from a temporary object at that point.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) => Array.Clear(samples, 0, samples.Length);
        public static void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);
    }

    public class AudioReverbZone : Behaviour { }
    public class AudioEchoFilter : Behaviour { public float delay { get; set; } = 500f; public float decayRatio { get; set; } = 0.5f; }
    public class AudioLowPassFilter : Behaviour { public float cutoffFrequency { get; set; } = 5000f; }

    // The machine has no microphone: the device list is empty and a recording is silence.
    public static class Microphone
    {
        static readonly Dictionary<string, float> recording = new Dictionary<string, float>();

        public static string[] devices => new string[0];

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            recording[deviceName ?? ""] = Time.realtimeSinceStartup;
            return AudioClip.Create("Microphone", Math.Max(1, lengthSec) * frequency, 1, frequency, false);
        }

        public static void End(string deviceName) => recording.Remove(deviceName ?? "");
        /// <summary>
        /// Counts 44100 samples a second whatever frequency Start got, and never wraps at the
        /// clip's end; Unity gives the write position within the clip.
        /// </summary>
        public static int GetPosition(string deviceName) => recording.TryGetValue(deviceName ?? "", out float at) ? (int)((Time.realtimeSinceStartup - at) * 44100) : 0;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>
        /// Accepts any name and returns true, whereas Unity returns false for a name that is not an
        /// exposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
    }
}
