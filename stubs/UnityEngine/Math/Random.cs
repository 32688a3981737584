// Stand-in for UnityEngine.Random (Unity engine): Unity's random helpers over one shared System.Random.
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random Rng = new System.Random();

        public static float value => (float)Rng.NextDouble();

        // Both ends may be returned.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // max is excluded; with min > max the result lies in (max, min].
        public static int Range(int minInclusive, int maxExclusive) =>
            minInclusive < maxExclusive ? Rng.Next(minInclusive, maxExclusive)
            : minInclusive > maxExclusive ? maxExclusive + 1 + Rng.Next(minInclusive - maxExclusive)
            : minInclusive;

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    var p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }
    }
}
