/*
 * Records every texture load and save request that the cache's two queues announce through
 * OnRequestQueued, and shows them in IMGUI windows opened from an SRDebugger option. OpenWindow
 * opens three windows at once: one per queue, both drawn by ShowQueue and ShowRequests, and a
 * controls window for purging the cache and showing size and memory figures. The request lists,
 * the per-window toggles and the stats fields are shared between the event handlers and the GUI
 * callbacks. The constructor subscribes to both queues and registers with SRDebugger, and Dispose
 * undoes both and cancels any open windows.
 */
using JalroLix.Core;
using JalroLix.Tasks;
using SRDebugger;
using Tangle.Avatar.Unity;
using UnityEngine;
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Tangle.App.Localization;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine.Profiling;

namespace Tangle.App.Unity
{
    /// <summary>
    /// Marked for UnityTextureCache; the app's installer creates it with the cache itself, the
    /// argument RuntimeInspectorIndex also hands an inspector.
    /// </summary>
    [RuntimeInspectorAttribute(typeof(UnityTextureCache))]
    public class TextureCacheInspector : IDisposable
    {
        /// <summary>
        /// Number of trailing id characters ShowRequests keeps; ids of this length or shorter are
        /// shown whole.
        /// </summary>
        private const int IdLengthLimit = 40;

        #region Fields
        /// <summary>
        /// Keeps every request seen since construction until it is cleared by hand, so these lists
        /// grow as the queues are used.
        /// </summary>
        private List<IQueueable> _loadingRequests = new List<IQueueable>();
        /// <summary>
        /// Filled by OnSaveQueued, then shown and emptied only through the saving window.
        /// </summary>
        private List<IQueueable> _savingRequests = new List<IQueueable>();
            
        /// <summary>
        /// The queues are read from the cache once, in the constructor, and the same instances are
        /// used for subscribing, unsubscribing and display.
        /// </summary>
        private readonly UnityTextureCache _unityTextureCache;
        private readonly TextureLoadingQueue _textureLoadingQueue;
        private readonly TextureSavingQueue _textureSavingQueue;
        
        /// <summary>
        /// One source covers all three windows from the latest OpenWindow call, and cancelling it
        /// closes them together.
        /// </summary>
        private CancellationTokenSource _windowCancellationTokenSource;
        
        /// <summary>
        /// Each toggle belongs to one window and is passed by ref into ShowQueue; false hides
        /// requests whose status is Succesful.
        /// </summary>
        private bool _showCompleteLoading = false;
        private bool _showCompleteSaving = false;
        
        /// <summary>
        /// Snapshot values set only by CalculateStats and zero until the first OpenWindow; the two
        /// long fields are in whole megabytes.
        /// </summary>
        private int _numCacheFiles = 0;
        private long _cacheSize = 0;
        private long _appMemoryUsed = 0;
        #endregion
        
        
        #region Lifecycle
        public TextureCacheInspector(UnityTextureCache unityTextureCache)
        {
            _unityTextureCache = unityTextureCache;
            _textureLoadingQueue = _unityTextureCache.TextureLoadingQueue;
            _textureSavingQueue = _unityTextureCache.TextureSavingQueue;
            
            // Only requests queued after construction are recorded; Dispose must unsubscribe or
            // the queues keep this object alive.
            _textureLoadingQueue.OnRequestQueued += OnLoadQueued;
            _textureSavingQueue.OnRequestQueued += OnSaveQueued;
            // Registering makes OpenWindow show up in SRDebugger under its Category and
            // DisplayName.
            SRDebug.Instance.AddOptionContainer(this);
        }
        
        /// <summary>
        /// Ignore keeps Dispose from being listed as an SRDebugger option next to OpenWindow.
        /// </summary>
        [Ignore]
        public void Dispose()
        {
            // Unregistering first removes the option before the lists are emptied and the handlers
            // are detached.
            SRDebug.Instance?.RemoveOptionContainer(this);
            _loadingRequests?.Clear();
            _savingRequests?.Clear();
            if (_textureLoadingQueue != null)
            {
                _textureLoadingQueue.OnRequestQueued -= OnLoadQueued;
            }
            if (_textureSavingQueue != null)
            {
                _textureSavingQueue.OnRequestQueued -= OnSaveQueued;
            }
            // Releasing the source ends whatever windows the last OpenWindow started.
            CancellationTokenSourceUtility.Release(ref _windowCancellationTokenSource);
        }

        
        
        /// <summary>
        /// Loaders and savers are stored as IQueueable, so both lists go through the same ShowQueue
        /// path; a request announced twice is listed twice.
        /// </summary>
        private void OnLoadQueued(TextureLoader obj)
        {
            _loadingRequests.Add(obj);
        }
        
