using System;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// キャラクター情報のモデルクラスです
	/// </summary>
	[Serializable]
	public class CharacterInfoModel
	{
		/// <summary>
		/// キャラクターのID
		/// </summary>
		public long characterId = 0L;
		/// <summary>
		/// ロードするバンドル名
		/// </summary>
		public string bundleId;
		/// <summary>
		/// 再生するアニメーション名
		/// </summary>
		public string animationKey;
		/// <summary>
		/// ループするかどうか
		/// </summary>
		public bool loop = false;

		/// <summary>
		/// 対象のキャラクターの Model データの ID
		/// </summary>
		public long CharacterId
		{
			// Each property is a read-only view of the public field of the same name; the fields
			// stay public so the serializer can fill them, and callers can still write them
			// directly.
			get
			{
				return characterId;
			}
		}

		/// <summary>
		/// 対象のキャラクターのバンドルID
		/// </summary>
		public string BundleId
		{
			get
			{
				return bundleId;
			}
		}

		/// <summary>
		/// 対象のアニメーションのキー
		/// </summary>
		public string AnimationKey
		{
			get
			{
				return animationKey;
			}
		}

		/// <summary>
		/// ループするか否か
		/// </summary>
		public bool Loop
		{
			get
			{
				return loop;
			}
		}
	}
}
