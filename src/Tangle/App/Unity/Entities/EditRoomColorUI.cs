using System;
using System.Threading;
using JalroLix.AbsurdServer;
using JalroLix.Core.Unity;
using JalroLix.Style;
using Cysharp.Threading.Tasks;
using Tangle;
using Tangle.App.Input;
using Tangle.UI;
using Tangle.Unity;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity.Entities
{
    /// <summary>
    /// This component is responsible for handling the editing all the colors of a 
    /// room
    /// </summary>
    public class EditRoomColorUI : MonoBehaviour, IFocusable

    {
        #region Fields

        [SerializeField] private InputActionReference roomEditActionReference;
        [SerializeField] private InputActionReference cancelActionReference;
        [SerializeField] private InputActionReference confirmActionReference;
        [SerializeField] private StyleComponent styleComponent;
        [SerializeField] private Style style;
        [SerializeField] private RoomEntity room;
        [SerializeField] private Toggle paletteToggle;
        [SerializeField] private GameObject paletteContainerGameObject;
        private Color _colorBeforeEdit;


        [Header("Palette Toggles")]
        [SerializeField] private DesignColorPaletteToggle[] roomPaletteToggles;


        private PersistentDataStore _persistentDataStore;
        private IFocusManager _focusManager;
        private ITangleLogger _logger; 
        private IInputSystem _inputSystem;

        #endregion

        #region Properties
        /// <summary>
        /// True if this UI element currently has input focus.
        /// </summary>
        public bool IsInputFocused => _focusManager.CurrentFocusable == this;

        #endregion

        #region Event

        public event Action<bool> FocusChanged;

        #endregion

        #region Methods

        [Inject]
        public void Construct(PersistentDataStore persistentDataStore ,IInputSystem inputSystem, IFocusManager focusManager, ITangleLogger logger)
        {
            _persistentDataStore = persistentDataStore;
            _focusManager = focusManager;
            _inputSystem = inputSystem;
            _logger = logger;
        }

        private void OnDestroy()
        {
            if (_focusManager != null)
            {
                _focusManager.ReleaseInputFocus(this);
            }
        }

        
        private void OnEnable()
        {
            // The color is captured on every enable so the palette toggles open on the room's
            // current color, not the last one picked.
            _colorBeforeEdit = room.Bit.data.Color.AsColor();
            DesignSystemColor designSystemColor = DesignSystemColorUtility.GetDesignColor(_colorBeforeEdit, style);
            

            // The listener is added here and removed in OnDisable, so enabling and disabling
            // repeatedly never stacks handlers.
            paletteToggle.onValueChanged.AddListener(OnPaletteToggleValueChanged);

            // The palette always starts closed when editing begins, whatever state it was left in.
            paletteToggle.isOn = false;
            foreach (var paletteToggle in roomPaletteToggles)
            {
                paletteToggle.BeginEdit(designSystemColor);
                paletteToggle.SelectionChanged += OnPaletteSelectionChanged;
            }
        }


        private void OnDisable()
        {
            // Toggles may already be destroyed during scene teardown, so each one is null-checked
            // before it is touched.
            foreach (var paletteToggle in roomPaletteToggles)
            {
                if (paletteToggle)
                {
                    paletteToggle.EndEdit();
                    paletteToggle.SelectionChanged -= OnPaletteSelectionChanged;
                }
            }

            paletteToggle.onValueChanged.RemoveListener(OnPaletteToggleValueChanged);
            
            // Focus is released here as well as on confirm, so disabling the editor while the
            // palette is open never leaves it holding focus.
            _focusManager.ReleaseInputFocus(this);
        }

        /// <summary>
        /// Called when the cancel button is pressed.  This can be called independently for keyboard
        /// shortcuts or from the UI
        /// </summary>
        private void OnCanceled()
        {
            // Puts back the colour the room had before the last pick, then closes like confirm.
            if (room.Bit.data.Color.AsColor() != _colorBeforeEdit)
                ChangeColor(_colorBeforeEdit, this.GetCancellationTokenOnDestroy()).SuppressCancellationThrow().Forget();
            OnConfirmed();
        }

        /// <summary>
        /// Called when the 'OK/Yes' button is pressed or if the enter key is pressed. This can be called independently
        /// for keyboard shortcuts or from the UI 
        /// </summary>
        private void OnConfirmed()
        {
            // Confirm only closes the palette. The color was already saved when it was picked.
            paletteContainerGameObject.SetActive(false);
            OnPaletteActiveFalse();
        }

        /// <summary>
        /// Returns a task that changes the color whenever the task completes
        /// </summary>
        /// <param name="color"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async UniTask ChangeColor(Color color, CancellationToken cancellationToken)
        {
            // The previous color is read before the overwrite, so it holds the last saved color
            // rather than the one set on enable.
            _colorBeforeEdit = room.Bit.data.Color.AsColor();

            room.Bit.data.Color = color.AsFloat4();
            
            // The whole bit is sent, so any other unsaved change to the room data is persisted
            // along with the color.
            await _persistentDataStore.UpdateBits(new []{room.Bit}, cancellationToken);
        }

        private void OnPaletteToggleValueChanged(bool value)
        {
            paletteContainerGameObject.SetActive(value);
            
            // Focus is taken only on opening. Closing through the toggle does not release it;
            // confirm and End do.
            if (paletteContainerGameObject.activeSelf.Equals(true))
            {
                OnPaletteActiveTrue();
            }
        }

        private void OnPaletteActiveFalse()
        {
            _focusManager.ReleaseInputFocus(this);
        }

        private void OnPaletteActiveTrue()
        {
            _focusManager.GetInputFocus(this);
        }

        #endregion

        /// <summary>
        /// Statically ends all UI elements
        /// </summary>
        public void End()
        {
            paletteContainerGameObject.SetActive(false);
            OnPaletteActiveFalse();
            // Setting isOn to false re-enters OnPaletteToggleValueChanged with false, which just
            // deactivates the already hidden container.
            paletteToggle.isOn = false;
        }
        
        /// <summary>
        /// Returns UnityEngine.Color associated from this custom palette property
        /// </summary>
        /// <param name="designSystemColor"></param>
        /// <returns></returns>
        private Color DesignSystemColorSelection(DesignSystemColor designSystemColor)
        {
            // The style is switched to a lowercase format named after the enum value. The enum
            // names must match the style's format keys.
            styleComponent.CustomFormat = designSystemColor.ToString().ToLower();
            var color = new PropertyID("normal");
            return styleComponent.GetValue<Color>(color);
        }
        
        /// <summary>
        /// This is async void so it can serve as an event handler. Cancellation on destroy is
        /// suppressed, so a pending save never throws after the object is gone.
        /// </summary>
        private async void OnPaletteSelectionChanged(DesignSystemColor designSystemColor)
        {
            var selectedColor = DesignSystemColorSelection(designSystemColor);
            await ChangeColor(selectedColor, this.GetCancellationTokenOnDestroy())
                .SuppressCancellationThrow();
        }
        

        /// <summary>
        /// Called when this element gains or loses focus for input handling.
        /// You may bind actions in here, which should always be unbound when 
        /// the focus is lost.  See defined utility cancel/submit bindings.
        /// </summary>
        /// <param name="gainedFocus"></param>
        public void OnInputFocusChanged(bool gainedFocus)
        {
            FocusChanged?.SafeInvoke(gainedFocus, _logger.Error);
            if (_inputSystem.TangleActions == null)
            {
                return;
            }

            // make sure the binding haven't been added already - bind actions that should only be active when focused
            _inputSystem.TangleActions.UI.Cancel.Performed -= OnCanceled;
            _inputSystem.TangleActions.UI.Submit.Performed -= OnConfirmed;
            if (gainedFocus)
            {
                _inputSystem.TangleActions.UI.Cancel.Performed += OnCanceled;
                _inputSystem.TangleActions.UI.Submit.Performed += OnConfirmed;
            }
        }
    }
}
