/*
 * One seed slot in the seed popup. Init tags the slot for navigation with the seed's item id and,
 * one frame later, shows the button with the seed's icon and quantity. InitNonButton shows an
 * empty frame instead.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Triggers;

namespace Selririx.Pocoran.Controller
{
	public class SeedButton: UIMonoBehaviour
	{
		public GameObject button;
		public Image imgBlank;
		public OwnedFlowerSeed ownedSeed;
		public UIImageItem image;
		public Text countText;
		public bool isInit;
		public long innerCounter;
		
		private NaviComponent navi;
		
		public void Init(OwnedFlowerSeed ownedSeed)
		{
			if (this.navi == null) this.navi = GetOrAddComponent<NaviComponent>(this.gameObject);
			// The navigation id is set at once, while the rest of the display waits a frame in
			// InnerInit.
			this.navi.SetTargetId("seed_" + ownedSeed.itemId); // ナビ用ID
			
			StartCoroutine(InnerInit(ownedSeed));
		}
		
		private IEnumerator InnerInit(OwnedFlowerSeed ownedSeed)
		{
			yield return null;
			
			// Assigned only after the frame wait, so until then ownedSeed still holds the previous
			// seed or null.
			this.ownedSeed = ownedSeed;
			// 実際のボタン表示
			this.button.SetActive(true);
			this.imgBlank.gameObject.SetActive(false);
			// 花の種アイコン表示
			this.image.LoadFromItemMaster(ownedSeed.GetFlowerMaster());
			// 個数表示
			this.countText.text = ownedSeed.quantity.ToString();
			
			// 個数結果初期設定
			this.innerCounter = ownedSeed.quantity;
		}
		
		/// <summary>
		/// ボタンを表示しないで空枠だけ表示する
		/// </summary>
		public void InitNonButton()
		{
			// Hides the button and shows the blank frame; ownedSeed keeps its last value.
			this.button.SetActive(false);
			this.imgBlank.gameObject.SetActive(true);
		}
	}
}
