/*
 * Adds an "Inspect Client" entry to SRDebugger's options, which opens an immediate-mode window
 * showing the client's connection state, a disconnect button and one row per client service. The
 * constructor registers this object with SRDebug. OpenWindow creates the cancellation source and
 * the window, and the window then calls OnGUI on each GUI pass. Services with a registered runtime
 * inspector get an Open button that spawns a child window using the same token. Dispose releases
 * the token source and unregisters from SRDebug.
 */
using JalroLix.Core;
using JalroLix.Tasks;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using SRDebugger;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class ClientDebugInspector : IDisposable
    {
        private readonly IClient _client;
        private readonly List<IClientService> _clientServices;

        private Vector2 _servicesScrollPosition;
        private CancellationTokenSource _windowCancellationTokenSource;


        public ClientDebugInspector(IClient client, List<IClientService> clientServices)
        {
            _client = client;
            _clientServices = clientServices;
            // Registering as an option container is what exposes OpenWindow, with its display name
            // and category, in the SRDebugger options until Dispose removes it.
            SRDebug.Instance.AddOptionContainer(this);
        }

        [Ignore]
        public void Dispose()
        {
            // The child service windows were handed a token from this same source, so releasing it
            // affects them as well as the main window.
            CancellationTokenSourceUtility.Release(ref _windowCancellationTokenSource);
            SRDebug.Instance?.RemoveOptionContainer(this);
        }
        
        [DisplayName("Inspect Client"), Category("Client")]
        public void OpenWindow()
        {
            // OnGUI passes _windowCancellationTokenSource.Token to each service window, so this
            // must run before any of them open. The window id is the hash of the title string, so
            // reopening uses the same id.
            _windowCancellationTokenSource = new CancellationTokenSource();
            Rect windowRect = new Rect(0, 0, 480, 560);
            
            AsyncGUI.FromWindow(
                OnGUI,
                "Client Debug Inspector".GetHashCode(),
                windowRect,
                "Client Debug Inspector",
                true, 
                _windowCancellationTokenSource.Token).Forget();
        }

        /// <summary>
        /// complete is handed in by AsyncGUI.FromWindow and is invoked by the X button.
        /// </summary>
        private void OnGUI(Action complete)
        {
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.FlexibleSpace();
                if (GUILayout.Button("X"))
                    complete();
            }
            
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label("Connection State:");
                GUILayout.FlexibleSpace();
                // contentColor is global GUI state, so it is set only for this label and put back
                // to white afterwards.
                GUI.contentColor = GetConnectionColorFor(_client.ConnectionState);
                GUILayout.Label(_client.ConnectionState.ToString());
                GUI.contentColor = Color.white;
            }
            
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.FlexibleSpace();
                GUI.enabled = _client.ConnectionState != ClientConnectionState.Disconnected;
                if (GUILayout.Button("Disconnect"))
                {
                    // The returned task is not awaited; the continuation logs any fault so it does
                    // not pass unseen.
                    _client.Disconnect(new RequestedDisconnect()).ContinueWith(disconnectTask =>
                        {
                            if (disconnectTask.Exception != null)
                            {
                                Debug.LogException(disconnectTask.Exception);
                            }
                        });
                }

                GUI.enabled = true;
            }

            GUILayout.Label("Services");

            // The scroll position is passed in and read back on each pass. Without storing it at
            // the end of the scope, the view would return to the top every frame.
            using (var scrollView = new GUILayout.ScrollViewScope(_servicesScrollPosition))
            {
                foreach (var service in _clientServices)
                {
                    using (new GUILayout.HorizontalScope())
                    {
                        // The dot and its colour come from the client's connection state, so every
                        // service row shows the same symbol.
                        GUI.contentColor = GetConnectionColorFor(_client.ConnectionState);
                        GUILayout.Label(GetConnectionSymbolFor(_client.ConnectionState));
                        GUI.contentColor = Color.white;
                        GUILayout.Label(service.GetType().Name);

                        GUILayout.FlexibleSpace();

                        // Lets see if we have an inspector
                        if (RuntimeInspectorIndex.TryGetInspectorTypeFor(service.GetType(), out var inspector))
                        {
                            if (GUILayout.Button("Open", GUILayout.ExpandWidth(false)))
                            {
                                // A new inspector is built on each click, with the service as its
                                // constructor argument, so it starts with no history; for example,
                                // a BitAlertProviderInspector opens with an empty log.
                                var inspectorInstance = (RuntimeInspector)Activator.CreateInstance(inspector, args: service);

                                // The child window's id is the hash of the service's type name,
                                // and it uses the main window's cancellation token.
                                AsyncGUI.FromWindow(close =>
                                        {
                                            using (new GUILayout.HorizontalScope())
                                            {
                                                GUILayout.FlexibleSpace();
                                                if (GUILayout.Button("X")) close();
                                            }
                    
                                            // Draw service
                                            inspectorInstance.OnInspectorGUI();
                                        }, 
                                        service.GetType().Name.GetHashCode(), 
                                        new Rect(0, 0, 380, 480), 
                                        service.GetType().Name, 
                                        true, 
                                        _windowCancellationTokenSource.Token,
                                        () =>
                                        {
                                            // This callback, passed last to FromWindow, disposes
                                            // the inspector if it implements IDisposable; for
                                            // BitAlertProviderInspector that detaches its event
                                            // handlers.
                                            if (inspectorInstance is IDisposable disposable)
                                            {
                                                disposable.Dispose();
                                            }
                                        })
                                    .Forget();
                            }
                        }
                        
                        
                        GUI.enabled = _client.ConnectionState != ClientConnectionState.Disconnected;
                        // The row's X disconnects only this service, and it is enabled under the
                        // same client-state rule as the main Disconnect button.
                        if (GUILayout.Button("X", GUILayout.ExpandWidth(false)))
                            service.Disconnect(new RequestedDisconnect());
                        GUI.enabled = true;
                    }
                }

                _servicesScrollPosition = scrollView.scrollPosition;
            }
        }

        private Color GetConnectionColorFor(ClientConnectionState connectionState)
        {
            // Orange (1, 0.65, 0) marks Connecting; any state other than the three listed falls
            // back to white.
            return connectionState switch
            {
                ClientConnectionState.Disconnected => Color.red,
                ClientConnectionState.Connecting => new Color(1f, 0.65f, 0),
                ClientConnectionState.Connected => Color.green,
                _ => Color.white
            };
        }

        private string GetConnectionSymbolFor(ClientConnectionState connectionState)
        {
            // The symbol goes from an empty to a filled circle as the state moves toward
            // Connected; any other state shows "?".
            return connectionState switch
            {
                ClientConnectionState.Disconnected => "○",
                ClientConnectionState.Connecting => "◎",
                ClientConnectionState.Connected => "◉",
                _ => "?"
            };
        }
    }
}
