/*
 * Names a style property by ID together with the style to read it from, so a serialized field can
 * point at one typed value. Value throws when the property is missing, while TryGetValue reports
 * false instead.
 */
using System;
using JalroLix.Core.Unity;
using UnityEngine;

namespace JalroLix.Style
{
    [Serializable]
    public abstract class StylePropertyReference
    {
        [SerializeField] PropertyID id;
        [SerializeField] Style style;
        
        public PropertyID ID { get => id; protected set => id = value; }
        public IStyle Style => style;

        public abstract Type GetReferenceType();
    }
    
    [Serializable]
    public class StylePropertyReference<T> : StylePropertyReference
    {
        public override Type GetReferenceType() => typeof(T);
        public T Value() => Style.GetValue<T>(ID);
        public bool TryGetValue(out T value) => Style.HasValue<T>(ID, out value);
    }
}
