// Stand-in for UnityEngine.Audio.AudioMixer and AudioMixerGroup (Unity engine): a mixer asset with its
// groups and the exposed parameters it keeps. Unity makes mixers in the editor; here the program makes
// one with `new AudioMixer("Master", "Master/SFX", ...)` (group paths), as the asset would hold them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly List<(string path, AudioMixerGroup group)> m_Groups = new List<(string, AudioMixerGroup)>();
        readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();

        public AudioMixer(params string[] groupPaths)
        {
            foreach (var path in groupPaths)
                m_Groups.Add((path, new AudioMixerGroup { name = path.Substring(path.LastIndexOf('/') + 1), audioMixer = this }));
        }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public AudioMixerGroup[] FindMatchingGroups(string subPath) =>
            m_Groups.Where(g => g.path.Contains(subPath ?? "", StringComparison.OrdinalIgnoreCase)).Select(g => g.group).ToArray();

        public bool SetFloat(string name, float value) { m_Values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_Values.TryGetValue(name, out value);
        public bool ClearFloat(string name) => m_Values.Remove(name);
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup() { }
        public AudioMixer audioMixer { get; internal set; }
    }
}
