/*
 * Holds two serializable inspector helpers: a min–max range sampled through a curve, and a typed
 * wrapper over one serialized Unity object reference.
 */
using System;
using UnityEngine;

namespace JalroLix.Core.Unity
{
  // RANGE ================================================

  /// <summary>
  /// Exposes a range of values.
  /// <br/> https://visualstudiomagazine.com/articles/2019/09/18/unity-random-values.aspx
  /// </summary>
  [Serializable]
  public class Range
  {
    public float min = 0, max = 1;
    public AnimationCurve distribution = AnimationCurve.Linear(0, 0, 1, 1);

    public Range(float min, float max) { this.min = min; this.max = max; }
    public Range(AnimationCurve distribution) { this.distribution = distribution; }
    public Range(float min, float max, AnimationCurve distribution) { this.min = min; this.max = max; this.distribution = distribution; }

    /// <summary>
    /// A uniform 0–1 roll is mapped through the curve and then used to lerp between min and max;
    /// e.g. min 2, max 6, the default linear curve and a roll of 0.25 give 3.
    /// </summary>
    public float GetValue() { return Mathf.Lerp(min, max, distribution.Evaluate(UnityEngine.Random.value)); }
  }

  // REFERENCES ===========================================

  public abstract class Ref
  {
    [SerializeField] protected UnityEngine.Object Reference;

    public abstract Type Type { get; }
  }

  [Serializable]
  public class Ref<T> : Ref
  {
    public override Type Type => typeof(T);
    /// <summary>
    /// The getter yields default when the stored object is not a T, and the setter ignores values
    /// that are not Unity objects.
    /// </summary>
    public T Value { get { return Reference is T t ? t : default(T); } set { if (value is UnityEngine.Object obj) Reference = obj; } }

    public static implicit operator T(Ref<T> value) { return value.Value; }
  }
}
