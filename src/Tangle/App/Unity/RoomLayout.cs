/*
 * Arranges user panels in a near-square grid sized to this container and animates each panel from
 * its old place and size to its new ones. A size change or a child change triggers
 * ConfigureLayout. It orders the panels by name, lets the GridLayoutGroup compute cell positions
 * once and then disables the group, after which TweenLayoutChange animates each panel from its
 * recorded previous values. The record is a pooled dictionary kept between passes. AddUserPanel
 * shrinks a panel, drops its record and reparents it into the panel container. Starting any
 * sequence kills the one before it.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using JalroLix.Core.Unity;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;

namespace Tangle.App.Unity
{
	[ExecuteAlways]
	public class RoomLayout : MonoBehaviour
	{
		/// <summary>
		/// Snapshot of one panel's anchored position and size, used as the "before" state of the
		/// next layout animation.
		/// </summary>
		private struct LayoutValue
		{
			public readonly Vector2 anchoredPosition;
			public readonly Vector2 sizeDelta;

			public LayoutValue(Vector2 anchoredPosition, Vector2 sizeDelta)
			{
				this.anchoredPosition = anchoredPosition;
				this.sizeDelta = sizeDelta;
			}
		}

		[SerializeField] private GridLayoutGroup grid;
		[SerializeField] private Transform userPanelContainer;
		[SerializeField] private float aspectRatio = 4f / 3f;
		[SerializeField] private float transitionDuration = 0.2f;

		[SerializeField]
		private AnimationCurve transitionEase = AnimationCurve.EaseInOut(0, 0, 1, 1);

		private Dictionary<RectTransform, LayoutValue> previousLayout;
		private Sequence layoutChangeSequence;

		private const bool _enableAnimations = true;

		public async Task AddUserPanel(UserPanelUI panel)
		{
			if (panel)
			{
				const bool scaleAnimation = true;
				layoutChangeSequence?.Kill();
				CleanUpTweenSequence();
				RectTransform rt = (RectTransform)panel.transform;
				layoutChangeSequence = DOTween.Sequence();
				layoutChangeSequence.Join(rt.DOSizeDelta(Vector2.zero, transitionDuration));
				layoutChangeSequence.Play();
				// Yields one frame at a time until the shrink finishes, or until the sequence is
				// killed and cleared by a layout pass.
				while (layoutChangeSequence != null && layoutChangeSequence.IsPlaying())
				{
					await Task.Yield();
				}

				if (previousLayout != null &&
					previousLayout.ContainsKey(rt))
				{
					// Removing the record makes the next tween pass treat this panel as new, so it
					// grows from zero size.
					previousLayout.Remove(rt);
				}

				panel.transform.SetParent(userPanelContainer);

			}
		}

		private void OnRectTransformDimensionsChange()
		{
			ConfigureLayout();
		}

		private void OnTransformChildrenChanged()
		{
			ConfigureLayout();
		}

		[ContextMenu("Configure Layout")]
		private void ConfigureLayout()
		{
			layoutChangeSequence?.Kill();
			CleanUpTweenSequence();
			RectTransform rt = (RectTransform)transform;
			int numberOfPanels = rt.childCount;
			Vector2 containerSize = rt.rect.size;
			if (numberOfPanels == 0)
			{
				return;
			}

			//Need to sort them so they don't pop
			SortUserPanels();
			
			//Temporarily enable so we can get the desired size
			grid.enabled = true;
			// Columns are the rounded-up square root of the panel count, and height follows from
			// the aspect ratio. For example, 5 panels in a 1000-wide container with spacing 10
			// give 3 columns, a width of (1000 - 20) / 3 ≈ 326.7, and a height of ≈ 245 at 4:3.
			int numberOfColumns = Mathf.CeilToInt(Mathf.Sqrt(numberOfPanels));
			//The width needs to be scaled down
			float totalSpacingWidth = grid.spacing.x * (numberOfColumns - 1);
			float designedWidth = (containerSize.x - totalSpacingWidth) / numberOfColumns;
			float expectedHeight = designedWidth / aspectRatio;
			Vector2 panelSize = new Vector2(designedWidth, expectedHeight);

			grid.constraintCount = numberOfColumns;
			grid.cellSize = panelSize;
			LayoutRebuilder.ForceRebuildLayoutImmediate(grid.transform as RectTransform);
			// After the forced rebuild the panels sit in their final places; with the grid
			// disabled, the group no longer drives those values, so the tweens can read and
			// animate them.
			grid.enabled = false;

			TweenLayoutChange();
		}

		private void TweenLayoutChange()
		{
			// Because the component also runs in edit mode, the layout is applied there without
			// animation.
			if (!Application.isPlaying) return;

			//We gather all the before and after positions, sizes
			Dictionary<RectTransform, LayoutValue> currentLayout;
			bool layoutChanged = false;
			layoutChangeSequence?.Kill();
			CleanUpTweenSequence();
			layoutChangeSequence = DOTween.Sequence();
			layoutChangeSequence.onComplete += OnTweenSequenceComplete;
			layoutChangeSequence.onKill += OnTweenSequenceKilled;
			CollectionPool<Dictionary<RectTransform, LayoutValue>, KeyValuePair<RectTransform, LayoutValue>>.Get(out currentLayout);
			// Every child must be a RectTransform, or the foreach cast throws.
			foreach (RectTransform userPanel in userPanelContainer)
			{
				LayoutValue layout = new LayoutValue(userPanel.anchoredPosition, userPanel.sizeDelta);
				currentLayout.Add(userPanel, layout);
				// From() tweens run from the given value to the panel's current value, so the
				// current layout is the target. A new panel keeps its position and grows from zero
				// size.
				if (previousLayout == null || !previousLayout.TryGetValue(userPanel, out var beforeLayoutValue))
				{
					//new Item. Start with 0 Size
					layoutChangeSequence.Join(
						userPanel.DOAnchorPos(layout.anchoredPosition, transitionDuration).From().SetEase(transitionEase));
					layoutChangeSequence.Join(userPanel.DOSizeDelta(Vector2.zero, transitionDuration).From().SetEase(transitionEase));
				}
				else
				{
					//Just tween and resize
					layoutChangeSequence.Join(userPanel.DOAnchorPos(beforeLayoutValue.anchoredPosition, transitionDuration).From().SetEase(transitionEase));
					layoutChangeSequence.Join(userPanel.DOSizeDelta(beforeLayoutValue.sizeDelta, transitionDuration).From().SetEase(transitionEase));
				}
			}

			if (previousLayout != null)
			{
				// The old record goes back to the pool only after every panel has been compared
				// against it.
				CollectionPool<Dictionary<RectTransform, LayoutValue>, KeyValuePair<RectTransform, LayoutValue>>.Release(previousLayout);
			}

			previousLayout = currentLayout;
			layoutChangeSequence.Play();
		}

		private void OnTweenSequenceKilled()
		{
			CleanUpTweenSequence();
		}

		private void OnTweenSequenceComplete()
		{
			CleanUpTweenSequence();
		}

		private void CleanUpTweenSequence()
		{
			if (layoutChangeSequence != null)
			{
				layoutChangeSequence.onComplete -= OnTweenSequenceComplete;
				layoutChangeSequence.onKill -= OnTweenSequenceKilled;
				layoutChangeSequence = null;
			}
		}

		private void SortUserPanels()
		{
			if (userPanelContainer.childCount <= 1) return;
			
			//Sort the hierarchy
			List<Transform> clients = CollectionPool<List<Transform>, Transform>.Get();
			foreach (Transform t in userPanelContainer)
			{
				clients.Add(t);
			}

			clients = clients.OrderBy(i => i.name, StringComparer.InvariantCultureIgnoreCase).ToList();
			for (int i = 0; i < userPanelContainer.childCount; i++)
			{
				clients[i].SetSiblingIndex(i);
			}
			CollectionPool<List<Transform>, Transform>.Release(clients);
		}
	}
}
