/*
 * Drives a two-step sign-in form. At first only the email field shows; after ShowAdvancedView, the
 * password field, remember-me toggle, forgot-password button and clear button appear. Pressing the
 * login button, or the UI Submit action while the form holds input focus, plays a click and checks
 * that the visible field is not blank, showing a warning if it is. Selecting or deselecting either
 * input asks the injected focus manager for focus or gives it back, and that decides whether
 * Submit is wired. Two async methods post JSON to endpoints that LinkLoader resolves. They log the
 * result and swallow every exception.
 */
using System;
using Tangle.App.UI;
using Tangle.App.Unity;
using Tangle.App.Unity.Settings;
using Tangle.App.Input;
using Tangle.App.Preferences;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;
using Zenject;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;

namespace Tangle.App.Unity
{
    /// <summary>
    /// Start adds the UI listeners and OnDestroy removes them. The focus manager reports focus
    /// changes back through OnInputFocusChanged and OnActivate.
    /// </summary>
    public class LoginForm : MonoBehaviour, IFocusable
    {
        [SerializeField] private Animator loginFormAnimator;
        [SerializeField] private RectTransform loginRectTransform;
        [SerializeField] private Button loginButton;
        [SerializeField] private Toggle rememberMeToggle;
        [SerializeField] private Button forgotPasswordButton;
        [SerializeField] private Button clearUsernameButton;

        [Space]
        [SerializeField] private TMP_InputField emailInput;
        [SerializeField] private TMP_InputField passwordInput;

        [SerializeField] private Animator emailFieldAnimator;
        [SerializeField] private Animator passwordFieldAnimator;

        [SerializeField] private CanvasGroup incorrectEmailMessage;
        [SerializeField] private CanvasGroup incorrectPasswordMessage;

        [SerializeField] private UnityEvent incorrectEmailAnimation;
        [SerializeField] private UnityEvent incorrectPasswordAnimation;

        /// <summary>
        /// Only the email is trimmed. Spaces around a password count as part of it, but an
        /// all-whitespace password still fails ValidatePassword.
        /// </summary>
        public string Email => emailInput.text.Trim();

        public string Password => passwordInput.text;

        public bool RememberMe => rememberMeToggle.isOn;

        public Button.ButtonClickedEvent loginButtonClicked => loginButton.onClick;

        /// <summary>
        /// This is true only while the email field is active and the password field is not.
        /// </summary>
        public bool OnlyEmailFieldShown => IsOnlyEmailFieldShown();

        /// <summary>
        /// The check compares references, so it is true only when the manager's current focusable
        /// is this exact instance.
        /// </summary>
        public bool IsInputFocused => _focusManager.CurrentFocusable == (IFocusable) this;
        public event Action<bool> FocusChanged;

        [Header("SoundFX")]
        [SerializeField] private SoundCue clickSound;
        [SerializeField] private SoundCue negativeSound;
        [SerializeField] private SoundCue dismissSound;

        private IPreferencesProvider _prefs;
        private IInputSystem _inputSystem;
        private IFocusManager _focusManager;

        private const string LOGIN_ANIMATOR_BOOL_SIMPLIFIED = "Simplified";
        private const string LOGIN_ANIMATOR_BOOL_ADVANCED = "Advanced";
        /// <summary>
        /// Both warning names are the same string but drive separate animators, one per field.
        /// </summary>
        private const string EMAIL_ANIMATOR_BOOL_WARNING = "Warning";
        private const string PASSWORD_ANIMATOR_BOOL_WARNING = "Warning";

        /// <summary>
        /// Zenject calls this before Start runs, and Start reads _prefs straight away.
        /// </summary>
        [Inject]
        public void Construct(IPreferencesProvider preferences, IInputSystem inputSystem, IFocusManager focusManager)
        {
            _prefs = preferences;
            _inputSystem = inputSystem;
            _focusManager = focusManager;
        }

        private void Start()
        {
            // The call-end button is hidden as soon as the login form starts.
            Logout.Instance.HideCallEndButton();
            AddUIListeners();
            ToggleIncorrectEmailMessage(false, true);
            ToggleIncorrectPasswordMessage(false, true);
            ToggleEmailOnlyView(true);
            // Listeners are attached before the view and toggle are set, so the changes below
            // already reach the handlers.
            FocusOnUsernameField();
            // If the stored value differs from the toggle's state, the toggle fires
            // OnRememberMeChanged, which plays its sound and writes the same value back.
            rememberMeToggle.isOn = _prefs.RememberMe.GetValue();
        }

