// Stand-in for the Unity engine (UnityEngine): audio sources, clips and listener. No sound is made; a source keeps its
// settings, knows what it was asked to play (lastPlayedClip, playCount) and plays on a clock taken from Time.unscaledTime.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public sealed class AudioClip : Object
    {
        float[] data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("AudioClip.Create: length, channels and frequency must be positive");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        AudioClip _clip;
        float startPos, syncTime, oneShotEnd = float.NegativeInfinity, _volume = 1f;
        bool playing, paused;

        public AudioClip lastPlayedClip { get; private set; }
        public int playCount { get; private set; }

        public AudioClip clip { get { return _clip; } set { if (value != _clip) { Stop(); _clip = value; } } }
        public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public float panStereo { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public int priority { get; set; } = 128;
        public float reverbZoneMix { get; set; } = 1f;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        /// <summary>
        /// Unity starts playing the clip when the source wakes with playOnAwake set; here the flag
        /// is only stored, and nothing plays until Play is called.
        /// </summary>
        public bool playOnAwake { get; set; } = true;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        static float Now { get { return Time.unscaledTime; } }
        /// <summary>
        /// Unity plays backwards at a negative pitch, but here only its size is used, so the
        /// position always moves forward.
        /// </summary>
        float Rate { get { return Math.Abs(pitch); } }
        float Position { get { return playing && !paused ? startPos + (Now - syncTime) * Rate : startPos; } }
        // Ends a non-looping play once the clip has run out.
        void Settle()
        {
            if (playing && !paused && !loop && (_clip == null || Position >= _clip.length)) { playing = false; startPos = 0f; }
        }

        public bool isPlaying { get { Settle(); return (playing && !paused) || Now < oneShotEnd; } }
        public float time
        {
            get
            {
                Settle();
                float p = Math.Max(Position, 0f);
                return loop && _clip != null && _clip.length > 0f ? p % _clip.length : p;
            }
            set { startPos = Math.Max(value, 0f); syncTime = Now; }
        }

        public void Play() { Settle(); Start(playing ? 0f : time, 0f); }
        void Start(float from, float delay)
        {
            startPos = from - delay * Rate; syncTime = Now; playing = true; paused = false;
            lastPlayedClip = _clip; playCount++;
        }
        public void Stop() { playing = paused = false; startPos = 0f; oneShotEnd = float.NegativeInfinity; }
        public void Pause() { if (playing && !paused) { startPos = Position; paused = true; } }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            // Unity logs a warning for a null clip; here it is ignored without a message.
            if (clip == null) return;
            lastPlayedClip = clip; playCount++;
            oneShotEnd = Math.Max(oneShotEnd, Now + (Rate > 0f ? clip.length / Rate : 0f));
        }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource s = go.AddComponent<AudioSource>();
            s.clip = clip; s.volume = volume; s.spatialBlend = 1f;
            s.Play();
            // With a null clip Unity throws a NullReferenceException while reading clip.length.
            // Here the play is still recorded and the object is given a destroy delay of 0.
            Destroy(go, clip != null ? clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale) : 0f);
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    // No microphone is attached here.
    public static class Microphone
    {
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) { return null; }
        public static void End(string deviceName) { }
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
        public float lowpassResonanceQ { get; set; } = 1f;
    }

    public sealed class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
        public float highpassResonanceQ { get; set; } = 1f;
    }
}
