// Stand-in for the Unity engine (UnityEngine.Audio): a mixer that keeps the exposed parameters set on it, its groups
// and snapshots. Nothing is mixed. GetFloat answers false for a parameter never set, as for one the mixer lacks.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        readonly List<AudioMixerSnapshot> snapshots = new List<AudioMixerSnapshot>();
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioMixerSnapshot currentSnapshot { get; internal set; }

        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
        public bool ClearFloat(string name) { return values.Remove(name); }

        // Host hook: a mixer asset's groups ("Master", "Master/SFX", ...) and snapshots.
        public AudioMixerGroup AddGroup(string name) { var g = new AudioMixerGroup { name = name, audioMixer = this }; groups.Add(g); return g; }
        public AudioMixerSnapshot AddSnapshot(string name) { var s = new AudioMixerSnapshot { name = name, audioMixer = this }; snapshots.Add(s); return s; }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return groups.FindAll(g => string.IsNullOrEmpty(subPath) || g.name.Contains(subPath)).ToArray();
        }
        public AudioMixerSnapshot FindSnapshot(string name) { return snapshots.Find(s => s.name == name); }
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            int best = -1;
            for (int i = 0; i < snapshots.Length; i++) if (best < 0 || weights[i] > weights[best]) best = i;
            if (best >= 0) currentSnapshot = snapshots[best];
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; internal set; }
        public void TransitionTo(float timeToReach) { if (audioMixer != null) audioMixer.currentSnapshot = this; }
    }
}
