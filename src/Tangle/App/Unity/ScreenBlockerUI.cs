/*
 * Blocker that PopUp shows and hides by activating blockerObject. Clicks on blockerObject raise
 * HasClickedOnBlocker, which PopUp subscribes to Dismiss.
 */
using System;
using JalroLix.UI;
using Tangle.App;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Tangle.App.Unity
{
    public class ScreenBlockerUI : MonoBehaviour, IScreenBlocker
    {
        [SerializeField] private GameObject blockerObject;
        
        public event Action HasClickedOnBlocker;

        private Observer _observer;

        private void OnEnable() {
            // Click listening follows this component's enabled state: the handler is registered on
            // enable and removed on disable.
            Observe.OnPointerClick(blockerObject.gameObject, OnBlockerClicked);
        }

        private void OnDisable() {
            Observe.StopOnPointerClick(blockerObject.gameObject, OnBlockerClicked);
        }

        private void OnBlockerClicked(PointerEventData eventData) {
            HasClickedOnBlocker?.Invoke();
        }

        public void ShowBlocker()
        {
            SetBlockerVisibility(true);
        }

        public void HideBlocker()
        {
            SetBlockerVisibility(false);
        }

        private void SetBlockerVisibility(bool isVisible)
        {
            // Showing or hiding only toggles blockerObject and leaves the click registration
            // unchanged.
            blockerObject.SetActive(isVisible);
        }
        
        public void Dispose() {
            this._observer?.Dispose();
        }
    }
}
