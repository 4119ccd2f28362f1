/*
 * Reads or triggers a system effect activator of a given kind, using static observable helpers
 * built on ApiUtil's error-handling GET and POST.
 */
using System;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using JsonFx.Json;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran
{
    namespace Dao
    {
        public class SystemEffectActivationDao
        {
            public static string ApiEndPointUrl
            {
                get
                {
                    // Worked out on each read. {0} is later filled with kind, so kind "x" gives
                    // .../effect-activator/x.
                    return GlobalSettings.ApiEndPointUrl + "/api/users/@me/effect-activator/{0}";
                }
            }

            public static System.IObservable<SystemEffectActivation> GetWWW(string kind)
            {
                // The GET helper returns only the envelope's entry.
                return ApiUtil.GetWWWErrorHandling(string.Format(ApiEndPointUrl, kind))
                    .Select(x => JsonReader.Deserialize<Envelope<SystemEffectActivation>>(x.text).entry);
            }
            public static System.IObservable<Envelope<SystemEffectActivation>> PostWWW(string kind)
            {
                var form = new WWWForm();
                form.AddField("kind", kind);
                // kind is sent both in the path and as a form field, and true is passed as the
                // second argument. Unlike GetWWW, this returns the whole envelope rather than its
                // entry.
                return ApiUtil.PostWWWErrorHandling(string.Format(ApiEndPointUrl, kind), true, form)
                    .Select(x => JsonReader.Deserialize<Envelope<SystemEffectActivation>>(x.text));
            }
        }
    }
}
