// Stand-in for the Unity engine: UnityEngine.Random (Unity's ranges: the int max is excluded,
// the float max is included).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random();
		static readonly object sync = new object();

		public static void InitState(int seed)
		{
			lock (sync)
			{
				rng = new System.Random(seed);
			}
		}

		// A float in [0, 1], both ends included.
		public static float value
		{
			get
			{
				lock (sync)
				{
					return (float)(rng.NextInt64(0, (1L << 24) + 1) / (double)(1 << 24));
				}
			}
		}

		public static int Range(int min, int max)
		{
			if (min == max)
			{
				return min;
			}
			lock (sync)
			{
				return min < max ? rng.Next(min, max) : max + 1 + rng.Next(0, min - max);
			}
		}

		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		public static int RandomRange(int min, int max)
		{
			return Range(min, max);
		}

		public static float RandomRange(float min, float max)
		{
			return Range(min, max);
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.x * v.x + v.y * v.y + v.z * v.z <= 1f)
					{
						return v;
					}
				}
			}
		}
	}
}
