/*
 * Adds a debug-menu action that opens a window showing an inspector for the feature set. The
 * constructor registers this object with SRDebug, and Dispose removes it and releases the window's
 * cancellation source. The window's close button releases that same cancellation source.
 */
using System;
using System.ComponentModel;
using System.Threading;
using JalroLix.Core;
using JalroLix.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class FeatureSetDebugGUI : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Serves as the SRDebug category and, through its hash, as the window id.
        /// </summary>
        private const string _category = "Feature Set";

        public event PropertyChangedEventHandler PropertyChanged;

        private readonly IFeatureSet _featureSet;
        private readonly ITangleLogger _logger;
        private RuntimeInspector _inspector;
        private CancellationTokenSource _windowCancellationTokenSource;

        public FeatureSetDebugGUI(IFeatureSet featureSet, ITangleLogger logger)
        {
            _featureSet = featureSet;
            _logger = logger;

            SRDebug.Instance.AddOptionContainer(this);
        }

        [SRDebugger.Ignore]
        public void Dispose()
        {
            SRDebug.Instance?.RemoveOptionContainer(this);
            CancellationTokenSourceUtility.Release(ref _windowCancellationTokenSource);
        }

        [Category(_category)]
        [DisplayName("Inspect Feature Set")]
        public void InspectFeatureSet()
        {
            // The lookup uses the feature set's concrete runtime type. If it fails, a warning is
            // logged and no window opens.
            if (!RuntimeInspectorIndex.TryGetInspectorTypeFor(_featureSet.GetType(), out var inspectorType))
            {
                _logger.Warning("Could not create inspector for " + _featureSet.GetType().Name);
                return;
            }

            // If the created object is not a RuntimeInspector, _inspector is null and the window
            // draws nothing.
            _inspector = Activator.CreateInstance(inspectorType, _featureSet) as RuntimeInspector;

            _windowCancellationTokenSource = new CancellationTokenSource();

            AsyncGUI.FromWindow(OnInspectorWindowGUI, _category.GetHashCode(), new Rect(0, 0, 300, 240),
                _featureSet.GetType().Name, true, _windowCancellationTokenSource.Token, null).Forget();
        }

        private void OnInspectorWindowGUI(Action complete)
        {
            if (_inspector == null)
            {
                return;
            }

            using (new GUILayout.HorizontalScope())
            {
                GUILayout.FlexibleSpace();

                // The X button ends the window through complete and releases the shared token
                // source.
                if (GUILayout.Button("X"))
                {
                    complete();
                    CancellationTokenSourceUtility.Release(ref _windowCancellationTokenSource);
                }
            }

            _inspector.OnInspectorGUI();
        }
    }
}
