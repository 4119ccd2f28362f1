/*
 * Posts a field object's resolve status without using DaoBase and returns the result as an
 * observable. The endpoint is built directly from GlobalSettings.ApiEndPointUrl, a light flag
 * picks between two paths, and the response text is deserialized into an Envelope.
 */
using UnityEngine;
using System;
using UniRx;
using JsonFx.Json;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Dao
{
    /// <summary>
    /// スポットのレジスト結果を取得する
    /// </summary>
    public class FieldTaskResolveDao
    {
        protected static string ApiEndpointUrl
        {
            get
            {
                return GlobalSettings.ApiEndPointUrl + "/api/users/@me/field-objects/{0}/resolve";
            }
        }

        protected static string LightApiEndpointUrl
        {
            get
            {
                return GlobalSettings.ApiEndPointUrl + "/api/users/@me/field-objects/{0}/mogura";
            }
        }

        public static IObservable<Envelope<FieldTaskResolveResponse>> RequestAsObservable(long fieldObjectInstanceId, string status, bool light)
        {
            var body = new WWWForm();
            body.AddField("fieldObjectInstanceId", fieldObjectInstanceId.ToString());
            body.AddField("status", status);
            // When light is set the mogura path is used, otherwise the resolve path; the instance
            // id is placed both in the path and in the form body.
            var url = light ? LightApiEndpointUrl : ApiEndpointUrl;

            // Deserialization runs inside Select, so malformed JSON arrives as an error in the
            // returned stream rather than as an exception at this call.
            return ApiUtil.PostWWWErrorHandling(string.Format(url, fieldObjectInstanceId), bearer: true, body: body)
                .Select(www => JsonReader.Deserialize<Envelope<FieldTaskResolveResponse>>(www.text));
        }
    }
}
