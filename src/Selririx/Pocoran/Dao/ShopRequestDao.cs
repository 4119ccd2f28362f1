/*
 * Posts a shop purchase of items with quantities. It first builds a local dummy response from the
 * expanded list of purchased items. The owned-item ids taken from that dummy go into the request.
 * Execute is called on the resulting response before onNext. In dummy mode, no request is sent and
 * the dummy itself goes through the same path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
    /// <summary>
    /// ショップでのアイテム購入の通信
    /// </summary>
    public class ShopRequestDao : DaoBase<ObtainedResponse>
    {
        /// <summary>
        /// 購入するショップアイテムと個数
        /// </summary>
        public class ShopPurchaseItem
        {
            public ShopItem shopItem;
            public int quantity;

            public ShopPurchaseItem(ShopItem shopItem, int quantity)
            {
                this.shopItem = shopItem;
                this.quantity = quantity;
            }
        }

        protected override bool IsGetMethod { get { return false; } }

        protected override string ApiEndpointUrl { get { return "/api/users/@me/shop/purchase"; } }

        public override bool ReqireAuthorization { get { return true; } }

        /// <summary>
        /// term, when given, is a condition the dummy path waits for before calling onComplete. On
        /// the real path it is handed to the base Download.
        /// </summary>
        public void Request(ShopPurchaseItem[] purchaseItems, Action<ObtainedResponse> onNext, Action<Exception> onError, Action onComplete, Func<bool> term)
        {
            var shopItems = new List<ShopItem>();
            var items = new List<Dictionary<string, object>>();
            foreach (var purchaseItem in purchaseItems)
            {
                // Adds one entry per unit. For example, A × 2 and B × 1 give [A, A, B] for the
                // dummy, while items holds [{A, 2}, {B, 1}].
                for (int i = 0; i < purchaseItem.quantity; i++)
                {
                    shopItems.Add(purchaseItem.shopItem);
                }
                items.Add(new Dictionary<string, object> { { "shopItemId", purchaseItem.shopItem.shopItemId }, { "quantity", purchaseItem.quantity } });
            }
            // Built on both paths, because its spend ids are part of the posted data.
            ObtainedResponse dummy = ObtainedResponse.CreateDummy(shopItems.ToArray());
            var postData = new Dictionary<string, string>();
            postData["items"] = JsonWriter.Serialize(items);
            postData["spentOwnedIdentifiedItemIds"] = JsonWriter.Serialize(dummy.result.spendOwnedIdentifiedItemIds);

            // Wraps onNext so that Execute always runs on the response first, whether it is real
            // or dummy.
            Action<ObtainedResponse> postRequest = a =>
            {
                a.Execute();
                if (onNext != null)
                {
                    onNext(a);
                }
            };

            if (IsDummy)
            {
                // Runs on APIManager because this DAO is not a MonoBehaviour and cannot start
                // coroutines itself.
                APIManager.Instance.StartCoroutine(Dummy(postRequest, onComplete, term, dummy));
            }
            else
            {
                base.Download(postData, postRequest, onError, onComplete, term);
            }
        }

        private IEnumerator Dummy(Action<ObtainedResponse> onNext, Action onComplete, Func<bool> term, ObtainedResponse dummy)
        {
            onNext(dummy);
            if (term != null)
            {
                // onNext has already been called synchronously, and only onComplete waits for
                // term.
                yield return new WaitUntil(term);
            }
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }
}
