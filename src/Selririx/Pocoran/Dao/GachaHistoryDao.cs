/*
 * Fetches summon history entries as an array with an authorised GET, and adds a Download overload
 * that passes only a success callback to the base class.
 */
using System;

namespace Selririx.Pocoran
{
	namespace Dao
	{

		/// <summary>
		/// 召喚の履歴を取得するDAO
		/// </summary>
		public class GachaHistoryDao : DaoBase<Model.GachaHistory[]>
		{
			protected override string ApiEndpointUrl
			{
				get
				{
					return "/api/users/@me/gacha/history";
				}
			}

	        protected override bool IsGetMethod
	        {
		        get
		        {
		            return true;
		        }
	        }

			public override bool ReqireAuthorization
			{
				get
				{
					return true;
				}
			}
            public void Download(Action<Model.GachaHistory[]> onNext)
            {
                base.Download(onNext);
            }
		}
	}
}
