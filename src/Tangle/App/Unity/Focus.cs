using System.Collections.Generic;
using System.Linq;
using JalroLix.Core.Unity;
using Tangle.App.Unity.Entities;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    /// <summary>
    ///   <para>Manages viewport focus targets</para>
    /// </summary>
    public class Focus : MonoBehaviour
    {
        /// <summary>
        /// Cycle state for FitToCamera; it only records which focus ChangeFocus last applied, not
        /// whether the view still shows it.
        /// </summary>
        private enum CurrentFocus { LocalUser, Selected, EntireSession }
        
        private ViewportSystem _viewportSystem;
        private EntityGroup _entities;
        private ITangleLogger _logger;

        [SerializeField]
        private float smoothTime = 0.3f;

        [SerializeField]
        private float padding = 0.25f;

        private CurrentFocus _currentFocus;
        
        [Inject]
        public void Construct(ViewportSystem viewportSystem, EntityGroup entityGroup, ITangleLogger logger)
        {
            this._viewportSystem = viewportSystem;
            _entities = entityGroup;
            _logger = logger;
            // Start at LocalUser so the first FitToCamera press with no selection goes to
            // EntireSession.
            _currentFocus = CurrentFocus.LocalUser;
        }

        /// <summary>
        ///   <para>Focus the camera on the selected bits and avatars, or all of them if none are selected.</para>
        /// </summary>
        public void FitToCamera()
        {
            //If we have a selection when we do the cycling, we revert back to local user and then go back to selection on the second press.
            //This allows the user to quickly get back to the selection, even if the local user has moved away from it (this way, the user doesnt lose the place where they were, because the selection is already marked on the map).
            //If there is no selection, we directly go to/revert from the default mode (zooming at local user).
            if (_entities.SelectedEntities().Any())
            {
                if (_currentFocus == CurrentFocus.Selected)
                {
                    ChangeFocus(CurrentFocus.LocalUser);
                }
                else
                    ChangeFocus(CurrentFocus.Selected);
            }
            else
            {
                if (_currentFocus == CurrentFocus.EntireSession)
                {
                    ChangeFocus(CurrentFocus.LocalUser);
                }
                //If no selection exists, you should toggle between LocalUser and entireSession.
                else if (_currentFocus == CurrentFocus.LocalUser)
                {
                    ChangeFocus(CurrentFocus.EntireSession);
                }
                else
                {
                    // Reached only when the state is Selected but the selection has since been
                    // emptied, so the next target is chosen by size.
                    var localUserRoom = GetLocalUserRoom();
                    var viewportView = _viewportSystem.Viewport.TargetView;
                    //Here we determine if the entity session world or the local users room is closer to the "size" of the viewport, and focus on the one that is closest
                    TryGetEntityBounds(_entities, out var entityWorldBounds);
                    // GetLocalUserRoom may return null, so this array can hold a null entry.
                    TryGetEntityBounds(new Entity[] { localUserRoom }, out var localUserRoomBounds);
                    var entireSessionViewSizeDifference = viewportView.Size - entityWorldBounds.size;
                    var localUserViewSizeDifference = viewportView.Size - localUserRoomBounds.size;
                    // Ties go to EntireSession. Example: view 100x100, session 90x90, room 10x10
                    // gives differences of about 14.1 and 127.3, so the session wins.
                    if (entireSessionViewSizeDifference.magnitude <= localUserViewSizeDifference.magnitude)
                    {
                        ChangeFocus(CurrentFocus.EntireSession);
                    }
                    else
                    {
                        ChangeFocus(CurrentFocus.LocalUser);
                    }
                } 
            }
        }
        
        /// <summary>
        /// Returns the first room flagged as holding the local user, or null when none is, in which
        /// case callers pass a null entity on.
        /// </summary>
        private RoomEntity GetLocalUserRoom()
        {
            
            RoomEntity localUserRoom = null;
            foreach (var entity in _entities)
            {
                if (entity is RoomEntity { IsLocalUserHere: true } roomEntity)
                {
                    localUserRoom = roomEntity;
                    break;
                }
            }

            return localUserRoom;
        }
        
        
        private void OnDrawGizmos() 
        {
            if (TryGetEntityBounds(_entities, out Rect rect))
                Gizmos.DrawWireCube(rect.center, rect.size);
        }

        /// <summary>
        /// The padding parameter is not forwarded; FocusEntities always applies the serialized
        /// padding field.
        /// </summary>
        public void FocusBit(uint bitId, float smoothTime, float padding = 0) 
        {
            // Rooms are looked up by bit id, so a room id can be passed here as long as the room
            // is a BitEntity.
            var bitEntity = _entities
                .OfType<BitEntity>()
                .FirstOrDefault(entity => entity.AbstractBit.bitId == bitId);
            
            // A missing bit only logs a warning and leaves the view unchanged.
            if (bitEntity == null)
            {
                _logger.Warning($"Focus failed. Could not find bits matching entity.");
                return;
            }
                
            FocusEntities(new BitEntity[] { bitEntity }, smoothTime);
        }

        private void ChangeFocus(CurrentFocus newFocusState)
        {
            switch (newFocusState)
            {
                case CurrentFocus.LocalUser:
                    FocusEntities(new []{GetLocalUserRoom()});
                    break;
                case CurrentFocus.Selected:
                    FocusEntities(_entities.SelectedEntities());
                    break;
                case CurrentFocus.EntireSession:
                    FocusEntities(_entities);
                    break;
                default:
                    _logger.Error($"The passed focus state {newFocusState} isn't recognized");
                    break;
            }

            // The state is updated even when the bounds turn out empty and no focus happens, so
            // the next press moves on in the cycle.
            _currentFocus = newFocusState;
        }

        public void FocusEntities(IEnumerable<Entity> entities) => FocusEntities(entities, smoothTime);
        
        public void FocusEntities(IEnumerable<Entity> entities, float customSmoothTime)
        {
            // Empty or null input yields no bounds, and the viewport is left alone.
            if (TryGetEntityBounds(entities, out Rect rect))
                _viewportSystem.Viewport.Focus(new Tangle.App.Viewports.View(rect.center, rect.size), this.padding, customSmoothTime);
        }

        /// <summary>
        /// Union of the world-space rects of all entities, skipping null ones. Returns false for
        /// null or empty input; every entity must have a RectTransform or the cast throws.
        /// </summary>
        private bool TryGetEntityBounds(IEnumerable<Entity> entities, out Rect rect)
        {
            if (entities == null)
            {
                rect = default;
                return false;
            }

            Rect? entityBounds = null;
            foreach (var entity in entities)
            {
                if (entity == null) continue;
                var rectTransform = (RectTransform)entity.transform;
                var entityRect = rectTransform.rect;

                // RectTransform.rect is local to the pivot, so it is shifted by world position.
                // Scale and rotation are not applied.
                entityRect.center += (Vector2)rectTransform.position;

                if (entityBounds != null)
                {
                    // Example: (0,0)-(10,10) joined with (5,5)-(20,8) gives (0,0)-(20,10).
                    var min = Vector2.Min(entityRect.min, entityBounds.Value.min);
                    var max = Vector2.Max(entityRect.max, entityBounds.Value.max);
                    entityRect = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
                }

                entityBounds = entityRect;
            }

            rect = entityBounds.GetValueOrDefault();
            return entityBounds.HasValue;
        }
    }
}
