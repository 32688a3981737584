/*
 * Searches a scene's root GameObjects and their children for components of type T, either stopping
 * at the first match or gathering every match into one list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace Tangle {
    public static class FinderUtil {
        public static T FindObjectOfTypeInScene<T>(this Scene scene, bool includeInactive = false) {
            var found = default(T);
            var roots = scene.GetRootGameObjects();
            foreach (var root in roots) {
                found = root.GetComponentInChildren<T>(includeInactive);
                // Roots are tried in the order GetRootGameObjects gives them, so the first root
                // holding a match wins; with no match, the default of T is returned.
                if (found != null)
                    return found;
            }
            return found;
        }

        public static List<T> FindObjectsOfTypeInScene<T>(Scene scene) {
            var found = new List<T>();
            var roots = scene.GetRootGameObjects();
            foreach (var root in roots) {
                // Without an includeInactive argument, Unity leaves out components on inactive
                // objects.
                var components = root.GetComponentsInChildren<T>();
                found.AddRange(components);
            }
            return found;
        }
    }
}
