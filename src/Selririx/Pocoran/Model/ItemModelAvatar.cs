/*
 * Avatar item that adds a list of layer IDs, read through a property that never returns null.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using SQLite4Unity3d;
using JsonFx.Json;

using Selririx.Framework;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Model
{
	[Serializable]
	public class ItemModelAvatar : ItemModelCategorized
	{
		public List<long> ignoreDefaultLayers;

		/// <summary>
		/// 着替えたら下着画像を消すか
		/// </summary>
		/// <value>The disable default outfit layers.</value>
		/// <remarks>
		///  削除したレイヤーID一覧(未設定=ベース衣装と同じレイヤーを全て削除、要素あり=そのID一覧に該当するレイヤーのみ削除)
		/// </remarks>
		public List<long> DisableDefaultOutfitLayers {
			// Creates and stores an empty list on first read when none was deserialized, so
			// callers can use Count or Contains without a null check.
			get {
				if (ignoreDefaultLayers == null) {
					ignoreDefaultLayers = new List<long> ();
				}
				return ignoreDefaultLayers;
			}
		}
	}
}