        public void OnDestroy()
        {
            // This guard covers a component destroyed before injection gave it a focus manager.
            if (_focusManager != null)
            {
                _focusManager.ReleaseInputFocus(this);
            }

            RemoveUIListeners();
        }

        private void AddUIListeners()
        {
            emailInput.onSelect.AddListener(GetFocus);
            emailInput.onDeselect.AddListener(ReleaseFocus);

            passwordInput.onSelect.AddListener(GetFocus);
            passwordInput.onDeselect.AddListener(ReleaseFocus);

            loginButton.onClick.AddListener(OnLoginButtonInvoked);
            emailInput.onValueChanged.AddListener(OnUsernameOrPasswordChanged);
            passwordInput.onValueChanged.AddListener(OnUsernameOrPasswordChanged);
            clearUsernameButton.onClick.AddListener(OnClearUsernameButtonPressed);
            rememberMeToggle.onValueChanged.AddListener(OnRememberMeChanged);
        }

        private void RemoveUIListeners()
        {
            emailInput.onSelect.RemoveListener(GetFocus);
            emailInput.onDeselect.RemoveListener(ReleaseFocus);

            passwordInput.onSelect.RemoveListener(GetFocus);
            passwordInput.onDeselect.RemoveListener(ReleaseFocus);

            loginButton.onClick.RemoveListener(OnLoginButtonInvoked);
            emailInput.onValueChanged.RemoveListener(OnUsernameOrPasswordChanged);
            passwordInput.onValueChanged.RemoveListener(OnUsernameOrPasswordChanged);
            clearUsernameButton.onClick.RemoveListener(OnClearUsernameButtonPressed);
            rememberMeToggle.onValueChanged.RemoveListener(OnRememberMeChanged);
        }

        /// <summary>
        /// The string argument is ignored. Both inputs share these handlers, so moving from one
        /// field to the other releases focus and then takes it again.
        /// </summary>
        private void ReleaseFocus(string arg0)
        {
            _focusManager.ReleaseInputFocus(this);
        }

        private void GetFocus(string arg0)
        {
            _focusManager.GetInputFocus(this);
        }

        /// <summary>
        /// Invoking onClick directly runs OnLoginButtonInvoked and any listeners added through
        /// loginButtonClicked, even while the button is not interactable.
        /// </summary>
        private void HandleSubmitLoginFormShortcut()
        {
            loginButton.onClick.Invoke();
        }

        private void OnLoginButtonInvoked()
        {
            AudioManager.Play(clickSound);

            if (IsOnlyEmailFieldShown())
            {
                // The email step belongs to LoginView, which checks the address with the backend
                // and then shows the password field.
                ValidateEmail();
            }
            else
            {
                // The login belongs to LoginView, which logs the sign-in once the server has taken
                // the password.
                ValidatePassword();
            }
        }

        /// <summary>
        /// This checks only that the trimmed email is not blank, not its format. For example, "   "
        /// shows the email error and returns false.
        /// </summary>
        private bool ValidateEmail()
        {
            if (string.IsNullOrWhiteSpace(Email))
            {
                ShowIncorrectEmailError();
                return false;
            }

            return true;
        }

        private bool ValidatePassword()
        {
            if (string.IsNullOrWhiteSpace(Password))
            {
                ShowIncorrectPasswordError();
                return false;
            }

            return true;
        }

        private bool isEmailValidated = false;

