// Stand-in for UnityEngine.ParticleSystem (Unity engine): no particles are simulated; a system is alive
// while it plays, for main.duration seconds of engine time unless it loops. Unity's defaults: 5 s,
// looping, play on awake (when its object becomes active).
using System;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        [SerializeField] float m_Duration = 5f;
        [SerializeField] bool m_Looping = true;
        [SerializeField] bool m_PlayOnAwake = true;
        [NonSerialized] bool m_Playing;
        [NonSerialized] float m_StartTime;

        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }

            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
            public bool loop { get => m_System.m_Looping; set => m_System.m_Looping = value; }
            public bool playOnAwake { get => m_System.m_PlayOnAwake; set => m_System.m_PlayOnAwake = value; }
        }

        public MainModule main => new MainModule(this);
        public bool isPlaying => Alive;

        bool Alive => m_Playing && (m_Looping || Time.time - m_StartTime < m_Duration);

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren) => Array.Exists(Systems(withChildren), s => s.Alive);

        // Playing a running system keeps it going; a stopped or finished one starts over.
        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (var s in Systems(withChildren))
            {
                if (!s.Alive) s.m_StartTime = Time.time;
                s.m_Playing = true;
            }
        }

        public void Stop() => Stop(true);
        public void Stop(bool withChildren)
        {
            foreach (var s in Systems(withChildren)) s.m_Playing = false;
        }

        // Removes the particles; with none simulated there is nothing to remove.
        public void Clear() { }

        void OnEnable()
        {
            if (m_PlayOnAwake) Play(false);
        }

        void OnDisable() => m_Playing = false;
    }
}
