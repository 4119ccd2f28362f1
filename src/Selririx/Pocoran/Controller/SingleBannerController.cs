/*
 * Shows one banner picked from a list. Connect requests banners for postId and hides the object
 * when the result is empty or the request fails. Otherwise it sorts the banners by order and loads
 * the image of the first one. isApiLoadComplete is false during the request and true after either
 * outcome, and clicks act only on the current banner when it has a schema.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// バナーを一枚だけ表示する. 押すとバナーの動作(スキーマ)を実行する
	/// </summary>
	public class SingleBannerController : UIMonoBehaviour
	{
		/// <summary>API のどこを見るか</summary>
		public string postId;
		public UIImageItem imgBanner;
		public UICommonButton btnBanner;

		/// <summary>バナー情報</summary>
		public List<BannerModel> infos = new List<BannerModel>();

		/// <summary>API 読み込みが終わったか</summary>
		public bool isApiLoadComplete;

		/// <summary>表示中のバナー</summary>
		public BannerModel Current
		{
			// This is the lowest-order banner after sorting, or null when the list is empty.
			get { return infos != null && infos.Count > 0 ? infos[0] : null; }
		}

		/// <summary>バナー情報を取得して表示する</summary>
		public void Connect()
		{
			isApiLoadComplete = false;
			new BannerModelDao().Request(postId, result =>
			{
				if (result == null || result.Length == 0)
				{
					Hide();
				}
				else
				{
					SetInfos(new List<BannerModel>(result));
				}
				isApiLoadComplete = true;
			}, error =>
			{
				Debug.LogWarning(error);
				Hide();
				isApiLoadComplete = true;
			});
		}

		/// <summary>情報をセットして、並び順の最初のバナーを読み込む</summary>
		public void SetInfos(List<BannerModel> infos)
		{
			// A null list becomes empty, so Current returns null rather than failing.
			this.infos = infos ?? new List<BannerModel>();
			// The sort is ascending: orders 3, 1, 2 become 1, 2, 3, and the banner with order 1 is
			// shown.
			this.infos.Sort((a, b) => a.GetOrder().CompareTo(b.GetOrder()));
			BannerModel current = Current;
			if (current != null && imgBanner != null)
			{
				imgBanner.LoadFromAssetBundle(current.GetBundleId());
			}
		}

		/// <summary>一枚のバナーをセットして読み込む</summary>
		public void SetInfo(BannerModel info)
		{
			SetInfos(new List<BannerModel> { info });
		}

		/// <summary>押した時の動作を設定する</summary>
		public void SetAction(Action onClickedAction, Action onFinishedAction, Func<bool> onClickedTerm)
		{
			if (btnBanner == null) return;
			btnBanner.SetAction(btn =>
			{
				BannerModel current = Current;
				// Without a schema the click does nothing, and onClickedAction is not called
				// either.
				if (current == null || !current.HasSchema) return;
				if (onClickedAction != null)
				{
					onClickedAction();
				}
				current.OnTouchedAction(onFinishedAction);
			}, onClickedTerm);
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}
