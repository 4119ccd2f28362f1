/*
 * Shares one downloaded Texture2D per URL among callers by counting users. Get counts a user,
 * starts one download for a new URL and queues callbacks until it arrives. Release drops a count
 * and, at zero, removes the entry and destroys its texture. The order list tracks how recently
 * each URL was requested, and Shrink uses it to evict over the limit.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Manager;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// URLごとにダウンロードしたテクスチャを持ち、使い終わる(Release)まで使い回す
	/// </summary>
	public class TextureCache : MonoBehaviour
	{
		/// <summary>
		/// A null texture means the download has not finished; waiting holds the callbacks to run
		/// when it arrives.
		/// </summary>
		private class Entry
		{
			public Texture2D texture;
			public int refCount;
			public List<Action<Texture2D>> waiting = new List<Action<Texture2D>>();
		}

		private readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
		private readonly List<string> order = new List<string>();
		private int maxCacheCount = int.MaxValue;

		public void SetMaxCacheCount(int count)
		{
			maxCacheCount = count;
			Shrink();
		}

		public bool Contains(string url)
		{
			Entry entry;
			return entries.TryGetValue(url, out entry) && entry.texture != null;
		}

		/// <summary>
		/// 読み込み済みのテクスチャ(なければ null)
		/// </summary>
		public Texture2D Get(string url)
		{
			Entry entry;
			return entries.TryGetValue(url, out entry) ? entry.texture : null;
		}

		/// <summary>
		/// テクスチャを取得する(なければダウンロード)。session が消えたら読み込みを止める
		/// </summary>
		public void Get(GameObject session, string url, Action<Texture2D> onLoaded)
		{
			Entry entry;
			if (entries.TryGetValue(url, out entry))
			{
				// An entry that exists, loaded or still downloading, gains a user here instead of
				// starting a second request.
				entry.refCount++;
				Touch(url);
				if (entry.texture != null)
				{
					onLoaded(entry.texture);
				}
				else
				{
					entry.waiting.Add(onLoaded);
				}
				return;
			}
			entry = new Entry();
			entry.refCount = 1;
			entry.waiting.Add(onLoaded);
			entries[url] = entry;
			Touch(url);
			// The subscription is tied to session, or to this component when session is null, so
			// destroying that object cancels the download.
			ObservableWWW.GetWWW(url, APIManager.CreateCommonHeader()).Finally(() =>
			{
				Entry current;
				// This runs after success, error or cancellation. An entry left without a texture
				// is dropped so a later Get can retry, but only if the dictionary still holds this
				// same entry.
				if (entry.texture == null && entries.TryGetValue(url, out current) && current == entry)
				{
					entries.Remove(url);
					order.Remove(url);
				}
			}).Subscribe(www =>
			{
				entry.texture = www.texture;
				var callbacks = new List<Action<Texture2D>>(entry.waiting);
				entry.waiting.Clear();
				foreach (var callback in callbacks)
				{
					callback(entry.texture);
				}
				Shrink();
			}, error =>
			{
				Debug.LogWarning("[TextureCache] " + url + " : " + error.Message);
				entries.Remove(url);
				order.Remove(url);
			}).AddTo(session != null ? session : gameObject);
		}

		/// <summary>
		/// 使い終わった。誰も使っていなければ破棄する
		/// </summary>
		public void Release(string url)
		{
			Entry entry;
			if (url == null || !entries.TryGetValue(url, out entry))
			{
				return;
			}
			entry.refCount--;
			if (entry.refCount <= 0)
			{
				Remove(url);
			}
		}

		public void ClearAll()
		{
			foreach (var url in new List<string>(entries.Keys))
			{
				Remove(url);
			}
		}

		/// <summary>
		/// Moves url to the end, so order runs from least to most recently requested.
		/// </summary>
		private void Touch(string url)
		{
			order.Remove(url);
			order.Add(url);
		}

		/// <summary>
		/// 上限を超えていたら、読み込み済みで使われていないものを古い順に破棄する
		/// </summary>
		private void Shrink()
		{
			// i advances only past kept entries, because Remove shifts the next one into slot i.
			// For example, with a limit of 2 and three entries whose oldest is loaded and unused,
			// that one is removed and the loop stops.
			for (int i = 0; entries.Count > maxCacheCount && i < order.Count;)
			{
				if (entries[order[i]].texture != null && entries[order[i]].refCount <= 0)
				{
					Remove(order[i]);
				}
				else
				{
					i++;
				}
			}
		}

		private void Remove(string url)
		{
			Entry entry = entries[url];
			entries.Remove(url);
			order.Remove(url);
			if (entry.texture != null)
			{
				// Anyone still holding this texture is left with a destroyed object.
				Destroy(entry.texture);
			}
		}

		private void OnDestroy()
		{
			ClearAll();
		}
	}
}
