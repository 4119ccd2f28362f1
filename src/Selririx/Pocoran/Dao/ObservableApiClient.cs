/*
 * Wraps a WWW request observable with error logging and a shared result. Execute adds a 30-second
 * timeout and JSON deserialization, ExecuteWithoutDeserialize keeps the timeout but returns the
 * raw WWW, and ExecuteNoTimeOut only logs. Each pipeline ends in PublishLast and RefCount, so
 * concurrent subscribers share one run of the source and receive only its final value.
 */
using UnityEngine;
using System;
using UniRx;
using JsonFx.Json;
using Selririx.Pocoran.Common;

namespace Selririx.Pocoran.Dao
{
    public class ObservableApiClient
    {
        public IObservable<T> Execute<T>(IObservable<WWW> source)
        {
            // Timeout comes before Select, so the 30 seconds bound the request itself, and a
            // deserialization failure is an ordinary error that reaches the last Catch.
            var disp = source.Timeout(TimeSpan.FromSeconds(30))
                       .Select(www => JsonReader.Deserialize<T>(www.text))
                       .Catch((TimeoutException error) => Observable.Throw<T>(error))
                       .Catch((WWWErrorException error) => {
                if(GlobalSettings.IsStaging)
                {
                    UnityEngine.Debug.LogError("Error:" + error.WWW.url);
                }
                return Observable.Throw<T>(error);
            })
                       .Catch((Exception error) => {
                UnityEngine.Debug.Log(error);
                return Observable.Throw<T>(error);
            })
                       .PublishLast();
            return disp.RefCount();
        }

        public IObservable<WWW> ExecuteWithoutDeserialize(IObservable<WWW> source)
        {
            var disp = source.Timeout(TimeSpan.FromSeconds(30))
                       .Catch((TimeoutException error) => Observable.Throw<WWW>(error))
                       .Catch((WWWErrorException error) => {
                if(GlobalSettings.IsStaging)
                {
                    UnityEngine.Debug.LogError("Error:" + error.WWW.url);
                }
                return Observable.Throw<WWW>(error);
            })
                       .Catch((Exception error) => {
                UnityEngine.Debug.Log(error);
                return Observable.Throw<WWW>(error);
            })
                       .PublishLast();
            return disp.RefCount();
        }

        /// <summary>
        /// With no timeout, a stalled request stays pending until the source itself ends.
        /// </summary>
        public IObservable<WWW> ExecuteNoTimeOut(IObservable<WWW> source)
        {
            var disp = source.Catch((WWWErrorException error) => {
                if(GlobalSettings.IsStaging)
                {
                    UnityEngine.Debug.LogError("Error:" + error.WWW.url);
                }
                return Observable.Throw<WWW>(error);
            })
                       .Catch((Exception error) => {
                UnityEngine.Debug.Log(error);
                return Observable.Throw<WWW>(error);
            })
                       .PublishLast();
            return disp.RefCount();
        }
    }
}
