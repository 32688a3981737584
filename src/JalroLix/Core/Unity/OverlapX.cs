using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalroLix.Core.Unity
{
  // OVERLAP EXTENSIONS ==============================

  public static class OverlapX
  {
    static readonly Collider2D[] s_Overlaps = new Collider2D[1024];

    /// <summary>
    /// Adds to results the T on (or above) each 2D collider whose bounds overlap the bounds of this
    /// object's own 2D colliders. Colliders inside this object's hierarchy are skipped, a T already
    /// in results is not added twice, and a non-null filter must accept the component.
    /// </summary>
    public static void GetAllOverlappingComponents<T>(this GameObject self, ICollection<T> results, Predicate<T> filter)
    {
      foreach (var own in self.GetComponentsInChildren<Collider2D>())
      {
        var bounds = own.bounds;
        int count = Physics2D.OverlapBoxNonAlloc(bounds.center, bounds.size, 0f, s_Overlaps);
        for (int i = 0; i < count; i++)
        {
          var other = s_Overlaps[i];
          s_Overlaps[i] = null;
          if (other.transform.IsChildOf(self.transform)) continue;
          var component = other.GetComponentInParent<T>();
          if (component == null || results.Contains(component) || (filter != null && !filter(component))) continue;
          results.Add(component);
        }
      }
    }
  }
}
