/*
 * LINQ extension filters over entity sequences, all evaluated lazily when enumerated. Six of them
 * filter by the entity's selectable component: three return the entities themselves and three
 * return the ISelectable components. Entities whose Selectable is null are dropped by every
 * selection query, so such an entity counts as neither selected nor deselected. The last method
 * finds the bit entity that wraps a given bit.
 */
using System.Collections.Generic;
using System.Linq;
using JalroLix.AbsurdServer;

namespace Tangle.App.Unity.Entities
{
    public static class EntityQueries
    {
        public static IEnumerable<Entity> SelectableEntities(this IEnumerable<Entity> entities)
            => entities.Where(entity => entity.Selectable != null);

        public static IEnumerable<Entity> SelectedEntities(this IEnumerable<Entity> entities)
            => entities.Where(entity => entity.Selectable != null && entity.Selectable.Selected);

        public static IEnumerable<Entity> DeselectedEntities(this IEnumerable<Entity> entities)
            => entities.Where(entity => entity.Selectable != null && !entity.Selectable.Selected);

        public static IEnumerable<ISelectable> Selectable(this IEnumerable<Entity> entities)
            => entities.Where(entity => entity.Selectable != null).Select(entity => entity.Selectable);

        public static IEnumerable<ISelectable> Selected(this IEnumerable<Entity> entities)
            => entities.Where(entity => entity.Selectable != null && entity.Selectable.Selected).Select(entity => entity.Selectable);

        public static IEnumerable<ISelectable> Deselected(this IEnumerable<Entity> entities)
            => entities.Where(entity => entity.Selectable != null && !entity.Selectable.Selected).Select(entity => entity.Selectable);

        /// <summary>
        /// Only entities whose runtime type is BitEntity&lt;T&gt; for this exact T are considered,
        /// and they are matched by bitId alone; returns null when none matches.
        /// </summary>
        public static BitEntity<T> GetEntityForBit<T>(this IEnumerable<Entity> entities, Bit<T> bit)
            where T : IBitModel
            => entities.OfType<BitEntity<T>>().FirstOrDefault(e => e.AbstractBit.bitId == bit.bitId);
    }
}
