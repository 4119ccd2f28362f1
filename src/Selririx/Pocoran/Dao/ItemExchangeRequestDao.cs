/*
 * Posts an item exchange for one catalog entry, with the exchange id in the path. A dummy
 * ObtainedResponse is built from the catalog first. It supplies the owned identified item ids to
 * spend, which are serialized as a JSON array into the form, and it is also the result that dummy
 * mode hands back. Both the real and the dummy response go through the same wrapper, which runs
 * Execute and then onNext. When the response has been handled, onComplete runs, gated by term.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using JsonFx.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
    public class ItemExchangeRequestDao : DaoBase<ObtainedResponse>
    {
        /// <summary>
        /// Request writes this field before any download starts, and ApiEndpointUrl reads it. A
        /// second Request on the same instance overwrites it.
        /// </summary>
        private long itemExchangesId;

        protected override bool IsGetMethod
        {
            get
            {
                return false;
            }
        }

        protected override string ApiEndpointUrl
        {
            get
            {
                return "/api/users/@me/item-exchanges/" + itemExchangesId;
            }
        }

        public override bool ReqireAuthorization
        {
            get
            {
                return true;
            }
        }

        public void Request(ItemExchangeSeriesCatalog catalog, Action<ObtainedResponse> onNext, Action<Exception> onError, Action onComplete, Func<bool> term)
        {
            ObtainedResponse dummy = ObtainedResponse.CreateDummy(catalog);
            itemExchangesId = catalog.itemExchangeId;
            var postData = new Dictionary<string, string>();
            // The spent ids always come from the dummy, whether or not IsDummy is set.
            postData["spentOwnedIdentifiedItemIds"] = JsonWriter.Serialize(dummy.result.spendOwnedIdentifiedItemIds);

            // Execute runs before onNext, so the caller sees a response that has already been
            // applied. A null onNext is allowed.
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
                APIManager.Instance.StartCoroutine(Dummy(postRequest, onComplete, term, dummy));
            }
            else
            {
                base.Download(postData, postRequest, onError, onComplete, term);
            }
        }

        private IEnumerator Dummy(Action<ObtainedResponse> onNext, Action onComplete, Func<bool> term, ObtainedResponse dummy)
        {
            // onNext fires at once in the coroutine's first step. The coroutine then waits until
            // term returns true before calling onComplete; when term is null, onComplete follows
            // immediately.
            onNext(dummy);
            if (term != null)
            {
                yield return new WaitUntil(term);
            }
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }
}
