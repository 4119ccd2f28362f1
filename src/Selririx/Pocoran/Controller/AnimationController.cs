/*
 * Creates a copy of an Animation prefab under this object and plays one clip. When the clip has
 * finished, and optionally once a caller's condition also holds, it runs a callback and destroys
 * this object together with the copy.
 */
using System;
using System.Collections;
using UnityEngine;
using Selririx.Pocoran.Util;



namespace Selririx.Pocoran.Controller{
	/// <summary>
	/// アニメーションコントローラー
	/// </summary>
	public class AnimationController : MonoBehaviour {

		public Animation animationPrefab;

		Animation animation;
		Action onComplete;
		Func<bool> term;

		/// <summary>
		/// アニメーションを一回再生します
		/// </summary>
		/// <param name="animation"></param>
		/// <param name="onComplete"></param>
		/// <param name="destroyTerm"></param>
		public void Play(string animation,Action onComplete,Func<bool> destroyTerm){
			
			// The copy is parented here at the local origin with unit scale, so it follows this
			// object and is destroyed with it.
			this.animation = Instantiate(animationPrefab);
			this.animation.transform.SetParent(transform);
			this.animation.transform.localPosition = Vector3.zero;
			this.animation.transform.localScale = Vector3.one;
			this.animation.gameObject.SetActive(true);
			this.animation.Play(animation);
			this.onComplete = onComplete;

			term = destroyTerm;

			gameObject.SetLayerRecursive(gameObject.layer);

			StartCoroutine(InnerPlay());
		}

		/// <summary>
		/// アニメーションを一回再生します
		/// </summary>
		/// <param name="animation"></param>
		/// <param name="onComplete"></param>
		/// <param name="isTouchEnd"></param>
		public void Play(string animation,Action onComplete,bool isTouchEnd){
			if(isTouchEnd == true){
				// With isTouchEnd, the end waits until the primary mouse button is held or any
				// touch is on the screen.
				Play(animation, onComplete, () => Input.GetMouseButton(0) || Input.touchCount > 0);
			}else{
				Play(animation, onComplete, null);
			}
		}

		/// <summary>
		/// 標準のクリップを再生します
		/// </summary>
		/// <param name="onComplete"></param>
		/// <param name="isTouchEnd"></param>
		public void Play(Action onComplete, bool isTouchEnd = false){
			Play(animationPrefab.clip.name, onComplete, isTouchEnd);
		}

		/// <summary>
		/// The steps run in order: wait for the clip to stop, then wait for the condition, then run
		/// the callback, and only then destroy this object.
		/// </summary>
		IEnumerator InnerPlay(){
			//				 アニメーションが終了するまで待機
			yield return new WaitWhile( () => animation.isPlaying);

			//			 生存タイプのとき
			//			 生存できなくなると終了
			if(term != null){
				yield return new WaitUntil(term);
			}

			//	 アニメーション終了時
			if(onComplete != null){
				onComplete();	
			}

			//	 自動消滅
			Destroy (gameObject);
		}
	}
}
