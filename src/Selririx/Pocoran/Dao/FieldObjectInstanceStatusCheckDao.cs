/*
 * Asks the server for the status of one field object instance. The instance id is formatted into
 * the check path, and no form parameters are sent.
 */
using Selririx.Pocoran.Model;
using System;

namespace Selririx.Pocoran.Dao
{
	public class FieldObjectInstanceStatusCheckDao : DaoBase<FieldObjectInstanceStatusCheckResponse>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/users/@me/field-objects/{0}/check";
			}
		}

		public override bool ReqireAuthorization
		{
			get
			{
				return true;
			}
		}

		protected override bool IsGetMethod
		{
			get
			{
				return false;
			}
		}

		public override bool IsDummy
		{
			get
			{
				return false;
			}
		}

		public void Request(long fieldObjectInstanceId, Action<FieldObjectInstanceStatusCheckResponse> onNext, Action<Exception> onError)
		{
			// For example, id 15 gives the base URL plus /api/users/@me/field-objects/15/check.
			string url = Selririx.Pocoran.Common.GlobalSettings.ApiEndPointUrl + string.Format(this.ApiEndpointUrl, fieldObjectInstanceId);
			// Lets callers pass a null onNext, while errors still go to onError as given.
			Action<FieldObjectInstanceStatusCheckResponse> onNext2 = delegate(FieldObjectInstanceStatusCheckResponse a)
			{
				if (onNext != null)
				{
					onNext(a);
				}
			};
			this.Download(url, onNext2, onError);
		}
	}
}
