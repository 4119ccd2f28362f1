/// <summary>
/// Key strings for saved values. Changing one makes values saved under the old string unreachable,
/// and two keys sharing a string would overwrite each other.
/// </summary>
public static class SaveKeys {

	/// <summary>
	/// ガチャ履歴でリストを表示した状態で詳細を開いて、戻ってきた時用
	/// </summary>
	public static string GachaHistory = "Gachahistory";

	/// <summary>
	/// ガチャシリーズナビゲータでシリーズ毎を表示していたが、
	/// 一覧に戻った後の表示方法
	/// 0 : シリーズ別表示
	/// 1 : ロナドランガチャ / かざりつき変身大人っぽいミニスカートすみれＱｕｅｅｎセット以外
	/// 2 : ロナドランガチャ　またはかざりつき変身大人っぽいミニスカートすみれＱｕｅｅｎセット
	/// </summary>
	public static string GachaSeriesNavi = "GachaSeriesNavi";

	/// <summary>
	/// ガチャ、マイルーム、アーカイブ内共有、クリアタイミング聴講必要
	/// </summary>
	public static string ItemGuidKey = "ITEM_GUID";

	/// <summary>
	/// ガチャ詳細ページ遷移保存パラメータ
	/// </summary>
	public static string GachaDetailDisplayKey = "GachaDetailDisplay";

	/// <summary>
	/// For Tutorial
	/// </summary>
	//チュートリアル中の会話状態を保存する
	public static string MainMenuState = "main_menu_state";

	/// <summary>
	/// チュートリアルの会話再生状態を保存する
	/// </summary>
	public static string NewTutorial = "new_tutorial";

}
