/*
 * Clears the whole entity selection when the background object is clicked with the configured
 * button. The click handler is registered in Start and removed in OnDestroy, and Pause and Resume
 * remove and re-add it.
 */
using JalroLix.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace Tangle.App.Unity.Entities.Controls
{
    public class Deselection : MonoBehaviour, IEntityControl
    {
        [Tooltip("The GameObject on which clicks will deselect everything.")]
        [SerializeField] private GameObject backgroundInputTarget;

        [SerializeField] private PointerEventData.InputButton clickButton = PointerEventData.InputButton.Left;

        private EntityGroup _entities;

        [Inject]
        public void Construct(EntityGroup entityGroup)
        {
            _entities = entityGroup;
        }

        private void Start()
        {
            if (backgroundInputTarget == null)
            {
                Debug.LogError("Deselection must have backgroundInputTarget field assigned.");
                return;
            }

            Observe.OnPointerClick(backgroundInputTarget, OnClick); 
        }

        public void OnDestroy()
        {
            // The Unity bool check skips unregistering when the target is unassigned or already
            // destroyed.
            if(backgroundInputTarget) Observe.StopOnPointerClick(backgroundInputTarget, OnClick);
            _entities = null;
        }
        
        public void Pause()
        {
            Observe.StopOnPointerClick(backgroundInputTarget, OnClick);
        }

        public void Resume()
        {
            Observe.OnPointerClick(backgroundInputTarget, OnClick);
        }

        private void OnClick(PointerEventData eventData)
        {
            // Presses that turned into a drag are ignored, so releasing a drag over the background
            // keeps the selection it made.
            if (eventData.dragging || eventData.button != clickButton) return;
            foreach (var selectable in _entities.Selected()) selectable.Deselect();
        }
    }
}
