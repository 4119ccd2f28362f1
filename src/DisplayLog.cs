/*
 * Opens the DebugMain scene once the pointer has been held down on this object for 200 frames in
 * total.
 */
using UnityEngine;
using System;
using UniRx;
using UniRx.Triggers;
using Selririx.Pocoran.Managers;
using UnityEngine.SceneManagement;

public class DisplayLog : MonoBehaviour {

	public ParticleSystem particle;
	public SoundManager sound;

	void Start () {

		try{
			int count = 0;

			// UIイベントトリガーインスタンスを取得します。
			var trigger = this.gameObject.AddComponent<ObservableEventTrigger>();

			// Update frames are counted only between a pointer down and the next pointer up, and
			// Repeat starts listening again after each release.
			this.UpdateAsObservable ()
				.SkipUntil (trigger.OnPointerDownAsObservable ())
				.TakeUntil (trigger.OnPointerUpAsObservable ())
				.Repeat ()
				.Subscribe ( _ => {
					count ++;
					// count is never reset, so frames from separate presses add up; because the
					// test is for equality, the scene loads only once, on the 200th frame.
					if( count == 200 ) {
						UnityEngine.SceneManagement.SceneManager.LoadScene ( "DebugMain" );
					}
				});
		} catch( Exception ) {
		}
	}
	
}
