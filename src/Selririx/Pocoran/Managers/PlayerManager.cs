/*
 * Plays animations on a manekin's animation controller and holds two public stop flags. Both
 * methods do nothing when the controller is null, and in that case complete is never called.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using System;

namespace Selririx.Pocoran.Managers
{
	public class PlayerManager : SingletonMonoBehaviour<PlayerManager>
	{
		public bool stop = false;
		public bool idlingMotionStop = false;

		/// <summary>
		/// Plays the Taiki key with index 0 and a false flag. Its callback returns the manekin to
		/// Stand before calling complete, and the three force flags are passed through.
		/// </summary>
		public void PlayIdlingMotionOnce(ManekinController manekin, Action complete = null, bool isForceComplete = true, bool isForcePlayAttribute = false, bool isForceRandomAnim = false)
		{
			ManekinAnimationController animationController = manekin.TextureController.AnimationController;
			if (animationController != null)
			{
				animationController.SetAnimation(ManekinAnimationController.Key.Taiki.ToString(), 0, false, delegate
				{
					animationController.Stand();
					if (complete != null)
					{
						complete();
					}
				}, isForceComplete, isForcePlayAttribute, isForceRandomAnim);
			}
		}

		/// <summary>
		/// Plays the Run key with the flag set to true and all force flags off. complete is invoked
		/// through Call rather than a direct null check.
		/// </summary>
		public void PlayRun(ManekinController manekin, Action complete = null)
		{
			ManekinAnimationController animationController = manekin.TextureController.AnimationController;
			if (animationController != null)
			{
				animationController.SetAnimation(ManekinAnimationController.Key.Run.ToString(), 0, true, delegate
				{
					complete.Call();
				}, false, false, false);
			}
		}
	}
}
