/*
 * Claims the items of a trial gacha result, identified by its transaction id, with a POST that
 * carries no parameters. On success it deducts the diamonds spent and adds each prize in the
 * response to the owned items before calling onNext.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
  /// <summary>
  /// お試しガチャのアイテム受け取り結果を返却するdao
  /// </summary>
  public class GachaTrialItemPurchaseDao : DaoBase<GachaTrialItemPurchaseResponse>
  {
    protected override bool IsGetMethod
    {
      get { return false; }
    }

    protected override string ApiEndpointUrl
    {
      get { return "/api/users/@me/gacha/receive/{0}"; }
    }

    public override bool ReqireAuthorization { get { return true; } }

    public void Request(GachaTrialResult trialResult, Action<GachaTrialItemPurchaseResponse> onNext, Action<Exception> onError, Action onComplete, Func<bool> term)
    {
      // The transaction id fills {0}, so transaction 99 posts to /api/users/@me/gacha/receive/99
      // after the GlobalSettings base address.
      var apiUrl = GlobalSettings.ApiEndPointUrl + string.Format(ApiEndpointUrl, trialResult.transactionId);


      Action < GachaTrialItemPurchaseResponse > callback = result =>
      {
        // 消費したダイヤ数を反映
        UserDataManager.Instance.ConsumeDiamond(result.spentDiamond);

        // 当選アイテムをOwnedIdentifiedItemとして反映
        foreach(var prizeResult in result.identifiedPrizeResults)
        {
          // The full type name is needed because this file imports Selririx.Pocoran.Model but not
          // Selririx.Pocoran.Models.
          var ownedIdentifiedItem = new Selririx.Pocoran.Models.OwnedIdentifiedItem();
          ownedIdentifiedItem.id = prizeResult.ownedIdentifiedItemId;
          ownedIdentifiedItem.itemId = prizeResult.itemId;
          ownedIdentifiedItem.ObtainedAt = prizeResult.obtainedAt;

          OwnedItemManager.Instance.GainIdentified(ownedIdentifiedItem);
          // Refresh runs once per prize inside the loop, not once after it.
          OwnedItemManager.Instance.Refresh();
        }
        
        
        if(onNext != null)
        {
          onNext(result);
        }
      };

      // An empty dictionary, not null, is passed as the parameters.
      Download( apiUrl, new Dictionary<string, string>() , callback, onError, onComplete, term);
    }
  }
}
