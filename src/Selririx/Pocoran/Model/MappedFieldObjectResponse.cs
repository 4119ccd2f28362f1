namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 配置物情報Response
	/// </summary>
	public class MappedFieldObjectResponse
	{
		/// <summary>
		/// set File
		/// </summary>
		public MappedFieldObject[] mappedFieldObjects;
	}
}
