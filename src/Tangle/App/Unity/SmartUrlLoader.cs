/*
 * Loader view for a smart URL bit. It restyles itself whenever the bit's colour changes and shows
 * or hides itself through its CanvasGroup. Construct subscribes to ColorChanged and immediately
 * applies the current colour, and OnDestroy unsubscribes.
 */
using JalroLix.Style;
using Tangle.Unity;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    [RequireComponent(typeof(CanvasGroup))]
    public class SmartUrlLoader : MonoBehaviour
    {
        [SerializeField] GameObject[] selectTargets;
        [Space]
        [SerializeField] Stylable[] stylables;
        [SerializeField] StyleComponent styleComponent;

        ITangleLogger _logger;

        CanvasGroup _canvasGroup;

        SmartUrlBitModel _smartUrlBit;

        public GameObject[] SelectTargets => selectTargets;
        
        [Inject]
        void Construct(SmartUrlBitModel smartUrlBitModel, ITangleLogger logger)
        {
            _logger = logger;
            _smartUrlBit = smartUrlBitModel;
            
            _smartUrlBit.ColorChanged += HandleColorChanged;
        
            HandleColorChanged(_smartUrlBit, default, _smartUrlBit.Color);
        }

        void Awake()
        {
            TryGetComponent(out _canvasGroup);
        }

        void OnDestroy()
        {
            if (_smartUrlBit != null) _smartUrlBit.ColorChanged -= HandleColorChanged;
        }

        /// <summary>
        /// Maps the new colour to a design-system colour and sets its lower-cased name as the style
        /// format, then re-applies every stylable. Any exception is logged rather than thrown into
        /// the event.
        /// </summary>
        void HandleColorChanged(SmartUrlBitModel smartUrlBitModel, Float4 oldColor, Float4 newColor)
        {
            try
            {
                var designSystemColor = Tangle.UI.DesignSystemColorUtility.GetDesignColor(newColor.AsColor(), styleComponent.Style);
                
                styleComponent.CustomFormat = designSystemColor.ToString().ToLower();

                foreach (var stylable in stylables)
                {
                    stylable.ApplyStyle();
                }
            }
            catch (System.Exception e)
            {
                _logger.Exception(e);
            }
        }

        public void ToggleVisibility(bool isVisible)
        {
            // Fetches the CanvasGroup again if it is not yet cached, for example when this runs
            // before Awake. RequireComponent ensures one exists.
            if(!_canvasGroup) TryGetComponent(out _canvasGroup);
            
            // When hidden, the loader is fully transparent and also stops blocking raycasts.
            _canvasGroup.alpha = isVisible ? 1 : 0;
            _canvasGroup.blocksRaycasts = isVisible;
        }
    }
}
