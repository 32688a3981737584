/*
 * Wraps a Style in an asset made from the Create menu and usable as an IStyle. Lookups pass the
 * asset itself, which forwards Properties and Parent to the inner style.
 */
using System.Collections.Generic;
using JalroLix.Core.Unity;
using UnityEngine;

namespace JalroLix.Style
{
    [CreateAssetMenu(menuName = "a:j/UI/Styling/Style Asset")]
    public class StyleAsset : ScriptableObject, IStyle
    {
        [SerializeField] Style style;

        public IStyle Parent => style?.Parent;
        public IReadOnlyList<StyleProperty> Properties => style.Properties;

        public IEnumerable<StyleProperty> All() => style.All();
        public T GetValue<T>(PropertyID id) => StyleExtension.GetValue<T>(this, id);
        public bool HasValue<T>(PropertyID id, out T value) => StyleExtension.HasValue<T>(this, id, out value);
    }
}
