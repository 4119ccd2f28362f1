/*
 * Caches avatar item textures per item id. The callback Load returns a cached entry at once.
 * Otherwise it finds the item's bundle id in the server master, loads that bundle through
 * AssetBundleManager, builds the data, caches it and then calls onLoaded. A missing master or a
 * failed load goes to onError instead.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Managers
{
	/// <summary>
	/// アバターアイテムのAssetBundleを読み込み、パーツ画像とレイヤーにまとめて持っておく
	/// </summary>
	public class ManekinAssetBundleManager : SingletonMonoBehaviour<ManekinAssetBundleManager>
	{
		private readonly Dictionary<long, ManekinAssetBundleData> datas = new Dictionary<long, ManekinAssetBundleData>();

		/// <summary>
		/// 読み込み済みのデータ(なければ null)
		/// </summary>
		public ManekinAssetBundleData Load(long itemId)
		{
			ManekinAssetBundleData data;
			return datas.TryGetValue(itemId, out data) ? data : null;
		}

		public void Load(long itemId, Action<ManekinAssetBundleData> onLoaded, Action<Exception> onError)
		{
			ManekinAssetBundleData cached = Load(itemId);
			if (cached != null)
			{
				onLoaded(cached);
				return;
			}
			ItemModelAvatar master = ServerMasterManager.Instance.GetItemModel<ItemModelAvatar>(itemId);
			if (master == null)
			{
				onError(new ArgumentException("avatar item not found: " + itemId));
				return;
			}
			// The subscription is tied to this component, so destroying it drops any callback
			// still pending.
			SingletonMonoBehaviour<AssetBundleManager>.Instance.Load(master.GetBundleId()).Subscribe(info =>
			{
				ManekinAssetBundleData data = Create(itemId, info);
				// The indexer overwrites the entry, so two overlapping loads of the same id leave
				// the last result cached.
				datas[itemId] = data;
				onLoaded(data);
			}, onError).AddTo(this);
		}

		/// <summary>
		/// バンドル内の画像をパーツ名で引けるようにし、スパインのレイヤー表からそのパーツが属するレイヤーを集める
		/// </summary>
		private static ManekinAssetBundleData Create(long itemId, AssetBundleInfo info)
		{
			var data = new ManekinAssetBundleData();
			data.itemId = itemId;
			foreach (var asset in info.GetAssets().Values)
			{
				var texture = asset as Texture2D;
				if (texture != null)
				{
					data.map[texture.name] = texture;
				}
			}
			foreach (var layer in SingletonMonoBehaviour<ClientDataManager>.Instance.spineLayer.datas)
			{
				// The part name is everything after the first '/', so "a/b" gives "b". A name
				// without '/' makes IndexOf return -1, and the whole name is used.
				string part = layer.name.Substring(layer.name.IndexOf("/") + 1);
				// A layer is collected only when the bundle has a texture for its part, and each
				// layer id is added once.
				if (data.map.ContainsKey(part) && !data.layers.Contains(layer.layer))
				{
					data.layers.Add(layer.layer);
				}
			}
			return data;
		}
	}
}
