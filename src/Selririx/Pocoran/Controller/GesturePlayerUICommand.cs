/*
 * Shows a prefab UI over a player while a gesture runs and keeps it following the player's
 * overhead position. Completion is reported only when that UI object is destroyed. Closing can
 * come from three places: the optional timer, another player-UI or text gesture starting, or the
 * end of the gesture's effects. Each of these goes through Close, which uses the UI's own
 * IClosable when it has one and otherwise destroys it at once. Subscriptions are tied to the
 * instance's GameObject, so they end with it.
 */
using UnityEngine;
using System;
using Selririx.Pocoran.Controllers;
using Selririx.Framework;
using Selririx.Pocoran.Managers.Outing;
using UniRx;
using UniRx.Triggers;

namespace Selririx.Pocoran.Controller
{
    public class GesturePlayerUICommand : GestureCommand
    {
        [SerializeField]
        RectTransform uiPrefab;
        [SerializeField]
        bool autoDestroy = true;
        [SerializeField]
        float lifeDuration = 4f;

        /// <summary>
        /// Holds the UI currently on screen; each Execute replaces it.
        /// </summary>
        RectTransform instance;

        public override void Execute(OutingPlayerController executePlayer, Action onCompleted)
        {
            instance = PlayerBalloonManager.Instance.CreateByRectTransform(uiPrefab, null);

            // UI のポジションを更新し続けるようにする
            executePlayer.Overhead.ObserveEveryValueChanged(x => x.position)
                                  .SubscribeWithState(instance, (x, i) => i.position = x)
                                  .AddTo(instance.gameObject);

            // With autoDestroy off, the UI stays until OnOtherExecute or OnCompletedEffects closes
            // it.
            if (autoDestroy)
            {
                // 指定時間後に Destroy する
                Observable.Timer(TimeSpan.FromSeconds(lifeDuration))
                      .Subscribe(_ => Close())
                      .AddTo(instance.gameObject);
            }

            // UI が Destroy されたら終了処理を呼ぶ
            instance.OnDestroyAsObservable().Subscribe(_ => onCompleted());
        }

        /// <summary>
        /// GesturePlayerUICommand 以外のコマンドが実行されたら UI を閉じる
        /// </summary>
        /// <param name="executePlayer">Execute player.</param>
        /// <param name="other">Other.</param>
        public override void OnOtherExecute(OutingPlayerController executePlayer, GestureCommand other)
        {
            // Reacts only to the two overhead-display command types, so a new display replaces the
            // old one.
            if (other.IsMatchType<GesturePlayerUICommand, GestureTextCommand>())
            {
                Close();
            }
        }

        /// <summary>
        /// ジェスチャー・スキルエフェクト終了時に UI を閉じる
        /// </summary>
        /// <param name="executePlayer">Execute player.</param>
        public override void OnCompletedEffects(OutingPlayerController executePlayer)
        {
            Close();
        }

        private void Close()
        {
            // Skips calls made before Execute or after the UI is gone, because Unity's == treats a
            // destroyed object as null.
            if (instance != null)
            {
                // UI が close をサポートしていたら閉じる
                var closable = instance.GetComponent<IClosable>();
                if (closable != null)
                {
                    // onCompleted fires only on destruction, so completion waits on the closable
                    // destroying its own object.
                    closable.Close(true, null);
                }
                else
                {
                    // サポートしていないなら即座に消す
                    GameObject.Destroy(instance.gameObject);
                }
            }
        }


    }
}
