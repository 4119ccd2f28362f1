/*
 * Plays the gacha reveal animation for a batch of prizes and lets the player tap through them.
 * Play queues the prizes, shows the first one with a full clip chosen by rarity, and starts
 * InnerPlay. InnerPlay starts a copy of the BGM and blocks taps until that clip stops. After that,
 * Update shows each remaining queued prize with a short clip on every tap, and the tap after the
 * last one marks the display finished and runs the callback. CallDestory tears down the BGM copy
 * and this object.
 */
using Selririx.Framework;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    // ガチャ抽選演出・ガチャ光と演出切り替え
    public class GachaSeaController : CustomMonoBehaviour
    {
        [SerializeField]
        public AnimationClip[] normalClips;

        [SerializeField]
        public AnimationClip[] continueClips;

        [SerializeField]
        public AnimationClip[] trialClips;

        [SerializeField]
        public UIImageItem imgItem;

        [SerializeField]
        public Animation animation;

        [SerializeField]
        public GameObject objGet;

        [SerializeField]
        public SoundManager gachaBgm;

        /// <summary>
        /// This becomes true when the tap after the last queued prize is handled, and it stops
        /// Update from reacting to further taps.
        /// </summary>
        public bool isDisplayFinished = false;

        private Action onTappedAction;

        // スキップ用
        private SoundManager iGachaBgm = null;

        /// <summary>
        /// This is true from the start of Play until the opening clip ends, and while it is true
        /// Update ignores taps.
        /// </summary>
        private bool isPlayingStartAnim = false;

        /// <summary>
        /// The queue holds prizes not yet shown, oldest first. Play appends to it rather than
        /// replacing it.
        /// </summary>
        private List<GachaIdentifiedPrizeResult> remainedShowPrizeList = new List<GachaIdentifiedPrizeResult>();

        public void Play(List<GachaIdentifiedPrizeResult> prizeResultList, Action onTappedAction, bool isContinue)
        {
            //　再生対象入れてく

            foreach (var prizeResult in prizeResultList)
            {
                remainedShowPrizeList.Add(prizeResult);
            }

            // At least one prize must be in the queue here. The first prize is taken out for the
            // full reveal.
            var firstPrizeResult = remainedShowPrizeList[0];
            remainedShowPrizeList.RemoveAt(0);
            

            this.isDisplayFinished = false;


            // 「はじめてゲット中」の文字
            objGet.SetActive(firstPrizeResult.isNew);
            this.onTappedAction = onTappedAction;

            animation.gameObject.SetActive(true);

            // アイテム表示
            var itemId = firstPrizeResult.itemId;

            this.imgItem.LoadFromItemMaster(ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(itemId));

            // Rarity 1 uses clip 0. Rarity 3, which gives index 2, has a 3-in-10 chance
            // (Random.Range(0, 10) returns 0 to 9) to use clip 3 instead. So the clip arrays need
            // an entry at rarity index plus one for that case.
            var animIndex = ((int)firstPrizeResult.rarity) - 1;
            if (animIndex == 2)
            {
                if (UnityEngine.Random.Range(0, 10) < 3)
                {
                    animIndex++;
                }
            }

            // 演出対象
            var playClip = (!isContinue) ? normalClips : continueClips;

            // ガチャ演出再生開始
            this.animation.Play(playClip[animIndex].name);

            // スキップ禁止する
            isPlayingStartAnim = true;

            // Taps stay disabled until this coroutine sees the opening animation stop.
            StartCoroutine(this.InnerPlay());
        }

        private IEnumerator InnerPlay()
        {
            // The BGM is played from a copy, and CallDestory later destroys that copy's
            // GameObject.
            iGachaBgm = Instantiate(gachaBgm);

            iGachaBgm.Play();

            // The short wait comes before polling, so the check of animation.isPlaying starts
            // after the clip has been playing for a moment.
            yield return new WaitForSeconds(0.1f);

            yield return new WaitWhile(() =>
            {
                return animation.isPlaying;
            });

            // スキップ解禁
            // プレイ可能
            isPlayingStartAnim = false;
        }

        private void Update()
        {
            if (!isPlayingStartAnim && !this.isDisplayFinished)
            {
                // Each press of mouse button 0 either advances to the next queued prize or, when
                // the queue is empty, finishes the display.
                if (Input.GetMouseButtonDown(0))
                {
                    // スキップ処理
                    if (remainedShowPrizeList.Count > 0)
                    {
                        // Later prizes use the shorter trial clip, and each tap removes the prize
                        // it shows.
                        PlayShortItemShow(remainedShowPrizeList[0]);
                        // スキップアイテム削除
                        remainedShowPrizeList.RemoveAt(0);
                        return;
                    }
                    else
                    {
                        // The flag is set before the callback runs, so the callback fires at most
                        // once per Play.
                        this.isDisplayFinished = true;

                        if (this.onTappedAction != null)
                        {
                            this.onTappedAction();
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 短縮しペア演出版
        /// </summary>
        /// <param name="prizeResult">獲得アイテム</param>
        public void PlayShortItemShow(GachaIdentifiedPrizeResult prizeResult)
        {
            var itemId = prizeResult.itemId;
            this.imgItem.LoadFromItemMaster(ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(itemId));

            // Unlike Play, there is no random clip upgrade here. trialClips is indexed directly by
            // rarity minus one.
            var animIndex = ((int)prizeResult.rarity) - 1;
            this.animation.Play(trialClips[animIndex].name);
        }

        public void CallDestory()
        {
            // iGachaBgm is assigned only once InnerPlay has run, so this must come after Play.
            Destroy(iGachaBgm.gameObject);

            // リザルトキャラ表示後再生中BGMを修正
            SoundManager.CleaningPlayBgm(SoundManager.AudioName.Bgm_Shop, SingletonMonoBehaviour<GachaDetailBrain>.Instance.bgm);

            Destroy(gameObject);
        }
    }
}
