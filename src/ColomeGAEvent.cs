/// <summary>
/// 解析イベントの種類
/// </summary>
public class ColomeGAEvent
{
	/// <summary>
	/// アクション
	/// </summary>
	public enum Action
	{
		/// <summary>
		/// Values are numbered explicitly, so add new entries at the end to keep existing numbers.
		/// </summary>
		Click = 0,
		Open = 1,
		Donate = 2,
		Greet = 3,
		Food = 4,
		Consume = 5,
		Seeding = 6,
		Watering = 7,
		Harvest = 8,
		End = 9,
		Connect = 10,
	}

	/// <summary>
	/// カテゴリ
	/// </summary>
	public enum Category
	{
		Button = 0,
		Popup = 1,
		Icon = 2,
		Tutorial = 3,
		Act = 4,
		Tab = 5,
		Event = 6,
		Error = 7,
	}
}
