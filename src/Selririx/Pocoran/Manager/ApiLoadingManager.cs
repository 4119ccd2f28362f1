/*
 * Keeps the loading view visible while at least one caller id has asked for it. Show adds an id
 * once, Hide(id) removes it, Hide() clears them all, and each of these refreshes the view.
 */
using System.Collections.Generic;
using UnityEngine;
using Selririx.Framework;

namespace Selririx.Pocoran.Manager
{
	/// <summary>
	/// 通信中の読み込み表示. 表示を頼んだ名前が一つでもあれば表示する
	/// </summary>
	public class ApiLoadingManager : ApplicationMonoBehaviour<ApiLoadingManager>
	{
		public GameObject loadingView;

		private readonly List<string> ids = new List<string>();

		public bool IsShow
		{
			get { return ids.Count > 0; }
		}

		/// <summary>id の名前で表示する</summary>
		public void Show(string id)
		{
			// Duplicates are ignored, so one Hide(id) undoes any number of Show(id) calls with
			// that id.
			if (!ids.Contains(id))
			{
				ids.Add(id);
			}
			Refresh();
		}

		/// <summary>id の表示をやめる</summary>
		public void Hide(string id)
		{
			ids.Remove(id);
			Refresh();
		}

		/// <summary>すべての表示をやめる</summary>
		public void Hide()
		{
			ids.Clear();
			Refresh();
		}

		private void Refresh()
		{
			if (loadingView != null)
			{
				loadingView.SetActive(ids.Count > 0);
			}
		}
	}
}
