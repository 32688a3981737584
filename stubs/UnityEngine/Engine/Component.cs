// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity engine): the script lifecycle
// (Awake, OnEnable, Start, OnDisable, OnDestroy as Unity orders them), coroutines and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Lifecycle messages reach scripts through EngineLoop.Call from Refresh and DestroyComponent,
    /// not from a native engine. GameObject and Behaviour.enabled trigger Refresh, and Start is
    /// only queued in EngineLoop's pending list.
    /// </summary>
    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        [NonSerialized] internal bool m_Awoken, m_EnabledNotified, m_Started;
        [NonSerialized] CancellationTokenSource m_DestroyCts;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public override string name { get => m_GameObject != null ? m_GameObject.name : base.name; set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string tag) => gameObject.tag == tag;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren<Component>(includeInactive).Where(type.IsInstanceOfType).ToArray();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>() => gameObject.GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => gameObject.GetComponentsInParent<T>(includeInactive);
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInParent(includeInactive, results);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.SendMessage(methodName, value, options);

        internal virtual bool IsEnabledForLifecycle => true;

        // Brings the component's lifecycle in line with its object's active state and its enabled flag.
        internal void Refresh()
        {
            if (m_Destroyed || m_GameObject == null) return;
            bool active = m_GameObject.activeInHierarchy;
            if (active && !m_Awoken)
            {
                m_Awoken = true;
                EngineLoop.Call(this, "Awake");
                if (m_Destroyed) return;
                active = m_GameObject.activeInHierarchy;
            }
            bool enable = active && m_Awoken && IsEnabledForLifecycle;
            if (enable && !m_EnabledNotified)
            {
                m_EnabledNotified = true;
                EngineLoop.Call(this, "OnEnable");
                if (this is MonoBehaviour && !m_Started && !EngineLoop.s_PendingStart.Contains((MonoBehaviour)this))
                    EngineLoop.s_PendingStart.Add((MonoBehaviour)this);
            }
            else if (!enable && m_EnabledNotified)
            {
                m_EnabledNotified = false;
                OnDisabled();
            }
        }

        internal void OnDisabled()
        {
            EngineLoop.Call(this, "OnDisable");
            if (!m_GameObject.activeInHierarchy) Coroutine.StopAll(this);
        }

        internal void DestroyComponent()
        {
            if (m_Destroyed) return;
            if (m_EnabledNotified) { m_EnabledNotified = false; OnDisabled(); }
            if (m_Awoken) EngineLoop.Call(this, "OnDestroy");
            Coroutine.StopAll(this);
            m_DestroyCts?.Cancel();
            m_GameObject?.m_Components.Remove(this); // none for a component made with new
            if (this is MonoBehaviour mb) { EngineLoop.s_Behaviours.Remove(mb); EngineLoop.s_PendingStart.Remove(mb); }
            MarkDestroyed();
        }

        internal CancellationToken DestroyToken
        {
            get
            {
                if (m_DestroyCts == null) { m_DestroyCts = new CancellationTokenSource(); if (m_Destroyed) m_DestroyCts.Cancel(); }
                return m_DestroyCts.Token;
            }
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; GameObject.Refresh(this); }
        }

        public bool isActiveAndEnabled => !m_Destroyed && m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && m_Awoken;
        internal override bool IsEnabledForLifecycle => m_Enabled;
    }

    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;
        public CancellationToken destroyCancellationToken => DestroyToken;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)EngineLoop.Call(this, methodName));
        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopCoroutine(IEnumerator routine) => Coroutine.StopRoutine(this, routine);
        public void StopAllCoroutines() => Coroutine.StopAll(this);

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Coroutine.Start(this, Invoker(methodName, time, repeatRate), methodName);
        public void CancelInvoke() => Coroutine.StopAll(this, invokesOnly: true);
        public void CancelInvoke(string methodName) => Coroutine.StopAll(this, methodName);
        public bool IsInvoking(string methodName) => Coroutine.s_Running.Any(c => c.m_Owner == this && c.m_Invoke == methodName);

        IEnumerator Invoker(string methodName, float time, float repeatRate)
        {
            if (time > 0) yield return new WaitForSeconds(time);
            do
            {
                if (isActiveAndEnabled || repeatRate < 0) EngineLoop.Call(this, methodName);
                if (repeatRate < 0) yield break;
                yield return new WaitForSeconds(repeatRate);
            } while (true);
        }
    }
}
