/*
 * Wires the gesture balloon to the local player's GestureExecutor. Tapping the player toggles the
 * balloon over its head, taking only the first tap in every 10 frames. Picking a gesture runs its
 * command asset, plays a sound and closes the balloon. Limited-use gestures lock the balloon until
 * the server replies, then reduce the owned count and show any message. Initialize does nothing if
 * the player has no GestureExecutor. A GestureCloseOrder sent on MessageBroker closes the balloon
 * from anywhere.
 */
using UnityEngine;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using System;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Controllers.Outing;

namespace Selririx.Pocoran.Controller
{
    public class GestureServiceController : CustomMonoBehaviour
    {
        [SerializeField]
        GestureBalloonController balloon;

        [SerializeField]
        SoundManager executeSound;

        private void Start()
        {
            // Starts hidden; the broker subscription lasts as long as this GameObject.
            balloon.Close();
            MessageBroker.Default.Receive<GestureCloseOrder>()
                                 .Subscribe(_ => balloon.Close()).AddTo(this.gameObject);
        }

        public void Initialize(OutingPlayerController myPlayer, Func<bool> canExecutePredicate)
        {
            var executor = myPlayer.GetComponent<GestureExecutor>();
            if (executor == null)
            {
                return;
            }

            balloon.Initialize(canExecutePredicate);

            // フレーム更新中に同期処理を行うと、写真の生成が狂う。ジェスチャー選択時の処理を遅延させることでうまく回避している
            balloon.OnSelectAsObservable().DelayFrameSubscription(0, FrameCountType.FixedUpdate)
                                          .SubscribeWithState2(executor, balloon, (x, e, b) =>
                                        {
                                              // x carries both the item model and the owned item,
                                              // and the later consumption is charged to
                                              // ownedItem.itemId.
                                              var model = x.itemModel;
                                              // The asset name is bundleId plus a suffix, so a
                                              // bundleId of wave runs wave_command_asset.
                                              e.ExecuteSync(model.bundleId + "_command_asset");
                                              if(executeSound != null)
                                                executeSound.Play();
                                              b.Close();
                                              // Unlimited gestures end here with no server call.
                                              if(model.isLimited)
                                              {
                                                  // 利用数制限付きジェスチャーの場合のみ互換性のため server からの情報を更新する
                                                  b.IsLock = true;
                                                  // IsLock is cleared only inside this response
                                                  // callback, after the count and message are handled.
                                                  GestureDao.Execute(model.id)
                                                      .Subscribe(y => 
                                                  {
                                                      // 所持数を減らす
                                                      if(y.entry.spentMessageItem != null)
                                                          OwnedItemManager.Instance.ConsumeMessageItem(x.ownedItem.itemId, y.entry.spentMessageItem.quantity);
                                                      // メッセージを表示
                                                      if(y.message != null) 
                                                      {
                                                          var messageModel = new ResponseMessage(y.message);
                                                          // The message model is run with this controller as
                                                          // its host.
                                                          messageModel.Execute(this);
                                                      }
                                                      // ロックを解除する
                                                      b.IsLock = false;
                                                      }).AddTo(this.gameObject);
                                              }
                                        });

            // プレイヤータップ時のバルーン表示切り替え
            myPlayer.OnTapAsObservable.ThrottleFirstFrame(10)
                                      .SubscribeWithState(balloon, (_, b) => b.OpenOrClose(myPlayer.Overhead));
        }
    }
}
