/*
 * When the matching game with the configured gameId starts, removes all participation from the
 * NonTaskObjectBaseController on the same object; without that component it does nothing.
 */
using UnityEngine;
using UniRx;
using Selririx.Pocoran.Controllers.Outing;

namespace Selririx.Pocoran.Controller
{
	public class GameStartNonTaskCanceller : MonoBehaviour
	{
		[SerializeField]
		int gameId;

		void Start()
		{
			var nonTask = GetComponent<NonTaskObjectBaseController>();

			if (nonTask == null)
			{
				return;
			}

			MatchingGameSystem.OnStartGameById(gameId).SubscribeWithState(nonTask, (_, n) =>
			{
				n.RemoveParticipationAll();
			});
		}

	}
}
