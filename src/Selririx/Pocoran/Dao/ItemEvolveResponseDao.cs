/*
 * Sends a POST that evolves one owned item. The item's owned identifier goes into the path. The
 * evolution tree for the item's master id is looked up in server master data, and the player's
 * current count of each material that the matching requirement lists is appended as query
 * parameters, followed by a fromId parameter. Master data comes from the ServerMasterManager
 * singleton and counts from the OwnedItemManager singleton. The base Download then sends the
 * request with an empty form body, so everything the server needs travels in the URL.
 */
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
    public class ItemEvolveResponseDao : DaoBase<ItemEvolveResponse>
    {
        protected override string ApiEndpointUrl
        {
            get
            {
                // RequestEvolve fills the {0} placeholder with the grid item's
                // ownedIdentifiedItemId, not with its master itemId.
                return "/api/users/@me/items/{0}/evolve";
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
                return false;
            }
        }

        public override bool ReqireAuthorization
        {
            get
            {
                return true;
            }
        }

        public void RequestEvolve(GridItem gridItem, Action<ItemEvolveResponse> onNext, Action<Exception> onError)
        {
            string url = GlobalSettings.ApiEndPointUrl + string.Format(ApiEndpointUrl, gridItem.ownedIdentifiedItemId);

            var serverMasterManager = ApplicationMonoBehaviour<ServerMasterManager>.Instance;
            var ownedItemManager = ApplicationMonoBehaviour<OwnedItemManager>.Instance;

            //進化ツリーを取得
            ItemEvolutionTree ItemEvolutionTree = serverMasterManager.GetEvolutionTree(gridItem.itemId);
            //進化ツリーから該当の進化パスを探して進化に必要なマテリアルIDを取得
            ItemEvolutionTree.ItemEvolutionRequirement itemEvolutionRequirement = ItemEvolutionTree.itemEvolutionRequirements.Find(equiredItems => equiredItems.itemIdFrom == gridItem.itemId);

            string query = "";
            // If no requirement's itemIdFrom matches the item, the URL gets no query string at
            // all, not even fromId.
            if (itemEvolutionRequirement != null)
            {
                List<RequiredItem> RequiredItems = itemEvolutionRequirement.requirement.requiredItems;
                //マテリアルの所持数を取得
                if (!ListExtensions.IsNullOrEmpty(RequiredItems))
                {
                    for (int i = 0; i < RequiredItems.Count; i++)
                    {
                        int num = ownedItemManager.GetCommodityItemCount(RequiredItems[i].itemId);

                        // The first parameter opens with "?" and every later one with "&". For
                        // example, materials 10 (3 owned) and 11 (0 owned) give
                        // ".../evolve?10=3&11=0".
                        if (url.IndexOf("?", StringComparison.Ordinal) == -1)
                        {
                            url += "?";
                        }
                        else
                        {
                            url += "&";
                        }

                        url = url + RequiredItems[i].itemId + "=" + num;
                    }
                }
                // fromId always comes last. When the material list is null or empty, fromId
                // becomes the only parameter, as in "?fromId=500".
                url += (url.IndexOf("?", StringComparison.Ordinal) == -1 ? "?" : "&") + "fromId=" + gridItem.itemId;
            }

            // The form is deliberately empty because all the data is already in the query string.
            var postData = new Dictionary<string, string>();
            Download(url, postData, onNext, onError);
        }
    }
}
