/*
 * Plays a one-shot donation effect above a receiver position. InnerReceive loads the donated
 * item's sprite from an asset bundle and starts a particle effect. It then drops the sprite from
 * above the receiver while fading it in, and waits for a tap or a timeout. After that it clears
 * the sprite, plays a sound and reports whether the player tapped. Once the particles stop, the
 * object destroys itself, so each instance serves a single Receive call.
 */
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using System;
using System.Collections;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

namespace Selririx.Pocoran.Controllers
{

    public class Donate : CustomMonoBehaviour
    {
        public SpriteRenderer spriteRenderer = null;
        public ParticleSystem particle = null;
        public SoundManager donateSE = null;

        public void Receive(DonationItem donationItem, Vector3 receiver, Action<bool> complete)
        {
            StartCoroutine(InnerReceive(donationItem, receiver, complete));
        }

        IEnumerator InnerReceive(DonationItem donationItem, Vector3 receiver, Action<bool> complete)
        {
            bool isLoadSpriteComplete = false;
            var donateItem = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelAvailable>(donationItem.itemId);
            string path = donateItem.bundleId + "_disp_png";
            SingletonMonoBehaviour<SingleAssetBundleManager>.Instance.Load<Sprite>(path, false).Subscribe(res =>
            {
                spriteRenderer.sprite = res;
                isLoadSpriteComplete = true;
            });

            // The coroutine stays in this loop until the bundle load callback sets the flag, so
            // nothing below runs before the sprite is assigned.
            while (!isLoadSpriteComplete)
            {
                yield return null;
            }

            var particleInstanse = Instantiate(particle);
            particleInstanse.transform.SetParent(transform, false);
            particleInstanse.transform.localScale = Vector3.one;
            particleInstanse.Play();

            spriteRenderer.gameObject.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            // The sprite starts 4 units above the receiver and ends 0.5 above it, both 1 unit
            // forward in z, so it falls 3.5 units over 1.2 seconds with an easing-out curve.
            spriteRenderer.gameObject.transform.position = receiver + new Vector3(0, 4f, 1f);
            Vector3 receivePosition = receiver + new Vector3(0, 0.5f, 1f);

            float moveTime = 1.2f;
            spriteRenderer.gameObject.transform.DOMove(receivePosition, moveTime).SetEase(Ease.OutQuad);

            Color color = spriteRenderer.color;
            color.a = 0;
            spriteRenderer.color = color;
            // Alpha goes from 0 to full over 0.6 seconds, which is the first half of the fall.
            DOTween.ToAlpha(() => spriteRenderer.color, x => spriteRenderer.color = x, 1, moveTime/2f);

            var isDisplayTapped = false;
            // FirstOrDefault ends the stream after the first mouse-up, so only one tap is
            // recorded, and AddTo ties the subscription to this object's lifetime.
            this.UpdateAsObservable().Where(_ => Input.GetMouseButtonUp(0)).FirstOrDefault().Subscribe(_ =>
            {
                isDisplayTapped = true;
            }).AddTo(gameObject);

            var waitTime = 0f;

            // The timer starts when the tweens start, so without a tap the wait ends at about 2
            // seconds. That is roughly 0.8 seconds after the 1.2-second fall finishes.
            yield return new WaitUntil(() =>{
                waitTime += Time.deltaTime;
                return isDisplayTapped || waitTime > 2;
            });

            spriteRenderer.sprite = null;

            if (donateSE != null) 
            {
                var iDonateSE = Instantiate(donateSE);
                iDonateSE.Play();
                iDonateSE.DestroyOnFinish();
            }
            
            // The callback receives true only when the player tapped before the timeout.
            complete(isDisplayTapped);

            if(isDisplayTapped) {
                // On a tap, the same particle instance is replayed at once with no start delay,
                // which extends the wait below before the object is destroyed.
                particleInstanse.startDelay = 0;
                particleInstanse.Play();
            }

            yield return new WaitWhile(() => particleInstanse.isPlaying);

            Destroy(this.gameObject);
        }
    }
}
