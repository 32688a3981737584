/*
 * Turns pointer clicks into entity selection. Clicking empty space deselects everything. A plain
 * click makes the entity the only selection, Shift adds it, and Control toggles it. When
 * overlapSelect is on, a double click within 4 pixels also pulls in every entity that overlaps the
 * clicked one, and those follow the clicked entity's new state. After each click, every selected
 * entity is told whether more than one is now selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalroLix.Core.Unity;
using JalroLix.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Pool;
using Zenject;

namespace Tangle.App.Unity.Entities.Controls
{
	public class Selection : MonoBehaviour, IEntityControl
	{
		[Tooltip("The GameObject that pointer events will be observed from (optional, defaults to self)")]
		[SerializeField]
		private GameObject inputTarget;
		[SerializeField]
		private KeyCode additiveSelect = KeyCode.LeftShift;
		[SerializeField]
		private KeyCode toggleSelect = KeyCode.LeftControl;

		[Tooltip("Add overlapping selectables to selection on double click?")]
		[SerializeField]
		private bool overlapSelect = true;

		private EntityGroup _entities;
		/// <summary>
		/// Recorded on the first click and compared with the second click's position to accept a
		/// double click.
		/// </summary>
		private Vector2 _firstClickPosition;
		
		[Inject]
		public void Construct(EntityGroup entityGroup)
		{
			_entities = entityGroup;
		}

		private void Start()
		{
			if (inputTarget == null)
				inputTarget = gameObject;
			Observe.OnPointerClick(inputTarget, OnPointerClick);
		}

		public void OnDestroy()
		{
			// Unity's bool check is false for a destroyed object, so teardown skips unregistering
			// when the target is already gone.
			if (inputTarget)
				Observe.StopOnPointerClick(inputTarget, OnPointerClick);
			_entities = null;
		}

		public void Pause()
		{
			// Pausing also clears the current selection; Resume only re-registers the click
			// handler.
			Observe.StopOnPointerClick(inputTarget, OnPointerClick);
			foreach (ISelectable s in _entities.Selected())
				s.Deselect();
		}

		public void Resume()
		{
			Observe.OnPointerClick(inputTarget, OnPointerClick);
		}

		private void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
		{
			// Clicks that end a drag and middle-button clicks never change the selection.
			if (eventData.dragging || eventData.button == PointerEventData.InputButton.Middle)
				return;

			if (eventData.clickCount == 1)
				_firstClickPosition = eventData.position;

			var target = eventData.pointerCurrentRaycast.gameObject;

			if (!target.TryGetComponentInParent<Entity>(out var entity))
			{
				// Clicking anything without an Entity parent deselects every selectable in the
				// group.
				foreach (ISelectable s in _entities.Selectable())
					s.Deselect();	
				
				return;
			}
			
			// Entities outside this group, or without a Selectable, are ignored.
			if (!_entities.Contains(entity))
				return;

			if(entity.Selectable is not { } selectEntity)
				return;

			var entityGameObject = entity.gameObject;
			// A pooled set is borrowed and returned in finally, even if a selection call throws.
			var underlyingEntities = CollectionPool<HashSet<Entity>, Entity>.Get();
			try
			{
				// The set gets filled only on an accepted double click; otherwise it stays empty
				// and the overlap loops below do nothing.
				if (overlapSelect && IsDoubleClick(eventData))
					entityGameObject.GetAllOverlappingComponents(underlyingEntities, null);

				if (UnityEngine.Input.GetKey(toggleSelect))
				{
					// Toggling only on the first click stops the second click of a double click
					// from undoing it; overlapping entities then copy the clicked entity's
					// resulting state.
					if (eventData.clickCount == 1)
						selectEntity.Toggle();

					var beingSelected = selectEntity.Selected;

					if (beingSelected)
					{
						foreach (ISelectable e in underlyingEntities.Deselected())
							e.Select();
					}
					else
					{
						foreach (ISelectable e in underlyingEntities.Selected())
							e.Deselect();
					}
				}
				else if (UnityEngine.Input.GetKey(additiveSelect))
				{
					entity.Selectable.Select();

					foreach (ISelectable e in underlyingEntities.Deselected())
						e.Select();
				}
				else
				{
					// A plain click on an entity that is already selected keeps the rest of the
					// selection.
					if (!selectEntity.Selected)
					{
						foreach (ISelectable e in _entities.Selected().Except(new ISelectable[] {selectEntity}))
						{
							e.Deselect();
						}

						selectEntity.Select();
					}

					foreach (ISelectable e in underlyingEntities.Deselected())
						e.Select();
				}

				// True only when two or more entities are selected.
				bool multiSelect = _entities.SelectedEntities().Count() > 1.0f;

				foreach (ISelectable selected in _entities.Selected())
				{
					selected.MultiSelect(multiSelect);
				}
			}
			finally
			{
				CollectionPool<HashSet<Entity>, Entity>.Release(underlyingEntities);
			}
		}

		private bool IsDoubleClick(UnityEngine.EventSystems.PointerEventData pointerEventData)
		{
			return pointerEventData.clickCount == 2 && CloseEnoughForDoubleClick(_firstClickPosition, pointerEventData.position);
		}

		private bool CloseEnoughForDoubleClick(Vector2 firstClick, Vector2 secondClick)
		{
			return Vector2.Distance(firstClick, secondClick) < 4;
		}
	}
}
