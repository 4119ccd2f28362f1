/*
 * Lays out a fixed number of shop item cells (the serialized count) under one row and forwards
 * their clicks. SetShopItem creates the cells from itemPrefab on first use and parents them here.
 * It then fills slot i from shopItems[i], or hides the slot when the array is shorter. Each cell
 * click is re-emitted on OnClickAsObservable, paired with this container and the clicked cell's
 * item.
 */
using System;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;

using UniRx;

using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controller
{
	public class LikeLevelShopItemContainerController : MonoBehaviour
	{

		[SerializeField] private LikeLevelShopItemController itemPrefab;
		[SerializeField] private int count;

		private LikeLevelShopItemController[] likeLevelShopControllers;

		public readonly Subject<Tuple<LikeLevelShopItemContainerController, ShopItem>> OnClickAsObservable =
			new Subject<Tuple<LikeLevelShopItemContainerController, ShopItem>>();

		public int Count { get { return count; }}

		//ボタン活性かどうか
		private bool isEnabled;
		public bool IsEnabled { get { return isEnabled; }}

		public void SetShopItem ( bool isEnabled, ShopItem[] shopItems )
		{

			this.isEnabled = isEnabled;

			//0個だと生成しない.
			if (count == 0) {
				return;
			}
			//準備できていなければ配列を作る.
			if (likeLevelShopControllers == null) {
				likeLevelShopControllers = new LikeLevelShopItemController[count];
			}

			//アイテムにあった初期化をする.
			for (var i = 0; i < likeLevelShopControllers.Length; i++)
			{
				// Cells are created only once; later calls reuse them and only refresh their
				// contents.
				if (likeLevelShopControllers [i] == null) //controllersにアイテムを入れていく
				{
					likeLevelShopControllers[i] = Instantiate<LikeLevelShopItemController>(this.itemPrefab);

					this.likeLevelShopControllers[i].OnClickAsObservable.Select(sender => Tuple.Create(this, sender.ShopItem)).Subscribe(this.OnClickAsObservable);
					this.likeLevelShopControllers[i].transform.SetParent(this.transform, false);
				}

				// A null item makes the cell hide itself.
				if (i < shopItems.Length) {
					//アイテムを更新
					this.likeLevelShopControllers [i].SetShopItem (isEnabled, shopItems [i]);
				} else {
					this.likeLevelShopControllers [i].SetShopItem (isEnabled, null);
				}


			}
		}


	}

}
