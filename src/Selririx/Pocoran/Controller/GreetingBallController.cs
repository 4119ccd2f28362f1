/*
 * Shows one greeting as a tappable ball. Initialize stores the Greeting and shows the greeter's
 * nickname. SetUserThumbnail downloads the greeter's image and shows it as a sprite. BallTouched
 * plays a collect sound, grants the greeting's candy and removes the ball. Initialize must run
 * before the other two, because both read the stored greeting.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Brains;
using UniRx;
using System.Collections.Generic;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
    public class GreetingBallController : CustomMonoBehaviour
    {
        public Image userImage;
        public List<UserAvatarTexture> avatarTextures;
        public GreeterNicknameController greeterNickname;

        public ParticleSystem candyFriendBallPrefab;
        public GameObject thumbMaskNode;

        /// <summary>
        /// Stays false until the first touch; after that, BallTouched ignores any further calls.
        /// </summary>
        public bool isTouched = false;

        private Greeting greeting;
        public Greeting Greeting
        {
            get { return greeting; }
        }

        private Texture2D tex2d;


        public void Initialize(Greeting greeting)
        {
            this.greeting = greeting;
            greeterNickname.SetName(greeting.greeterNickname, greeting.isFriend);
        }

        public void SetUserThumbnail()
        {
            // The masked thumbnail is used when there is one. Otherwise the plain thumbnail is
            // used, and a RectMask2D on thumbMaskNode clips it here.
            var isMaskedThumb = greeting.maskedThumbnail != null;
            var thumb = isMaskedThumb ? greeting.maskedThumbnail : greeting.thumbnail;

            // マスク無しの場合は、自分で対応してやる
            if (!isMaskedThumb)
            {
                thumbMaskNode.AddComponent<RectMask2D>();
            }
            // AddTo ties the download to this ball's GameObject, so destroying the ball before the
            // bytes arrive disposes the subscription.
            ObservableWWW.GetAndGetBytes(thumb.url, APIManager.CreateCommonHeader()).Subscribe(bytes => {
                // The 0x0 size is only a start; LoadImage resizes the texture to the decoded
                // image.
                tex2d = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                tex2d.LoadImage(bytes);
                // Setting the color to white shows the sprite untinted.
                userImage.color = Color.white;
                var rt = userImage.GetComponent<RectTransform>();

                if (isMaskedThumb)
                {
                    // The pivot (0.5, 0.35) sits below the image centre.
                    userImage.sprite = Sprite.Create(tex2d, new Rect(0f, 0f, tex2d.width, tex2d.height), new Vector2(0.5f, 0.35f));
                    // The masked image is kept at 0.95 units and raised by 0.1 in world space.
                    rt.sizeDelta = new Vector2(0.95f, 0.95f);
                    rt.position = new Vector3(rt.position.x, rt.position.y + 0.1f);
                }
                else
                {
                    userImage.sprite = Sprite.Create(tex2d, new Rect(0f, 0f, tex2d.width, tex2d.height), new Vector2(0.5f, 0.35f));
                    // The plain image is drawn larger, at 2.5 units, and the RectMask2D added
                    // above trims it.
                    rt.sizeDelta = new Vector2(2.5f, 2.5f);
                }
            }, e => { }).AddTo(this.gameObject);
        }
  
        
        // 挨拶ボールがタッチされた時のボール飛ばし
        public void BallTouched() {
            
            // The flag is set before any other step. Destroy only takes effect at the end of the
            // frame, so a second tap in the same frame would otherwise grant candy twice.
            if (isTouched) return;
            isTouched = true;

            // The sound is optional. A copy is played and destroys itself when done, so the shared
            // template in RoomBrain is never consumed.
            SoundManager origin = SingletonMonoBehaviour<RoomBrain>.Instance.greetingBallCollect;
            if (origin != null)
            {
                var soundManager = Instantiate(origin);
                soundManager.Play();
                soundManager.DestroyOnFinish();
            }
            
            // キャンディを獲得
            var statusGain = new StatusGain();
            // Only candy is granted; diamond and exp are set to zero.
            statusGain.candy = greeting.candyAmount;
            statusGain.diamond = 0;
            statusGain.exp = 0;
            CollectibleManager.Instance.GetStatusGain4GreetingBall(transform.position, statusGain);
            Destroy(this.gameObject);
        }
    }
}
