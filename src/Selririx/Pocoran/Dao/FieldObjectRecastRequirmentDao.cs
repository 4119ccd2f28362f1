/*
 * Asks an authorised endpoint for the requirement to recast a field object. GetResult fills the
 * path's {0} with the instance id, so GetUrl must keep that placeholder: id 42 gives
 * .../field-objects/42/recast.
 */
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran
{
	namespace Dao
	{
		/// <summary>
		/// フィールドオブジェクトの蜜変換要件に関するAPI
		/// </summary>
		public class FieldObjectRecastRequirmentDao : DaoBase<Requirement>
		{
			protected override string ApiEndpointUrl
			{
				get
				{
					return "/api/users/@me/field-objects/{0}/recast";
				}
			}

			public override bool ReqireAuthorization
			{
				get
				{
					return true;
				}
			}

			public void GetResult(long instanceId, System.Action<Requirement> onNext, System.Action<System.Exception> onError)
			{
				Download(string.Format(GetUrl(), instanceId), onNext, onError);
			}
		}
	}
}
