/*
 * Shows a message when a locked action object is tapped, either as an alert or as a text balloon
 * above the object.
 */
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Models;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using UniRx.Operators;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// ロック状態のActionObjectをタップしたときのメッセージ表示コンポーネント
	/// </summary>
	public class ActionObjectLockMessageViewer : CustomMonoBehaviour
	{
		[SerializeField]
		private bool userAlert = false;

		[SerializeField]
		private TextEasePair[] messages;


		[SerializeField]
		private float autoCloseSeconds = 2.5f;

		[SerializeField]
		private Vector3 offset;


		private CommonTextBalloon textBalloon = null;

		private static readonly string defaultMessage = "現在は利用できません...";

		private void Start()
		{
			var actionObject = GetComponent<ActionObjectBaseController>();
			if (actionObject == null) {
				return;
			}

			// Each lock switches to a tap stream that ends at the next unlock, so only taps made
			// while locked pass. ThrottleFirstFrame(20) drops further taps for 20 frames after
			// one. Taps pass only while textBalloon is null.
			actionObject.OnLockAsObservable
				.Where(isLock => isLock)
				.Select(_ => actionObject.OnTapAsObservalbe.TakeUntil(actionObject.OnLockAsObservable.Where(isLock => !isLock)))
				.Switch()
				.ThrottleFirstFrame(20)
				.Where(_ => textBalloon == null)
				.SubscribeWithState (actionObject, (ap, ao) => { 
				// テキストマネージャからランダム等でメッセージを得てもID指定では外部参照が増えるのでインスペクタで持っておく
				if (userAlert){
					AlertManager.Instance.ShowAlert(defaultMessage, true);
				}else{
					if (textBalloon != null)
					{
						textBalloon.Close();
					}

					textBalloon = SingletonMonoBehaviour<PlayerBalloonManager>.Instance.CreateTextBalloon()
			.SetPosition(transform.position + offset)
				.DoScaleY(0.3f, DG.Tweening.Ease.Linear)
			.SetAutoClose(autoCloseSeconds);

					// An empty messages array falls back to the default text. Otherwise one entry
					// is picked at random, and because the int upper bound of Random.Range is
					// exclusive the index stays below Length.
					if (messages.Length > 0) {
						textBalloon.ReadMessage(messages[UnityEngine.Random.Range(0, messages.Length)]);
					} else {
						textBalloon.ReadMessage (defaultMessage);
					}
				}
			});
				
		}
	}
}
