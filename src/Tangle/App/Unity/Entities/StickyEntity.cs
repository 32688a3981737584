/*
 * A sticky note entity that binds a StickyBitModel's text, color and position to an input field,
 * styled components and a realtime position. Construct builds the components from the bit and
 * subscribes to model, selection and palette events, and OnDisposed undoes those subscriptions.
 * Selecting the sticky shows the hover tab and, for a single selection, the color editor. A left
 * click while selected starts text editing, and finishing writes the changed text, a timestamp and
 * the author back, then saves. Initialize must be awaited after Construct, because it initializes
 * the positionable that Construct creates.
 */
using System;
using JalroLix.AbsurdServer;
using JalroLix.Tasks;
using JalroLix.UI;
using Cysharp.Threading.Tasks;
using Tangle.App.Input;
using Tangle.App.Services.AudioFX;
using Tangle.UI;
using Tangle.Unity;
using Zenject;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using JalroLix.Style;
using TMPro;

namespace Tangle.App.Unity.Entities
{
	public class StickyEntity : BitEntity<StickyBitModel>, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField] private TMP_InputField inputField;
		[SerializeField] private CanvasGroup inputFieldCanvasGroup;
		[SerializeField] private GameObject[] selectTargets;
		[SerializeField] private UnityEvent onHitLimit;
		[SerializeField] private Button deleteButton;
		[SerializeField] private GameObject hoverTab;
		[SerializeField] private EditEntityColorUI editEntityColorUI;
		[SerializeField] private Stylable[] stylables;
		[SerializeField] private StyleComponent styleComponent;

		private RealtimePosition _positionable;
		private IMovable _movable;
		private ISelectable _selectable;
		private IDeletable _deletable;
		private ISizable _sizable;

		private InputFieldMonitor _inputFieldMonitor;

		private SessionContext _context;
		private IAudioFXService _fx;

		public override IPositionable Positionable => _positionable;
		public override IMovable Movable => _movable;
		public override ISelectable Selectable => _selectable;
		public override IDeletable Deletable => _deletable;
		public override ISizable Sizable => null;

		/// <summary>
		/// Only SetInputFieldActivated changes this flag, so it tracks whether editing is active.
		/// </summary>
		public bool IsEditingText => inputFieldCanvasGroup.interactable;

		[Inject]
		private void Construct(SessionContext context, IAudioFXService fx)
		{
			_context = context;
			_fx = fx;

			// The name is built from the text at construction time and is not refreshed on later
			// edits.
			name = $"Sticky[{Bit.data.Text}]_{Bit.bitId}";

			inputField.textComponent.textWrappingMode = TextWrappingModes.Normal;
			inputField.text = Bit.data.Text;
			_positionable = CreateUninitializedDefaultPositionable(Bit.data);
			BindPosition(Bit.data, _positionable);
			_movable = CreateDefaultMovable(_positionable);
			_selectable = CreateDefaultSelectable(selectTargets);
			_deletable = CreateDefaultDeletable();

			_selectable.OnDeselected += OnDeselected;
			_selectable.OnSelected += OnSelected;
			_selectable.OnMultiSelected += OnMultiSelected;
			Bit.data.TextChanged += HandleRemoteTextChanged;
			Bit.data.ColorChanged += HandleBitColorChanged;
			editEntityColorUI.SelectionChanged += OnPaletteSelectionChanged;

			// Calling both handlers directly applies the current color and text now, instead of
			// waiting for a change event.
			HandleBitColorChanged(Bit.data.Color);
			HandleRemoteTextChanged(Bit.data, null, Bit.data.Text);

			deleteButton.onClick.AddListener(OnDeleteButtonClicked);

			// The field starts non-interactive and does not block raycasts, so pointer clicks
			// reach the sticky itself.
			SetInputFieldActivated(false);
		}
		
		public override async UniTask Initialize(System.Threading.CancellationToken cancellationToken)
		{
			await _positionable.Initialize(cancellationToken);
		}

		protected override void OnDisposed()
		{
			// Runs OnDeselected first, so an open edit is committed and input focus is released
			// before the handlers are detached.
			OnDeselected();

			if (_selectable != null)
			{
				_selectable.OnDeselected -= OnDeselected;
				_selectable.OnSelected -= OnSelected;
				_selectable.OnMultiSelected -= OnMultiSelected;
			}
			
			if (Bit?.data != null)
			{
				Bit.data.TextChanged -= HandleRemoteTextChanged;
				Bit.data.ColorChanged -= HandleBitColorChanged;

				if (_positionable != null)
				{
					UnBindPosition(Bit.data, _positionable);

					_positionable.Dispose();
				}
			}
			if(editEntityColorUI) editEntityColorUI.SelectionChanged -= OnPaletteSelectionChanged;
			deleteButton.onClick.RemoveListener(OnDeleteButtonClicked);

			base.OnDisposed();
		}

		private void OnDeleteButtonClicked()
		{
			// The delete is started without being awaited, so the sound plays at once.
			Positionable.UnSync();
			this.Deletable.Delete(this.GetCancellationTokenOnDestroy()).Forget();
			_fx.Play(AudioKey.ITEM_DELETE);
		}

		private void OnSelected()
		{
			FocusManger.GetInputFocus(this);
			Observe.OnPointerClick(gameObject, OnClickedWhileSelected);

			hoverTab.SetActive(true);

			// The color editor appears only for a single selection. OnMultiSelected repeats this
			// check so the editor hides once the selection grows.
			editEntityColorUI.gameObject.SetActive(!_selectable.MultiSelected);
			if(!_selectable.MultiSelected) editEntityColorUI.BeginEdit(Bit.data.Color.AsColor());
		}

		private void OnMultiSelected()
		{
			editEntityColorUI.gameObject.SetActive(!_selectable.MultiSelected);
			if(!_selectable.MultiSelected) editEntityColorUI.BeginEdit(Bit.data.Color.AsColor());
		}

		private void OnDeselected()
		{
			// The null-conditional is here because this method also runs from OnDisposed.
			FocusManger?.ReleaseInputFocus(this);
			if (IsEditingText) FinishEditingText();

			Observe.StopOnPointerClick(gameObject, OnClickedWhileSelected);

			hoverTab.SetActive(false);

			editEntityColorUI.EndEdit();
			editEntityColorUI.gameObject.SetActive(false);
		}

		private void OnClickedWhileSelected(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
				BeginEditingText();
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			hoverTab.SetActive(true);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			// While the sticky is selected, the hover tab stays visible after the pointer leaves.
			if (!_selectable.Selected)
				hoverTab.SetActive(false);
		}
		

		public void BeginEditingText()
		{
			// Selecting first runs OnSelected, which takes input focus and registers the click
			// observer before the field activates.
			if (!_selectable.Selected)
				_selectable.Select();

			SetInputFieldActivated(true);

			// Each edit session gets a new monitor, with FinishEditingText and InputFailedCallback
			// passed as its callbacks.
			_inputFieldMonitor = new InputFieldMonitor(inputField, FinishEditingText, InputFailedCallback,
				FocusManger, InputSystem, true, Logger);
			_inputFieldMonitor.SubmitPressed += InputFieldMonitorOnSubmitPressed;
			_inputFieldMonitor.CancelPressed += InputFieldMonitorOnCancelPressed;
		}

		private void InputFieldMonitorOnCancelPressed()
		{
			// Cancel takes the same path as submit, so whatever text is in the field is committed.
			FinishEditingText();
		}

		private void InputFieldMonitorOnSubmitPressed(string obj)
		{
			FinishEditingText();
		}

		private void InputFailedCallback()
		{
			_fx.Play(AudioKey.NEGATIVE_FEEDBACK);
			onHitLimit.Invoke();
		}

		private void FinishEditingText()
		{
			SetInputFieldActivated(false);

			// The model is written and saved only when the text differs, so ending an unchanged
			// edit saves nothing.
			if (Bit.data.Text != inputField.text)
			{
				Bit.data.Text = inputField.text;
				// The edit time is stored as a UTC timestamp, together with the editing user's id.
				Bit.data.LastEditedTimestamp = TimeUtils.DateTimeToTimestamp(DateTime.Now.ToUniversalTime());
				Bit.data.LastAuthorID = _context.User.userId;
				SaveBitData();
			}

			// Detaches before disposing so the monitor cannot call back into this entity after
			// editing ends. Deactivating the field above ends the edit, which can finish re-entrantly
			// first; then there is no monitor left here.
			if (_inputFieldMonitor == null) return;
			_inputFieldMonitor.SubmitPressed -= InputFieldMonitorOnSubmitPressed;
			_inputFieldMonitor.CancelPressed -= InputFieldMonitorOnCancelPressed;
			_inputFieldMonitor?.Dispose();
			_inputFieldMonitor = null;
		}

		private void SetInputFieldActivated(bool activated)
		{
			inputFieldCanvasGroup.interactable = activated;
			inputFieldCanvasGroup.blocksRaycasts = activated;

			if (activated)
				inputField.ActivateInputField();
			else
				inputField.DeactivateInputField(true);
		}

		private void HandleRemoteTextChanged(StickyBitModel stickyBitModel, string oldText, string newText)
		{
			try
			{
				// Remote text replaces the field contents, even during a local edit. Exceptions
				// are logged rather than rethrown, so the model's event is not broken.
				inputField.text = newText;
			}
			catch (Exception e)
			{
				Logger.Exception(e);
			}
		}

		private void OnDestroy()
		{
			// Covers destruction during an edit: the monitor is disposed here without detaching
			// its events.
			_inputFieldMonitor?.Dispose();
			_inputFieldMonitor = null;
		}

		private void OnPaletteSelectionChanged(Color newColor)
		{
			// A palette pick is written to the model as a Float4 and saved at once.
			Bit.data.Color = newColor.AsFloat4();
			SaveBitData();
		}
		
		private void HandleBitColorChanged(Float4 color)
		{
			try
			{
				// The raw color is mapped to a design-system color for the current style. Its
				// lowercased name becomes the style format, and every stylable then reapplies its
				// style.
				DesignSystemColor designSystemColor =
					DesignSystemColorUtility.GetDesignColor(color.AsColor(), styleComponent.Style);
				styleComponent.CustomFormat = designSystemColor.ToString().ToLower();
				foreach (var s in stylables)
				{
					s.ApplyStyle();
				}
			}
			catch (Exception e)
			{
				Logger.Exception(e);
			}
		}
	}
}
