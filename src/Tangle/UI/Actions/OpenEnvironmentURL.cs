/*
 * Opens the URL configured for the running environment when clicked, with an optional click sound.
 * Start must run after Construct because it reads the injected environment type to pick the first
 * matching serialized entry. The choice is cached, so clicks and direct Open calls reuse it, and
 * nothing opens when no entry matched.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace Tangle.UI.Actions
{
    [AddComponentMenu("tangle/UI/Actions/Open Environment URL")]
    public class OpenEnvironmentURL : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] EnvironmentURL[] urls;

        [Header("SoundFX")]
        [SerializeField] SoundCue clickSound;

        TangleEnvironmentSettings _environmentSettings;
        ITangleLogger _logger;
        EnvironmentURL currentUrl;

        [Inject]
        public void Construct(TangleEnvironmentSettings environmentSettings, ITangleLogger logger)
        {
            _logger = logger;
            _environmentSettings = environmentSettings;
        }

        void Start()
        {
            for (int i = 0; i < urls.Length; i++)
            {
                var url = urls[i];

                // First match wins, so with two entries for one environment the earlier is used.
                if (url.env == _environmentSettings.EnvironmentType)
                {
                    currentUrl = url;
                    return;
                }
            }

            // currentUrl stays null here, which turns Open into a no-op.
            _logger.Error($"No url found for current environment: {_environmentSettings.EnvironmentType}");
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The sound is optional; a missing cue still opens the URL.
            if (clickSound != null)
                AudioManager.Play(clickSound, default);

            Open();
        }

        public void Open()
        {
            if (currentUrl == null)
                return;

            Application.OpenURL(currentUrl.url);
        }

        [Serializable]
        class EnvironmentURL
        {
            public string url;
            public EnvironmentType env = EnvironmentType.Development;
        }
    }
}
