/*
 * An in-world text entry entity that raises submitEvent with the typed text, taking input focus
 * when selected and releasing it when deselected. Zenject calls Construct before Setup, and Setup
 * needs that order because it passes the injected world bounds to GridPosition. Setup builds grid
 * positioning, transform movement, selection over selectTargets and deletion, wires both submit
 * paths and applies a design-system style derived from the home room colour. Sizable is always
 * null, so this entity exposes no resizing. Factory is the Zenject placeholder factory used to
 * create instances.
 */
using System;
using TMPro;
using JalroLix.Style;
using Tangle.App.Input;
using Tangle.App.Unity.Entities;
using Tangle.App.Unity.Entities.Deletable;
using Tangle.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
    public class SmartUrlInputField : Entity, IFocusable
    {
        [SerializeField] Button cancelButton;
        [SerializeField] Button submitButton;
        [SerializeField] StyleComponent styleComponent;
        [SerializeField] Stylable[] stylables;
        [SerializeField] GameObject[] selectTargets;
        
        IPositionable _positionable;
        IMovable _movable;
        ISelectable _selectable;
        IDeletable _deletable;
        
        ITangleLogger _logger;
        
        [HideInInspector] public UnityEvent<string> submitEvent;
        
        DesignSystemColor _designSystemColor;
        
        TMP_InputField _inputField;

        IFocusManager _focusManager;
        
        IWorldBounds _worldBounds;

        public UnityEngine.UI.Button.ButtonClickedEvent cancelButtonClickedEvent => cancelButton.onClick;
        
        public override IMovable Movable => _movable;
        public override IPositionable Positionable => _positionable;
        public override ISelectable Selectable => _selectable;
        public override IDeletable Deletable => _deletable;
        public override ISizable Sizable => null;
        /// <summary>
        /// True only while the focus manager reports this instance as its current focusable.
        /// </summary>
        public bool IsInputFocused => _focusManager.CurrentFocusable == this;
        
        [Inject]
        public void Construct(
            IWorldBounds worldBounds,
            IFocusManager focusManager,
            ITangleLogger logger)
        {
            _worldBounds = worldBounds;
            _focusManager = focusManager;

            _logger = logger;
        }
        
        public void Setup(Color homeRoomColor)
        {
            _inputField = GetComponentInChildren<TMP_InputField>();

            // Positioning is grid-based, starts at the current world position and is limited by
            // the injected world bounds.
            _positionable = new GridPosition(                 
                    transform,
                    transform.position,
                    _worldBounds);
            _movable = new TransformMove(_positionable);
            _selectable = new GameObjectSelect(selectTargets);
            _deletable = new DeletableEntity(this);

            _selectable.OnSelected += SelectableOnSelected;
            _selectable.OnDeselected += SelectableOnDeselected;

            // The button submits whatever text the field currently holds.
            submitButton.onClick.AddListener(() => { submitEvent?.Invoke(_inputField.text); });
            // Pressing submit inside the field passes the field's own submitted string straight
            // on.
            _inputField.onSubmit.AddListener(a => { submitEvent?.Invoke(a); });

            _designSystemColor = DesignSystemColorUtility.GetDesignColor(homeRoomColor, styleComponent.Style);
            // The style ID is the design colour's enum name in lower case.
            UpdateStyle(_designSystemColor.ToString().ToLower());
        }

        void SelectableOnDeselected()
        {
            // Uses a null-conditional call, so it is also harmless when the focus manager was
            // never injected.
            _focusManager?.ReleaseInputFocus(this);
        }

        void SelectableOnSelected()
        {
            _focusManager.GetInputFocus(this);
        }

        public ClickOffEvent ClickOff
        {
            get
            {
                // Returns the ClickOffEvent on this GameObject, or logs a warning and returns null
                // when there is none.
                if (GetComponent<ClickOffEvent>())
                    return GetComponent<ClickOffEvent>();
                _logger.Warning($"No ClickOffEvent component on {name}");
                return null;
            }
        }
        
        public event Action<bool> FocusChanged;

        public TMP_InputField InputField
        {
            get
            {
                // Lazy lookup, so the property still works before Setup or after OnDisposed has
                // cleared the cached field.
                if(_inputField == null)
                    _inputField = GetComponentInChildren<TMP_InputField>();
                return _inputField;
            }
        }

        /// <summary>
        /// Sets the format on the shared style component first, so each stylable applies the new
        /// format when it re-applies its style.
        /// </summary>
        void UpdateStyle(string styleID)
        {
            styleComponent.CustomFormat = styleID;
            
            foreach (var stylable in stylables)
            {
                stylable.ApplyStyle();
            }
        }
        
        /// <summary>
        /// Forwards a focus change to FocusChanged subscribers, with true meaning focus was gained.
        /// </summary>
        public void OnInputFocusChanged(bool gainedFocus)
        {
            FocusChanged?.Invoke(gainedFocus);
        }
        
        /// <summary>
        /// Clears the cached field and gives up input focus before base disposal.
        /// </summary>
        protected override void OnDisposed()
        {
            _inputField = null;
            SelectableOnDeselected();
            base.OnDisposed();
        }
        
        public class Factory : PlaceholderFactory<SmartUrlInputField>
        {
        }
    }
}
