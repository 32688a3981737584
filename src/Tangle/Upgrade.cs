using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Tangle
{
    /// <summary>
    /// This is an attempt at emulating migrations similar to entity framework. It's not perfect
    /// but provides a flexible way to migrate data without needing fallback values for
    /// every possible change without the use of multiple logic branches.
    ///
    /// I decided on this approach because we're currently in the inital stages of version 1.0 for app v3.0,
    /// making changes to the data schema frequently, while maintaining the ability to revert back to
    /// a previous version, without losing sensitive data (like auth tokens).
    ///
    /// That being said, this system wouldn't be very usefull for a larger project with more serious needs.
    /// It also expects some upgrades to from a lower version to a higher version.
    /// </summary>
    public abstract class Upgrade
    {
        /// <summary>
        /// Links toward the newer step; the chain built by From runs from the current type back to
        /// older keys.
        /// </summary>
        protected internal readonly Upgrade _next;
        protected readonly string _key;

        protected internal abstract bool TryParseSelf(IDictionary<string, JToken> legacyValues, out object to);
        protected internal abstract bool TryConvert(object from, out object to);

        protected Upgrade(Upgrade next, string key)
        {
            _next = next;
            _key = key;
        }

        /// <summary>
        /// Starts a chain whose final type is TTo with an identity converter and no key, so this
        /// head never parses by itself.
        /// </summary>
        public static Upgrade<TTo, TTo, TTo> Get<TTo>()
        {
            return new Upgrade<TTo, TTo, TTo>(null, null, to => to);
        }
    }

    public class Upgrade<TFrom, TTo, TParse> : Upgrade
    {
        private readonly Func<TFrom, TTo> _converter;

        public Upgrade(Upgrade next, string key, Func<TFrom, TTo> converter) : base(next, key)
        {
            _converter = converter;
        }

        public Upgrade<TTo, TTo, TParse> From(string key)
        {
            return new Upgrade<TTo, TTo, TParse>(this, key, to => to);
        }

        /// <summary>
        /// The converter maps the older T into this step's TFrom; chaining prepends older keys in
        /// order.
        /// </summary>
        public Upgrade<T, TFrom, TParse> From<T>(string key, Func<T, TFrom> converter)
        {
            return new Upgrade<T, TFrom, TParse>(this, key, converter);
        }

        protected internal override bool TryParseSelf(IDictionary<string, JToken> legacyValues, out object to)
        {
            // A missing key, a null dictionary or a token that deserializes to null all count as
            // "not found", so the next newer key is tried.
            if (_key != null
                && legacyValues != null
                && legacyValues.TryGetValue(_key, out var legacyValue)
                && legacyValue.ToObject<TFrom>() is { } legacyFrom)
            {
                to = _converter(legacyFrom);
                return true;
            }

            to = null;
            return false;
        }

        protected internal override bool TryConvert(object from, out object to)
        {
            // The value must already be this step's input type; any mismatch aborts the whole
            // parse.
            if (!(from is TFrom typedFrom))
            {
                to = null;
                return false;
            }

            to = _converter(typedFrom);
            return true;
        }

        /// <summary>
        /// Collects the chain newest first, then walks from the oldest key upward, so the oldest
        /// present key wins over newer ones.
        /// </summary>
        public TParse Parse(IDictionary<string, JToken> legacyData, out bool success)
        {
            var upgrades = new List<Upgrade>();

            Upgrade upgrade = this;
            while (upgrade != null)
            {
                upgrades.Add(upgrade);
                upgrade = upgrade._next;
            }

            // Only the first key that parses is used; later keys are never tried even if a
            // conversion fails.
            for (int i = upgrades.Count - 1; i >= 0; i--)
            {
                var currentUpgrade = upgrades[i];
                if (!currentUpgrade.TryParseSelf(legacyData, out var parsedValue)) continue;

                // Feeds the parsed value through every newer step in turn until it reaches the
                // head's type.
                for (int j = i + 1; j < upgrades.Count; j++)
                {
                    var oldUpgrade = upgrades[j];
                    if (!oldUpgrade.TryConvert(parsedValue, out parsedValue))
                    {
                        success = false;
                        return default;
                    }
                }

                if (parsedValue is TParse to)
                {
                    success = true;
                    return to;
                }

                success = false;
                return default;
            }

            success = false;
            return default;
        }
    }
}
