/*
 * Passes the last seconds of a countdown game to OutingMessenger.CountDown, only for values from 1
 * to countLastSeconds (3 by default, giving 3, 2 and 1). Does nothing if the matching game system
 * on this object is not a countdown one.
 */
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using UniRx;
using Selririx.Pocoran.Controllers.Quest;

namespace Selririx.Pocoran.Controller
{
	public class MachingGameTimeLimitCountUIController : CustomMonoBehaviour
	{
		[SerializeField]
		int countLastSeconds = 3;

		void Start()
		{
			var manager = GetComponent<MatchingGameSystem>();

			if (manager == null)
			{
				return;
			}

			var countdownGameSystem = manager as CountdownMatchingGameSystem;

			if(countdownGameSystem != null)
			{
				countdownGameSystem.OnCountdownAsObservable.Subscribe(secounds => {
					if(secounds > 0 && secounds <= countLastSeconds)
					{
						OutingMessenger.CountDown(secounds);
					}
				}).AddTo(countdownGameSystem.gameObject);
			}
		}
	}
}
