/*
 * A UI Toggle that carries a screenshare category and passes it to Clicked after the base click
 * handling. When enabled, it copies its isOn state into an Animator bool if an Animator is
 * attached.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tangle.App.Unity
{
    public class ScreenshareCategoryToggle : Toggle
    {
        private ScreenshareCategory.Category _category;
        
        private static readonly int BOOL_IS_ON = Animator.StringToHash("isOn");
        public event Action<ScreenshareCategory.Category> Clicked;

        protected override void OnEnable()
        {
            base.OnEnable();
            if(TryGetComponent(out Animator animator)) animator.SetBool(BOOL_IS_ON, isOn);
        }

        public void Setup(ScreenshareCategory.Category category)
        {
            _category = category;
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            Clicked?.Invoke(_category);
        }
    }
}
