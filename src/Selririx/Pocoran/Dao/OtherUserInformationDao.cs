/*
 * Loads another user's profile by user id, either through callbacks on the base Download or as a
 * UniRx observable that parses the response itself.
 */
using System;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using UnityEngine;
using UniRx;

namespace Selririx.Pocoran.Dao
{
  public class OtherUserInformationDao : DaoBase<OtherUserInformation>
  {
    protected override string ApiEndpointUrl
    {
      get { return "/api/users/@me/others/{0}"; }
    }

    public override bool IsDummy { get { return false; } }

    public override bool ReqireAuthorization { get { return true; } }

    public void GetProfile(long userId, Action<OtherUserInformation> onNext, Action<Exception> onError, Action onComplete = null)
    {
      Download(
        string.Format(GetUrl(), userId),
        null,
        onNext,
        onError,
        onComplete);
    }
    /// <summary>
    ///Dialog サービス用
    /// </summary>
    public IObservable<OtherUserInformation> GetProfileAsObservable(long userId)
    {
      // Uses ApiUtil's error-handling request with the arguments true and 3f. UniRx Retry(2)
      // resubscribes when the request errors, and only then is the body parsed with JsonUtility
      // and Envelope.entry returned.
      return ApiUtil.GetWWWErrorHandling(
          string.Format(GetUrl(), userId), true , 3f).Retry(2).Select(
        response => JsonUtility.FromJson<Envelope<OtherUserInformation>>(response.text).entry
      );
    }
  }
}
