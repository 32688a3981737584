/*
 * Collects every TangleWebRequest that an HttpRequestQueue reports as queued and shows them in a
 * window opened from SRDebugger, along with controls for the queue's concurrency limit and its
 * current load. The constructor subscribes OnRequestQueued and registers with SRDebug. OpenWindow
 * creates the cancellation source and the window, and OnGUI redraws the limit, capacity, status
 * and one row per kept request on every GUI pass. Only requests queued after construction are
 * seen, and they stay in the local list, whatever their status, until removed by a row's X or by
 * Clear All. Dispose empties the list, unsubscribes and unregisters.
 */
using JalroLix.Core;
using JalroLix.Tasks;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using SRDebugger;
using Tangle.App.Queue;
using UnityEngine;

namespace Tangle.App.Unity
{
    [RuntimeInspector(typeof(HttpRequestQueue))]
    public class HttpRequestQueueInspector : IDisposable
    {
        private readonly HttpRequestQueue _httpRequestQueue;
        
        private CancellationTokenSource _windowCancellationTokenSource;
        /// <summary>
        /// Holds the queue's request objects themselves, so each row shows their Status, Response
        /// and age as they are at draw time.
        /// </summary>
        private List<TangleWebRequest> _requests = new();

        /// <summary>
        /// Off by default, so completed requests with a success status code stay hidden until the
        /// toggle is ticked.
        /// </summary>
        private bool _showCompleteOK = false;
        
        public HttpRequestQueueInspector(HttpRequestQueue httpRequestQueue)
        {
            _httpRequestQueue = httpRequestQueue;
            _httpRequestQueue.OnRequestQueued += OnRequestQueued;
            SRDebug.Instance.AddOptionContainer(this);
        }

        [Ignore]
        public void Dispose()
        {
            // Emptying the list and unsubscribing stops further requests from being appended once
            // the inspector is disposed.
            _requests?.Clear();
            if (_httpRequestQueue != null)
            {
                _httpRequestQueue.OnRequestQueued -= OnRequestQueued;
            }
            
            SRDebug.Instance?.RemoveOptionContainer(this);
            CancellationTokenSourceUtility.Release(ref _windowCancellationTokenSource);
        }
        
        [DisplayName("Http Queue"), Category("Client")]
        public void OpenWindow()
        {
            // This must run before the window draws. The window id is the hash of its title
            // string.
            _windowCancellationTokenSource = new CancellationTokenSource();
            Rect windowRect = new Rect(0, 0, 480, 560);
            
            AsyncGUI.FromWindow(
                OnGUI,
                "Http Queue Inspector".GetHashCode(),
                windowRect,
                "Http Queue Inspector",
                true, 
                _windowCancellationTokenSource.Token).Forget();
        }

        private void OnRequestQueued(TangleWebRequest obj)
        {
            // Every queued request is appended, so the list keeps growing until rows are removed
            // or cleared.
            _requests.Add(obj);
        }

        public void OnGUI(Action complete)
        {
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.FlexibleSpace();
                if (GUILayout.Button("X"))
                    complete();
            }
            
            using (new GUILayout.HorizontalScope())
            {
                _showCompleteOK = GUILayout.Toggle(_showCompleteOK, "Show Succesful Requests");
            }
            
            using (new GUILayout.HorizontalScope())
            {
                // A MaxConcurrent of 0 is shown as ∞, and the label branch below treats it as
                // having no limit.
                var maxConcurrent = _httpRequestQueue.MaxConcurrent == 0 ? "∞" : _httpRequestQueue.MaxConcurrent.ToString();
                GUILayout.Label("Max Concurrent: " + maxConcurrent);
                if (GUILayout.Button("↑", GUILayout.ExpandWidth(false)))
                {
                    _httpRequestQueue.MaxConcurrent++;
                }

                // ↓ is disabled at 0, so this window can lower the limit to 0 but not below. For
                // example, at 1 one click gives 0 (∞), and ↓ then greys out.
                GUI.enabled = _httpRequestQueue.MaxConcurrent > 0;
                if (GUILayout.Button("↓", GUILayout.ExpandWidth(false)))
                {
                    _httpRequestQueue.MaxConcurrent--;
                }

                GUI.enabled = true;
            }
            
