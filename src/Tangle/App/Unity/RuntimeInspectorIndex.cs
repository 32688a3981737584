/*
 * Builds a static lookup, when the runtime loads, from an inspected type to the inspector type
 * that draws it. It finds the inspectors by scanning every loaded non-dynamic assembly for
 * concrete RuntimeInspector subclasses that carry a RuntimeInspectorAttribute. A lookup does not
 * need an exact key: FindClosestType picks the registered type nearest up the given type's
 * base-class chain. TryCreateInspectorFor then builds that inspector with the target as its
 * constructor argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class RuntimeInspectorIndex
    {
        public static IReadOnlyDictionary<Type, Type> Inspectors { get => _inspectors; }
        private static readonly Dictionary<Type, Type> _inspectors = new Dictionary<Type, Type>();

        [RuntimeInitializeOnLoadMethod]
        private static void Initialize()
        {
            // If Initialize runs again, clearing first stops every existing entry from being
            // reported as a duplicate.
            _inspectors.Clear();
            // Dynamic assemblies are skipped because GetTypes is not supported on them.
            var customInspectors = AppDomain.CurrentDomain.GetAssemblies().Where(assembly => !assembly.IsDynamic)
                .SelectMany(assembly => assembly.GetTypes().Where(type => typeof(RuntimeInspector).IsAssignableFrom(type) && !type.IsAbstract));
            
            foreach (var inspectorType in customInspectors)
            {
                // Passing inherit false means an inspector only counts if its own class carries
                // the attribute; one on a base class is not picked up.
                var attribute = inspectorType.GetCustomAttributes(typeof(RuntimeInspectorAttribute), false)
                        .Cast<RuntimeInspectorAttribute>().FirstOrDefault();

                if (attribute == null)
                {
                    continue;
                }

                // The first inspector registered for a type wins. Which one is first depends on
                // the order in which assemblies and types are enumerated.
                if (_inspectors.ContainsKey(attribute.InspectedType))
                {
                    Debug.LogError($"Inspector for {attribute.InspectedType} already exists. Skipping inspector {inspectorType}.");
                    continue;
                }

                _inspectors.Add(attribute.InspectedType, inspectorType);
            }
        }
        
        public static bool TryGetInspectorTypeFor(Type inspectedType, out Type inspectorType)
        {
            // Example: with keys Component and MonoBehaviour, a MonoBehaviour subclass resolves to
            // MonoBehaviour, at distance 1 against Component's 2.
            var closestType = FindClosestType(inspectedType, _inspectors.Keys);
            if (closestType == null)
            {
                inspectorType = null;
                return false;
            }
            
            return _inspectors.TryGetValue(closestType, out inspectorType);
        }

        public static bool TryCreateInspectorFor<T>(T target, out RuntimeInspector inspector)
        {
            if (TryGetInspectorTypeFor(target.GetType(), out var inspectorType))
            {
                // The inspector needs a constructor that takes the target; without one,
                // CreateInstance throws here instead of returning false.
                inspector = (RuntimeInspector) Activator.CreateInstance(inspectorType, (object)target);
                return true;
            }

            inspector = null;
            return false;
        }
        
        public static Type FindClosestType(Type givenType, ICollection<Type> otherTypes)
        {
            Type closestType = null;
            var closestDistance = int.MaxValue;

            foreach (var type in otherTypes)
            {
                // Only keys the given type can be assigned to are candidates, so unrelated
                // registrations are never returned.
                if (!type.IsAssignableFrom(givenType))
                {
                    continue;
                }
                
                var inheritanceDistance = GetInheritanceDistance(givenType, type);
                // A strict less-than keeps the first candidate on ties. An interface key always
                // measures int.MaxValue, so it is kept only when no class key matched.
                if (closestType == null || inheritanceDistance < closestDistance)
                {
                    closestType = type;
                    closestDistance = inheritanceDistance;
                }
            }                
                    
            return closestType;
        }
        
        private static int GetInheritanceDistance(Type child, Type parent)
        {
            var distance = 0;
            while (child != null && child != parent)
            {
                child = child.BaseType;
                distance++;
            }

            // A parent that is not in the base-class chain, such as an interface, yields
            // int.MaxValue instead of the loop count.
            return child == parent ? distance : int.MaxValue;
        }
    }
}
