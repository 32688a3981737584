// Stand-in for UnityEngine.Animator, AnimatorStateInfo, RuntimeAnimatorController, AnimationClip and
// StateMachineBehaviour (Unity engine). There are no animation assets: the Animator keeps its parameters
// for real and the state each layer was told to play, whose time advances with the frames (an empty state
// lasts 1 s and does not loop); nothing moves and no transitions run.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    public class AnimationClip : Object { }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip => null;
    }

    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        internal float m_Time;

        public int fullPathHash => m_Hash;
        public float length => 1f;
        public bool loop => false;
        public float normalizedTime => m_Time / length;
    }

    // The asset a controller would be. Stand-in data: the parameters and layer count its graph declares.
    public class RuntimeAnimatorController : Object
    {
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
        public int layerCount = 1;
    }

    /// <summary>
    /// These callbacks are never called by this stub's Animator, whereas Unity calls them as states
    /// are entered, updated and exited.
    /// </summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public sealed class Animator : Behaviour
    {
        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] bool m_KeepStateOnDisable;
        [NonSerialized] readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();
        [NonSerialized] readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();
        [NonSerialized] bool m_Ticking;

        public bool keepAnimatorStateOnDisable { get => m_KeepStateOnDisable; set => m_KeepStateOnDisable = value; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set { m_Controller = value; ResetState(); }
        }

        public int layerCount => m_Controller != null ? m_Controller.layerCount : 0;
        public AnimatorControllerParameter[] parameters => m_Controller != null ? m_Controller.parameters : new AnimatorControllerParameter[0];

        // Animator.StringToHash is the CRC-32 of the UTF-8 name.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            return (int)~crc;
        }

        /// <summary>
        /// Unity ignores a name or id that is not among the controller's parameters and warns about
        /// it; this stub stores a value under any id.
        /// </summary>
        public void SetBool(string name, bool value) => m_Values[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => m_Values[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_Values.TryGetValue(id, out var v) && v is bool b && b;
        public void SetInteger(string name, int value) => m_Values[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => m_Values[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => m_Values.TryGetValue(id, out var v) && v is int i ? i : 0;
        /// <summary>
        /// Unity resets a trigger when a transition consumes it; since this stub runs no
        /// transitions, the trigger stays true until ResetTrigger is called.
        /// </summary>
        public void SetTrigger(string name) => SetBool(name, true);
        public void SetTrigger(int id) => SetBool(id, true);
        public void ResetTrigger(string name) => SetBool(name, false);
        public void ResetTrigger(int id) => SetBool(id, false);

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        /// <summary>
        /// For layer -1, Unity plays the first layer that holds the state; this stub always uses
        /// layer 0.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            m_States[Math.Max(layer, 0)] = new AnimatorStateInfo { m_Hash = stateNameHash, m_Time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime };

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_States.TryGetValue(layerIndex, out var s) ? s : default;
        /// <summary>
        /// Unlike Unity, which fills the list with the clips playing on the layer, this stub always
        /// leaves the list empty.
        /// </summary>
        public void GetCurrentAnimatorClipInfo(int layerIndex, List<AnimatorClipInfo> clips) => clips.Clear();
        public bool IsInTransition(int layerIndex) => false;

        // Advances the states of all layers by deltaTime seconds.
        public void Update(float deltaTime)
        {
            foreach (var layer in new List<int>(m_States.Keys))
            {
                var s = m_States[layer];
                s.m_Time += deltaTime;
                m_States[layer] = s;
            }
        }

        void ResetState()
        {
            m_Values.Clear();
            m_States.Clear();
        }

        // Unity evaluates enabled animators each frame after Update.
        void OnEnable()
        {
            if (m_Ticking) return;
            m_Ticking = true;
            EngineLoop.Register(EnginePhase.PreLateUpdate, () =>
            {
                m_Ticking = isActiveAndEnabled;
                if (m_Ticking) Update(Time.deltaTime);
                return m_Ticking;
            });
        }

        void OnDisable()
        {
            if (!m_KeepStateOnDisable) ResetState();
        }
    }
}
