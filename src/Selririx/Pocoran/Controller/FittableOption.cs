namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// RectTransformDimensionsFitter が子に合わせる寸法
	/// </summary>
	public enum FittableOption
	{
		/// <summary>
		/// Unity stores enum fields by their numeric value, so reordering members changes saved
		/// choices.
		/// </summary>
		None,
		WidthOnly,
		HeightOnly
	}
}
