/*
 * One room's row in the session directory. Setup stores the room bit, writes its name into the
 * label and subscribes to renames. Teardown, which also runs on destroy, unsubscribes, so the row
 * stops following the room.
 */
using JalroLix.AbsurdServer;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    /// <summary>
    /// One room's row: shows the room's name and follows renames until torn down.
    /// </summary>
    public class SessionDirectoryRoomUI : SessionDirectoryItemUI
    {
        public class Factory : PlaceholderFactory<SessionDirectoryRoomUI>
        {
        }

        [SerializeField]
        private Tangle.Unity.UI.Text.Text label;

        private Bit<RoomBitModel> _roomBit;

        /// <summary>
        /// Null before Setup, because of the null-conditional access.
        /// </summary>
        public override string ItemName => _roomBit?.data.Name;

        /// <summary>
        /// Needs Setup first, because it dereferences the room bit directly.
        /// </summary>
        public override RoomBitModel.RoomType RoomType => _roomBit.data.Type;

        public void Setup(Bit<RoomBitModel> roomBit, ITangleLogger logger)
        {
            Logger = logger;
            _roomBit = roomBit;
            label.text = roomBit.data.Name;
            roomBit.data.NameChanged += HandleNameChanged;
        }

        public void Teardown()
        {
            // Skips unsubscribing if Setup never ran. A second call removes a handler that is
            // already gone, which has no effect.
            if (_roomBit != null)
                _roomBit.data.NameChanged -= HandleNameChanged;
        }

        private void OnDestroy() => Teardown();

        private void HandleNameChanged(RoomBitModel room, string oldName, string newName) => label.text = newName;
    }
}