            using (new GUILayout.HorizontalScope())
            {
                // With no limit only the sent count is shown. Otherwise Capacity is formatted with
                // P0, which multiplies by 100 and rounds, so a value of 0.25 shows as 25 with a
                // percent sign, next to the pending count.
                if (_httpRequestQueue.MaxConcurrent == 0)
                {
                    GUILayout.Label($"Current Load: {_httpRequestQueue.NumSent}", GUILayout.ExpandWidth(false));
                }
                else
                {
                    GUILayout.Label(
                        $"Capacity: {_httpRequestQueue.NumSent}/{_httpRequestQueue.MaxConcurrent} ({_httpRequestQueue.Capacity:P0}) Pending: {_httpRequestQueue.NumQueued}", 
                        GUILayout.ExpandWidth(false));
                }
            }
            
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label("Status:");
                // Orange (1, 0.65, 0) marks an idle queue; contentColor goes back to white
                // straight after so later labels are unaffected.
                GUI.contentColor = _httpRequestQueue.IsQueueRunning ? Color.green : new Color(1f, 0.65f, 0);
                GUILayout.Label($"{(_httpRequestQueue.IsQueueRunning ? "Running" : "Idle")}");
                GUI.contentColor = Color.white;
                GUILayout.FlexibleSpace();
                GUI.enabled = _requests.Count != 0;
                if (GUILayout.Button("Clear All", GUILayout.ExpandWidth(false)))
                {
                    _requests.Clear();
                }
                GUI.enabled = true;
            }
            
            foreach (var request in _requests)
            {
                // Successful requests are only drawn when asked for.
                if (!_showCompleteOK && request.Status == QueuedStatus.Complete && request.Response.IsSuccessStatusCode)
                {
                    continue;
                }

                using (new GUILayout.HorizontalScope())
                {
                    GUI.contentColor = GetConnectionColorFor(request.Status);
                    GUILayout.Label(GetConnectionSymbolFor(request.Status));
                    GUI.contentColor = Color.white;
                    GUILayout.Label(request.EndPoint, GUILayout.ExpandWidth(false));
                    // Response is read only for Complete requests. Sent and Queued rows get
                    // placeholder text, and every other status, such as Failed, is printed by name
                    // in red.
                    if (request.Status == QueuedStatus.Complete)
                    {
                        GUI.contentColor = request.Response.IsSuccessStatusCode ? Color.green : Color.red;
                        GUILayout.Label("(" + request.Response.StatusCode + ")", GUILayout.ExpandWidth(false));
                        GUI.contentColor = Color.white;
                    }
                    else if (request.Status == QueuedStatus.Sent)
                    {
                        GUILayout.Label("...", GUILayout.ExpandWidth(false));
                    }
                    else if (request.Status == QueuedStatus.Queued)
                    {
                        GUILayout.Label("(Queued)", GUILayout.ExpandWidth(false));
                    }
                    else
                    {
                        GUI.contentColor = Color.red;
                        GUILayout.Label($"({request.Status})", GUILayout.ExpandWidth(false));
                        GUI.contentColor = Color.white;
                    }
                    
                    if (request.Attempts > 1)
                    {
                        GUILayout.Label($"Attempts: {request.Attempts + 1} / {request.MaxAttempts}", GUILayout.ExpandWidth(false));
                    }

                    GUILayout.FlexibleSpace();
                    // N2 gives two decimals, so an age of 1.234 seconds shows as 1.23s.
                    GUILayout.Label($"{request.RequestAge.TotalSeconds:N2}s", GUILayout.ExpandWidth(false));
                    
                    // Writes diagnostics to the Unity console: the request ID, the stack trace
                    // stored on the request, and its exception if one is set.
                    if (GUILayout.Button("?"))
                    {
                        Debug.Log(request.ID);
                        Debug.Log(request.ConstructorStackTrace);
                        if (request.Exception != null)
                        {
                            Debug.LogError(request.Exception);
                        }
                    }
                    
                    // Removing from _requests while the foreach is enumerating it invalidates the
                    // enumerator, and List<T> would throw InvalidOperationException on the next
                    // step, so the loop stops at once. The remaining rows are drawn again on the
                    // next pass.
                    if (GUILayout.Button("X"))
                    {
                        _requests.Remove(request);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Failed and CouldNotAuthenticate share red; statuses not listed fall back to white.
        /// </summary>
        private Color GetConnectionColorFor(QueuedStatus requestStatus)
        {
            return requestStatus switch
            {
                QueuedStatus.Queued => Color.grey,
                QueuedStatus.Sent => new Color(1f, 0.65f, 0),
                QueuedStatus.Complete => Color.green,
                QueuedStatus.Failed => Color.red,
                QueuedStatus.CouldNotAuthenticate => Color.red,
                _ => Color.white
            };
        }

        /// <summary>
        /// Complete, Failed and CouldNotAuthenticate all use the filled circle, so only the colour
        /// tells them apart.
        /// </summary>
        private string GetConnectionSymbolFor(QueuedStatus requestStatus)
        {
            return requestStatus switch
            {
                QueuedStatus.Queued => "○",
                QueuedStatus.Sent => "◎",
                QueuedStatus.Complete => "◉",
                QueuedStatus.Failed => "◉",
                QueuedStatus.CouldNotAuthenticate => "◉",
                _ => "?"
            };
        }
    }
}
