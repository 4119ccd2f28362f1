using System;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// フィールドオブジェクトの再配置が可能かチェックを行う
	/// </summary>
	[Serializable]
	public class FieldObjectInstanceStatusCheckResponse
	{
    
		/// <summary>
		/// 処理結果
		/// "success" : 成功
		/// "need_not_to_recast" : 配置から再配置までの時間に到達していない
		/// "not_applicable_target" : 配置タイプがCANDY以外を指定している
        /// "not_found" ： FieldObjectInstanceが見つからなかった
		/// </summary>
		public string status;

		/// <summary>
		/// 再配置が可能かを成功か失敗で返却する
		/// 通信エラーなどは、ここを通らないのでfalseにはならない
		/// </summary>
		/// <returns>The success.</returns>
		public bool IsSuccess()
		{
			// A null status gives false. Besides "success", only "need_not_to_recast" counts as
			// success; every other value gives false.
			if (status != null)
			{
				return status.Equals("success") || 
					status.Equals("need_not_to_recast");
			}
			return false;
		}
	}
}
