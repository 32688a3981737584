/*
 * A style hosted on a component that rewrites each requested property name through a format string
 * before the lookup, so one component can read a prefixed family of properties. All, Properties
 * and Parent pass through unchanged.
 */
using System.Collections.Generic;
using JalroLix.Core.Unity;
using UnityEngine;

namespace JalroLix.Style
{
    public class StyleComponent : MonoBehaviour, IStyle
    {
        [SerializeField] Style style;
        [SerializeField] string customFormat = "{0}";
        public Style Style => style;
        /// <summary>
        /// The setter appends the placeholder itself: assigning "primary" stores "primary-{0}", so
        /// a request for "color" looks up "primary-color".
        /// </summary>
        public string CustomFormat { get => customFormat; set => customFormat = value + "-{0}"; }
        
        public IStyle Parent => style.Parent;
        public IReadOnlyList<StyleProperty> Properties => style.Properties;

        public IEnumerable<StyleProperty> All() => style.All();
        public T GetValue<T>(PropertyID id)
        {
            var format = string.Format(customFormat, id.Name);
            _proceduralID.Name = format;
            return StyleExtension.GetValue<T>(this, _proceduralID);
        }

        public bool HasValue<T>(PropertyID id, out T value)
        {
            var format = string.Format(customFormat, id.Name);
            _proceduralID.Name = format;
            return StyleExtension.HasValue<T>(this, _proceduralID, out value);
        }

        /// <summary>
        /// One PropertyID is reused by every lookup, and its Name is overwritten on each call.
        /// </summary>
        readonly PropertyID _proceduralID = new("");
    }
}
