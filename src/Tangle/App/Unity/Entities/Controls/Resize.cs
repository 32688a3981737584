/*
 * Lets the user resize an already selected entity by dragging near its edge or corner. Each frame,
 * LateUpdate projects the mouse onto the world z = 0 plane and looks for the nearest selected
 * entity within a screen-space radius. If it finds one, it swaps the hover cursor to match the
 * resize direction and turns on an input blocker. The drag callbacks registered on the Observer
 * pick the target, start and update the resize, then end it and save bit entities. _targetEntity
 * is shared between the frame update and the drag callbacks, so the cursor and blocker stay on for
 * the whole drag even when the pointer leaves the radius.
 */
using JalroLix.UI;
using JalroLix.Core.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using JalroLix.AbsurdServer;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Object = UnityEngine.Object;

using PointerEventData = UnityEngine.EventSystems.PointerEventData;

namespace Tangle.App.Unity.Entities.Controls
{
	public class Resize : MonoBehaviour, IEntityControl
	{
		[SerializeField]
		private GameObject inputTarget;
		[SerializeField]
		private GameObject resizingInputBlocker;
		[SerializeField]
		private LayerMask layerMask;
		/// <summary>
		/// Measured in screen pixels; TryGetResizeableEntity converts it to world units every time
		/// it runs, so the grab zone keeps a constant on-screen size as the view zooms.
		/// </summary>
		[Tooltip("In screenspace")]
		[SerializeField][Min(1)]
		private float maxCornerDistance = 20;

		[SerializeField]
		[Header("Cursors")]
		private Texture2D ascendingCursor;
		[SerializeField]
		private Texture2D descendingCursor;
		[SerializeField]
		private Texture2D horizontalCursor;
		[SerializeField]
		private Texture2D verticalCursor;

		/// <summary>
		/// Fixed buffer for CircleCastNonAlloc: at most 8 hits are examined per query and any
		/// further colliders are not reported.
		/// </summary>
		private RaycastHit2D[] _hitResultCache = new RaycastHit2D[8];

		private Observer _observe;
		private EntityGroup _entityGroup;
		private Viewport _viewport;
		private Entity _targetEntity;
		private HardwareCursor _hoverHardwareCursor;
		/// <summary>
		/// Starts paused so LateUpdate does nothing until Start calls Resume.
		/// </summary>
		private bool _paused = true;
		private PersistentDataStore _persistentData;
		
		
		[Inject]
		public void Construct(EntityGroup entityGroup, Viewport viewport, PersistentDataStore persistentData)
		{
			_entityGroup = entityGroup;
			_viewport = viewport;
			_persistentData = persistentData;
			// The cursor is only created here; Start registers it on the cursor stack at Entity
			// depth and OnDestroy removes it.
			_hoverHardwareCursor = new HardwareCursor();
		}

		private void Start()
		{
			CursorStack.Add(CursorStackDepth.Entity, _hoverHardwareCursor);

			Resume();
		}

		public void OnDestroy()
		{
			CursorStack.Remove(_hoverHardwareCursor);
			_viewport = null;
			_entityGroup = null;
			enabled = false;
		}

		#region Input Handling

		public void Resume()
		{
			_paused = false;
			// The Observer is created once and reused, so calling Resume after Pause re-registers
			// the four callbacks on the same instance.
			_observe ??= new Observer(inputTarget);
			_observe.BeginDrag(OnBeginDrag).Drag(OnDrag).EndDrag(OnEndDrag).InitializePotentialDrag(OnInitializePotentialDrag);
		}
		public void Pause()
		{
			_paused = true;
			
			_observe.Stop();
		}

		#endregion

		private void LateUpdate()
		{
			if (_paused)
				return;

			Ray ray = _viewport.Camera.ScreenPointToRay(UnityEngine.InputSystem.Mouse.current.position.ReadValue());

			// A plane through the origin with normal +z, i.e. the world z = 0 plane; Raycast
			// returns false when the ray is parallel to it or points away.
			var rayPlane = new Plane(Vector3.forward, Vector3.zero);
			bool raycasted = rayPlane.Raycast(ray, out float distance);
			
			if (!raycasted)
				return;
			
			Vector3 worldPosition = ray.GetPoint(distance);

			if (TryGetResizeableEntity(worldPosition, out Entity entity) || _targetEntity != null)
			{
				// During a drag the entity being resized wins over whatever is under the pointer,
				// so the cursor keeps tracking its direction.
				Entity dragTargetEntity = _targetEntity != null ? _targetEntity : entity;
				var cursorType = dragTargetEntity.Sizable.GetDirectionTo(worldPosition) switch
				{
					ResizeDirection.Up => verticalCursor,
					ResizeDirection.Down => verticalCursor,
					ResizeDirection.Left => horizontalCursor,
					ResizeDirection.Right => horizontalCursor,
					ResizeDirection.DownLeft => ascendingCursor,
					ResizeDirection.UpRight => ascendingCursor,
					ResizeDirection.UpLeft => descendingCursor,
					ResizeDirection.DownRight => descendingCursor,
					_ => null
				};

				if (_hoverHardwareCursor.Texture != cursorType || !_hoverHardwareCursor.Active)
				{
					_hoverHardwareCursor.Texture = cursorType;
					if(cursorType != null)
					{
						_hoverHardwareCursor.Active = true;
						// Centres the hotspot on the texture, e.g. a 32x32 cursor gets hotspot
						// (16, 16).
						_hoverHardwareCursor.Hotspot = new Vector2(cursorType.width, cursorType.height) * 0.5f;
					}
				}
			
				// The blocker stays active while the pointer hovers a resize zone or a drag is
				// running; the else branch turns it off only when neither holds.
				if(!resizingInputBlocker.activeInHierarchy)
					resizingInputBlocker.SetActive(true);
			}
			else if (_targetEntity == null)
			{
				_hoverHardwareCursor.Active = false;
				
				if(resizingInputBlocker.activeInHierarchy)
					resizingInputBlocker.SetActive(false);
			}
			
			// Runs every unpaused frame, including after a hide, so the stack picks up any change
			// made above.
			CursorStack.Refresh();
		}

