/*
 * Fetches a user's flower beds with an authorised GET. Request fills the endpoint's {0} with @me
 * when the id is the signed-in user's and with the numeric id otherwise. It then downloads from
 * the API base plus that path with an empty parameter dictionary.
 */
using System.Collections.Generic;

using Selririx.Pocoran.Common;
using Selririx.Pocoran.Models;


namespace Selririx.Pocoran
{
    namespace Dao
    {
        public class UserFlowerBedDao : DaoBase<Pocoran.Model.FlowerBed[]>
        {
            protected override string ApiEndpointUrl
            {
                get
                {
                    return "/api/users/{0}/flower-beds";
                }
            }

            public override bool IsDummy
            {
                get
                {
                    return false;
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

            public void Request(long userId, System.Action<Pocoran.Model.FlowerBed[]> onNext,
                System.Action<System.Exception> onError)
            {
                string url = null;
                // Example: the own id gives /api/users/@me/flower-beds, while id 42 belonging to
                // someone else gives /api/users/42/flower-beds.
                if (UserSettings.GetId() == userId)
                {
                    url = GlobalSettings.ApiEndPointUrl + string.Format(ApiEndpointUrl, "@me");
                }
                else
                {
                    url = GlobalSettings.ApiEndPointUrl + string.Format(ApiEndpointUrl, userId);
                }

                // Empty, so no parameters go with the request; it only selects the Download
                // overload that takes a full URL and parameters.
                var postData = new Dictionary<string, string>();

                Download(url, postData, onNext, onError);
            }
        }
    }
}
