/*
 * Opens a membership-dependent link when Open is called. The feature set answers with a nested
 * union: its second case means no membership and only logs a warning; otherwise a portal URL is
 * opened, and any other outcome opens a fixed pricing page.
 */
using Tangle.App;
using Tangle.App.Services.AudioFX;
using UnityEngine;
using OneOf;
using Zenject;

namespace Tangle.UI
{
    public class OpenMemberServerURLButton : MonoBehaviour
    {
        IFeatureSet _featureSet;
        IUrlOpener _urlOpener;
        ITangleLogger _logger;
        IAudioFXService _audioFx;

        [Inject]
        public void Construct(
            IFeatureSet featureSet,
            IUrlOpener urlOpener,
            IAudioFXService audioFx,
            ITangleLogger logger)
        {
            _featureSet = featureSet;
            _urlOpener = urlOpener;
            _audioFx = audioFx;
            _logger = logger;
        }

        public void Open()
        {
            if (_featureSet.GetServerAdminUrlForCurrentMembership().TryPickT1(out var noMembership, out var res1))
            {
                _logger.Warning("Cannot open member server url. No membership assigned to feature set.");
                return;
            }

            if (res1.TryPickT0(out var portalUrl, out var notAdmin))
                _urlOpener.OpenURL(portalUrl);
            else
                _urlOpener.OpenURL("https://vendor.example/pricing");

            // Reached only after a URL was opened, so the no-membership path stays silent.
            _audioFx.Play(AudioKey.CLICK);
        }
    }
}
