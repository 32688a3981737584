/*
 * Watches a TMP_InputField so its text stays within the character limit, the line limit and, when
 * enabled, the visible text area, and it passes focus, submit and cancel input on as events. The
 * constructor hooks the field's validate, selection, end-edit and value-changed callbacks, takes
 * input focus and starts a per-frame loop, and Dispose undoes each of these. ValidateUserInput
 * filters each character before it is inserted. CorrectTextOverrun checks the text every frame and
 * either trims trailing whitespace or rolls back to the last snapshot that fitted. The
 * wasChangeUserInvoked flag is shared by these paths, so OnInputFieldContentsChanged can tell
 * expected edits from unexpected ones and roll back the unexpected ones.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Tangle.App.Input;

namespace Tangle.App.Unity.Entities
{
    public class InputFieldMonitor : IDisposable, IFocusable
    {
        public event Action<bool> FocusChanged;
        public event Action<string> SubmitPressed;
        public event Action CancelPressed;
        /// <summary>
        /// This is a public delegate field rather than an event, so callers assign it directly; it
        /// is invoked only for changes that OnInputFieldContentsChanged accepts.
        /// </summary>
        public Action<string> OnValueChanged;

        private readonly TMP_InputField _inputField;
        private readonly Action _finishedEditingCallback;
        private readonly Action _inputFailedCallback;
        private readonly CancellationTokenSource _cancelTokenSource;
        /// <summary>
        /// When false, IsExceedingBounds always reads false, and the per-frame check then enforces
        /// only the line limit.
        /// </summary>
        private readonly bool _checkExceededBounds;

        private IFocusManager _focusManager;
        private IInputSystem _inputSystem;
        private readonly ITangleLogger _logger;

        /// <summary>
        /// ValidateUserInput compares typed characters with these: newlineInputChar becomes '\n'
        /// when multiline is allowed, saveInputChar ends editing, and returning nullChar makes the
        /// field drop the character.
        /// </summary>
        private static readonly char newlineInputChar = '\u000B';
        private static readonly char saveInputChar = '\u000A';
        private static readonly char nullChar = '\0';

        private bool AllowMultiline => _inputField.multiLine;

        private bool IsExceedingBounds =>
            _checkExceededBounds && (_inputField.textComponent.isTextTruncated
                                     || _inputField.textComponent.isTextOverflowing);

        /// <summary>
        /// This uses a strict comparison, while IsAtLineLimit uses &gt;=. With lineLimit 3, a
        /// lineCount of 3 is at the limit but not exceeding it, and 4 exceeds it. A lineLimit of 0
        /// turns both checks off.
        /// </summary>
        private bool IsExceedingLineLimit =>
            _inputField.multiLine && _inputField.lineLimit > 0
                                  && _inputField.textComponent.textInfo.lineCount > _inputField.lineLimit;

        private bool IsAtLineLimit =>
            _inputField.multiLine && _inputField.lineLimit > 0
                                  && (_inputField.textComponent.textInfo.lineCount >= _inputField.lineLimit);

        /// <summary>
        /// A characterLimit of 0 means no limit. With a limit of 10, a 10-character text counts as
        /// at the limit.
        /// </summary>
        private bool IsAtCharacterLimit =>
            _inputField.characterLimit > 0 && (_inputField.text.Length >= _inputField.characterLimit);

        public bool IsInputFocused => _focusManager?.CurrentFocusable == this;

        #region Text Entry Validation Variables

        /// <summary>
        /// This is the rollback target. CorrectTextOverrun refreshes it only on frames where the
        /// text is within bounds, together with lastValidCaretPosition.
        /// </summary>
        private string lastValidContents = string.Empty;
        private int lastValidCaretPosition = 0;
        /// <summary>
        /// While this is non-empty, a typed character may pass at the character limit because it
        /// replaces the selection.
        /// </summary>
        private string lastSelectedText = string.Empty;
        /// <summary>
        /// Set just before a change the monitor expects. OnInputFieldContentsChanged clears it
        /// after accepting the change.
        /// </summary>
        private bool wasChangeUserInvoked = false;

        #endregion Text Entry Validation Variables

        public InputFieldMonitor(TMP_InputField inputField, Action finishedEditingCallback, Action inputFailedCallback,
            IFocusManager focusManager, IInputSystem inputSystem, bool checkExceededBounds, ITangleLogger logger)
        {
            _inputField = inputField;
            _finishedEditingCallback = finishedEditingCallback;
            _inputFailedCallback = inputFailedCallback;
            _checkExceededBounds = checkExceededBounds;

            // Seeded here, so a rollback before the first frame check restores the starting text.
            lastValidContents = _inputField.text;

            _focusManager = focusManager;
            _inputSystem = inputSystem;
            _logger = logger;

            _inputField.onValidateInput += ValidateUserInput;
            _inputField.onTextSelection.AddListener(OnTextSelected);
            _inputField.onEndTextSelection.AddListener(OnTextDeselected);
            _inputField.onEndEdit.AddListener(OnEscapePressed);
            _inputField.onValueChanged.AddListener(OnInputFieldContentsChanged);

            _focusManager.GetInputFocus(this);

            _cancelTokenSource = new CancellationTokenSource();

            // Fire-and-forget loop. It stops only when Dispose cancels this token.
            CorrectTextOverrun(_cancelTokenSource.Token).Forget();
        }

        public void Dispose()
        {
            _focusManager.ReleaseInputFocus(this);

            _inputField.onEndEdit.RemoveListener(OnEscapePressed);
            _inputField.onTextSelection.RemoveListener(OnTextSelected);
            _inputField.onValueChanged.RemoveListener(OnInputFieldContentsChanged);
            _inputField.onEndTextSelection.RemoveListener(OnTextDeselected);
            _inputField.onValidateInput -= ValidateUserInput;

            // Cancel comes before Dispose so the loop's pending frame wait sees the cancellation.
            _cancelTokenSource.Cancel();
            _cancelTokenSource.Dispose();
        }

        #region TextHandling

        private void OnTextSelected(string newSelection, int i, int i1)
        {
            lastSelectedText = newSelection;
        }

        private void OnTextDeselected(string arg0, int i, int i1)
        {
            lastSelectedText = string.Empty;
        }

        private void OnInputFieldContentsChanged(string newValue)
        {
            // Holding Delete or Backspace marks the change as user-made, since a removal carries
            // no typed character for ValidateUserInput to flag.
            if (UnityEngine.Input.GetKey(KeyCode.Delete) || UnityEngine.Input.GetKey(KeyCode.Backspace))
            {
                wasChangeUserInvoked = true;
            }

            // A change that was not flagged and differs from the snapshot is treated as unexpected
            // and undone. The restore sets the flag first, so if it raises this handler again the
            // restored text is accepted.
            if (wasChangeUserInvoked == false && newValue != lastValidContents)
            {
                RestoreLastTextAndSendInputFailed();
            }
            else
            {
                OnValueChanged?.Invoke(newValue);
                // Reset, so each later change must be flagged again before it is accepted.
                wasChangeUserInvoked = false;
            }
        }

        /// <summary>
        /// Runs on the field's end-edit event, whatever ended the edit.
        /// </summary>
        private void OnEscapePressed(string totalContents)
        {
            _finishedEditingCallback?.Invoke();
        }

        /// <summary>
        /// The returned character is what the field inserts, and returning nullChar rejects the
        /// keystroke. Checks run in this order: save character, character limit, then newline
        /// handling.
        /// </summary>
        private char ValidateUserInput(string newText, int charIndex, char lastTypedChar)
        {
            if (lastTypedChar == saveInputChar)
            {
                _finishedEditingCallback?.Invoke();
                return nullChar;
            }

            // Example: limit 5, text "abcde" and no selection, so the character is rejected and
            // the failure callback fires.
            if (IsAtCharacterLimit && lastSelectedText.Length <= 0)
            {
                _inputFailedCallback?.Invoke();
                return nullChar;
            }

            if (lastTypedChar == newlineInputChar)
            {
                if (AllowMultiline == false)
                {
                    return nullChar;
                }

                // At the line limit, trailing whitespace is removed to make room for the newline.
                // The loop stops at the first character that is not whitespace.
                while (IsAtLineLimit)
                {
                    var lastChar = _inputField.text[^1];

                    if (char.IsWhiteSpace(lastChar))
                    {
                        wasChangeUserInvoked = true;
                        _inputField.text = _inputField.text.Remove(_inputField.text.Length - 1);
                    }
                    else
                    {
                        break;
                    }
                }

                // If trimming did not free room, the newline is refused and the failure callback
                // fires.
                if (IsAtCharacterLimit || IsAtLineLimit)
                {
                    _inputFailedCallback?.Invoke();
                    return nullChar;
                }

                wasChangeUserInvoked = true;
                return '\n';
            }

            // Every other character is accepted and marked as a user change.
            wasChangeUserInvoked = true;

            return lastTypedChar;
        }

        /// <summary>
        /// Runs once per frame at LastPreUpdate. It undoes overruns that per-character validation
        /// cannot see, such as text wrapping past the visible area.
        /// </summary>
        private async UniTaskVoid CorrectTextOverrun(CancellationToken cancelToken)
        {
            while (cancelToken.IsCancellationRequested == false)
            {
                if (IsExceedingBounds || IsExceedingLineLimit)
                {
                    var lastChar = _inputField.text.Length > 0 ? _inputField.text[^1] : nullChar;

                    if (char.IsWhiteSpace(lastChar))
                    {
                        wasChangeUserInvoked = true;
                        _inputField.text = _inputField.text.Remove(_inputField.text.Length - 1);
                        // `continue` skips the frame wait, so the overrun is checked again at
                        // once. Several trailing spaces can go in one frame before a rollback is
                        // considered.
                        continue;
                    }

                    RestoreLastTextAndSendInputFailed();
                }
                else
                {
                    // A snapshot is taken only while the text fits, so the restore target fitted
                    // when it was saved.
                    if (lastValidContents != null && lastValidContents != _inputField.text)
                    {
                        lastValidContents = _inputField.text;
                    }

                    lastValidCaretPosition = _inputField.caretPosition;
                }

                await UniTask.NextFrame(PlayerLoopTiming.LastPreUpdate, cancelToken);
            }
        }

        /// <summary>
        /// The flag is set before the text is assigned so OnInputFieldContentsChanged accepts the
        /// restored text instead of rolling back again.
        /// </summary>
        private void RestoreLastTextAndSendInputFailed()
        {
            wasChangeUserInvoked = true;
            _inputField.text = lastValidContents;
            _inputField.caretPosition = lastValidCaretPosition;
            _inputFailedCallback?.Invoke();
        }

        #endregion TextHandling

        #region InputHandling

        /// <summary>
        /// Both handlers are removed first, so a repeated focus gain never subscribes twice, and on
        /// a focus loss they stay removed. Without an input system, only FocusChanged is raised.
        /// </summary>
        public void OnInputFocusChanged(bool gainedFocus)
        {
            FocusChanged?.Invoke(gainedFocus);

            if (_inputSystem == null)
                return;

            var tangleUI = _inputSystem.TangleActions.UI;

            tangleUI.Submit.Performed -= SubmitOnPerformed;
            tangleUI.Cancel.Performed -= CancelOnPerformed;

            if (gainedFocus == false)
                return;

            tangleUI.Submit.Performed += SubmitOnPerformed;
            tangleUI.Cancel.Performed += CancelOnPerformed;
        }

        private void CancelOnPerformed()
        {
            CancelPressed?.Invoke();
        }

        /// <summary>
        /// Sends the field's current text at the moment the action is performed.
        /// </summary>
        private void SubmitOnPerformed()
        {
            SubmitPressed?.Invoke(_inputField.text);
        }

        #endregion InputHandling
    }
}
