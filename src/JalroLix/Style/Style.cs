/*
 * A serializable style is a list of typed properties plus an optional parent style. Values are
 * looked up child-first through StyleExtension, and a static event tells each subscribed Stylable
 * to reapply.
 */
using System;
using System.Collections.Generic;
using JalroLix.Core.Unity;
using UnityEngine;

namespace JalroLix.Style
{
    [Serializable]
    public class Style : IStyle
    {
        public static event Action OnChanged;

        public static void ForceOnChanged() => OnChanged?.Invoke();
        
        [SerializeField] Ref<IStyle> parent;
        [SerializeField] StyleProperties properties;
        
        public IStyle Parent => parent.Value;
        public IReadOnlyList<StyleProperty> Properties => properties.List;

        /// <summary>
        /// Yields the parent chain first, root-most first, then this style's own properties, so an
        /// override appears after the value it overrides.
        /// </summary>
        public IEnumerable<StyleProperty> All()
        {
            if (parent?.Value != null)
            {
                foreach (var property in parent.Value.All())
                    yield return property;
            }

            for (int i = 0; i < properties.List.Count; i++)
            {
                var property = properties.List[i];
                yield return property;
            }
        }

        /// <summary>
        /// Uses the static form, because calling GetValue on this would resolve to this instance
        /// method and recurse.
        /// </summary>
        public T GetValue<T>(PropertyID id) => StyleExtension.GetValue<T>(this, id);
        public bool HasValue<T>(PropertyID id, out T value) => StyleExtension.HasValue<T>(this, id, out value);
    }
}
