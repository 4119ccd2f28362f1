/*
 * Asks an authorised endpoint what a flowerbed needs in order to promote blooming. GetResult
 * formats the item id into the {0} of the URL from GetUrl, so id 5 gives
 * .../flowerbeds/5/promote-bloom.
 */
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran
{
	namespace Dao
	{
		/// <summary>
		/// 花が開くための養分と時間の要求を取得するAPIとの通信クラス
		/// </summary>
		public class PromoteRequirmentDao : DaoBase<Requirement>
		{
			protected override string ApiEndpointUrl
			{
				get
				{
					return "/api/users/@me/flowerbeds/{0}/promote-bloom";
				}
			}

			public override bool ReqireAuthorization
			{
				get
				{
					return true;
				}
			}

			public void GetResult(long ownedIdentifiedItemId, System.Action<Requirement> onNext, System.Action<System.Exception> onError)
			{
				Download (string.Format(GetUrl(), ownedIdentifiedItemId), onNext, onError);
			}

		}
	}
}
