// Stand-in for Unity's Random: plain, only the members the project calls.
namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Fixed seed 0, so runs repeat, unlike Unity's varying start seed.
        /// </summary>
        private static System.Random generator = new System.Random(0);

        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }

        public static float value => (float)generator.NextDouble();

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static int Range(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            return generator.Next(min, max);
        }
    }
}
