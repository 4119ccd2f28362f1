/*
 * Plays the recycle animation that shows two recycled items and the item obtained. Play loads the
 * three item images, picks a clip by prize rarity, and starts a coroutine that waits for the clip
 * to stop. It also starts its own BGM instance. Once the clip ends, onAnimationEnd runs, and the
 * next tap calls onTappedAction and tears everything down: the BGM instance is destroyed, the shop
 * BGM resumes, and the object is destroyed a frame later.
 */
using System;
using Selririx.Pocoran.Controllers.Common;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using System.Collections;
using System.Collections.Generic;

namespace Selririx.Pocoran.Controller
{
    public class GachaRecycleAnimationController : CustomMonoBehaviour
    {
        /// <summary>
        /// Indexed by rarity minus one, one clip per rarity level.
        /// </summary>
        public AnimationClip[] animationClips;

        public UIImageItem obtainedImgItem;
        public UIImageItem firstRecycledImgItem;
        public UIImageItem secondRecycledImgItem;

        public Animation animation;

        public GameObject objFirstGet;
        public SoundManager gachaBgm;

        Action onAnimationEnd;
        Action onTappedAction;
        SoundManager iGachaBgm; // インスタンスを作って鳴らす

        /// <summary>
        /// ガチャ分解アニメーション枠の初期化＆実行
        /// </summary>
        public void Play(long firstRecycledItemId, long secondRecycledItemId, GachaIdentifiedPrizeResult prize, Action onAnimationEnd, Action onTappedAction)
        {
            this.onTappedAction = onTappedAction;
            this.onAnimationEnd = onAnimationEnd;

            // The first-get badge shows only for new prizes.
            objFirstGet.SetActive(prize.isNew);

            animation.gameObject.SetActive(true);

            var obtainedItemId = prize.itemId;

            obtainedImgItem.LoadFromItemMaster(ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(obtainedItemId));
            firstRecycledImgItem.LoadFromItemMaster(ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(firstRecycledItemId));
            secondRecycledImgItem.LoadFromItemMaster(ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(secondRecycledItemId));

            // Rarity 1 plays animationClips[0] and rarity 3 plays animationClips[2]; the rarity
            // must fall within the clip array's range.
            int rarelity = (int) prize.rarity - 1;
            animation.Play(animationClips[rarelity].name);

            StartCoroutine(CheckAnimationState());

            // ガチャ演出のBGM再生
            iGachaBgm = Instantiate(gachaBgm);
            iGachaBgm.Play();
        }

        void Update()
        {
            // Taps are ignored until CheckAnimationState sets isAnimEnd; without onTappedAction, a
            // tap neither calls back nor closes the animation.
            if (isAnimEnd)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    if (onTappedAction != null)
                    {
                        onTappedAction();

                        DestorySelf();
                    }
                }
            }
        }

        /// <summary>
        /// Set once by CheckAnimationState and never cleared.
        /// </summary>
        bool isAnimEnd;

        IEnumerator CheckAnimationState()
        {
            // Checks every frame until the Animation stops playing.
            while (animation.isPlaying)
            {
                yield return null;
            }

            if (onAnimationEnd != null)
            {
                onAnimationEnd();
            }

            isAnimEnd = true;
        }

        public void DestorySelf()
        {
            Destroy(iGachaBgm.gameObject);
            // 元のBGMを戻す
            SoundManager.CleaningPlayBgm(SoundManager.AudioName.Bgm_Shop, Selririx.Framework.SingletonMonoBehaviour<GachaRecycleBrain>.Instance.bgm);
            animation.gameObject.SetActive(false);
            // The coroutine puts off destroying the object by one frame.
            StartCoroutine(InnerDestroy());
        }

        IEnumerator InnerDestroy()
        {
            yield return null;
            Destroy(gameObject);
        }
    }
}
