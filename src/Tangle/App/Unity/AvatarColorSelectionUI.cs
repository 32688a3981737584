/*
 * Shows the color palette that matches the current customization category. Setup hides the
 * template item, stores the customization, data index and change callback, and then loads the
 * first category. LoadCategory can be called again later to switch categories. Each switch tears
 * down the previous panel's swatches, gives the matching panel its color data from the index, and
 * remembers that panel so the next switch can clean it up. Categories without a palette hide the
 * whole selector.
 */
using System;
using Cysharp.Threading.Tasks;
using Tangle.Avatar.Unity;
using Tangle.Unity;
using UnityEngine;
namespace Tangle.App.Unity
{
    public class AvatarColorSelectionUI : MonoBehaviour
    {
        /// <summary>
        /// Template item; this class only hides it and never clones it.
        /// </summary>
        [SerializeField] private AvatarColorSelectionItemUI seed;
        [SerializeField] private ApparelColorSelectionUI apparelSelectionUI;
        [SerializeField] private HeadwearColorSelectionUI headwearSelectionUI;
        [SerializeField] private EyewearColorSelectionUI eyewearSelectionUI;
        [SerializeField] private BackgroundColorSelectionUI backgroundSelectionUI;
        [SerializeField] private EyeColorSelectionUI eyeSelectionUI;
        [SerializeField] private HairColorSelectionUI hairSelectionUI;
        [SerializeField] private EyebrowColorSelectionUI eyebrowSelectionUI;
        [SerializeField] private FacialHairColorSelectionUI facialHairSelectionUI;
        [SerializeField] private SkinColorSelectionUI skinSelectionUI;
        
        /// <summary>
        /// The panel filled by the most recent LoadCategory, torn down at the start of the next one
        /// so swatches do not pile up.
        /// </summary>
        private ColorSelectionCategoryUI _lastCategoryUI;
        private AvatarCustomization _avatarCustomization;
        private CategoryData _currentCategory;
        
        private CustomizationDataIndex _dataIndex;
        private Action<CustomizationChangedArgs> _newDataSelectedCallback;
        
        public async UniTask Setup(
            AvatarCustomization avatarCustomization, 
            CategoryData initialCategory,
            CustomizationDataIndex dataIndex,
            Action<CustomizationChangedArgs> newDataSelectedCallback)
        {
            seed.gameObject.SetActive(false);

            _avatarCustomization = avatarCustomization;
            _currentCategory = initialCategory;
            _dataIndex = dataIndex;
            _newDataSelectedCallback = newDataSelectedCallback;
            
            // LoadCategory reads the data index, customization and callback stored above, so Setup
            // must run before any direct call to it.
            await LoadCategory(_currentCategory);
        }

        public async UniTask LoadCategory(CategoryData currentCategory)
        {
            // Unity's bool check on a component is false before the first load, so the first call
            // skips teardown.
            if(_lastCategoryUI)
                _lastCategoryUI.Teardown();
            
            _currentCategory = currentCategory;
            // Stays true for every palette that has a panel; None or any unlisted value sets it to
            // false, which hides this selector.
            var shouldBeVisible = true;
            switch (currentCategory.ColorPalette)
            {
                case ColorPalette.Apparel:
                    // The panel is recorded before its setup is awaited, so a switch made while it
                    // is still loading can still tear it down.
                    _lastCategoryUI = apparelSelectionUI;
                    await apparelSelectionUI.Setup(_dataIndex.Get<ApparelColorData>(), _avatarCustomization, _newDataSelectedCallback);
                    break;
                case ColorPalette.Headwear:
                    _lastCategoryUI = headwearSelectionUI;
                    await headwearSelectionUI.Setup(_dataIndex.Get<HeadwearColorData>(), _avatarCustomization, _newDataSelectedCallback);
                    break;
                case ColorPalette.Eyewear:
                    _lastCategoryUI = eyewearSelectionUI;
                    await eyewearSelectionUI.Setup(_dataIndex.Get<EyewearColorData>(), _avatarCustomization, _newDataSelectedCallback);
                    break;
                case ColorPalette.Background:
                    _lastCategoryUI = backgroundSelectionUI;
                    await backgroundSelectionUI.Setup(_dataIndex.Get<BackgroundColorData>(), _avatarCustomization, _newDataSelectedCallback);
                    break;
                case ColorPalette.Eye:
                    _lastCategoryUI = eyeSelectionUI;
                    await eyeSelectionUI.Setup(_dataIndex.Get<EyeColorData>(), _avatarCustomization, _newDataSelectedCallback);
                    break;
                case ColorPalette.Hair:
                    _lastCategoryUI = hairSelectionUI;
                    await hairSelectionUI.Setup(_dataIndex.Get<HairColorData>(), _avatarCustomization, _newDataSelectedCallback);
                    break;
                case ColorPalette.Facial_Hair:
                    _lastCategoryUI = facialHairSelectionUI;
                    await facialHairSelectionUI.Setup(_dataIndex.Get<FacialHairColorData>(), _avatarCustomization, _newDataSelectedCallback);
                    break;
                case ColorPalette.Eyebrow:
                    _lastCategoryUI = eyebrowSelectionUI;
                    await eyebrowSelectionUI.Setup(_dataIndex.Get<EyebrowColorData>(), _avatarCustomization, _newDataSelectedCallback);
                    break;
                case ColorPalette.Skin:
                    _lastCategoryUI = skinSelectionUI;
                    await skinSelectionUI.Setup(_dataIndex.Get<SkinColorData>(), _avatarCustomization, _newDataSelectedCallback);
                    break;
                // Here _lastCategoryUI still points to the previous panel, which is already torn
                // down, so the next switch tears down a panel whose item list is already empty.
                case ColorPalette.None:
                default:
                    shouldBeVisible = false;
                    break;
            }
            
            // This runs after the awaited setup, so the selector appears only once its swatches
            // exist. For example, switching from Hair to None destroys Hair's swatches and hides
            // the object.
            gameObject.SetActive(shouldBeVisible);
        }
    }
}
