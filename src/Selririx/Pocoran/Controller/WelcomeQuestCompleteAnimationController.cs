/*
 * Plays the welcome quest completion effect as a coroutine. It runs the open clip, shows the navi
 * messages, runs the close clip, calls onComplete, and destroys this object. While the messages
 * are up, the effect cover is turned off and the tutorial background is made transparent; both are
 * restored before the close clip.
 */
using UnityEngine;
using System;
using System.Collections;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using Selririx.Framework;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// 演出用のコントローラー
    /// </summary>
    public class WelcomeQuestCompleteAnimationController : UIMonoBehaviour
    {
        /// <summary> 生成するPrefab </summary>
        public Animation prefab;
        /// <summary> 開始用アニメーション </summary>
        public AnimationClip openAnimation;
        /// <summary> 終了用の演出 </summary>
        public AnimationClip closeAnimation;
        /// <summary> メッセージ </summary>
        public NaviMessageObject messages;

        /// <summary>
        /// 演出の再生
        /// </summary>
        public void Play( Action onComplete )
        {
            StartCoroutine( InnerPlay( onComplete ) );
        }

        /// <summary>
        /// 再生のループ
        /// </summary>
        private System.Collections.IEnumerator InnerPlay( Action onComplete )
        {
            Animation anim = GameObject.Instantiate( prefab );
            // The clone goes under this object and gets its layer, so it renders with this UI.
            anim.transform.SetParent( transform );
            anim.transform.localPosition = Vector2.zero;
            anim.transform.localScale = Vector3.one;
            anim.gameObject.SetLayerRecursive( gameObject.layer );

            anim.Play( openAnimation.name );

            // Waits until the open clip has finished before showing any message.
            yield return new WaitUntil( () => { return ( anim.isPlaying == false ); } );

            bool complete = false;
            // Both the success and the error callback end the wait, so a failed message display
            // still leads to the close clip.
            messages.Show( () => {
                complete = true;
            }, ( error ) => {
                complete = true;
            } );

            EffectManager.Instance.cover.gameObject.SetActive( false );
            TutorialMessageManager.Instance.canvasBackground.alpha = 0;
            // Polled once per frame until a message callback sets the flag.
            while( complete == false ) {
                yield return null;
            }
            TutorialMessageManager.Instance.canvasBackground.alpha = 1;
            EffectManager.Instance.cover.gameObject.SetActive( true );

            anim.Play( closeAnimation.name );

            yield return new WaitUntil( () => { return ( anim.isPlaying == false ); } );

            // 終了後処理
            if( onComplete != null ) {
                // onComplete runs before this object is destroyed, so the callback can still use
                // it in the same frame.
                onComplete();
            }

            // Destroy
            GameObject.Destroy( gameObject );

        }
    }
}
