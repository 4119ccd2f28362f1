/*
 * Spends a list of owned identified items in a recycle gacha POST whose only parameter is the
 * spent ids as JSON. It then records the single prize that comes back in the local item store
 * before handing that prize to the caller.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using JsonFx.Json;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
  /// <summary>
  /// ガチャ結果(リサイクル)を返却するdao
  /// </summary>
  public class GachaRecycleResultDao : DaoBase<GachaRecycleResultResponse>
  {
    protected override bool IsGetMethod
    {
      get { return false; }
    }

    protected override string ApiEndpointUrl
    {
      get { return "/api/users/@me/gacha/recycle"; }
    }

    public override bool ReqireAuthorization { get { return true; } }

    public void Request(List<long> ownedIdentifiedItemIds , Action<GachaIdentifiedPrizeResult> onNext , Action<Exception> onError, Action onComplete , Func<bool> term)
    {
      Dictionary<string, string> param = new Dictionary<string, string>();
      // JsonWriter turns the id list into a JSON array string, so ids 10 and 11 become [10,11].
      param["spentOwnedIdentifiedItemIds"] = JsonWriter.Serialize(ownedIdentifiedItemIds);

      // Copies the prize's id, item id and obtain time into a new owned item. GainIdentified and
      // Refresh run before onNext, and onNext receives only the prize, not the full response. A
      // null onNext is skipped.
      Action < GachaRecycleResultResponse > callback = result =>
      {
        var identifiedPrizeResult = result.identifiedPrizeResult;
        var ownedIdentifiedItem = new OwnedIdentifiedItem();
        ownedIdentifiedItem.id = identifiedPrizeResult.ownedIdentifiedItemId;
        ownedIdentifiedItem.itemId = identifiedPrizeResult.itemId;
        ownedIdentifiedItem.ObtainedAt = identifiedPrizeResult.obtainedAt;

        OwnedItemManager.Instance.GainIdentified(ownedIdentifiedItem);
        OwnedItemManager.Instance.Refresh();

        if(onNext != null)
        {
          onNext(identifiedPrizeResult);
        }
      };

      // term and onComplete are passed to the base Download unchanged.
      Download(param, callback, onError, onComplete, term);
    }
  }
}
