/*
 * Claims presents from the present box by posting their ids as a JSON array in "presentBoxIds".
 * The single-present overload marks that present's status after a response arrives. The array
 * overload instead clears the whole present list held by UserDataManager. Both then run Execute
 * and onNext. In dummy mode, which comes from the base class, a coroutine on APIManager builds an
 * ObtainedResponse from the presents and sends it through the same callback. That coroutine then
 * waits for term before calling onComplete.
 */
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using JsonFx.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
    public class PresentRequestDao : DaoBase<ObtainedResponse>
    {

        protected override string ApiEndpointUrl
        {
            get
            {
                return "/api/users/@me/presents";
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

        public void Request(UserPresent present, Action<ObtainedResponse> onNext, Action<Exception> onError, Action onComplete, Func<bool> term)
        {
            var postData = new Dictionary<string, string>();

            // A single id still goes out as a one-element array; for example, id 15 posts "[15]".
            List<long> presentBoxIds = new List<long>();
            presentBoxIds.Add(present.id);
            postData["presentBoxIds"] = JsonWriter.Serialize(presentBoxIds);

            Action<ObtainedResponse> postRequest = a =>
            {
                // The status is set before Execute, so anything Execute triggers sees the present
                // as already marked.
                present.SetStatus(true);
                a.Execute();

                if (onNext != null)
                {
                    onNext(a);
                }
            };

            if (IsDummy == true)
            {
                APIManager.Instance.StartCoroutine(Dummy(postRequest, onComplete, term, new UserPresent[]{ present }));
            }
            else
            {
                Download(postData, postRequest, onError, onComplete, term);
            }
        }

        public void Request(UserPresent[] presents, Action<ObtainedResponse> onNext, Action<Exception> onError, Action onComplete, Func<bool> term)
        {
            var postData = new Dictionary<string, string>();

            List<long> presentBoxIds = new List<long>();
            // presents must not be null. An empty array posts "[]".
            for (int index = 0; index < presents.Length; index++)
            {
                presentBoxIds.Add(presents[index].id);
            }

            postData["presentBoxIds"] = JsonWriter.Serialize(presentBoxIds);

            Action<ObtainedResponse> postRequest = a =>
            {
                // The local present list is emptied completely, whichever ids were sent, before
                // the response is applied.
                ApplicationMonoBehaviour<UserDataManager>.Instance.GetPresent().Clear();
                a.Execute();

                if (onNext != null)
                {
                    onNext(a);
                }
            };

            if (IsDummy == true)
            {
                APIManager.Instance.StartCoroutine(Dummy(postRequest, onComplete, term, presents));
            }
            else
            {
                Download(postData, postRequest, onError, onComplete, term);
            }
        }

        private IEnumerator Dummy(Action<ObtainedResponse> onNext, Action onComplete, Func<bool> term, params UserPresent[] presents)
        {
            // The dummy result is built from the same presents that the real request would claim.
            var dummy = ObtainedResponse.CreateDummy(presents);

            // onNext fires in the first coroutine step. onComplete waits until term returns true,
            // or runs at once when term is null.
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
