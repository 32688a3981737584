/*
 * Defines typed style properties, their serializable list, the IStyle contract and the shared
 * lookup that IStyle implementations here delegate to. A lookup walks a style's own properties in
 * order and takes the first one whose type is exactly StyleProperty<T> and whose ID matches.
 * Otherwise it asks the parent, so values defined closer to the caller override inherited ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JalroLix.Core.Unity;

[Serializable]
public class StyleProperties
{
    /// <summary>
    /// SerializeReference lets one list hold the different concrete property classes.
    /// </summary>
    [SerializeReference][ElementTitle("id.name")] List<StyleProperty> _list;
    public IReadOnlyList<StyleProperty> List => _list;
    
    public StyleProperties() => _list = new();
    public StyleProperties(int capacity) => _list = new(capacity);
    public StyleProperties(IEnumerable<StyleProperty> collection) => _list = new(collection);
    
    public void Add(StyleProperty item) => _list.Add(item);
    public void Clear() => _list.Clear();
    public bool Contains(StyleProperty item) => _list.Contains(item);
    public void CopyTo(StyleProperty[] array, int arrayIndex) => _list.CopyTo(array, arrayIndex);
    public bool Remove(StyleProperty item) => _list.Remove(item);
    public int Count => _list.Count;
    public bool IsReadOnly => ((ICollection<StyleProperty>)_list).IsReadOnly;
    public int IndexOf(StyleProperty item) => _list.IndexOf(item);
    public void Insert(int index, StyleProperty item) => _list.Insert(index, item);
    public void RemoveAt(int index) => _list.RemoveAt(index);
    public StyleProperty this[int index]
    {
        get => _list[index];
        set => _list[index] = value;
    }
}

[Serializable] public abstract class StyleProperty
{
    [SerializeField] PropertyID id;
    public abstract Type GetPropertyType();
    public PropertyID ID { get => id; protected set => id = value;}
}
public abstract class StyleProperty<T> : StyleProperty
{
    public abstract T Value {get;}
    public override Type GetPropertyType() => typeof(T);
}

namespace JalroLix.Style
{
    public interface IStyle
    {
        IStyle Parent { get; }
        IReadOnlyList<StyleProperty> Properties { get; }
        IEnumerable<StyleProperty> All();
        T GetValue<T>(PropertyID id);
        bool HasValue<T>(PropertyID id, out T value);
    }
    public static class StyleExtension
    {
        /// <summary>
        /// Throws ArgumentException when neither this style nor any ancestor has a matching
        /// property; HasValue suits cases where absence is expected. A ColorProperty named "x" is
        /// invisible to GetValue&lt;float&gt;("x"), because the type filter runs before the ID
        /// check.
        /// </summary>
        public static T GetValue<T>(this IStyle style, PropertyID id)
        {
            var properties = style.Properties.OfType<StyleProperty<T>>();
            foreach (var property in properties)
            {
                if (property.ID.Equals(id))
                    return property.Value;
            }

            return style.Parent != null ? style.Parent.GetValue<T>(id) : throw new ArgumentException(string.Format("{0} not found.", id));
        }

        /// <summary>
        /// Runs the same search as GetValue, taking the first match in list order and then trying
        /// the parent. It reports absence as false, with value left at default.
        /// </summary>
        public static bool HasValue<T>(this IStyle style, PropertyID id, out T value)
        {
            value = default;
            var properties = style.Properties;
            for (int i = 0; i < properties.Count; i++)
            {
                if (properties[i] is not StyleProperty<T> property) continue;
                if (!property.ID.Equals(id)) continue;
                
                value = property.Value;
                return true;
            }

            return style.Parent != null && style.Parent.HasValue<T>(id, out value);
        }
    }
}
