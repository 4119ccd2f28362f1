// Replacement for UniRx (ObservableWWW, WWWErrorException): written from the program's calls; requests go through
// the engine stand-in's WWW, waited on from a coroutine on the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;

namespace UniRx
{
    public static class ObservableWWW
    {

        public static IObservable<byte[]> GetAndGetBytes(string url, Dictionary<string, string> headers = null, IProgress<float> progress = null)
        {
            return Observable.FromCoroutine<byte[]>((o, ct) => Fetch(() => new WWW(url, null, headers ?? new Dictionary<string, string>()), o, w => w.bytes, progress, ct));
        }

        public static IObservable<WWW> GetWWW(string url, Dictionary<string, string> headers = null, IProgress<float> progress = null)
        {
            return Observable.FromCoroutine<WWW>((o, ct) => Fetch(() => new WWW(url, null, headers ?? new Dictionary<string, string>()), o, w => w, progress, ct));
        }

        public static IObservable<WWW> PostWWW(string url, WWWForm content, Dictionary<string, string> headers = null, IProgress<float> progress = null)
        {
            return Observable.FromCoroutine<WWW>((o, ct) => Fetch(() => new WWW(url, content.data, Merge(content.headers, headers)), o, w => w, progress, ct));
        }

        static Dictionary<string, string> Merge(Dictionary<string, string> formHeaders, Dictionary<string, string> headers)
        {
            var result = new Dictionary<string, string>();
            if (formHeaders != null) foreach (var kv in formHeaders) result[kv.Key] = kv.Value;
            if (headers != null) foreach (var kv in headers) result[kv.Key] = kv.Value;
            return result;
        }

        static IEnumerator Fetch<T>(Func<WWW> start, IObserver<T> observer, Func<WWW, T> result, IProgress<float> progress, CancellationToken cancel)
        {
            using (var www = start())
            {
                while (!www.isDone && !cancel.IsCancellationRequested)
                {
                    // UniRx catches an exception thrown by progress.Report, sends it to OnError
                    // and ends the routine. This stub lets the exception escape from the routine,
                    // and the same holds for the report after the loop.
                    if (progress != null) progress.Report(www.progress);
                    yield return null;
                }
                if (cancel.IsCancellationRequested) yield break;
                if (progress != null) progress.Report(www.progress);
                if (!string.IsNullOrEmpty(www.error))
                {
                    observer.OnError(new WWWErrorException(www, www.text));
                }
                else
                {
                    observer.OnNext(result(www));
                    observer.OnCompleted();
                }
            }
        }
    }

    public class WWWErrorException : Exception
    {
        public string RawErrorMessage { get; private set; }
        public bool HasResponse { get; private set; }
        public string Text { get; private set; }
        public HttpStatusCode StatusCode { get; private set; }
        public Dictionary<string, string> ResponseHeaders { get; private set; }
        public WWW WWW { get; private set; }

        public WWWErrorException(WWW www, string text)
        {
            WWW = www;
            RawErrorMessage = www.error;
            // UniRx keeps the response headers as given, null included, but this stub puts an
            // empty dictionary in place of null.
            ResponseHeaders = www.responseHeaders ?? new Dictionary<string, string>();
            HasResponse = false;
            Text = text;

            // the error reads "404 Not Found" and the like
            var parts = RawErrorMessage == null ? new string[0] : RawErrorMessage.Split(' ');
            int code;
            // UniRx splits the error on colons as well as spaces, so a status code followed
            // directly by a colon still sets HasResponse and StatusCode there. Here such an error
            // leaves HasResponse false.
            if (parts.Length > 0 && int.TryParse(parts[0], out code))
            {
                HasResponse = true;
                StatusCode = (HttpStatusCode)code;
            }
        }

        public override string Message { get { return RawErrorMessage; } }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Text) ? RawErrorMessage : RawErrorMessage + " " + Text;
        }
    }
}
