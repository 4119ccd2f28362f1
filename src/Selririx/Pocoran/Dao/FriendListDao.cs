/*
 * Reads one page of the signed-in user's friend list in a chosen order. Callers can get it through
 * callbacks via the base Download, or as a UniRx observable that parses the JSON envelope itself.
 * Both paths build the same URL from GetUrl, the page and the order.
 */
using System;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using UnityEngine;
using UniRx;


namespace Selririx.Pocoran.Dao
{
  public class FriendListDao : DaoBase<FriendPageGroup>
  {
    protected override string ApiEndpointUrl
    {
      get { return "/api/users/@me/friends?page={0}&order={1}"; }
    }

    public override bool IsDummy { get { return false; } }
    protected override bool IsGetMethod { get { return true; } }
    public override bool ReqireAuthorization { get { return true; } }

    public void GetFrindList(int page, OrderMethod orderMethod, Action<FriendPageGroup> onNext, Action<Exception> onError)
    {
      // orderMethod.ToString() sends the enum member's name, not its number, as the order query
      // value.
      Download(
        string.Format(GetUrl(), page, orderMethod.ToString()),
        onNext,
        onError);
    }

    /// <summary>
    /// Dialogサービス用
    /// </summary>
    /// <param name="page">ページ</param>
    /// <param name="orderMethod">ソートタイプ</param>
    public IObservable<FriendPageGroup> GetFriendListAsObservable(int page, OrderMethod orderMethod)
    {
      // This path does not use Download: after each response it unwraps Envelope.entry with
      // JsonUtility, and it passes ReqireAuthorization on to ApiUtil.
      return ApiUtil.GetWWW(
          string.Format(GetUrl(), page, orderMethod.ToString())
          , ReqireAuthorization).Select(
        www => JsonUtility.FromJson<Envelope<FriendPageGroup>>(www.text).entry
      );
    }
  }
}