		private void OnInitializePotentialDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			
			if(!eventData.TryGetWorldPosition(out Vector3 entryWorldPosition))
				return;

			// On failure TryGetResizeableEntity writes null into _targetEntity, so an earlier
			// target is cleared. On success the drag threshold is turned off, so the drag begins
			// on the first pointer movement.
			if (!TryGetResizeableEntity(entryWorldPosition, out _targetEntity))
				return;

			eventData.useDragThreshold = false;
		}

		private void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;

			if(!eventData.TryGetWorldPosition(out var worldPosition))
				return;

			if (!TryGetResizeableEntity(worldPosition, out _targetEntity))
				return;

			// When the entity refuses the resize, the target is cleared so OnDrag and OnEndDrag
			// ignore the rest of this drag.
			if (!_targetEntity.Sizable.TryBeginResize(worldPosition))
			{
				_targetEntity = null;
				return;
			}
			
			// The target already had to be selected to qualify, so clearing every selection and
			// reselecting it leaves it as the only selected entity.
			foreach (ISelectable selectable in _entityGroup.Selected())
				selectable.Deselect();

			_targetEntity.Selectable?.Select();
			
		}

		private void OnDrag(PointerEventData eventData)
		{
			if (_targetEntity == null)
				return;

			if (eventData.TryGetWorldPosition(out var worldPosition))
			{
				_targetEntity.Sizable.UpdateResize(worldPosition);
			}
		}

		private void OnEndDrag(PointerEventData eventData)
		{
			if (_targetEntity == null)
				return;

			_targetEntity.Sizable.EndResize(false);

			if (_targetEntity is BitEntity be)
			{
				// Bit entities are saved fire-and-forget, with a token cancelled when this
				// component is destroyed; other entity kinds are not persisted here.
				_persistentData.UpdateBits(new []{be.AbstractBit}, this.GetCancellationTokenOnDestroy()).AsUniTask().Forget();
			}

			_targetEntity = null;
		}
		
		/// <summary>
		/// Returns the nearest selected entity whose collider lies inside the grab circle around
		/// worldPosition, and only if it has a Sizable.
		/// </summary>
		private bool TryGetResizeableEntity(Vector2 worldPosition, out Entity entity)
		{
			entity = null;
			Vector2 viewportSizeInPixels = _viewport.CurrentView.Size;
			Vector2 resolution = _viewport.Resolution;
			
			float biggestDimensionViewport = Mathf.Max(viewportSizeInPixels.x, viewportSizeInPixels.y);
			float biggestDimensionResolution = Mathf.Max(resolution.x, resolution.y);

			// For example, maxCornerDistance 20, view size 40x22.5 and resolution 1920x1080 give
			// 20 * 40 / 1920 ≈ 0.417 world units.
			float maxCornerDistanceInWorld = maxCornerDistance * biggestDimensionViewport / biggestDimensionResolution;

			// The cast distance of 0 makes this an overlap test at worldPosition, with radius half
			// the world distance, limited to layerMask.
			int hitCount = Physics2D.CircleCastNonAlloc(worldPosition, maxCornerDistanceInWorld * 0.5f, Vector2.right, _hitResultCache, 0, layerMask.value);

			if (hitCount == 0)
				return false;
			
			
			float closestHitDistance = maxCornerDistanceInWorld;
			
			for (int i = 0; i < hitCount; i++)
			{
				var rayCastHit2D = _hitResultCache[i];
				
				Debug.DrawLine(worldPosition, rayCastHit2D.point, Color.red);

				float hitMagnitude = Vector2.Distance(rayCastHit2D.point, worldPosition);
				if (hitMagnitude >= closestHitDistance)
				{
					continue;
				}

				Entity tempEntity = rayCastHit2D.collider.GetComponentInParent<Entity>();
				if (tempEntity == null)
				{
					continue;
				}
				
				ISelectable selectable = tempEntity.Selectable;
				// Only entities that are already selected qualify, and a null Selectable fails the
				// pattern.
				if (selectable is { Selected: true })
				{
					entity = tempEntity;
					closestHitDistance = hitMagnitude;
				}
			}

			// Only the closest selected entity is checked for Sizable, so a nearer non-sizable one
			// makes the call fail even if a farther sizable one was hit.
			if (entity == null || entity.Sizable == null)
			{
				entity = null;
				return false;
			}
			return true;
		}
	}
}
