/*
 * Performs a normal gacha roll as a POST and applies its cost and prize to local state. The roll
 * type picks the URL segment and, for ticket rolls, the ticketType parameter. The response
 * callback then deducts diamonds, removes the spent ticket and records a prize when the result is
 * not a trial. It refreshes owned items and finally calls onNext.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
  /// <summary>
  /// 通常ガチャ結果を返却するdao
  /// </summary>
  public class GachaResultDao : DaoBase<GachaResultResponse>
  {
    #region consts
    public const string TypeDiamond = "diamond";
    public const string TypeGachaTicket = "gachaTicket";
    public const string TypeGachaTrial = "trial";
    #endregion

    protected override bool IsGetMethod
    {
      get { return false; }
    }

    protected override string ApiEndpointUrl
    {
      get { return "/api/v2/users/@me/gacha/{0}/{1}"; }
    }

    public override bool ReqireAuthorization { get { return true; } }

    public void Request(GachaSeries series, GachaRollType rollType, Action<GachaResultResponse> onNext, Action<Exception> onError, Action onComplete, Func<bool> term)
    {
      string type = null;

      // Diamond maps to diamond, both ticket kinds share gachaTicket, and Trial maps to trial. Any
      // other roll type leaves type null, which string.Format writes as an empty segment.
      switch (rollType)
      {
        case GachaRollType.Diamond:
          type = TypeDiamond;
          break;
        case GachaRollType.NormalTicket:
        case GachaRollType.NonDuplicateTicket:
          type = TypeGachaTicket;
          break;
        case GachaRollType.Trial:
          type = TypeGachaTrial;
          break;
      }

      // Builds the URL from GlobalSettings and ApiEndpointUrl rather than GetUrl. Series 5 with a
      // NonDuplicateTicket roll gives /api/v2/users/@me/gacha/5/gachaTicket after the base
      // address.
      var apiUrl = GlobalSettings.ApiEndPointUrl + string.Format(ApiEndpointUrl, series.seriesId, type);

      Dictionary<string, string> param = new Dictionary<string, string>();
      // Only ticket rolls get a ticketType, and common versus nonRestored tells the two ticket
      // kinds apart because they share one URL segment. Diamond and trial rolls send an empty
      // dictionary.
      if(rollType == GachaRollType.NormalTicket)
      {
        param["ticketType"] = TicketType.common.ToString();
      }else if(rollType == GachaRollType.NonDuplicateTicket)
      {
        param["ticketType"] = TicketType.nonRestored.ToString();
      }
      Action < GachaResultResponse > callback = result =>
      {
        // 消費したダイヤ数を反映
        UserDataManager.Instance.ConsumeDiamond(result.spentDiamond);
        // 消費したガチャチケ数を反映
        List<long> consumedOwnedGachaTicketIds = new List<long>();
        // The spent ticket id is added for every roll type, including diamond rolls, and handed to
        // ConsumeTicket as a one-item list.
        consumedOwnedGachaTicketIds.Add(result.spentOwnedGachaTicketId);
        OwnedItemManager.Instance.ConsumeTicket(consumedOwnedGachaTicketIds);
        if(result.trialResult == null){
          // Only the first entry of identifiedPrizeResults becomes an owned item; when trialResult
          // is set, no item is added here.
          var prizeResult = result.identifiedPrizeResults[0];
          var ownedIdentifiedItem = new OwnedIdentifiedItem();
          ownedIdentifiedItem.id = prizeResult.ownedIdentifiedItemId;
          ownedIdentifiedItem.itemId = prizeResult.itemId;
          ownedIdentifiedItem.ObtainedAt = prizeResult.obtainedAt;

          OwnedItemManager.Instance.GainIdentified(ownedIdentifiedItem);
        }
        OwnedItemManager.Instance.Refresh();

        if(onNext != null)
        {
          onNext(result);
        }
      };

      Download(apiUrl, param, callback, onError, onComplete, term);
    }
  }
}
