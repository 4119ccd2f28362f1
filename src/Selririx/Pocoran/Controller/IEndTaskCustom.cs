using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// タスク終了後の処理を差し替える
	/// </summary>
	public interface IEndTaskCustom
	{
		/// <summary>アイテム取得後の処理. 終わったら onComplete を呼ぶ</summary>
		void ProcessPostCollect(FieldTaskResult result, System.Action onComplete);

		/// <summary>新規アイテムのポップアップを出すか</summary>
		bool IsShowNewItemPopup();

		/// <summary>この結果では差し替え処理を行わないか</summary>
		bool IsSkipProcess(FieldTaskResult result);
	}
}
