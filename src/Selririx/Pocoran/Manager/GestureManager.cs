/*
 * Loads gesture command assets from asset bundles and pairs them with owned message items.
 * LoadCommand keeps one observable per bundle id; it is published-last and connected at once, so
 * loading starts on the first request and later subscribers receive the same final value without a
 * second load. LoadOwned builds the bundle id from the item's bundleId plus "_command_asset" and
 * wraps the loaded command in an OwnedGesture. The list methods build on LoadOwned, either
 * re-emitting the whole array after every owned-item update or emitting only items that have just
 * arrived.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
namespace Selririx.Pocoran.Manager
{
  public class GestureManager : SingletonMonoBehaviour<GestureManager>
  {  
    #region LoadCommandObservable Cache
    readonly Dictionary<string, IObservable<GestureCommand>> commandCaches = new Dictionary<string, IObservable<GestureCommand>>();
    
    /// <summary>
    /// AsstBundle内にあるコマンド情報（GestureCommand）を取得する
    /// </summary>
    public static IObservable<GestureCommand> LoadCommand(string bundleId)
    {
      var caches = Instance.commandCaches;

      // 既にキャッシュにある場合はそれを返す
      if (caches.ContainsKey(bundleId))
      {
        return caches[bundleId];
      }

      // FirstOrDefault keeps only the first loaded value, or default if the load completes with
      // nothing.
      var observable = Observable.FirstOrDefault(SingleAssetBundleManager.Instance.Load<GestureCommand>(bundleId))
        .PublishLast();
      
      // Connecting here starts the load even before anyone subscribes; PublishLast replays the
      // last value, or an error, to every later subscriber of the cached entry.
      observable.Connect();

      caches[bundleId] = observable;

      return observable;
    }
    #endregion

    #region LoadOwnedObservable Cache
    public static IObservable<OwnedGesture> LoadOwned(OwnedMessageItem messageItem)
    {
      var itemModel = messageItem.GetItemModel();
      
      // command非同期呼び出し
      return LoadCommand(itemModel.bundleId + "_command_asset")
        .Select(command =>
        {
          return new OwnedGesture
          {
            ownedItem = messageItem,
            itemModel = itemModel,
            command = command
          };
        });
    }
    
    public static IEnumerable<IObservable<OwnedGesture>> LoadOwnedAll(bool refresh)
    {
      // refresh is passed on to OwnedItemManager: false for the first listing and true when
      // reloading after an update.
      return OwnedItemManager.Instance.GetOwnedMessageItems(refresh)
        .Select(x => LoadOwned(x));
    }
    
    /// <summary>
    /// 所有アイテム一覧（OwnedGesture）を取得する
    /// 更新：WhenAll＋都度最新状態の配列で全権返却（他は変化したものだけを流す）
    /// </summary>
    public static IObservable<OwnedGesture[]> LoadOwnedWithReloadIfAddOrRemove()
    {
      // Switch drops a reload that is still running when a newer update arrives, so only the
      // newest full array is emitted after the first one.
      return Observable.Merge(

        // 初回呼び出しを行う
        LoadOwnedAll(false).WhenAll(),

        OwnedItemManager.OnUpdateMessageItemAsObservable
          .Select(_ => LoadOwnedAll(true).WhenAll())
          .Switch()
      );
    }
    
    /// <summary>
    /// 所有アイテム一覧（OwnedGesture）を取得する
    /// 更新：都度差分で返却（同時にLoadすると順不同で返してくることに注意）
    /// </summary>
    public static IObservable<OwnedGesture> LoadOwnedWithAddOrRemove()
    {
      // The first items come out one by one as each load finishes, in no fixed order; after that,
      // only the item named in each update is loaded and emitted, and removals are not reported.
      return Observable.Merge(

        // 初回呼び出しを行う
        LoadOwnedAll(false).Merge(),

        // 配布にて到着時に更新。アイテム消失はここでは確認しない。（受け取りが完了した後、or, アプリ再起動時のタイミングで更新）
        OwnedItemManager.OnUpdateMessageItemAsObservable
          .SelectMany(x => LoadOwned(x))
      );
    }
    #endregion
  }
}
