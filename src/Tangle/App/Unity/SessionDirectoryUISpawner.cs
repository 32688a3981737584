/*
 * Builds and orders the session directory panel. It creates, reuses and destroys user and room
 * entries under one container, and re-lays them out whenever the session directory reports a
 * change. On a change, entries of the other category are hidden, and entries of the changed
 * category are sorted by name and grouped under one title per room type, in a fixed room-type
 * order. The layout is then rebuilt. Title objects are made once per room type and kept for reuse,
 * while the entry dictionaries are read from the session directory.
 */
using System.Collections.Generic;
using System.Linq;
using Tangle.App;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
  public class SessionDirectoryUISpawner : MonoBehaviour
  {
    [SerializeField]
    private RectTransform spawnContainer;

    [SerializeField]
    private SessionDirectoryTitleUI sessionDirectoryTitleUI;

    [Header("Localization"),SerializeField]
    private LocalizedString lobbyHeader, homeRoomHeader, publicRoomHeader;

    [SerializeField]
    private LocalizedString noRoomsExistSubtitle, noOneIsHomeSubtitle;
    
    /// <summary>
    /// One title object per room type, created on first use and reused on later updates.
    /// </summary>
    private readonly Dictionary<RoomBitModel.RoomType, SessionDirectoryTitleUI> _titleUI = new Dictionary<RoomBitModel.RoomType, SessionDirectoryTitleUI>();

    private SessionDirectory _sessionDirectory;
    private SessionDirectoryUserUI.Factory _userUIFactory;
    private SessionDirectoryRoomUI.Factory _roomUIFactory;
    private ITangleLogger _logger;

    [Inject]
    private void Construct(SessionDirectory sessionDirectory, SessionDirectoryUserUI.Factory userFactory, SessionDirectoryRoomUI.Factory roomFactory, ITangleLogger logger)
    {
      _logger = logger;
      _sessionDirectory = sessionDirectory;
      _userUIFactory = userFactory;
      _roomUIFactory = roomFactory;
      // Subscribing at injection starts updates right away; OnDestroy removes the handler so the
      // directory stops calling into this component once it is destroyed.
      _sessionDirectory.SessionDirectoryChanged += UpdateDirectoryUI;
    }

    private void OnDestroy()
    {
      if (_sessionDirectory != null)
      {
        _sessionDirectory.SessionDirectoryChanged -= UpdateDirectoryUI;
        _sessionDirectory = null;
      }
    }

    private void UpdateDirectoryUI(SessionDirectoryCategory.Category category)
    {
      // A user update hides every room entry, and any other category hides every user entry, so
      // only one kind of entry is visible after each update.
      if (category == SessionDirectoryCategory.Category.User)
      {
        foreach (var (id,roomUi) in _sessionDirectory.RoomUIs)
        {
          if (roomUi.gameObject.activeSelf)
            roomUi.gameObject.SetActive(false);
        }
      }
      else
      {
        foreach (var (userPanelState,userUi) in _sessionDirectory.UserUIs)
        {
          if (userUi.gameObject.activeSelf)
            userUi.gameObject.SetActive(false);
        }
      }
      
      // The values are copied into a new list, so sorting works on a separate list and never
      // touches the directory's dictionary.
      var itemUis = category == SessionDirectoryCategory.Category.User
        ? new List<SessionDirectoryItemUI>(_sessionDirectory.UserUIs.Values)
        : new List<SessionDirectoryItemUI>(_sessionDirectory.RoomUIs.Values);
      
      ResortDirectoryList(itemUis,category);
      
      // Forces the container's layout to recalculate now, so the reordered children are positioned
      // in this frame.
      LayoutRebuilder.ForceRebuildLayoutImmediate(spawnContainer);
    }
    
    /// <summary>
    /// Walks the room types in priority order. Each title is moved to the end, and that type's
    /// items get sibling indices counted up from the title's index, in name order. A later type's
    /// group is therefore placed below an earlier one's.
    /// </summary>
    private void ResortDirectoryList(List<SessionDirectoryItemUI> itemUis, SessionDirectoryCategory.Category category)
    {
      var list = itemUis;
      // OrderBy is stable, so entries with equal names keep the order the dictionary enumerated
      // them in.
      list = list.OrderBy(data => data.ItemName).ToList(); //order entries alphabetically
      
      var roomTypePriority = GetMappedRoomTypePriority();

      for (var i = 0; i < roomTypePriority.Length; i++)
      {
        var roomType = roomTypePriority[i];
        var itemsInType = list.FindAll(itemUI => itemUI.RoomType == roomType).ToList();

        // A type with no items still gets its title, with a subtitle saying it is empty.
        var title = CreateOrUpdateTitleUI(roomType, category, !itemsInType.Any());
        title.transform.SetAsLastSibling();
        var sib = title.transform.GetSiblingIndex();
        
        for (int j = 0; j < itemsInType.Count; j++)
        {
          var item = itemsInType[j];
          // Entries may have been hidden by an earlier update for the other category, so they are
          // shown again here.
          if (!item.gameObject.activeSelf)
            item.gameObject.SetActive(true);

          item.transform.SetSiblingIndex(sib + j);
        }
      }

    }

    /// <summary>
    /// The header comes from the localized string for the room type. An unknown type gets a fixed
    /// error text and logs an error.
    /// </summary>
    private SessionDirectoryTitleUI CreateOrUpdateTitleUI(RoomBitModel.RoomType roomType, SessionDirectoryCategory.Category directoryCategory, bool showSubtitle)
    {
      string headerString;
      switch (roomType)
      {
        case RoomBitModel.RoomType.Lobby:
          headerString = lobbyHeader.GetLocalizedString();
          break;
        case RoomBitModel.RoomType.Home:
          headerString = homeRoomHeader.GetLocalizedString();
          break;
        case RoomBitModel.RoomType.Custom:
          headerString = publicRoomHeader.GetLocalizedString();
          break;
        default:
          headerString = "ROOM_TYPE_NOT_RECOGNIZED";
          _logger.Error("Encountering a room type that we don't recognize. Filling header with error string");
          break;
      }

      // The subtitle is null when the group has items. Otherwise the user category uses the
      // no-one-home text, and other categories use the no-rooms text formatted with the
      // lower-cased header.
      var subHeaderString = showSubtitle? directoryCategory == SessionDirectoryCategory.Category.User? noOneIsHomeSubtitle.GetLocalizedString() : noRoomsExistSubtitle.GetLocalizedString(headerString.ToLower()):null;

      // Instantiated under the spawn container only the first time a room type is seen.
      if (!_titleUI.TryGetValue(roomType, out var title))
      {
        title = Instantiate(sessionDirectoryTitleUI, spawnContainer);
        _titleUI.Add(roomType,title);
      }

      title.Configure(headerString, subHeaderString);
      return title;
    }
    
    /// <summary>
    /// Reuses the entry stored for this panel state after tearing down its old subscriptions, or
    /// makes a new one under the container, then binds the new data. Nothing is added to the
    /// directory here.
    /// </summary>
    public SessionDirectoryUserUI CreateOrUpdateUserUI(uint userId, IUserPanelState userPanelState, PersistentData.MemberProfileData profileData, RoomBitModel.RoomType roomType, IAvatarIcon avatarIcon)
    {
      if (_sessionDirectory.UserUIs.TryGetValue(userPanelState, out var existing)) existing.Teardown();

      var userUi = existing;

      // TryGetValue leaves existing null when there is no entry, and only then is a new entry made
      // through the factory.
      if (userUi == null)
      {
        userUi = _userUIFactory.Create(); 
        userUi.transform.SetParent(spawnContainer);
      }
      
      userUi.Setup(userId, userPanelState, profileData, roomType, avatarIcon);
      return userUi;
    }
    
    public void RemoveUserUI(SessionDirectoryUserUI userUI)
    {
      // Teardown removes the entry's event handlers before its object is destroyed.
      userUI.Teardown();
      Destroy(userUI.gameObject);
    }
    
    /// <summary>
    /// Same reuse rule as for users, keyed by the room bit's id.
    /// </summary>
    public SessionDirectoryRoomUI CreateOrUpdateRoomUI(JalroLix.AbsurdServer.Bit<RoomBitModel> roomBit)
    {
      if (_sessionDirectory.RoomUIs.TryGetValue(roomBit.bitId, out var existing))  existing.Teardown();

      var roomUi = existing;

      if (roomUi == null)
      {
        roomUi = _roomUIFactory.Create();
        roomUi.transform.SetParent(spawnContainer);
      }

      roomUi.Setup(roomBit, _logger);
      return roomUi;
    }
    
    public void RemoveRoomUI(SessionDirectoryRoomUI roomUI)
    {
      roomUI.Teardown();
      Destroy(roomUI.gameObject);
    }
    
    /// <summary>
    /// Gives the order Custom, Home, Lobby, then any other values in the order Enum.GetValues
    /// returns them. Each key is false only for its own type, and false sorts first. Custom gets
    /// keys (false, true, true), Home gets (true, false, true), Lobby gets (true, true, false), and
    /// the rest get (true, true, true).
    /// </summary>
    private static RoomBitModel.RoomType[] GetMappedRoomTypePriority()
    {
      var roomTypePriorityOrder = new List<RoomBitModel.RoomType>(from RoomBitModel.RoomType r in System.Enum.GetValues(typeof(RoomBitModel.RoomType)) select r );
      roomTypePriorityOrder = roomTypePriorityOrder.OrderBy(r => r != RoomBitModel.RoomType.Custom)
        .ThenBy(r => r != RoomBitModel.RoomType.Home)
        .ThenBy(r => r != RoomBitModel.RoomType.Lobby).ToList();
      
      return roomTypePriorityOrder.ToArray();
    }
  }
}