        private void OnSaveQueued(TextureSaver obj)
        {
            _savingRequests.Add(obj);
        }
        #endregion

        
        #region Window
        [Category("Client")]
        [DisplayName("Texture Cache")]
        public void OpenWindow()
        {
            // A new source is made on every open, so windows from an earlier open keep running on
            // the old token.
            _windowCancellationTokenSource = new CancellationTokenSource();

            var rect = new Rect(0f, 0f, 480f, 560f);
            var title = "Texture Cache: Loading Requests";
            
            // Window ids come from title hashes, so the three windows get distinct ids and
            // reopening reuses them.
            AsyncGUI.FromWindow(LoadingGUI, title.GetHashCode(), rect, title, 
            true, _windowCancellationTokenSource.Token).Forget();
            
            // The saving window starts at x 485, leaving a 5 pixel gap after the 480 wide loading
            // window; the controls window sits below at y 565.
            rect = new Rect(485f, 0f, 480f, 560f);
            title = "Texture Cache: Saving Requests";
            
            AsyncGUI.FromWindow(SavingGUI, title.GetHashCode(), rect, title, 
                true, _windowCancellationTokenSource.Token).Forget();

            // Stats are worked out once on open and after that only when the button is pressed, so
            // the numbers can be out of date.
            CalculateStats();
            rect = new Rect(0f, 565, 300f, 300f);
            title = "Texture Cache Controls";
            
            AsyncGUI.FromWindow(CacheGUI, title.GetHashCode(), rect, title, 
                true, _windowCancellationTokenSource.Token).Forget();
        }

        /// <summary>
        /// Calling complete ends only this controls window; the two queue windows stay open.
        /// </summary>
        public void CacheGUI(Action complete)
        { 
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.FlexibleSpace();
                if (GUILayout.Button("X")) complete();
            }

            if (GUILayout.Button("Purge Cache", GUILayout.ExpandWidth(false)))
            {
                // Purging does not refresh the stats, so the figures stay stale until Calculate
                // Stats is pressed.
                _unityTextureCache.CleanCache(forceDelete:true);
            }
            if (GUILayout.Button("Calculate Stats"))
            {
                CalculateStats();
            }
            GUILayout.Label($"Cache files:\t{_numCacheFiles}", GUILayout.ExpandWidth(false));
            GUILayout.Label($"Cache disk size:\t{_cacheSize} mb", GUILayout.ExpandWidth(false));
            GUILayout.Label($"App memory:\t{_appMemoryUsed} mb", GUILayout.ExpandWidth(false));
        }

        private void CalculateStats()
        {
            _numCacheFiles = _unityTextureCache.NumFilesInCache;
            // Integer division rounds down to whole MB; for example, 3,145,727 bytes shows as 2
            // mb.
            _cacheSize = _unityTextureCache.CacheSize / 1024 / 1024;
            // Reserved memory is rounded down to whole megabytes in the same way as the cache
            // size.
            _appMemoryUsed = Profiler.GetTotalReservedMemoryLong() / 1024 / 1024;
        }
        
        /// <summary>
        /// Loading and saving windows differ only in the queue, list and toggle they pass to
        /// ShowQueue.
        /// </summary>
        public void LoadingGUI(Action complete)
        {
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.FlexibleSpace();
                if (GUILayout.Button("X")) complete();
            }

