// Stand-in for the Unity engine (UnityEngine.Audio): a mixer that keeps the exposed parameters set on it; a group
// is a plain asset. Nothing is mixed. GetFloat answers false for a parameter never set, as for one the mixer lacks.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
    }

    public class AudioMixerGroup : Object
    {
    }
}
