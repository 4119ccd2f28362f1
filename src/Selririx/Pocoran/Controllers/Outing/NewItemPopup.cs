/*
 * Shows a popup for a newly obtained item, with up to three garden shop items that need it.
 * SetInfo looks up the item, fills in its image and name, and gives both buttons and the cover
 * click the same closing action. It then calls GetExchangeableItem, which fetches the current time
 * and scans the shop showcase for that moment. The popup opens only inside that callback, and the
 * layout then switches between two hard-coded arrangements depending on whether any matches were
 * found.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Selririx.Pocoran.Controllers.Outing;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Manager;
using System.Linq;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Models.GardenShop;
using System;
using Selririx.Pocoran.Controllers.Common;

namespace Selririx.Pocoran.Controllers.Outing
{
	/// <summary>
	/// 新規取得アイテムの獲得画面
	/// </summary>
	public class NewItemPopup : BasePopup
	{
		//　交換アイテム取得数
		private const int ExchangeableItemDispCount = 3;
		// / 背景
		public Image background;

		// / アイテム画像
		public UIImageItem itemImage;

		// / アイテム名
		public Text imageName;

		// / 獲得説明文言
		public Text acquiredExplanationText;

		// / 交換アイテム説明文言
		public Text exchangeableItemExplanationText;

		// / new
		public GameObject newMark;

		// / 交換可能アイテム背景
		public GameObject exchangeableItemBase;

		// / 交換可能アイテム表示画像リスト
		public List<UIImageItem> exchangeableItemImageList;

		/// <summary>
		/// アイテム情報設定
		/// </summary>
		/// <params name="onCancelAction">キャンセルアクション</param>
		/// <params name="itemId">アイテムId</param>
		public void SetInfo( Action onCancelAction , long itemId )
		{
			ItemModel itemModel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel( itemId );

			// An unknown id runs the cancel action at once and returns, so the popup is never
			// filled or opened.
			if( itemModel == null )
			{
				if( onCancelAction != null ) onCancelAction();
				return;
			}

			itemImage.LoadDispFromItemMaster( itemModel );
			imageName.text = itemModel.name;

			// The caller's cancel action runs first, then a story key is sent; itemId 42 gives
			// "new:42". The completion callback is empty.
			Action reward = () => 
			{
				if( onCancelAction != null ) onCancelAction();

				ApplicationMonoBehaviour<TutorialStoryManager>.Instance.ReceiveNormalStoryKey( string.Format( "new:{0}" , itemId ) , () =>
				{
				} );
			};

			// Both button slots and the cover get the same delegate, so every way of closing
			// behaves alike.
			SetAction( new Action[] { reward , reward } );
			SetCoverClickedAction( reward );

			// 交換可能アイテム取得
			GetExchangeableItem( itemId , ( List<ItemModel> exchangeableItemModelList ) => 
			{
				// Called inside the callback, so the popup appears only after the time and
				// showcase lookups finish.
				Open();

				// The current positions are read so that their z values, and x for some elements,
				// carry over unchanged.
				Vector3 bgPosition = background.transform.localPosition;
				Vector3 itemImagePosition = itemImage.transform.localPosition;
				Vector3 itemNamePosition = imageName.transform.localPosition;
				Vector3 newMarkPosition = newMark.transform.localPosition;

				// リストが空の場合
				if( exchangeableItemModelList == null || exchangeableItemModelList.Count == 0 ) 
				{
					acquiredExplanationText.gameObject.SetActive( true );
					exchangeableItemExplanationText.gameObject.SetActive(false);

					// Layout for no matches: a smaller background with the image, name and new
					// mark placed higher, and the exchange area hidden.
					background.rectTransform.sizeDelta = new Vector2( 832 , 900 );
					background.transform.localPosition = new Vector3( bgPosition.x , 14 , bgPosition.z );
					acquiredExplanationText.transform.localPosition = new Vector3( 0 , -210 , 0 );
					itemImage.transform.localPosition = new Vector3( itemImagePosition.x , 146 , itemImagePosition.z );
					imageName.transform.localPosition = new Vector3( itemNamePosition.x , -86 , itemNamePosition.z );
					newMark.transform.localPosition = new Vector3( -210 , 268 , newMarkPosition.z );

					exchangeableItemBase.SetActive( false );

					Debug.Log( "交換可能なアイテムがありません" );
				}
				else
				{
					// Layout for matches: a taller background shifted down to make room for
					// exchangeableItemBase below the item name.
					background.rectTransform.sizeDelta = new Vector2( 938 , 1351 );
					background.transform.localPosition = new Vector3( bgPosition.x , -209 , bgPosition.z );

					acquiredExplanationText.gameObject.SetActive( false );
					exchangeableItemExplanationText.gameObject.SetActive( true );
					exchangeableItemExplanationText.transform.localPosition = new Vector3( 0 , -33 , 0 );
					itemImage.transform.localPosition = new Vector3( itemImagePosition.x , 355 , itemImagePosition.z );
					imageName.transform.localPosition = new Vector3( itemNamePosition.x , 113 , itemNamePosition.z );
					newMark.transform.localPosition = new Vector3( -210 , 452 , newMarkPosition.z );
					
					exchangeableItemBase.SetActive( true );

					for( int i = 0 ; i < exchangeableItemModelList.Count ; i++ )
					{
						Debug.Log( "dispItem: " + exchangeableItemModelList[ i ].id + " " + exchangeableItemModelList[ i ].name );

						// Fills only as many slots as exchangeableItemImageList holds. Slots
						// beyond the result count keep whatever they showed before.
						if( exchangeableItemImageList.Count - 1 >= i )
						{
							exchangeableItemImageList[ i ].LoadFromItemMaster( exchangeableItemModelList[ i ] );
						}
					}
				}
			} );
		}

		// / 交換可能アイテム取得(獲得アイテムIdを受け取り、獲得アイテムが条件としてあるガーデンアイテムを返す)
		public void GetExchangeableItem( long acquiredItemId , Action<List<ItemModel>> callback )
		{
			List<GardenShopItem> gardens = new List<GardenShopItem>();

			// 現在の日時を取得
			ApplicationMonoBehaviour<DateTimeManager>.Instance.GetTime( ( now ) =>
			{
				// 現在日時のショップ取得
				ServerMasterManager master = ApplicationMonoBehaviour<ServerMasterManager>.Instance;
				// Uses the first showcase whose period contains now. If none is found, gardens
				// stays empty and the callback gets an empty list.
				GardenShopItemShowcase showcase = master.GetGardenItemShowcase().Find( ( a ) => a.IsPeriod( now ) );
				if( showcase != null && showcase.shopItems != null )
				{
					gardens.AddRange( showcase.shopItems );
				}

				List<ItemModel> itemModelList = new List<ItemModel>();

				foreach( GardenShopItem gardenItem in gardens )
				{
					// Flower bed entries are never offered as exchangeable items.
					if( gardenItem.IsFlowerBed() ) continue;

					foreach( RequiredItem requiredItem in gardenItem.requirement.requiredItems )
					{
						// A garden item matches when any of its required items has the acquired
						// id.
						if( requiredItem.itemId == acquiredItemId )
						{
							ItemModel gardenItemModel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel( gardenItem.itemId );
							// Garden items missing from the master data are skipped.
							if( gardenItemModel == null ) continue;

							if( itemModelList.Count == 0 )
							{
								itemModelList.Add( gardenItemModel );
							}
							else
							{
								// Duplicates are judged by name. When a full-width "（" appears at
								// index 2 or later, the name is cut one character before it. For
								// "Rose A（red）" the bracket is at index 6, so the stem is "Rose ".
								// Any listed name containing that stem counts as the same item.
								ItemModel sameItemModel = itemModelList.Find( ( model ) =>
								{
									string itemName = gardenItemModel.name;
									var nameLength = gardenItemModel.name.IndexOf( "（" );
									if( nameLength > 1 )
									{
										itemName = itemName.Substring( 0 , nameLength - 1 );
									}

									return model.name.Contains( itemName );
								} );

								if( sameItemModel == null ) itemModelList.Add( gardenItemModel );

								// Stops the inner loop at ExchangeableItemDispCount. Items are
								// added one at a time, so the list never holds more than three.
								if( itemModelList.Count >= ExchangeableItemDispCount ) break;
							}
						}
					}

					// Also ends the outer scan once three items are collected.
					if( itemModelList.Count >= ExchangeableItemDispCount ) break;
				}

				// Runs inside the GetTime callback, so the results arrive only after the current
				// time is known.
				callback( itemModelList );
			} );
		}
	}
}
