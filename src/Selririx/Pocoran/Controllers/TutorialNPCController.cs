/*
 * Stages a scripted NPC for the tutorial. Initialize places and mirrors it, picks a fixed user ID
 * for the current environment, and loads that user's mannequin and profile. If the user isn't
 * greeted yet, it adds a greeting balloon that follows Overhead. Taps on the balloon are passed on
 * through onTapGreetingBalloon. OnTapGreetingBalloonAsObservable filters those taps and calls
 * Greet for each one that passes. Greet removes the balloon and starts one server greeting, cached
 * per user ID. InvokeGreeting later plays the player's greeting animation, grants the gains from
 * the cached result and queues the "greet" story step.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controllers
{
    // 勝手に絡んでくるNPC
    public class TutorialNPCController : CustomMonoBehaviour
    {
        public Transform Overhead;
        public PlayerBalloonController Balloon;

        public OutingPlayerController PlayerController;
        
        // NPCの固定ID
        private long userId;

        // 吹き出し
        private readonly Subject<Tuple<TutorialNPCController, PlayerBalloonController>> onTapGreetingBalloon = new Subject<Tuple<TutorialNPCController, PlayerBalloonController>>();

        /// <summary>
        /// Holds one greeting request per user ID. The AsyncSubject replays its final value, so
        /// InvokeGreeting can still read the result after the request has finished.
        /// </summary>
        private readonly Dictionary<long, IObservable<GreetingResponse>> greetingResponse = new Dictionary<long, IObservable<GreetingResponse>>();

        private readonly GreetingResultDao greetingResultDao = new GreetingResultDao();

        public void Initialize()
        {
            // まずは、座標と大きさをポンポ君と同じにする
            base.transform.SetLocalPositionXY(53, -34);
            // Negating the x scale mirrors the NPC horizontally.
            base.transform.SetLocalScaleX(-base.transform.localScale.x);
            // Overhead is the anchor the greeting balloon follows.
            Overhead.SetLocalPositionY(3.4f);

            // 環境別に対応する固定IDを選ぶ
            var env = GlobalSettings.GetEnvironment();
            // The fixed NPC ID differs for each environment.
            if (env == GlobalSettings.Env.Production)
            {
                userId = 70647;
            }
            else if (env == GlobalSettings.Env.Staging)
            {
                userId = 187;
            }
            else
            {
                userId = 400797;
            }
            
            // Errors while loading the mannequin are only logged.
            OtherManekinManager.Instance.EntryRemoveByIndex(userId, base.transform, manekin => {
                manekin.AnimationController.SetOutfit(manekin.TextureController.outfit);
                // A lower y gives a higher sorting order, so an NPC lower on screen draws in
                // front. For example, y = -2.5 gives 250 and y = 1 gives -100.
                manekin.MeshRenderer.sortingOrder = (int)(-base.transform.position.y * 100);

                // 挨拶相手の情報を取得
                OtherUserDataManager.Instance.Get(userId, info => {

                    // With no profile, neither the name nor the balloon is shown.
                    if (info != null)
                    {
                        // NPCの名前を表示する
                        PlayerBalloonManager.Instance.CreatePlayerName(info.userProfile.name, info.IsFriend, this.transform);

                        // 挨拶用吹き出し
                        if (!info.isGreeted)
                        {
                            Balloon = PlayerBalloonManager.Instance.CreateGreetingBalloon();
                            // Each tap is paired with this NPC and its balloon, so subscribers
                            // know which balloon was tapped.
                            Balloon.OnTapBalloonObservable
                                   .Select(_ => Tuple.Create(this, Balloon))
                                   .Subscribe(x => {
                                       onTapGreetingBalloon.OnNext(x);
                                   });

                            // The balloon tracks Overhead every time it moves. AddTo ends the
                            // tracking when the balloon's GameObject is destroyed.
                            Overhead.ObserveEveryValueChanged(t => t.position)
                                    .Subscribe(p => 
                                    {
                                        Balloon.transform.position = p;
                                    }).AddTo(Balloon.gameObject);
                        }
                    }
                }, e2 =>
                {
                });
            }
            , e => {
                Debug.LogException(e);
            });
        }
        
        public IObservable<Tuple<TutorialNPCController, PlayerBalloonController>> OnTapGreetingBalloonAsObservable(Func<Tuple<TutorialNPCController, PlayerBalloonController>, bool> predicate)
        {
            // Because Greet sits in Do, it only runs while something subscribes to the result, and
            // only for taps that pass the predicate.
            return onTapGreetingBalloon
                .Where(predicate)
                .Do(x => Greet(x));
        }
        
        private void Greet(Tuple<TutorialNPCController, PlayerBalloonController> target)
        {
            target.Item2.Destroy(); // 吹き出し破棄
            // Later taps reuse the cached request, so only one greeting call is made per user ID.
            if (!greetingResponse.ContainsKey(userId))
            {
                var response = new AsyncSubject<GreetingResponse>();
                greetingResponse.Add(userId, response.AsObservable());
                // Turns the DAO's callbacks into the AsyncSubject's value, error and completion.
                greetingResultDao.GreetAtField(userId, x => response.OnNext(x), ex => response.OnError(ex), () => response.OnCompleted());
            }
        }

        public void MoveToGreetingPlayer()
        {
            // NPCに声を掛けさせる前に、自キャラがNPC達より後ろ側に立つように移動させておく
            var playerPos = PlayerController.CurrentPosition;
            var myPos = transform.position;
            // Moves the player two tile widths past the NPC, on the side the player is already on.
            if (playerPos.x < myPos.x)
            {
                OutingPlayerManager.Instance.Move(myPos - new Vector3(IsometricUtil.Width * 2, 0, 0));
            }
            else
            {
                OutingPlayerManager.Instance.Move(myPos + new Vector3(IsometricUtil.Width * 2, 0, 0));
            }
        }
        
        public void InvokeGreeting(System.Action onComplete)
        {
            // Everything below runs after the greeting animation finishes.
            PlayerController.SetAnimationKeyExSync("Greeting", false, () => {
                // No entry means there is no greeting to collect: it was either never started or
                // removed after an error.
                if(greetingResponse.ContainsKey(userId)) 
                {
                    greetingResponse[userId]
                    .Subscribe(x =>
                    {
                        if(x.result != null)
                        {
                            CollectibleManager.Instance.GetStatusGain(transform.position, x.result.statusGain);
                        }
                    }, ex =>
                    {
                        // Removing the failed entry lets a later Greet start a new request.
                        greetingResponse.Remove(userId);
                        Debug.LogException(ex);
                    });    
                }
       
                // The completion check reads this flag, which is set once the story step's
                // callback runs.
                var isFinish = false;
                IdleTaskManager.AddAction(() => {
                    // The story key is sent three seconds after the queued task starts.
                    CoroutineCommon.WaitForSeconds(3f, () => {
                        TutorialStoryManager.Instance.ReceiveNormalStoryKey("greet", () => {
                            isFinish = true;
                        });
                    });
                }, () => isFinish, IdleTaskManager.Priority.Story);
                // onComplete runs as soon as the task is queued, not when the story step finishes.
                onComplete();
            });
        }
    }
}
