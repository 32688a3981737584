/*
 * Keeps a selected flag and a multi-selected flag for a set of GameObjects. The objects are
 * activated while selected and deactivated otherwise, and an event is raised on each change.
 * Targets are stored in a HashSet, so duplicates collapse. Deselecting always clears multi-select
 * as well.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tangle.App.Unity.Entities
{
    public class GameObjectSelect: ISelectable
    {
        public event Action OnSelected;
        public event Action OnDeselected;
        public event Action OnMultiSelected;
        public IReadOnlyCollection<GameObject> Targets => _targets;
        private HashSet<GameObject> _targets { get; } = new();
        public bool Selected { get; private set; }
        public bool MultiSelected { get; private set; }

        public GameObjectSelect(IEnumerable<GameObject> targets, bool selected = false)
        {
            _targets.UnionWith(targets);

            // Starting from the opposite value defeats SetSelected's early return, so the targets
            // are set active or inactive to match the initial state. With the default false, every
            // target is deactivated.
            Selected = !selected; // gurantee SetSelected behaves correctly
            SetSelected(selected);
        }

        /// <summary>
        /// Added targets keep their current active state until the next selection change.
        /// </summary>
        public void AddTargets(IEnumerable<GameObject> targets)
        {
            _targets.UnionWith(targets);
        }

        public void RemoveTargets(IEnumerable<GameObject> targets)
        {
            _targets.ExceptWith(targets);
        }

        public void ClearTargets()
        {
            _targets.Clear();
        }

        public void SetSelected(bool selected)
        {
            // Repeating the current value does nothing: no SetActive calls and no events.
            if (Selected == selected) return;
            Selected = selected;
            
            foreach (var target in Targets)
            {
                // Destroyed or null targets are logged and skipped rather than stopping the loop.
                if(target) target.SetActive(Selected);
                else Debug.LogWarning("Selectable GameObject target is null.");
            }

            // A throwing listener is logged so that the multi-select reset below still runs.
            try
            {
                if(Selected) OnSelected?.Invoke();
                else OnDeselected?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // Leaving selection also drops multi-select, which may raise OnMultiSelected.
            if (selected == false) SetMultiSelected(false);
        }

        public void SetMultiSelected(bool multipleSelected)
        {
            if (MultiSelected == multipleSelected) return;
            MultiSelected = multipleSelected;

            try
            {
                // Raised on both true and false transitions, so listeners must read MultiSelected.
                OnMultiSelected?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void Select() => SetSelected(true);
        public void Deselect() => SetSelected(false);
        public void Toggle() => SetSelected(!Selected);
        public void MultiSelect(bool multipleSelected) => SetMultiSelected(multipleSelected);
    }
}
