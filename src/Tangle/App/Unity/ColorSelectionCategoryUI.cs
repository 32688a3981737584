/*
 * Base for the palette panels. Each panel keeps a template item and the list of swatches it cloned
 * from it. Teardown detaches, destroys and forgets those swatches. The generic subclass adds a
 * Setup that takes the palette's own data type.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Tangle.Avatar.Unity;
using Tangle.Unity;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
namespace Tangle.App.Unity
{
    public abstract class ColorSelectionCategoryUI : MonoBehaviour 
    {
        [SerializeField] protected AvatarColorSelectionItemUI seed;
        
        protected List<AvatarColorSelectionItemUI> _items = new List<AvatarColorSelectionItemUI>();
        
        public virtual void Teardown()
        {
            foreach (var item in _items)
            {
                item.Teardown();
                Object.Destroy(item.gameObject);
            }
            
            // The list is cleared so that a second Teardown, or the next Setup, starts from an
            // empty list.
            _items.Clear();
        }
    }
    
    public abstract class ColorSelectionCategoryUI<T> : ColorSelectionCategoryUI
    {
        
        public abstract UniTask Setup(T backgroundColors,
            AvatarCustomization avatarCustomization,
            Action<CustomizationChangedArgs> newDataSelectedCallback);
    }
}
