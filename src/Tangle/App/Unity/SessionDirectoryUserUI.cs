/*
 * One user entry in the session directory. It shows a member's display name, avatar icon, icon
 * color and mute state, and keeps them current through profile and panel-state events. Setup binds
 * the data and Teardown removes the subscriptions, so one entry can be rebound to new data;
 * OnDestroy also tears down. A click raises Clicked with the user's current room id.
 */
using System;
using JalroLix.Core.Unity;
using Tangle.Avatar.Unity;
using Tangle.PersistentData;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
  public class SessionDirectoryUserUI : SessionDirectoryItemUI, IPointerClickHandler
  {
    public class Factory : PlaceholderFactory<SessionDirectoryUserUI>
    {
    }

    public event Action<uint> Clicked;

    [SerializeField]
    private Tangle.Unity.UI.Text.Text label;

    [SerializeField]
    private Image iconFill;

    [SerializeField]
    private Image iconFrame;

    [SerializeField]
    private RawImage iconAvatar;

    [SerializeField]
    private GameObject muteIndicator;

    private MemberProfileData _profileData;
    private IUserPanelState _userPanelState;
    private RoomBitModel.RoomType _roomType;
    private readonly AvatarData _avatarData = new AvatarData();

    /// <summary>
    /// Names come from the profile, so this reads null-unsafe before the first Setup.
    /// </summary>
    public override string ItemName => _profileData.DisplayName;

    public override RoomBitModel.RoomType RoomType => _roomType;

    public uint UserId { get; private set; }

    public void Setup(uint userId, IUserPanelState userPanelState, MemberProfileData profileData, RoomBitModel.RoomType roomType, IAvatarIcon avatarIcon)
    {
      UserId = userId;
      _roomType = roomType;
      _userPanelState = userPanelState;
      _profileData = profileData;
      // Only an AvatarIcon supplies a texture; a null icon leaves the avatar image without one.
      iconAvatar.texture = ((AvatarIcon)avatarIcon)?.RenderTexture;

      // Handlers are called once directly, so the entry shows current values before any change
      // event arrives.
      HandleDisplayNameChanged(_profileData, null, _profileData.DisplayName);
      HandleMicChanged(_userPanelState, _userPanelState.IsMicOn);
      HandleIconColorChanged(_profileData, null, _profileData.AvatarData);

      // Subscriptions are added on every Setup, so Teardown must run before rebinding or the
      // previous data's handlers stay attached.
      _userPanelState.IsMicOnChanged += HandleMicChanged;
      _profileData.DisplayNameChanged += HandleDisplayNameChanged;
      _profileData.AvatarDataChanged += HandleIconColorChanged;
    }

    public void Teardown()
    {
      if (_userPanelState != null)
        _userPanelState.IsMicOnChanged -= HandleMicChanged;

      if (_profileData != null)
      {
        _profileData.DisplayNameChanged -= HandleDisplayNameChanged;
        _profileData.AvatarDataChanged -= HandleIconColorChanged;
      }

      if (iconAvatar != null)
      {
        iconAvatar.texture = null;
      }
    }

    private void OnDestroy()
    {
      Teardown();
    }

    private void HandleMicChanged(IUserPanelState userPanelState, bool isMicOn)
    {
      // The mute indicator is visible exactly when the mic is off.
      muteIndicator.SetActive(!isMicOn);
    }

    private void HandleDisplayNameChanged(MemberProfileData memberProfileData, string oldName, string newName)
    {
      label.text = newName;
    }

    private void HandleIconColorChanged(MemberProfileData data, string previousAvatarData, string currentAvatarData)
    {
      // The avatar JSON is read into one reused AvatarData object. Its background swatch is parsed
      // as an HTML color string and applied to both fill and frame. The parse result is not
      // checked, so the out color is applied either way.
      _avatarData.OverwriteFromJson(currentAvatarData);
      ColorUtility.TryParseHtmlString(_avatarData.BgColor.SwatchColor, out Color iconFillColor);
      iconFill.color = iconFillColor;
      iconFrame.color = iconFillColor;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
      // SafeInvoke gets Logger.Exception for handler errors; the value passed is the room the user
      // is currently in, not UserId.
      Clicked?.SafeInvoke(_userPanelState.CurrentRoomId, Logger.Exception);
    }
  }
}
