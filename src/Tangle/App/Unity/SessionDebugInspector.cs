/*
 * Adds a "Client" entry to the SRDebugger options panel that opens an IMGUI window for one
 * session. The window shows the session's connection state, a Disconnect button and a scrolling
 * row per session service. Rows whose service type resolves through RuntimeInspectorIndex get an
 * Open button that spawns a child window for that inspector. The main window and every child
 * window share one cancellation token, which Dispose releases before removing the option
 * container.
 */
using System;
using System.ComponentModel;
using System.Threading;
using JalroLix.Core;
using JalroLix.Tasks;
using Cysharp.Threading.Tasks;
using SRDebugger;
using Tangle.Avatar.Unity;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class SessionDebugInspector : IDisposable
    {
        private readonly Session _session;
        private readonly System.Collections.Generic.List<ISessionService> _sessionServices;
        
        private Vector2 _servicesScrollPosition;
        private CancellationTokenSource _windowCancellationTokenSource;
        
        public SessionDebugInspector(Session session, System.Collections.Generic.List<ISessionService> sessionServices)
        {
            _session = session;
            _sessionServices = sessionServices;
            
            // Registering in the constructor is what makes OpenWindow appear in the panel, so
            // Dispose must run to remove it.
            SRDebug.Instance.AddOptionContainer(this);
        }
        
        /// <summary>
        /// Ignore keeps Dispose from being listed as a button in the debug panel.
        /// </summary>
        [Ignore]
        public void Dispose()
        {
            CancellationTokenSourceUtility.Release(ref _windowCancellationTokenSource);
            // The null-conditional lets Dispose finish even when SRDebug.Instance is null.
            SRDebug.Instance?.RemoveOptionContainer(this);
        }

        [Category("Client")]
        [DisplayName("Inspect Session")]
        public void OpenWindow()
        {
            // Child windows opened from this window reuse this token, so releasing it in Dispose
            // closes them together.
            _windowCancellationTokenSource = new CancellationTokenSource();
            
            var rect = new Rect(0f, 0f, 480f, 560f);
            var title = "Session Debug Inspector";
            // The window id comes from the title's hash code; child windows use their service type
            // name's hash code instead.
            AsyncGUI.FromWindow(OnGUI, title.GetHashCode(), rect, title, true, 
                _windowCancellationTokenSource.Token).Forget();
        }
        
        private void OnGUI(Action complete)
        {
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.FlexibleSpace();
                // Calling complete ends this window's AsyncGUI loop.
                if (GUILayout.Button("X")) complete();
            }

            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label("Connection State:");
                GUILayout.FlexibleSpace();
                // contentColor is global GUI state, so it is reset to white after the label to
                // keep later controls from being tinted.
                GUI.contentColor = GetConnectionColorFor(_session.ConnectionState);
                GUILayout.Label(_session.ConnectionState.ToString());
                GUI.contentColor = Color.white;
            }
            
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.FlexibleSpace();
                // The button is disabled while the session is already Disconnected; GUI.enabled is
                // restored right after so other controls stay active.
                GUI.enabled = _session.ConnectionState != SessionConnectionState.Disconnected;
                if (GUILayout.Button("Disconnect")) _session.Disconnect(new RequestedDisconnect());
                GUI.enabled = true;
            }

            GUILayout.Label("Services");
            
            // IMGUI holds no scroll state between frames, so the position is passed in here and
            // stored back after the scope.
            using (var scrollScope = new GUILayout.ScrollViewScope(
                _servicesScrollPosition))
            {
                foreach (var service in _sessionServices)
                {
                    using (new GUILayout.HorizontalScope())
                    {
                        // The symbol and colour on each row come from the session's connection
                        // state.
                        GUI.contentColor = GetConnectionColorFor(_session.ConnectionState);
                        GUILayout.Label(GetConnectionSymbolFor(_session.ConnectionState));
                        GUI.contentColor = Color.white;
                        GUILayout.Label(service.GetType().Name);
                        GUILayout.FlexibleSpace();

                        // Services with no matching inspector get no Open button.
                        if (RuntimeInspectorIndex.TryGetInspectorTypeFor(service.GetType(), out var inspectorType))
                        {
                            if (GUILayout.Button("Open", GUILayout.ExpandWidth(false)))
                            {
                                // This creates the inspector with the service itself as the
                                // constructor argument, as TryCreateInspectorFor does.
                                var inspectorInstance = (RuntimeInspector)Activator.CreateInstance(inspectorType, service);
                                // Each click makes a new inspector instance and window; the
                                // window's own X button closes it through close.
                                var rect2 = new Rect(0f, 0f, 380f, 480f);

                                AsyncGUI.FromWindow((close) =>
                                {
                                    using (new GUILayout.HorizontalScope())
                                    {
                                        GUILayout.FlexibleSpace();
                                        if (GUILayout.Button("X"))
                                        {
                                            close?.Invoke();
                                        }
                                    }
                                    
                                    // The inspector draws itself below the close button on every
                                    // GUI pass.
                                    inspectorInstance.OnInspectorGUI();
                                }, service.GetType().Name.GetHashCode(), rect2, service.GetType().Name, true, 
                                    _windowCancellationTokenSource.Token, () =>
                                    {
                                        (inspectorInstance as IDisposable)?.Dispose();
                                    }).Forget();
                            }
                        }
                        
                        GUI.enabled = _session.ConnectionState != SessionConnectionState.Disconnected;
                        // This button disconnects only this service, and is disabled while the
                        // session is Disconnected.
                        if (GUILayout.Button("X", GUILayout.ExpandWidth(false))) service.Disconnect(new RequestedDisconnect());
                        GUI.enabled = true;
                    }                    
                }

                _servicesScrollPosition = scrollScope.scrollPosition;
            }
        }
        
        /// <summary>
        /// Any state not listed falls back to white; the symbol lookup below falls back to "?".
        /// </summary>
        private Color GetConnectionColorFor(SessionConnectionState connectionState) =>
            connectionState switch
            {
                SessionConnectionState.Disconnected => Color.red,
                SessionConnectionState.Connecting => new Color(1, 0.65f, 0),
                SessionConnectionState.Connected => Color.green,
                _ => Color.white,
            };

        private string GetConnectionSymbolFor(SessionConnectionState connectionState) =>
            connectionState switch
            {
                SessionConnectionState.Disconnected => "○",
                SessionConnectionState.Connecting => "◎",
                SessionConnectionState.Connected => "◉",
                _ => "?",
            };
    }
}
