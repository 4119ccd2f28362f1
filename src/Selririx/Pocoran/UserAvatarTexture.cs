/*
 * Holds one avatar image per kind, loading it lazily and optionally caching it on disk. Load tries
 * three sources in order. First the bytes already in memory. Next, when SetSave(true) was called,
 * the cached file, if its sidecar hash matches hash. Otherwise it downloads from url with the
 * common API headers, then writes the file and hash after a successful download. binary and save
 * are NonSerialized, so a deserialized copy starts unloaded with saving off.
 */
using System;
using System.IO;
using System.IO.Compression;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Utils;
using UniRx;

namespace Selririx.Pocoran
{
	/// <summary>
	/// アバターのテクスチャ画像(種類ごと)。読み込んだ画像を持ち、保存指定なら端末にも残す
	/// </summary>
	[Serializable]
	public class UserAvatarTexture : RecordBase
	{
		public long avatarId;
		public string kind;
		public string url;
		public string hash;

		[NonSerialized]
		private bool save;
		[NonSerialized]
		private byte[] binary;

		public bool IsLoadComplete
		{
			get { return binary != null; }
		}

		public byte[] Binary
		{
			get { return binary; }
		}

		/// <summary>
		/// 端末に保存する場所
		/// </summary>
		public string FilePath
		{
			get { return PersistenceUtility.GetAbsoluteCachePath() + "/avatar_" + avatarId + "_" + kind; }
		}

		/// <summary>
		/// 圧縮して配信されるアバター画像を展開する(gzipでなければそのまま)
		/// </summary>
		public static byte[] LoadCompressedAvatar(byte[] bytes)
		{
			// Only data starting with the gzip magic bytes 0x1f 0x8b is decompressed; null, data
			// shorter than two bytes, or any other data is returned unchanged.
			if (bytes == null || bytes.Length < 2 || bytes[0] != 0x1f || bytes[1] != 0x8b)
			{
				return bytes;
			}
			using (var input = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
			using (var output = new MemoryStream())
			{
				input.CopyTo(output);
				return output.ToArray();
			}
		}

		public string GetKey()
		{
			return kind;
		}

		public void SetSave(bool save)
		{
			this.save = save;
		}

		/// <summary>
		/// 画像を取得(読み込み済み→端末の保存→ダウンロードの順)
		/// </summary>
		public void Load(Action<byte[]> onSuccess, Action<Exception> onError)
		{
			if (binary != null)
			{
				onSuccess(binary);
				return;
			}
			if (save && HashUtil.Check(FilePath, hash))
			{
				binary = File.ReadAllBytes(FilePath);
				onSuccess(binary);
				return;
			}
			// The downloaded bytes are stored and cached exactly as received.
			ObservableWWW.GetAndGetBytes(url, APIManager.CreateCommonHeader()).Subscribe(bytes =>
			{
				binary = bytes;
				if (save)
				{
					File.WriteAllBytes(FilePath, bytes);
					HashUtil.Save(FilePath, hash);
				}
				onSuccess(bytes);
			}, error =>
			{
				// A failed download leaves binary null, so a later Load tries again; a null
				// onError is allowed.
				if (onError != null)
				{
					onError(error);
				}
			});
		}
	}
}
