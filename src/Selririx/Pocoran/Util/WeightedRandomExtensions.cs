/*
 * Picks an array index with probability proportional to its positive weight.
 */
namespace Selririx.Pocoran.Util
{
	/// <summary>
	/// 重み付きの抽選
	/// </summary>
	public static class WeightedRandomExtensions
	{
		/// <summary>
		/// 重みに比例した確率で添字を選ぶ (重みがすべて0なら0)
		/// </summary>
		public static int GetRandomIndex(this int[] weights)
		{
			int total = 0;
			for (int i = 0; i < weights.Length; i++)
			{
				// Negative weights count as zero, both here and in the draw below.
				if (weights[i] > 0) total += weights[i];
			}
			if (total <= 0)
			{
				return 0;
			}
			// For weights {1, 0, 3}: total 4; a draw of 0 returns 0, and draws 1 to 3 skip index 1
			// and return 2.
			int value = UnityEngine.Random.Range(0, total);
			for (int i = 0; i < weights.Length; i++)
			{
				if (weights[i] <= 0) continue;
				if (value < weights[i]) return i;
				value -= weights[i];
			}
			return weights.Length - 1;
		}
	}
}
