/*
 * Selection contract exposing Selected and MultiSelected state and events for selecting,
 * deselecting and multi-selecting. It has methods to set, select, deselect and toggle selection,
 * and to set multi-selection.
 */
using System;

namespace Tangle.App.Unity.Entities
{
    public interface ISelectable
    {
        event Action OnSelected;
        event Action OnDeselected;
        event Action OnMultiSelected;

        bool Selected { get; }
        bool MultiSelected { get; }

        void SetSelected(bool selected);

        void SetMultiSelected(bool multiple);

        void Select();

        void Deselect();

        void Toggle();

        void MultiSelect(bool multiple);
    }
}
