/*
 * Lets a user edit one text value in place. A hover area shows a border on pointer-over and
 * switches to an input field on click, and a submit or deselect commits the text back to the
 * display. BeginEdit must run before any interaction, because it stores the prior text, creates
 * the hover observer and attaches the commit listeners. EndEdit commits once more and then
 * detaches them. Focus is taken from the shared focus manager when the field is selected and
 * returned when it is deselected, and focus changes are relayed on FocusChanged.
 */
using System;
using JalroLix.Core.Unity;
using JalroLix.UI;
using Tangle.App.Input;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
	public class EditSmartUrlContent : MonoBehaviour, IFocusable
	{
		public event Action<string> ContentSubmittedCallback;

		[SerializeField] private TextMeshProUGUI contentText;
		[SerializeField] private GameObject hoverContainer;
		[SerializeField] private Image hoverBorderImage;
		[SerializeField] private GameObject editContainer;
		[SerializeField] private TMP_InputField inputField;

		[Header("Optional UI")]
		[SerializeField] private TextMeshProUGUI placeholderText;
		
		private ITangleLogger _logger;
		private IInputSystem _inputSystem;
		private Observer _hoverUIObserver;

		private bool _canSubmissionBeNull;
		private string _textBeforeEdit;
		
		private IFocusManager _focusManager;
		
		public bool IsInputFocused => _focusManager.CurrentFocusable == this;	

		#region IFocusable
		public event Action<bool> FocusChanged;

		#endregion
		
		[Inject]
		private void Construct(
			ITangleLogger logger, 
			IFocusManager focusManager,
			IInputSystem inputSystem)
		{
			_logger = logger;
			_inputSystem = inputSystem;
			_focusManager = focusManager;

			// These two listeners last for the component's whole lifetime, independent of edit
			// sessions, and are removed in OnDestroy.
			inputField.onSelect.AddListener(GetFocus);
			inputField.onDeselect.AddListener(ReleaseFocus);
		}

		private void OnDestroy()
		{
			inputField.onSelect.RemoveListener(GetFocus);
			inputField.onDeselect.RemoveListener(ReleaseFocus);
		}

		public void BeginEdit(string currentTextData, bool canSubmissionBeNull = true)
		{
			_textBeforeEdit = currentTextData;
			_canSubmissionBeNull = canSubmissionBeNull;
			
			_hoverUIObserver = new Observer(hoverContainer);
			_hoverUIObserver.Enter(OnHoverEnter).Exit(OnHoverExit).Click(OnClicked);
			
			bool isCurrentTextDataEmpty = string.IsNullOrWhiteSpace(currentTextData);
			// Blank or whitespace-only text is shown as an empty field, so the placeholder takes
			// its place when one is assigned.
			inputField.text = isCurrentTextDataEmpty ? null : currentTextData;
			contentText.enabled = !isCurrentTextDataEmpty;

			inputField.onSubmit.AddListener(OnInputFieldSubmitted);
			// Deselect goes through the same commit path, so clicking away saves the text just as
			// pressing submit does.
			inputField.onDeselect.AddListener(OnInputFieldSubmitted);

			if (placeholderText)
				placeholderText.enabled = isCurrentTextDataEmpty;

			ToggleHoverBorder(false);
		}

		public void EndEdit()
		{
			// The current text passes through the commit rules before the listeners are detached,
			// so leaving edit mode saves any pending input.
			OnInputFieldSubmitted(inputField.text);
			
			if (inputField)
			{
				inputField.onSubmit.RemoveListener(OnInputFieldSubmitted);
				inputField.onDeselect.RemoveListener(OnInputFieldSubmitted);
			}
			
			_hoverUIObserver?.Stop();
			_hoverUIObserver?.Dispose();

			_focusManager.ReleaseInputFocus(this);
		}

		private void ReleaseFocus(string text)
		{
			_focusManager.ReleaseInputFocus(this);
		}

		private void GetFocus(string text)
		{
			_focusManager.GetInputFocus(this);
		}

		private void OnHoverEnter(PointerEventData eventData)
		{
			ToggleHoverBorder(true);
		}

		private void OnHoverExit(PointerEventData eventData)
		{
			ToggleHoverBorder(false);
		}

		private void OnClicked(PointerEventData eventData)
		{
			contentText.enabled = false;
			editContainer.SetActive(true);
			hoverContainer.SetActive(false);
			ToggleHoverBorder(false);

			if (placeholderText)
				placeholderText.enabled = false;
			
			inputField.ActivateInputField();
			
			// Moving the caret to the end lets typing continue after the existing text.
			if (inputField.text?.Length > 0)
				inputField.caretPosition = inputField.text.Length; 
		}

		private void OnInputFieldSubmitted(string submittedText)
		{
			bool didSubmitEmptyString = string.IsNullOrWhiteSpace(submittedText);
			editContainer.SetActive(false);
			hoverContainer.SetActive(true);

			// There are three outcomes. Nonblank text is published. Blank text is published only
			// when canSubmissionBeNull was true at BeginEdit. Otherwise nothing is published and
			// the field reverts; for example, if the URL editor starts with "a" and the user
			// clears it and submits, the field returns to "a".
			if (string.IsNullOrWhiteSpace(submittedText) == false)
			{
				contentText.enabled = true;
				ContentSubmittedCallback?.SafeInvoke(submittedText, _logger.Exception);
			}
			else if (_canSubmissionBeNull)
			{
				contentText.enabled = !didSubmitEmptyString;
				
				if (placeholderText)
					placeholderText.enabled = didSubmitEmptyString;
				
				ContentSubmittedCallback?.SafeInvoke(submittedText, _logger.Exception);
			}
			else
			{
				contentText.enabled = true;
				// Blank input is replaced by the value from before the edit.
				inputField.text = _textBeforeEdit;
			}
		}

		private void ToggleHoverBorder(bool show)
		{
			hoverBorderImage.enabled = show;
		}

		public void OnInputFocusChanged(bool gainedFocus)
		{
			FocusChanged?.SafeInvoke(gainedFocus, _logger.Error);
		}
	}
}
