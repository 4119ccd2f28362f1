/*
 * Shows a UI message plate that can follow another Transform. In each LateUpdate it copies the
 * target's world position, either when no follow condition is set or when the condition returns
 * true. The target, the condition and the active state can all be changed after Initialize, and
 * the owner can destroy the plate from outside.
 */
using Selririx.Framework;
using UnityEngine.UI;
using UnityEngine;
using System;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Controller
{
	public class PlayerMessagePlateController : UIMonoBehaviour
	{
		public Text txtMessage;
		
		private Transform synchroTransform;
		
		private Func<bool> onTerm; // 追従する条件
		
		// メッセージプレートを生成する対象から呼び出される
		public void Initialize(string message, Transform synchroTransform = null, Func<bool> onTerm = null)
		{
			txtMessage.text = message;
			this.synchroTransform = synchroTransform;
			this.onTerm = onTerm;
		}

		/// <summary>
		/// LateUpdate runs after every Update of the frame, so the plate follows the position the
		/// target reached this frame rather than lagging one frame behind.
		/// </summary>
		private void LateUpdate()
		{
			// 条件が無いか、条件を満たす時に同期する
			if (onTerm == null || (onTerm != null && onTerm())) {
				// 追従対象がいる時は追従する
				if (synchroTransform != null && transform.position != synchroTransform.position) {
					// The position is only written when it differs from the target's, so a still
					// target causes no writes.
					transform.position = synchroTransform.position;
				}
			}
		}
		
		// 同期するトランスフォームを受け取る
		public void SetSynchroTransform(Transform synchroTransform) { this.synchroTransform = synchroTransform; }

		// 追従条件を受け取る
		public void SetOnTerm(Func<bool> onTerm) { this.onTerm = onTerm; }

		// 有効化を切り替える。この機能はメッセージの読み込みタイミングをずらしたい時に使う
		public void SetEnable(bool enable) { gameObject.SetActive(enable); }

		// 外部から破棄する
		public void Destroy() { GameObject.Destroy(gameObject); }
	}
}
