/*
 * A serializable list of style bindings that forwards the IList members to an inner List and
 * applies each binding to a style in list order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace JalroLix.Style
{
    [Serializable]
    public class StyleBindings : IList<StyleBinding>
    {
        /// <summary>
        /// SerializeReference stores each element with its concrete subclass, so FloatBinding,
        /// ColorBinding and the rest survive serialization in one list typed by the abstract base.
        /// </summary>
        [SerializeReference] List<StyleBinding> _list;
        
        public StyleBindings() => _list = new();
        public StyleBindings(int capacity) => _list = new(capacity);
        public StyleBindings(IEnumerable<StyleBinding> collection) => _list = new(collection);
        
        /// <summary>
        /// Each binding's bool result is ignored. A binding whose property is missing is skipped
        /// without error, and the rest still run.
        /// </summary>
        public void Apply(IStyle style)
        {
            foreach (var binding in this)
            {
                binding.Apply(style);
            }
        }

        public IEnumerator<StyleBinding> GetEnumerator() => _list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable)_list).GetEnumerator();

        public void Add(StyleBinding item) => _list.Add(item);
        public void Clear() => _list.Clear();
        public bool Contains(StyleBinding item) => _list.Contains(item);
        public void CopyTo(StyleBinding[] array, int arrayIndex) => _list.CopyTo(array, arrayIndex);
        public bool Remove(StyleBinding item) => _list.Remove(item);
        public int Count => _list.Count;
        public bool IsReadOnly => ((ICollection<StyleBinding>)_list).IsReadOnly;
        public int IndexOf(StyleBinding item) => _list.IndexOf(item);
        public void Insert(int index, StyleBinding item) => _list.Insert(index, item);
        public void RemoveAt(int index) => _list.RemoveAt(index);
        
        public StyleBinding this[int index]
        {
            get => _list[index];
            set => _list[index] = value;
        }
    }
}
