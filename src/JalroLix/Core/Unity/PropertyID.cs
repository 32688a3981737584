using System;
using UnityEngine;

namespace JalroLix.Core.Unity
{
    /// <summary>
    /// A named style property key; two ids are equal when their names are.
    /// </summary>
    [Serializable]
    public class PropertyID : IEquatable<PropertyID>
    {
        [SerializeField] string name;

        public PropertyID(string name) { this.name = name; }

        public string Name { get => name; set => name = value; }

        public bool Equals(PropertyID other) => other is not null && name == other.name;
        public override bool Equals(object obj) => obj is PropertyID other && Equals(other);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name;
    }
}
