/*
 * Keeps a canvas scaler's scale factor in step with the UI scaling preference. The factor is 0.75
 * times the preferred value.
 */
using Tangle.App.Preferences;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
    public class UIScaling : MonoBehaviour
    {
        [SerializeField] private CanvasScaler canvasScaler;

        private IPreferencesProvider _prefs;

        [Inject]
        public void Construct(IPreferencesProvider prefs)
        {
            _prefs = prefs;
            // The current value is applied first, because the event only reports later changes.
            ScalePrefChanged(prefs.UIScaling.GetValue());
            _prefs.UIScaling.PrefChanged += ScalePrefChanged;
        }

        private void ScalePrefChanged(float newScale)
        {
            // Example: a preference of 1.0 gives 0.75, and 2.0 gives 1.5.
            canvasScaler.scaleFactor = newScale * 0.75f;
        }

        private void OnDestroy()
        {
            // Skipped when Construct never ran, since nothing was subscribed.
            if (_prefs != null)
            {
                _prefs.UIScaling.PrefChanged -= ScalePrefChanged;
            }
        }
    }
}
