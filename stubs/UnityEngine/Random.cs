// Stand-in for UnityEngine.Random (Unity engine): a seeded pseudo-random source.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Rng = new System.Random();

        public static void InitState(int seed) { s_Rng = new System.Random(seed); }

        // Inclusive of both ends, as in Unity.
        public static float Range(float min, float max) => min + (float)s_Rng.NextDouble() * (max - min);

        // The maximum is exclusive, as in Unity (min when max <= min).
        public static int Range(int min, int max) => max <= min ? min : s_Rng.Next(min, max);

        public static float value => (float)s_Rng.NextDouble();
    }
}
