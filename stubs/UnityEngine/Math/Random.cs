// Stands in for the Unity engine's Random: a seedable generator behind Unity's static calls.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random generator = new System.Random();

        // 0..1, both ends included.
        public static float value
        {
            get { return generator.Next(0, 16777217) / 16777216f; }
        }

        // Float range: min..max, both ends included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // Int range: min included, max excluded (min when they are equal).
        public static int Range(int min, int max)
        {
            if (min < max)
            {
                return generator.Next(min, max);
            }
            if (min > max)
            {
                return generator.Next(max + 1, min + 1);
            }
            return min;
        }
    }
}
