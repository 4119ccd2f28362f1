/*
 * Shows the present list popup. If the shared data managers are not initialised, it initialises
 * them and waits frame by frame before refreshing them. It then downloads the presents and
 * replaces the cached present list with them. On close, it refreshes the left menu notice, commits
 * browse status, runs the caller's callback, and may trigger a tutorial step. If the download
 * fails, only the caller's callback runs.
 */
namespace Selririx.Pocoran.Manager
{
	using System;
	using System.Linq;
	using System.Collections;
	using Selririx.Framework;
	using Selririx.Pocoran.Brains;
	using Selririx.Pocoran.Controller;
	using Selririx.Pocoran.Controllers.Common;
	using Selririx.Pocoran.Dao;
	using Selririx.Pocoran.Managers;
	using Selririx.Pocoran.Model;
	using Selririx.Pocoran.Models;
	using Selririx.Pocoran.Utils;
	using UnityEngine;

	public class PresentPopupManager : ApplicationMonoBehaviour<PresentPopupManager>
	{
		public PresentPopupController presentPopupPrefab;

		public void ShowPresentPopup(Action onClosedAction)
		{
			base.StartCoroutine(this.InnerShowPopup(onClosedAction));
		}

		private IEnumerator InnerShowPopup(Action onClosedAction)
		{
			if (!Support.CheckDataManagersInit())
			{
				SingletonMonoBehaviour<Support>.Instance.InitDataManagers(false, null, null, null, false);
				while (!Support.CheckDataManagersInit())
				{
					yield return null;
				}
				Support.RefreshDataManagers();
			}
			Action closedAction = delegate
			{
				// The commit persists the Present flag cleared in the download callback.
				ApplicationMonoBehaviour<BrowsStatusManager>.Instance.Commit();
				if (onClosedAction != null)
				{
					onClosedAction.Invoke();
				}
				UserStoryModel story = ApplicationMonoBehaviour<UserDataManager>.Instance.GetStory(103L);
				// The tutorial key is sent only when story 103 has this exact package id.
				if (story.PackageId == 1030000L)
				{
					ApplicationMonoBehaviour<TutorialStoryManager>.Instance.ReceiveNormalStoryKey("tutorial:1", null);
				}
			};
			new UserPresentDao().Download(delegate(UserPresent[] presents)
			{
				// The flag is cleared before the popup opens, and the list is replaced with Clear
				// and AddRange rather than merged, so stale entries do not survive.
				ApplicationMonoBehaviour<PresentManager>.Instance.IsNeedUpdate = false;
				ApplicationMonoBehaviour<UserDataManager>.Instance.GetPresent().Clear();
				ApplicationMonoBehaviour<UserDataManager>.Instance.GetPresent().AddRange(presents.ToList<UserPresent>());
				PresentPopupController presentPopupController = SingletonMonoBehaviour<PopupManager>.Instance.Create<PresentPopupController>(this.presentPopupPrefab, null);
				presentPopupController.Init(ApplicationMonoBehaviour<UserDataManager>.Instance.GetPresent(), delegate
				{
					// The left menu is optional. Its notice is refreshed only if one exists in the
					// scene.
					LeftMenu leftMenu = FindObjectOfType<LeftMenu>();
					if (leftMenu != null)
					{
						leftMenu.RefreshNotice();
					}
					closedAction();
				});
			}, delegate(Exception error)
			{
				// On download failure no popup is shown and no commit is made, but the caller is
				// still released.
				if (onClosedAction != null)
				{
					onClosedAction.Invoke();
				}
			});
		}
	}
}
