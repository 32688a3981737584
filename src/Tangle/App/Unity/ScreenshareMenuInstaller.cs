/*
 * Registers the preview-button factory so each Create(index, info, toggle group) call instantiates
 * a new copy of the assigned prefab and injects those three arguments into its component.
 */
using Tangle.App.Streaming;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
    public class ScreenshareMenuInstaller : MonoInstaller
    {
        public ScreensharePreviewButton screensharePreviewPrefab;
        
        public override void InstallBindings()
        {
            Container.BindFactory<int, IVideoStreamOut.ScreenshareInfo, ToggleGroup, ScreensharePreviewButton, ScreensharePreviewButton.Factory>()
                .FromComponentInNewPrefab(screensharePreviewPrefab);
        }
    }
}
