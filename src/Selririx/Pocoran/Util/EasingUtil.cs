namespace Selririx.Pocoran.Util
{
	/// <summary>
	/// イージング関数 (t: 経過時間, b: 開始値, c: 変化量, d: 所要時間)
	/// </summary>
	public static class EasingUtil
	{
		public static float easeOutQuint(float t, float b, float c, float d)
		{
			// t=0 gives b, and t=d gives b+c. d must not be 0.
			t = t / d - 1f;
			return c * (t * t * t * t * t + 1f) + b;
		}
	}
}
