/*
 * Fills the context menu opened on empty background with six actions: create a sticky, upload an
 * image, create a room, create a link, zoom in and zoom out. Zenject injection supplies the
 * viewport and the four factories, and until it runs ProvideMenuItems adds nothing. Each action
 * uses the click position, converted once to a world point on the z = 0 plane, so an item acts
 * where the menu was opened and not where the pointer is when it is chosen.
 */
using System.Collections.Generic;
using JalroLix.Core.Unity;
using Cysharp.Threading.Tasks;
using Tangle.App.Unity.Entities;
using Tangle.App.UI;
using Tangle.Unity;
using UnityEngine;
using UnityEngine.Localization;
using Zenject;

// ReSharper disable InconsistentNaming

namespace Tangle.App.Unity
{
    public class BackgroundContextMenuItems : MonoBehaviour, IContextMenuItemProvider
    {
        [Header("Localization")]
        [SerializeField] private LocalizedString createSticky;
        [SerializeField] private LocalizedString uploadImage;
        [SerializeField] private LocalizedString createRoom;
        [SerializeField] private LocalizedString createLink;
        [SerializeField] private LocalizedString zoomIn;
        [SerializeField] private LocalizedString zoomOut;
        
        [Header("Zoom")]
        [SerializeField] private float zoomAmount = 4f;
        [SerializeField] private float zoomTime = 0.3f;

        //These are optional. If we dont provide them, they wont show up in the menu.
        private bool _setup;
        private ViewportSystem _viewportSystem;
        private StickyFactory _stickyFactory;
        private ImageFactory _imageFactory;
        private RoomFactory _roomFactory;
        private SmartUrlFactory _smartUrlFactory;

        [Inject]
        public void Construct(ViewportSystem viewportSystem, StickyFactory stickyFactory, ImageFactory imageFactory,
            RoomFactory roomFactory, SmartUrlFactory smartUrlFactory)
        {
            // Only injection sets this flag, so a component that was never injected leaves the
            // menu unchanged instead of reaching for null factories.
            _setup = true;
            _viewportSystem = viewportSystem;
            _roomFactory = roomFactory;
            _imageFactory = imageFactory;
            _stickyFactory = stickyFactory;
            _smartUrlFactory = smartUrlFactory;
        }

        public void ProvideMenuItems(List<ContextMenuItem> items, Float2 screenPoint)
        {
            if (!_setup) return;

            // Converted once, while the menu opens, and captured by every lambda below. Zeroing z
            // puts created entities on the board plane whatever depth the camera conversion
            // returns.
            var worldPoint = _viewportSystem.Viewport.Camera.ScreenToWorldPoint(screenPoint.AsVector3());
            worldPoint.z = 0;

            items.Add(new ContextMenuItem(createSticky.GetLocalizedString(),
                async () =>
                {
                    // Awaited so the new sticky can go straight into text editing. If the factory
                    // yields anything that is not a StickyEntity, nothing further happens. The
                    // token cancels creation if this component is destroyed.
                    if (await _stickyFactory.Create(worldPoint.AsFloat3(), this.GetCancellationTokenOnDestroy()) is
                        StickyEntity sticky)
                    {
                        sticky.BeginEditingText();
                    }
                }
            ));

            items.Add(new ContextMenuItem(uploadImage.GetLocalizedString(),
                () =>
                {
                    // Forget detaches the task, so the menu callback returns at once.
                    _imageFactory.TryCreateFromFileSelection(worldPoint.AsFloat3(), this.GetCancellationTokenOnDestroy())
                        .Forget();
                }
            ));

            items.Add(new ContextMenuItem(createRoom.GetLocalizedString(),
                () => { _roomFactory.Create(worldPoint.AsFloat3(), this.GetCancellationTokenOnDestroy()).Forget(); }
            ));

            items.Add(new ContextMenuItem(createLink.GetLocalizedString(),
                () =>
                {
                    _smartUrlFactory.TryCreateFromInputField(worldPoint.AsFloat3(), this.GetCancellationTokenOnDestroy())
                        .Forget();
                }
            ));

            items.Add(new ContextMenuItem(zoomIn.GetLocalizedString(),
                () => _viewportSystem.Viewport.ZoomToScreen(screenPoint.AsVector2(), zoomAmount, zoomTime)));

            // Same call as zoom in with the amount negated, so the two items zoom by equal and
            // opposite steps around the clicked screen point.
            items.Add(new ContextMenuItem(zoomOut.GetLocalizedString(),
                () => _viewportSystem.Viewport.ZoomToScreen(screenPoint.AsVector2(), -zoomAmount, zoomTime)));
        }
    }
}
