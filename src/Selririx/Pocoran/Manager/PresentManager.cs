/*
 * Exposes the present "needs update" flag, which is stored in BrowsStatusManager under the Present
 * key. Also appends presents to the user's present list. Appending is deferred through a coroutine
 * until UserDataManager reports it is initialised, so calls made early in startup are not lost.
 */
namespace Selririx.Pocoran.Manager
{
	using System.Collections;
	using Selririx.Framework;
	using Selririx.Pocoran.Managers;
	using Selririx.Pocoran.Models;
	using UnityEngine;

	public class PresentManager : ApplicationMonoBehaviour<PresentManager>
	{
		public bool IsNeedUpdate
		{
			get
			{
				return ApplicationMonoBehaviour<BrowsStatusManager>.Instance.IsRequired(BrowsStatusManager.Key.Present);
			}
			set
			{
				// Setting true marks the Present key as required, and setting false removes it.
				// Nothing here commits the change.
				if (value)
				{
					ApplicationMonoBehaviour<BrowsStatusManager>.Instance.SetRequired(BrowsStatusManager.Key.Present);
				}
				else
				{
					ApplicationMonoBehaviour<BrowsStatusManager>.Instance.RemoveRequired(BrowsStatusManager.Key.Present);
				}
			}
		}

		public void AddPresent(UserPresent info)
		{
			base.StartCoroutine(this.InnerAddPresent(info));
		}

		public void AddPresent(long id, string kind, long itemId, long point, string description)
		{
			UserPresent info = new UserPresent();
			info.id = id;
			info.kind = kind;
			info.itemId = itemId;
			info.point = point;
			info.description = description;
			this.AddPresent(info);
		}

		private IEnumerator InnerAddPresent(UserPresent info)
		{
			// IsInit is passed as the WaitUntil predicate and polled each frame. The append
			// happens on the first frame it returns true.
			yield return new WaitUntil(ApplicationMonoBehaviour<UserDataManager>.Instance.IsInit);
			ApplicationMonoBehaviour<UserDataManager>.Instance.GetPresent().Add(info);
		}
	}
}
