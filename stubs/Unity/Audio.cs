// Stand-in for the Unity engine's audio mixer (UnityEngine.Audio): it keeps the values set on
// its exposed parameters; nothing is mixed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}
