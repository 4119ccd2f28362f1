/*
 * Wires a popup's buttons and background cover to callbacks that first play a click sound. The
 * positive action, which plays soundPositive, is the first entry passed to SetAction. It is
 * followed by one negative action for each button. A click on the cover also runs the negative
 * action. Open is called only after all actions are set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Controllers
{
	public class SoundPopupController : BasePopup
	{
		public SoundManager soundPositive;
		public SoundManager soundNegative;
		private SoundManager instantiateClickSound;

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="positive">Positive.</param>
		/// <param name="negative">Negative.</param>
		public virtual void Init(Action positive, Action negative)
		{
			var posAction = new Action(() => {
				if (soundPositive != null)
				{
					// Each click instantiates its own copy of the sound, which destroys itself
					// when it finishes.
					instantiateClickSound = Instantiate(soundPositive);
					instantiateClickSound.Play();
					instantiateClickSound.DestroyOnFinish();
				}

				// The callback runs after the sound starts; a null callback only plays the sound.
				if (positive != null)
				{
					positive();
				}
			});

			var negAction = new Action(() => {
				if (soundNegative != null)
				{
					instantiateClickSound = Instantiate(soundNegative);
					instantiateClickSound.Play();
					instantiateClickSound.DestroyOnFinish();
				}
				
				if (negative != null)
				{
					negative();
				}
			});

			var actions = new List<Action>();
			actions.Add(posAction);
			for (int i = 0, length = this.buttons.Length; i < length; i++)
			{
				actions.Add(negAction);
			}

			SetAction(actions.ToArray());
			SetCoverClickedAction(negAction);
			Open();
		}
	}
}