            ShowQueue(_textureLoadingQueue, _loadingRequests, ref _showCompleteLoading);
        }
        
        public void SavingGUI(Action complete)
        {
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.FlexibleSpace();
                if (GUILayout.Button("X")) complete();
            }

            ShowQueue(_textureSavingQueue, _savingRequests, ref _showCompleteSaving);
        }

        /// <summary>
        /// showComplete is passed by ref so the loading and saving windows each keep their own
        /// toggle.
        /// </summary>
        public void ShowQueue(IQueue queue, List<IQueueable> requests, ref bool showComplete)
        {
            using (new GUILayout.HorizontalScope())
            {
                // The toggle's new value is written back through the ref on every GUI pass.
                showComplete = GUILayout.Toggle(showComplete, "Show Succesful Requests");
            }
            using (new GUILayout.HorizontalScope())
            {
                // A MaxConcurrent of 0 is shown as unlimited, and the down button is disabled
                // there so it cannot go below 0.
                var maxConcurrentText = queue.MaxConcurrent == 0 ? "∞" : queue.MaxConcurrent.ToString();
                GUILayout.Label($"Max Concurrent: {maxConcurrentText}");
                if (GUILayout.Button("↑", GUILayout.ExpandWidth(false)))
                {
                    // Increasing has no upper bound here.
                    queue.MaxConcurrent++;
                }

                GUI.enabled = queue.MaxConcurrent > 0;
                if (GUILayout.Button("↓", GUILayout.ExpandWidth(false)))
                {
                    queue.MaxConcurrent--;
                }

                GUI.enabled = true;
            }
            using (new GUILayout.HorizontalScope())
            {
                if (queue.MaxConcurrent == 0)
                {
                    // With no limit, only the count of sent requests is shown, since a ratio has
                    // no meaning.
                    GUILayout.Label($"Current Load: {queue.NumSent}", GUILayout.ExpandWidth(false));
                }
                else
                {
                    // Capacity is formatted as a whole percentage, for example 0.5 shows as 50 %.
                    GUILayout.Label($"Capacity: {queue.NumSent}/{queue.MaxConcurrent} ({queue.Capacity.ToString("P0")}) Pending: {queue.NumQueued}", 
                        GUILayout.ExpandWidth(false));
                }
            }
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label("Status:");
                // Green marks a running queue and orange an idle one.
                GUI.contentColor = queue.IsQueueRunning ? Color.green : new Color(1, 0.65f, 0);
                GUILayout.Label(queue.IsQueueRunning ? "Running" : "Idle");
                GUI.contentColor = Color.white;
                
                GUILayout.FlexibleSpace();
                // Clear All empties only this display list; the queue itself is left alone.
                GUI.enabled = requests.Count > 0;
                if (GUILayout.Button("Clear All", GUILayout.ExpandWidth(false)))
                {
                    // Requests queued later are added again by the handlers, so the list fills up
                    // once more.
                    requests.Clear();
                }
                GUI.enabled = true;
            }
            
            ShowRequests(requests, showComplete);
            
        }
        
        /// <summary>
        /// The list here is the display list from the handlers, not the live queue; removing an
        /// entry does not affect the request itself.
        /// </summary>
        public void ShowRequests(List<IQueueable> queue, bool showComplete)
        {
            foreach (var request in queue)
            {
                // hide completed requests
                if (!showComplete && (request.Status == QueuedStatus.Succesful))
                {
                    // Only Succesful is hidden; Failed and Unreachable requests are always listed.
                    continue;
                }

                using (new GUILayout.HorizontalScope())
                {
                    GUI.contentColor = GetColorFor(request.Status);
                    GUILayout.Label(GetSymbolFor(request.Status));
                    GUI.contentColor = Color.white;
                    
                    var id = request.ID;
                    // Long ids keep only their last 40 characters behind "..."; a 50-character id
                    // shows its last 40.
                    if (id.Length > IdLengthLimit)
                    {
                        id = "..." + id.Substring(id.Length - IdLengthLimit, IdLengthLimit);
                    }
                    GUILayout.Label(id, GUILayout.ExpandWidth(false));
                    
                    GUI.contentColor = GetColorFor(request.Status);
                    GUILayout.Label($"({request.Status.ToString()})", GUILayout.ExpandWidth(false));
                    GUI.contentColor = Color.white;
                    
                    GUILayout.FlexibleSpace();
                    // The full id is logged, not the shortened label, together with any exception
                    // the request holds.
                    if (GUILayout.Button("?"))
                    {
                        Debug.Log(request.ID);
                        if (request.Exception != null)
                        {
                            Debug.LogError(request.Exception);
                        }
                    }
                    // remove selected request
                    if (GUILayout.Button("X"))
                    {
                        queue.Remove(request);
                        // Breaking right after Remove keeps the foreach from going on over a list
                        // that has changed, which would throw; the rows after it reappear on the
                        // next GUI pass.
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Failed and Unreachable share red, so the text label after the id tells them apart.
        /// </summary>
        private Color GetColorFor(QueuedStatus requestStatus) =>
            requestStatus switch
            {
                QueuedStatus.Queued => Color.grey,
                QueuedStatus.Loading => new Color(1, 0.65f, 0),
                QueuedStatus.Succesful => Color.green,
                QueuedStatus.Failed => Color.red,
                QueuedStatus.Unreachable => Color.red,
                _ => Color.white,
            };

        /// <summary>
        /// Succesful, Failed and Unreachable share one filled symbol, so colour separates success
        /// from the two failure states.
        /// </summary>
        private string GetSymbolFor(QueuedStatus requestStatus) =>
            requestStatus switch
            {
                QueuedStatus.Queued => "○",
                QueuedStatus.Loading => "◎",
                QueuedStatus.Succesful => "◉",
                QueuedStatus.Failed => "◉",
                QueuedStatus.Unreachable => "◉",
                _ => "?",
            };
        #endregion
        
    }
}
