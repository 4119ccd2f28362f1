/*
 * Fetches the details of one received gift. Execute stores the gift id in a field that
 * ApiEndpointUrl formats into the path, then downloads with an empty parameter dictionary.
 */
using System.Collections.Generic;

using Selririx.Pocoran.Model.Gift.Response;

namespace Selririx.Pocoran.Dao
{
    public class GiftRecievedInfoDao : DaoBase<GiftRecievedInfoResponse>
    {
        private const string PATH_FORMAT = "/api/users/@me/gift/{0}";
        
        private long giftId;

        protected override string ApiEndpointUrl
        {
            get
            {
                return string.Format(PATH_FORMAT, giftId);
            }
        }

        protected override bool IsGetMethod
        {
            get
            {
                return true;
            }
        }

        public override bool ReqireAuthorization { get { return true; } }

        public void Execute(long giftId, System.Action<GiftRecievedInfoResponse> onNext, System.Action<System.Exception> onError)
        {
            this.giftId = giftId;
            Download(new Dictionary<string, string>(), onNext, onError);
        }
    }
}
