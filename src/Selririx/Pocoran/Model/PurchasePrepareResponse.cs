namespace Selririx.Pocoran.Model {
	using Selririx.Pocoran.Manager;

	/// <summary>
	/// 購入準備用のAPIで取得するデータのモデル.
	/// </summary>
	public class PurchasePrepareResponse {
		/// <summary>
		/// 支払い時に送受信するユーザではないユーザのデータを保存するために使える文字列
		/// ただし、文字列の長さは22字以下でなければならない
		/// </summary>
		public string developerPayload;
		/// <summary>
		/// トラッキングに使用するべきユニークトークン
		/// </summary>
		public string adjustTag;
		/// <summary>
		/// 価格
		/// </summary>
		public long price;
	}
}
