/*
 * Turns a room delete request, from either the room entity's DeleteRequested event or the delete
 * button, into a warning toast or a confirmation popup. Construct subscribes both sources to one
 * handler, and Teardown removes both subscriptions. Nothing in this class calls Teardown, so its
 * owner must call it. Only the popup's confirm action asks the room's Deletable to delete, using a
 * token tied to this component's lifetime.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using JalroLix.AbsurdServer;
using Tangle.App.UI;
using Tangle.App.Unity.Localization;
using UnityEngine.Localization;
using Zenject;

namespace Tangle.App.Unity.Entities
{
    public class DeleteRoomUI : MonoBehaviour
    {
        [SerializeField] private LocalizedString multipleUsersInRoomToastMessage;
        [SerializeField] private LocalizedString localUserInRoomToastMessage;
        [SerializeField] private LocalizedString popupTitleMessage;
        [SerializeField] private LocalizedString popupBodyMessage;
        [SerializeField] private LocalizedString popupConfirmationMessage;
        [SerializeField] private LocalizedString popupCancellationMessage;
        [SerializeField] private Button deleteButton;

        private RoomEntity _roomEntity;

        private INotificationService _notification;
        
        public RoomOperations roomOps { get; private set; }
        
        [Inject]
        public void Construct(RoomEntity roomEntity, RoomOperations roomOps, INotificationService notifications)
        {
            _roomEntity = roomEntity;
            // This subscription outlives the component unless Teardown removes it.
            _roomEntity.DeleteRequested += OnRequestDelete;

            this.roomOps = roomOps;
            _notification = notifications;
            
            // The button and the entity event share OnRequestDelete, so both paths run the same
            // checks before anything is deleted.
            deleteButton.onClick.AddListener(OnRequestDelete);
        }

        public void Teardown()
        {
            // Guards against Teardown running before Construct has assigned the room.
            if (_roomEntity != null)
            {
                _roomEntity.DeleteRequested -= OnRequestDelete;
            }
            
            // Unity's overloaded bool check also skips a button that has already been destroyed.
            if (deleteButton)
            {
                deleteButton.onClick.RemoveListener(OnRequestDelete);
            }
        }

        private void OnRequestDelete()
        {
            // Editor rooms can't be deleted
            if (_roomEntity.Bit.data.Type == RoomBitModel.RoomType.Editor)
                return;
            
            // Check if any users are in the room and announce if so
            var usersInRoom = roomOps.GetUserPanelsInRoom(_roomEntity.Bit.bitId);
            // Any user panel in the room blocks deletion with a toast. The confirmation popup is
            // offered only when there are none.
            if (usersInRoom.Length > 0)
            {
                // Example: one panel with the local user here gives the local-user message. One
                // panel without the local user, or two or more panels, gives the multiple-users
                // message.
                var isOnlyLocalUserInRoom = usersInRoom.Length == 1 && _roomEntity.IsLocalUserHere;
                var toastMessage = isOnlyLocalUserInRoom ? localUserInRoomToastMessage : multipleUsersInRoomToastMessage;
                var notification = new ErrorToastData(toastMessage.GetLocalizedResult(), IToastData.ToastContext.Throwable);
                _notification.QueueToast(notification);
            }
            else _notification.QueuePopup<ActionablePopUp, ActionablePopUpData>(
                new ActionablePopUpData(
                    popupTitleMessage.GetLocalizedResult(), 
                    popupBodyMessage.GetLocalizedResult(_roomEntity.Bit.data.Name), 
                    new NotificationActionData(DeleteRoom, popupConfirmationMessage.GetLocalizedResult()), 
                    new NotificationActionData(null, popupCancellationMessage.GetLocalizedResult()),
                    IPopUpData.PopUpIcon.Warning));
        }

        private void DeleteRoom()
        {
            // If the room has no Deletable, nothing happens. The token is cancelled when this
            // component is destroyed.
            _roomEntity.Deletable?.Delete(this.GetCancellationTokenOnDestroy());
        }
    }
}
