/*
 * Item in the settings context menu: a click plays a sound, runs the configured action and, unless
 * told otherwise, hides the menu. If a submenu is assigned, hovering moves it to the item's
 * position and shows it. It hides again only once the pointer has left both the item and the
 * submenu, which is checked on leaving either one.
 */
using JalroLix.UI;
using Tangle.App.Services.AudioFX;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
    [RequireComponent(typeof(RectTransform))]

    public class SettingsContextMenuUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private Button button;

        [SerializeField]
        private Image arrow;

        [Space]

        [SerializeField]
        private UnityEvent onClickAction;

        [Header("Optional Fields")]

        [SerializeField]
        private RectTransform subMenu;

        [SerializeField]
        private bool doNotCloseContextMenuWhenClicked;

        private SettingsContextMenu _settingsContextMenu;

        private IAudioFXService _audioFXService;

        private ITangleLogger _logger;

        private Observer _subMenuObserver;

        private RectTransform _rectTransform;

        [Inject]
        private void Construct(SettingsContextMenu settingsContextMenu, IAudioFXService audioFXService, ITangleLogger logger)
        {
            _audioFXService = audioFXService;
            _settingsContextMenu = settingsContextMenu;
            _logger = logger;
        }

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();

            button.onClick.AddListener(OnItemClicked);

            // The arrow marks items that have a submenu.
            arrow.enabled = subMenu != null;

            if (subMenu != null)
            {
                // Passes OnSubMenuExit to an observer of the submenu's object as its exit
                // callback. The observer is stopped in OnDestroy.
                _subMenuObserver = new Observer(subMenu.gameObject);
                _subMenuObserver.Exit(OnSubMenuExit);
            }
        }

        void OnDisable()
        {
            ToggleSubMenu(false);
        }

        private void OnDestroy()
        {
            if (button) button.onClick.RemoveListener(OnItemClicked);

            if (_subMenuObserver != null) _subMenuObserver.Stop();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (subMenu == null) return;

            subMenu.position = _rectTransform.position;
            ToggleSubMenu(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (subMenu == null) return;

            // Moving from the item onto the submenu keeps the submenu open.
            if (DoesRectContainInputPosition(subMenu, eventData.position)) return;
            ToggleSubMenu(false);
        }

        private void OnSubMenuExit(PointerEventData eventData)
        {
            // Either rectangle containing the pointer keeps the submenu open, so only leaving both
            // closes it.
            if (DoesRectContainInputPosition(_rectTransform, eventData.position)) return;
            if (DoesRectContainInputPosition(subMenu, eventData.position)) return;
            ToggleSubMenu(false);
        }

        private bool DoesRectContainInputPosition(RectTransform rectTransform, Vector2 inputPosition)
        {
            // No camera is passed, so the point is tested as a plain screen point, as for an
            // overlay canvas.
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, inputPosition);
        }

        private void ToggleSubMenu(bool show)
        {
            if (subMenu != null) subMenu.gameObject.SetActive(show);
        }

        private void OnItemClicked()
        {
            _audioFXService.Play(AudioKey.CLICK);

            // Exceptions from the action are logged rather than thrown, so the closing steps below
            // still run.
            try
            {
                onClickAction?.Invoke();
            }
            catch (System.Exception exception)
            {
                _logger.Exception(exception);
            }

            if (doNotCloseContextMenuWhenClicked) return;
            if (subMenu != null) subMenu.gameObject.SetActive(false);
            // Hides the context menu object directly, without changing the toggle's value.
            _settingsContextMenu.SetVisibility(false);
        }
    }
}
