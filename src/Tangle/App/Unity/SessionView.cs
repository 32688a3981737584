/*
 * Session scene component that runs the session's load sequence and reacts to media failures and
 * application focus. Load applies performance settings, recalculates subscriptions, sets up the
 * entity system and the user panel UI, then awaits each injected loadable in list order.
 * SetupComplete later tells the subscription manager the connection is up. Start hooks the
 * streaming connection's audio and video failure events, which become localized error toasts, and
 * takes input focus for the session. OnDestroy undoes these and disposes the subscription manager.
 */
using System;
using System.Collections.Generic;
using Tangle.App.Input;
using Tangle.App.UI;
using Cysharp.Threading.Tasks;
using Tangle.App.Localization;
using Tangle.App.Streaming;
using Tangle.App.Unity.Entities;

using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace Tangle.App.Unity
{
  public class SessionView : MonoBehaviour, ISessionView
  {
    private INotificationService _notifications;
    private ILocalizationProvider _localization;
    private ISubscriptionManager _subscriptionManager;
    private IStreamingConnection _streamingConnection;
    private IFocusManager _focusManager;

    private IFocusable _sessionFocusable;

    private EntitySystem _entitySystem;
    private List<ILoadable> _loadables;

    private Preferences.IPreferencesProvider _preferencesProvider;
    private UserPanelUISystem _userPanelUISystem;

    [Inject]
    public void Construct(
      INotificationService notifications,
      IStreamingConnection streamingConnection,
      ILocalizationProvider localization,
      ISubscriptionManager avSubscriptionManager,
      EntitySystem entitySystem,
      UserPanelUISystem userPanelUISystem,
      List<Tangle.App.ILoadable> loadables,
      SessionFocusable sessionFocusable,
      IFocusManager focusManager,
      Preferences.IPreferencesProvider provider
    )
    {
      _streamingConnection = streamingConnection;
      _notifications = notifications;
      _localization = localization;
      _subscriptionManager = avSubscriptionManager;
      _entitySystem = entitySystem;
      _userPanelUISystem = userPanelUISystem;
      _loadables = loadables;
      _focusManager = focusManager;
      _sessionFocusable = sessionFocusable;
      _preferencesProvider = provider;
    }

    private void Start()
    {
      _streamingConnection.OSAudioFailure += OnOSAudioFailure;
      _streamingConnection.OSVideoFailure += OnOSVideoFailure;
      _focusManager.GetInputFocus(_sessionFocusable);
    }

    public async UniTask Load(System.Threading.CancellationToken cancellationToken)
    {
      // The low-performance preference is read here once; OnApplicationFocus reads it again on
      // each focus change.
      PerformanceSettings.Setup(_preferencesProvider.LowPerfEnabled.GetValue());
      
      _subscriptionManager.RecalculateAllSubscriptions();

      await _entitySystem.Setup(cancellationToken);

      await _userPanelUISystem.Setup(cancellationToken);

      // Loadables run one at a time, each awaited before the next starts, all with the same token.
      for (int i = 0; i < _loadables.Count; i++)
      {
        await _loadables[i].Load(cancellationToken);
      }
    }

    public void OnDestroy()
    {
      if (_streamingConnection != null)
      {
        _streamingConnection.OSAudioFailure -= OnOSAudioFailure;
        _streamingConnection.OSVideoFailure -= OnOSVideoFailure;
      }
      
      // The field is cleared after Dispose, so a repeated OnDestroy skips it through the
      // null-conditional.
      _subscriptionManager?.Dispose();
      _subscriptionManager = null;
      
      // Focus is released only when both references exist, matching the GetInputFocus call in
      // Start.
      if (_focusManager != null && _sessionFocusable != null)
        _focusManager.ReleaseInputFocus(_sessionFocusable);
    }
    
    private void OnApplicationFocus(bool focus)
    {
      var bEnableLowPerfByPref = _preferencesProvider.LowPerfEnabled.GetValue();
      // Losing focus passes true for the first argument, together with the stored preference.
      PerformanceSettings.Limit(!focus, bEnableLowPerfByPref); 
    }
    
    public void SetupComplete()
    {
      _subscriptionManager.OnConnected();
    }
    
    /// <summary>
    /// A non-empty msg goes to the localization lookup as an extra argument; otherwise only the key
    /// is used. Either result is queued as an error toast.
    /// </summary>
    private void OnOSAudioFailure(string loc,string msg="")
    {
      if (!string.IsNullOrEmpty(msg))
      {
        _notifications.QueueToast(new ErrorToastData(_localization.GetLocalizedResult(LocalizedTableName.Session, loc,msg)));
      }
      else
      {
        _notifications.QueueToast(new ErrorToastData(_localization.GetLocalizedResult(LocalizedTableName.Session, loc)));
      }
    }
    
    /// <summary>
    /// Handled exactly like audio failures, with the same table and toast type.
    /// </summary>
    private void OnOSVideoFailure(string loc,string msg="")
    {
      if (!string.IsNullOrEmpty(msg))
      {
        _notifications.QueueToast(new ErrorToastData(_localization.GetLocalizedResult(LocalizedTableName.Session, loc,msg)));
      }
      else
      {
        _notifications.QueueToast(new ErrorToastData(_localization.GetLocalizedResult(LocalizedTableName.Session, loc)));
      }
    }
  }
}
