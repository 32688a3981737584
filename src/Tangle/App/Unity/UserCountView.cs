/*
 * Shows the online user count for one server at a time. UpdateViewForServer detaches from the
 * previous server's count object, attaches to the provider's entry for the new server if one
 * exists, refreshes the text and sets the invite link. Later count changes are passed on through
 * UserCountChanged.
 */
using System;
using TMPro;
using Tangle.UI.Actions;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity {
  public class UserCountView : MonoBehaviour
  {
    [SerializeField] private GameObject onlineContainer;
    [SerializeField] private TMP_Text onlineUserCount;

    [Space(10)]
    [SerializeField] private GameObject offlineContainer;
    [SerializeField] private TMP_Text offlineUserCount;

    [Space(10)]
    [SerializeField] private GameObject inviteContainer;

    [Space(10)]
    [SerializeField] private OpenURL inviteUrlOpener;

    private ITangleLogger _logger;
    private IOnlineCountProvider _onlineCountProvider;
    private IServerOnlineCount _currentOnlineCount;
    /// <summary>
    /// Is 0 when the current server has no count entry in the provider.
    /// </summary>
    public uint CurrentUserCount => (uint)(_currentOnlineCount?.OnlineCount ?? 0);


    public Action<uint> UserCountChanged;

    [Inject]
    public void Construct(IOnlineCountProvider provider, ITangleLogger logger) {
      _logger = logger;
      _onlineCountProvider = provider;
      offlineContainer.SetActive(false);
    }

    public void UpdateViewForServer(JalroLix.AbsurdServer.Server server) {
      if(_currentOnlineCount != null) {
        _currentOnlineCount.UserCountChanged -= UpdateViewForUserCount;
        _currentOnlineCount = null;
      }
      // Hides the count while switching; it is shown again at the end of the switch.
      UpdateUiVisibilityTo(false, false);
      if(_onlineCountProvider.OnlineCountsByServer.ContainsKey(server)) {
        _currentOnlineCount = _onlineCountProvider.OnlineCountsByServer[server];
        _currentOnlineCount.UserCountChanged += UpdateViewForUserCount;
      }
      UpdateViewForUserCount(CurrentUserCount);
      inviteUrlOpener.url = $"https://dev-admin.product.example/server/{server.serverId}/invites";
      UpdateUiVisibilityTo(true, LocalUserCanInviteOnThisServer());
    }

    private void UpdateUiVisibilityTo(bool visible, bool localUserCanInvite) {
      onlineContainer.SetActive(visible);
      inviteContainer.SetActive(localUserCanInvite);
    }

    private void UpdateViewForUserCount(uint newUserCount) {
      var text = newUserCount.ToString();
      // Skips unchanged text, so UserCountChanged fires only when the displayed number changes;
      // for example, switching between two servers that both show 4 raises no event.
      if(onlineUserCount.text == text) return;
      onlineUserCount.text = newUserCount.ToString();
      offlineUserCount.text = "?";
      UserCountChanged?.Invoke(newUserCount);
    }

    private bool LocalUserCanInviteOnThisServer() => false;
  }
}
