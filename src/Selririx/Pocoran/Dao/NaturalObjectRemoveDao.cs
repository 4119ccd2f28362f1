/*
 * Posts the removal of one natural object from the user's island, with the object's instance id in
 * the path. The removal requirement for the object's master id is looked up in server master data.
 * The player's owned count of each required item is appended to the URL as query parameters. The
 * response is applied with Execute and then passed to onNext.
 */
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using System;

namespace Selririx.Pocoran.Dao
{
    public class NaturalObjectRemoveDao : DaoBase<UserActivityResponse>
    {
        protected override string ApiEndpointUrl
        {
            get
            {
                return "/api/users/@me/natural-objects/{0}/remove";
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

        public void Request(UserIslandNaturalObject naturalObject, Action<UserActivityResponse> onNext, Action<Exception> onError)
        {
            // The path uses naturalObject.id, which is the island instance. The requirement lookup
            // below matches on naturalObjectId, which is the master id.
            string url = GlobalSettings.ApiEndPointUrl + string.Format(ApiEndpointUrl, naturalObject.id);

            var naturalObjectRemoveRequirement = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetNaturalObjectRemoveRequirement();

            // This is a linear scan. Only the first matching requirement is used because of the
            // break; if none matches, the URL is sent with no query string.
            for (int i = 0; i < naturalObjectRemoveRequirement.Count; i++)
            {
                if (naturalObject.naturalObjectId == naturalObjectRemoveRequirement[i].naturalObjectId)
                {
                    var requiredItems = naturalObjectRemoveRequirement[i].requirement.requiredItems;

                    for (int j = 0; j < requiredItems.Count; j++)
                    {
                        var itemId = requiredItems[j].itemId;
                        var num = ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetCommodityItemCount(itemId);

                        // The parameters are joined the same way as in item evolution. For
                        // example, item 5 (2 owned) and item 7 (1 owned) give "?5=2&7=1".
                        if (url.IndexOf("?", StringComparison.Ordinal) == -1)
                        {
                            url += "?";
                        }
                        else
                        {
                            url += "&";
                        }

                        url = url + itemId + "=" + num;
                    }

                    break;
                }
            }

            // Execute is applied before onNext so that the caller sees the result already in
            // effect.
            Action<UserActivityResponse> postRequest = a =>
            {
                a.Execute();
                if (onNext != null)
                {
                    onNext(a);
                }
            };

            // No form data is passed; all the data travels in the URL.
            Download(url, postRequest, onError);
        }
    }
}
