/*
 * Adds a localized Delete entry to the context menu when a selected entity is deletable. Choosing
 * it sends the deletable selected entities to the entity system. A lone selected room is not
 * deleted directly: it only has a request-to-delete event raised, and the remaining entities go on
 * to deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JalroLix.Core;
using Tangle.App.UI;
using UnityEngine;
using UnityEngine.Localization;
using Zenject;

namespace Tangle.App.Unity.Entities.Controls
{
    public class EntitySelectionContextMenuItems : MonoBehaviour, IContextMenuItemProvider, IEntityControl
    {
        [SerializeField] private LocalizedString delete;

        private EntityGroup _entityGroup;
        private CancellationTokenSource _cancellationTokenSource;
        private EntitySystem _entitySystem;
        private ITangleLogger _logger;

        [Inject]
        public void Construct(EntityGroup entityGroup, EntitySystem entitySystem, ITangleLogger logger)
        {
            _entityGroup = entityGroup;
            _entitySystem = entitySystem;
            _logger = logger;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public void OnDestroy()
        {
            _entityGroup = null;
            CancellationTokenSourceUtility.Release(ref _cancellationTokenSource);
        }

        public void Pause()
        {
        }

        public void Resume()
        {
        }

        public void ProvideMenuItems(List<ContextMenuItem> items, Float2 screenPoint)
        {
            // Runs each time the menu is built, and adds the entry only if at least one selected
            // entity has a Deletable.
            if (_entityGroup.SelectedEntities().Any(e => e.Deletable != null))
            {
                items.Add(new ContextMenuItem(delete.GetLocalizedString(), OnDelete));
            }
        }

        private void OnDelete()
        {
            var allSelected = _entityGroup.SelectedEntities().Where(e => e.Deletable != null).ToList();


            var selectedRooms = allSelected.FindAll(entity => entity is RoomEntity);
            // With zero rooms, everything in the list is deleted. With several, an error is logged
            // and the whole list, rooms included, still goes to deletion.
            switch (selectedRooms.Count)
            {
                case 0:
                    break;
                case 1:
                {
                    if (selectedRooms[0] is RoomEntity selectedRoomEntity && selectedRoomEntity != null)
                    {
                        selectedRoomEntity.RaiseRequestToDeleteEvent();
                    }

                    // The room is only left, not deleted; delete the other selected entities, if any.
                    if (allSelected.Count == 1) return;
                    // Example: a room plus two bits leaves just the two bits to delete.
                    allSelected.Remove(selectedRooms[0]);

                    break;
                }
                default:
                    _logger.Error(
                        "Selected multiple rooms but rooms should only be able to be selected in edit mode.");
                    break;
            }

            // Deletion starts without awaiting and carries its own 30-second timeout token.
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            _entitySystem.DeleteEntities(allSelected, true, cts.Token).Forget();
        }
    }
}
