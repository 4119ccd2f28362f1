/*
 * Fills a popup grid with image items, either from sprites already loaded or from URLs, and then
 * opens it. Both paths use the same callback for the button and for the cover click. Each call
 * adds new instances to the grid.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Selririx.Pocoran.Controllers.Common;


namespace Selririx.Pocoran.Controllers.Shop.Gacha
{
	/// <summary>
	/// ガチャおためし他プレイヤーの着せ替えポップアップの表示を担当する。
	/// </summary>
	public class OtherPlayerFashionPopup : BasePopup 
	{
		public RectTransform grid;
		public UIImageItem prefab;


		public void SetInfo (List<Sprite> sprites, Action onClickedAction)
		{
			for (int i = 0; i < sprites.Count; i++) {
				UIImageItem item = Instantiate (prefab) as UIImageItem;
				item.transform.SetParent (grid);
				// The scale is reset after reparenting, because SetParent keeps the world
				// transform by default.
				item.transform.localScale = Vector2.one;

				Sprite sprite = sprites [i];
				item.SetSpriteImage (sprite);
			}

			this.SetAction (onClickedAction);
            this.SetCoverClickedAction (onClickedAction);
			this.Open ();
		}

		public void SetFromUrl (List<string> url, Action onClickedAction)
		{
			for (int i = 0; i < url.Count; i++) {
				UIImageItem item = Instantiate (prefab) as UIImageItem;
				item.transform.SetParent (grid);
				// The image loads from its URL.
				item.LoadFromUrl (url [i]);
			}
			this.SetAction (onClickedAction);
			this.SetCoverClickedAction (onClickedAction);
			this.Open ();
		}
	}
}
