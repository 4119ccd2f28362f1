/*
 * Drives a single water drop: Initialize starts a loop that pulses the drop's scale between about
 * 1.0 and 1.1 until it is touched. DropTouched acts only on its first call: it plays a copy of the
 * pickup sound, plays the effect animation and destroys the drop once that animation stops. The
 * group controller reads the public isTouched flag to tell when every drop has been collected.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controllers
{
    /// <summary>
    /// 水滴をコントロールするクラス
    /// </summary>
    public class WateringDropController : Framework.CustomMonoBehaviour
    {
        public GameObject dropEffectPrefab;
        public SoundManager getWateringSound;
        public bool isTouched;

        private void Awake()
        {
            // The second argument turns on DOTween's safe mode, and logging is limited to errors.
            DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
        }

        /// <summary>
        /// 初期化する
        /// </summary>
        /// <param name="watering"></param>
        public void Initialize(Watering watering)
        {
            StartCoroutine(InnerInit());
        }

        private IEnumerator InnerInit()
        {
            float time = 1;
            bool changeFlag = true;
            
            // 大きくさせたり小さくさせたり
            while (!isTouched)
            {
                yield return new WaitForSeconds(0.1f);

                // The direction flips at the bounds: the drop grows until its scale reaches 1.1,
                // then shrinks until it is back at or below 1.
                if (time >= 1.1f)
                {
                    changeFlag = false;
                }
                else if (time <= 1f)
                {
                    changeFlag = true;
                }

                if (changeFlag)
                {
                    // Each step changes the scale by half of deltaTime as a fraction of itself;
                    // with deltaTime 0.02 and scale 1.0 the next scale is 1.01.
                    time =  time + (Time.deltaTime/2 * time);
                }
                else
                {
                    time =  time - (Time.deltaTime/2 * time);
                }

                gameObject.transform.localScale = new Vector3(time, time, 1f);
            }
        }

        /// <summary>
        /// ドロップをタッチされた時に呼ばれる
        /// </summary>
        public void DropTouched()
        {
            // Repeated touches return here, so the sound and the animation run once per drop.
            if (isTouched)
            {
                return;
            }
            
            isTouched = true;
            SoundManager effectSound = Instantiate(getWateringSound);
            effectSound.Play();
            // The sound is a fresh instance made by Instantiate and is told to destroy itself when
            // it finishes.
            effectSound.DestroyOnFinish();
            StartCoroutine(InnerDropTouched());
        }

        /// <summary>
        /// ドロップがタッチされた時の処理
        /// </summary>
        /// <returns></returns>
        private IEnumerator InnerDropTouched()
        {
            var anim = dropEffectPrefab.GetComponentInChildren<Animation>();
            yield return new WaitUntil(() => anim != null);
            
            // 消滅アニメーション後エフェクトを発生させる
            anim.Play();
            yield return new WaitUntil(() => !anim.isPlaying);
                
            // The drop is removed only after the effect animation has stopped playing.
            Destroy(gameObject);
        }
    }
}
