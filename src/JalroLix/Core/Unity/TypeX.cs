/*
 * Extension methods for finding components on a GameObject, its ancestors, its children or its
 * siblings. The Try variants wrap Unity's lookups and report success as a bool, or as the list's
 * count for the list overloads. The sibling searches walk a transform's neighbours cyclically and
 * use the scene's root objects when it has no parent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalroLix.Core.Unity
{
  // GET COMPONENT(S) EXTENSIONS ==============================

  public static class GetX
  {
    // GetOrAdd //

    public static T GetOrAddComponent<T>(this GameObject self) where T : Component
    {
      // An existing component is returned as is, so repeated calls never add a second one.
      if (self.TryGetComponent(out T component))
        return component;

      return self.gameObject.AddComponent<T>();
    }

    // Parent //

    public static bool TryGetComponentInParent<T>(this Component self, out T component)
    {
      component = self.GetComponentInParent<T>();
      // Success means a component was found on this object or one of its ancestors.
      return component != null;
    }

    public static bool TryGetComponentInParent<T>(this GameObject self, out T component, bool includeInactive = false)
    {
      component = self.GetComponentInParent<T>(includeInactive);
      return component != null;
    }

    public static int TryGetComponentsInParent<T>(this Component self, List<T> components, bool includeInactive = false)
    {
      self.GetComponentsInParent(includeInactive, components);
      // Returns the list's size after the lookup fills it, so zero means nothing was found.
      return components.Count;
    }

    public static int TryGetComponentsInParent<T>(this GameObject self, List<T> components, bool includeInactive = false)
    {
      self.GetComponentsInParent(includeInactive, components);
      return components.Count;
    }

    // Child //

    public static bool TryGetComponentInChildren<T>(this Component self, out T component, bool includeInactive = false)
    {
      component = self.GetComponentInChildren<T>(includeInactive);
      return component != null;
    }

    public static bool TryGetComponentInChildren<T>(this GameObject self, out T component, bool includeInactive = false)
    {
      component = self.GetComponentInChildren<T>(includeInactive);
      return component != null;
    }

    public static int TryGetComponentsInChildren<T>(this Component self, List<T> components, bool includeInactive = false)
    {
      self.GetComponentsInChildren(includeInactive, components);
      return components.Count;
    }

    public static int TryGetComponentsInChildren<T>(this GameObject self, List<T> components, bool includeInactive = false)
    {
      self.GetComponentsInChildren(includeInactive, components);
      return components.Count;
    }

    // Siblings
    public static T GetComponentOnNextSibling<T>(this Transform self, bool includeInactive) where T : Component
    {
      var parent = self.parent;
      // Root objects are fetched only when there is no parent, because a root's sibling index is
      // its position among them.
      var roots = parent == null ? self.gameObject.scene.GetRootGameObjects() : null;
      var count = parent != null ? parent.childCount : roots.Length;
      var start = self.GetSiblingIndex();
      var index = start;
      do
      {
        // The modulo wraps past the last sibling to index 0; e.g. with 4 siblings and start 3 the
        // visit order is 0, 1, 2, 3, ending back on the object itself.
        index = (index + 1) % count;
        var next = parent != null ? parent.GetChild(index) : roots[index].transform;

        if (!next.TryGetComponent<T>(out var nextComp)) continue;
        // An inactive match is skipped unless includeInactive is set, and the search moves on.
        if (nextComp.gameObject.activeInHierarchy || includeInactive)
          return nextComp;
      }
      while (index != start);

      return default(T);
    }

    public static T GetComponentOnPreviousSibling<T>(this Transform self, bool includeInactive) where T : Component
    {
      var parent = self.parent;
      var roots = parent == null ? self.gameObject.scene.GetRootGameObjects() : null;
      var count = parent != null ? parent.childCount : roots.Length;
      var start = self.GetSiblingIndex();
      var index = start;
      do
      {
        // Steps backward with a manual wrap; e.g. with 4 siblings and start 0 the visit order is
        // 3, 2, 1, 0.
        index -= 1;
        if (index < 0)
          index = count - 1;
        var next = parent != null ? parent.GetChild(index) : roots[index].transform;

        if (!next.TryGetComponent<T>(out var nextComp)) continue;
        if (nextComp.gameObject.activeInHierarchy || includeInactive)
          return nextComp;
      }
      while (index != start);

      return default(T);
    }
  }

  // TRANSFORM EXTENSIONS ===================================

  public static class TransformX
  {
    /// <summary>
    /// Two root objects count as siblings because both parents are null.
    /// </summary>
    public static bool IsSiblingOf(this Transform self, Transform other) { return self.parent == other.parent; }
    public static bool IsSiblingOf(this Component self, Transform other) { return self.transform.IsSiblingOf(other.transform); }
  }
}
