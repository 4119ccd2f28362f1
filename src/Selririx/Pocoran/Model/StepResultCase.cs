namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// ステップの結果. Miss 以外は当たり
	/// </summary>
	public enum StepResultCase
	{
		/// <summary>
		/// Miss is zero, so it is the enum's default value.
		/// </summary>
		Miss = 0,
		Hit = 1,
	}
}
