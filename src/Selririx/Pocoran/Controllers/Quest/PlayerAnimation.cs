/*
 * One animation set in the Inspector, with a name and a loop flag. It is passed on to
 * OutingPlayerController.SetAnimation, together with the completion callback.
 */
using Selririx.Pocoran.Controllers;
using System;
using UnityEngine;
namespace Selririx.Pocoran.Controllers.Quest
{
	/// <summary>
	/// プレーヤーに再生させるアニメーション1つ
	/// </summary>
	[Serializable]
	public class PlayerAnimation
	{
		[SerializeField]
		private string animationName;
		[SerializeField]
		private bool loop;
		public string AnimationName
		{
			get
			{
				return this.animationName;
			}
		}
		/// <summary>
		/// 再生する. ループでなければ終わりで onComplete を呼ぶ
		/// </summary>
		public void Play(OutingPlayerController player, Action onComplete)
		{
			player.SetAnimation(this.animationName, this.loop, onComplete);
		}
	}
}