        /// <summary>
        /// The email and login time are stored in PlayerPrefs before the request is sent, so they
        /// are kept even if the post fails.
        /// </summary>
        public async UniTask SendUserLogDataAsync()
        {
            try
            {
                // Get the current local time
                DateTime dt = DateTime.Now;
                // The time is the device's local time, formatted day-month-year, then a comma,
                // then 24-hour hours:minutes:seconds, with invariant culture so the digits and
                // separators do not depend on the locale.
                string loginTimeInUTC =dt.ToString("dd-MM-yyyy,HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                // Create the log data
                UserLogData logData = new UserLogData
                {
                    userEmail = Email,
                    loginTime = loginTimeInUTC,
                    logoutTime=""
                };
                PlayerPrefs.SetString("userEmail", logData.userEmail);
                PlayerPrefs.SetString("loginTime", logData.loginTime);
                Debug.LogWarning("logdata=" + logData?.ToString());

                // Serialize the log data to JSON
                string json = JsonConvert.SerializeObject(logData);
                Debug.Log("json=" + json);
                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

                // Send the log data to the API endpoint
                using (HttpClient client = new HttpClient())
                {
                    // A non-success status is only logged. Network or serialization exceptions
                    // reach the catch below, so an awaiting caller always sees the task complete
                    // normally.
                    HttpResponseMessage response = await client.PostAsync(LinkLoader.GetLinkForButton("UserLog"), content);
                    if (response.IsSuccessStatusCode)
                    {
                        Debug.Log("User log data sent successfully.");
                    }
                    else
                    {
                        Debug.LogError("Failed to send user log data.");
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Error sending user log data: " + ex.Message);
            }
        }



        /// <summary>
        /// The choice is saved to preferences on every change, not only at login.
        /// </summary>
        private void OnRememberMeChanged(bool newValue)
        {
            AudioManager.Play(newValue ? clickSound : dismissSound);
            _prefs.RememberMe.SetValue(newValue);
        }

        public void ShowAdvancedView()
        {
            // Switching views clears the password, so the login button stays disabled until a
            // password is typed.
            ToggleEmailOnlyView(false);
            // The email field is locked while the password step is shown; only the clear button,
            // which unlocks it, leads back.
            ToggleFormInteractivity(false, true, true);
            // The argument is unused; the call recomputes the button state and hides both
            // warnings.
            OnUsernameOrPasswordChanged(null);
        }

        public void ShowIncorrectEmailError()
        {
            // All fields are unlocked so the user can correct the address.
            ToggleFormInteractivity(true, true, true);
            ToggleIncorrectEmailMessage(true);
            FocusOnUsernameField();
        }

        public void ShowIncorrectPasswordError()
        {
            // The email stays locked, because the error concerns only the password.
            ToggleFormInteractivity(false, true, true);
            ToggleIncorrectPasswordMessage(true);
            FocusOnPasswordField();
        }

        private void ToggleFormInteractivity(bool usernameInteractable, bool passwordInteractable, 
            bool loginInteractable)
        {
            loginButton.interactable = loginInteractable;
            emailInput.interactable = usernameInteractable;
            passwordInput.interactable = passwordInteractable;
        }

        private void ToggleEmailOnlyView(bool onlyShowEmailField)
        {
            // Every switch, in either direction, clears the password text.
            passwordInput.gameObject.SetActive(!onlyShowEmailField);
            passwordInput.text = "";
            if (!onlyShowEmailField) passwordInput.Select();
            rememberMeToggle.gameObject.SetActive(!onlyShowEmailField);
            forgotPasswordButton.gameObject.SetActive(!onlyShowEmailField);
            clearUsernameButton.gameObject.SetActive(!onlyShowEmailField);

            // These two calls leave exactly one of the Simplified and Advanced bools true. For
            // example, onlyShowEmailField=true sets Simplified true and Advanced false.
            loginFormAnimator.SetBool(onlyShowEmailField ? LOGIN_ANIMATOR_BOOL_SIMPLIFIED :
                LOGIN_ANIMATOR_BOOL_ADVANCED, true);

            loginFormAnimator.SetBool(onlyShowEmailField ? LOGIN_ANIMATOR_BOOL_ADVANCED :
                LOGIN_ANIMATOR_BOOL_SIMPLIFIED, false);

            // The layout refresh is started without being awaited, so this method returns before
            // the rebuilds finish.
            RefreshLoginLayout().Forget();
        }

        private bool IsOnlyEmailFieldShown()
        {
            // IsActive requires the component to be both enabled and active in the hierarchy.
            // While the whole form is inactive this returns false, and the form counts as past the
            // email step.
            return emailInput.IsActive() && !passwordInput.IsActive();
        }

        private void OnUsernameOrPasswordChanged(string a)
        {
            // In the email step, the button needs a non-blank email. In the password step, it
            // needs both fields filled. For example, email "a@b" with an empty password leaves it
            // disabled.
            loginButton.interactable = IsOnlyEmailFieldShown() ? !string.IsNullOrWhiteSpace(emailInput.text) :
                !string.IsNullOrWhiteSpace(emailInput.text) && !string.IsNullOrWhiteSpace(passwordInput.text);

            // Any edit to either field hides both warnings.
            ToggleIncorrectEmailMessage(false);
            ToggleIncorrectPasswordMessage(false);
        }

        private void OnClearUsernameButtonPressed()
        {
            AudioManager.Play(dismissSound);
            isEmailValidated = false;
            // This returns to the email-only view before clearing the email, and clearing it fires
            // the value-change handler, which disables the login button.
            ToggleEmailOnlyView(true);
            ToggleFormInteractivity(true, true, true);
            emailInput.text = "";
        }

        private void ToggleIncorrectEmailMessage(bool show, bool initialSetup = false)
        {
            // initialSetup only silences the negative sound when show is true; hiding never plays
            // a sound.
            if (show && !initialSetup)
            {
                AudioManager.Play(negativeSound);
            }

            incorrectEmailMessage.alpha = show ? 1 : 0;
            emailFieldAnimator.SetBool(EMAIL_ANIMATOR_BOOL_WARNING, show);

            if (show)
                incorrectEmailAnimation?.Invoke();
        }

        private void ToggleIncorrectPasswordMessage(bool show, bool initialSetup = false)
        {
            if (show && !initialSetup)
            {
                AudioManager.Play(negativeSound);
            }

            incorrectPasswordMessage.alpha = show ? 1 : 0;
            passwordFieldAnimator.SetBool(PASSWORD_ANIMATOR_BOOL_WARNING, show);

            if (show)
                incorrectPasswordAnimation?.Invoke();
        }

        private async UniTask RefreshLoginLayout()
        {
            // The root is marked for the normal rebuild, and then each LayoutGroup below it, the
            // root's own included, is rebuilt one per frame.
            LayoutRebuilder.MarkLayoutForRebuild(loginRectTransform);

            foreach (var layoutGroup in loginRectTransform.GetComponentsInChildren<LayoutGroup>())
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.GetComponent<RectTransform>());
                // Yielding after each forced rebuild spreads the work across frames, so a child
                // rebuilt later sees the sizes settled by earlier passes.
                await UniTask.Yield();
            }



        }

        private void FocusOnUsernameField()
        {
            // Select alone highlights the field. ActivateInputField also starts editing, so the
            // caret shows and typing goes straight into it.
            emailInput.Select();
            emailInput.ActivateInputField();
        }

        private void FocusOnPasswordField()
        {
            passwordInput.Select();
            passwordInput.ActivateInputField();
        }

        public void OnInputFocusChanged(bool gainedFocus)
        {
            // Removing first stops repeated gained-focus calls from attaching the handler twice,
            // and losing focus leaves it detached.
            _inputSystem.TangleActions.UI.Submit.Performed -= HandleSubmitLoginFormShortcut;

            if (gainedFocus)
            {
                _inputSystem.TangleActions.UI.Submit.Performed += HandleSubmitLoginFormShortcut;
            }
        }

        /// <summary>
        /// When the focus manager activates the form, the login button takes the selection, not an
        /// input field.
        /// </summary>
        public void OnActivate()
        {
            loginButton.Select();
        }




        /// <summary>
        /// This follows the same pattern as SendUserLogDataAsync, but it posts the given email and
        /// status to the endpoint resolved for "updatesupportuserlistJsonAPI" and writes nothing to
        /// PlayerPrefs.
        /// </summary>
        public async UniTask updateSupportUserLoginStatus(string email, bool loginStatus)
        {
            try
            {
                // Create the payload

                EmailUpdateRequest requestPayload = new EmailUpdateRequest
                {
                    Email = email,
                    LoginStatus = loginStatus
                };

                Debug.LogWarning("requestPayload=" + requestPayload?.ToString());

                // Serialize the payload to JSON
                string json = JsonConvert.SerializeObject(requestPayload);
                Debug.Log("json=" + json);
                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

                // Send the payload to the API endpoint
                using (HttpClient client = new HttpClient())
                {
                    // Any failure, including a non-success status, is only logged and is never
                    // returned to the caller.
                    HttpResponseMessage response = await client.PostAsync(LinkLoader.GetLinkForButton("updatesupportuserlistJsonAPI"), content);
                    if (response.IsSuccessStatusCode)
                    {
                        Debug.Log("Support User login status updated successfully.");
                    }
                    else
                    {
                        Debug.LogError("Failed to update support user login status.");
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Error updating support user login status: " + ex.Message);
            }
        }
    }

}
