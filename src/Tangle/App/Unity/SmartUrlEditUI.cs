/*
 * Combines a title editor, a URL editor and a color editor into one edit mode and re-raises their
 * results as separate events. BeginEdit takes input focus, starts each assigned sub-editor and
 * subscribes to it. EndEdit reverses these steps and also runs on destroy, so the subscriptions do
 * not outlive the object.
 */
using System;
using JalroLix.Core.Unity;
using Tangle.App.Input;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
	public class SmartUrlEditUI : MonoBehaviour, IFocusable
	{
		[SerializeField] private EditSmartUrlContent editUrlLinkUI;
		[SerializeField] private EditSmartUrlContent editTitleUI;
		[SerializeField] private EditEntityColorUI editEntityColorUI;
		
		public event Action<string> UrlTextChangedCallback;
		public event Action<string> TitleTextChangedCallback;
		public event Action<Color> ColorChangedCallback;

		public bool InEditMode { get; private set; }
		
		private ITangleLogger _logger;
		private IFocusManager _focusManager;

		public bool IsInputFocused => _focusManager.CurrentFocusable == this;	

		#region IFocusable
		public event Action<bool> FocusChanged;
		#endregion

		[Inject]
		public void Construct(IFocusManager focusManager, ITangleLogger logger)
		{
			_focusManager = focusManager;
			_logger = logger;
		}

		private void OnDestroy()
		{
			EndEdit();
		}

		public void BeginEdit(string currentUrl, string currentTitle, Color currentColor)
		{
			InEditMode = true;
			
			_focusManager.GetInputFocus(this);
			
			if (editTitleUI != null)
			{
				if (!editTitleUI.gameObject.activeSelf)
					editTitleUI.gameObject.SetActive(true);	
				
				editTitleUI.BeginEdit(currentTitle);
				editTitleUI.ContentSubmittedCallback += HandleTitleSubmitted;
			}
			
			if (editUrlLinkUI != null)
			{
				// Passing false means a blanked URL reverts to its starting value and is not
				// reported, while the title may be cleared.
				editUrlLinkUI.BeginEdit(currentUrl, false);
				editUrlLinkUI.ContentSubmittedCallback += HandleUrlSubmitted;
			}

			if (editEntityColorUI != null)
			{
				// Subscribing before BeginEdit means that a selection raised while the color
				// editor starts still reaches HandleColorChanged.
				editEntityColorUI.SelectionChanged += HandleColorChanged;
				editEntityColorUI.BeginEdit(currentColor);
				editEntityColorUI.gameObject.SetActive(true);
			}
		}

		public void EndEdit()
		{
			// The null-conditional covers destruction before injection has run, since OnDestroy
			// also calls this method.
			_focusManager?.ReleaseInputFocus(this);
			
			if (editUrlLinkUI)
			{
				// Each handler is removed before the sub-editor's EndEdit, so the text committed
				// inside that EndEdit is not forwarded as a change event.
				editUrlLinkUI.ContentSubmittedCallback -= HandleUrlSubmitted;
				editUrlLinkUI.EndEdit();
			}

			if (editTitleUI)
			{
				editTitleUI.ContentSubmittedCallback -= HandleTitleSubmitted;
				editTitleUI.EndEdit();
			}

			if (editEntityColorUI)
			{
				editEntityColorUI.SelectionChanged -= HandleColorChanged;
				editEntityColorUI.EndEdit();
				
				editEntityColorUI.gameObject.SetActive(false);
			}
			
			InEditMode = false;
		}
		
		private void HandleUrlSubmitted(string newUrl)
		{
			UrlTextChangedCallback?.SafeInvoke(newUrl, _logger.Exception);
		}
		
		private void HandleTitleSubmitted(string newTitle)
		{
			TitleTextChangedCallback?.SafeInvoke(newTitle, _logger.Exception);
		}

		private void HandleColorChanged(Color newColor)
		{
			ColorChangedCallback?.SafeInvoke(newColor, _logger.Exception);
		}

		public void OnInputFocusChanged(bool gainedFocus)
		{
		}
	}
}
