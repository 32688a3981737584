/*
 * A screen/window category selector with a tab that slides under the chosen toggle. OnEnable tags
 * each toggle with its category and subscribes to its Clicked event. A click refreshes both
 * animators, stores the category, raises CategorySelected and tweens the tab. SelectWithoutNotify
 * applies a category from code: it sets both toggles silently, refreshes the animators and snaps
 * the tab without raising the event.
 */
using System;
using JalroLix.Core.Unity;
using DG.Tweening;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    public class ScreenshareCategoryUI : MonoBehaviour
    {
        [SerializeField] private ScreenshareCategoryToggle screenToggle;
        [SerializeField] private ScreenshareCategoryToggle windowToggle;
        [SerializeField] private RectTransform toggleTab;
        
        private const float TWEEN_DURATION = 0.25f;
        
        /// <summary>
        /// This stays Screen until a click or SelectWithoutNotify changes it. The toggles' own
        /// states are never read to set it.
        /// </summary>
        private ScreenshareCategory.Category _selectedCategory = ScreenshareCategory.Category.Screen;
        private ITangleLogger _logger;

        private static readonly int BOOL_IS_ON = Animator.StringToHash("isOn");
        
        public ScreenshareCategory.Category SelectedCategory => _selectedCategory;
        
        public event Action<ScreenshareCategory.Category> CategorySelected;

        [Inject]
        private void Construct(ITangleLogger logger)
        {
            _logger = logger;
        }

        private void OnEnable()
        {
            screenToggle.Setup(ScreenshareCategory.Category.Screen);
            windowToggle.Setup(ScreenshareCategory.Category.Window);
            
            screenToggle.Clicked += SelectCategory;
            windowToggle.Clicked += SelectCategory;
            
            if(screenToggle.TryGetComponent(out Animator screenToggleAnimator)) screenToggleAnimator.SetBool(BOOL_IS_ON, screenToggle.isOn);
            if(windowToggle.TryGetComponent(out Animator windowToggleAnimator)) windowToggleAnimator.SetBool(BOOL_IS_ON, windowToggle.isOn);
        }
        
        public void OnDestroy()
        {
            if (screenToggle)
            {
                screenToggle.Clicked -= SelectCategory;
                screenToggle = null;
            }
    
            if (windowToggle)
            {
                windowToggle.Clicked -= SelectCategory;
                windowToggle = null;
            }
        }

        public void SelectWithoutNotify(ScreenshareCategory.Category category)
        {
            // Screen turns on only screenToggle and Window only windowToggle. Any other value
            // turns both off, yet the tab below still moves under windowToggle.
            screenToggle.SetIsOnWithoutNotify(category == ScreenshareCategory.Category.Screen);
            windowToggle.SetIsOnWithoutNotify(category == ScreenshareCategory.Category.Window);
            if(screenToggle.TryGetComponent(out Animator screenToggleAnimator)) screenToggleAnimator.SetBool(BOOL_IS_ON, screenToggle.isOn);
            if(windowToggle.TryGetComponent(out Animator windowToggleAnimator)) windowToggleAnimator.SetBool(BOOL_IS_ON, windowToggle.isOn);
            this._selectedCategory = category;
            
            // Only x comes from the selected toggle; the tab keeps its own y. For example, a
            // toggle at x = -80 and a tab at y = 12 place the tab at (-80, 12).
            float toggleTabX = category == ScreenshareCategory.Category.Screen ? screenToggle.GetComponent<RectTransform>().anchoredPosition.x : windowToggle.GetComponent<RectTransform>().anchoredPosition.x;
            Vector2 toggleTabPosition = new Vector2(toggleTabX, toggleTab.anchoredPosition.y);
            toggleTab.anchoredPosition = toggleTabPosition;
        }

        private void SelectCategory(ScreenshareCategory.Category category)
        {
            // Clicked fires after the base Toggle click has already updated isOn, so the animators
            // receive the new states here.
            if(screenToggle.TryGetComponent(out Animator screenToggleAnimator)) screenToggleAnimator.SetBool(BOOL_IS_ON, screenToggle.isOn);
            if(windowToggle.TryGetComponent(out Animator windowToggleAnimator)) windowToggleAnimator.SetBool(BOOL_IS_ON, windowToggle.isOn);
            this._selectedCategory = category;
            // Subscribers are notified before the tab starts moving, with _logger.Exception passed
            // to SafeInvoke as the error callback.
            CategorySelected?.SafeInvoke(category, _logger.Exception);

            float toggleTabX = category == ScreenshareCategory.Category.Screen ? screenToggle.GetComponent<RectTransform>().anchoredPosition.x : windowToggle.GetComponent<RectTransform>().anchoredPosition.x;
            Vector2 toggleTabPosition = new Vector2(toggleTabX, toggleTab.anchoredPosition.y);
            // The tab moves over 0.25 s here, whereas SelectWithoutNotify snaps it into place.
            toggleTab.DOAnchorPos(toggleTabPosition, TWEEN_DURATION);
        }
    }
}
