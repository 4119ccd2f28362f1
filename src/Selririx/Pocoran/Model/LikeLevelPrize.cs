/*
 * Describes a prize granted at one like-level rank. Kind parses the kind string into PrizeKind
 * once and caches it, and Master caches the item fetched from ServerMasterManager. KindText turns
 * these into a display label.
 */
using System;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;
using JsonFx.Json;

namespace Selririx.Pocoran.Model
{
	[System.Serializable]
	public class LikeLevelPrize : ISerializationCallbackReceiver
	{
		/// <summary>
		/// 特典種別
		/// </summary>
		public enum PrizeKind
		{
			Unknown = 0,
			Diamond,
			Candy,
			Item,
		}

		public long rank;
		public string kind;
		private PrizeKind? _kind;
		/// <summary>
		/// Parses case-insensitively on first access. A null or unknown string logs errors and
		/// caches Unknown, so later reads return Unknown without parsing again.
		/// </summary>
		public PrizeKind Kind
		{
			get
			{
				if ( _kind == null )
				{
					try
					{
						_kind = (PrizeKind)Enum.Parse( typeof( PrizeKind ), kind, true );
					}
					catch ( Exception e )
					{
						_kind = PrizeKind.Unknown;
						UnityEngine.Debug.LogError( "parse failed. kind =>" + kind );
						UnityEngine.Debug.LogError( e );
					}
				}
				return _kind.Value;
			}
		}
		public long itemId;
		public long quantity;

		private ItemModel _itemMaster;

		public ItemModel Master
		{
			get
			{
				if ( _itemMaster == null )
				{
					_itemMaster = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel( itemId );
				}
				return _itemMaster;
			}
		}

		/// <summary>
		/// Item prizes show the master item's name; Unknown gives an empty string.
		/// </summary>
		public string KindText
		{
			get
			{
				switch ( Kind )
				{
				case PrizeKind.Item:
					return Master.name;

				case PrizeKind.Diamond:
					return "ダイヤ";

				case PrizeKind.Candy:
					return "キャンディ";
				}

				return string.Empty;
			}
		}

		// ISerializationCallbackReceiverの実装
		public virtual void OnBeforeSerialize()
		{
			// Writes the parsed kind back, so an unparseable kind is serialized as "Unknown".
			kind = Kind.ToString();
		}
		public virtual void OnAfterDeserialize()
		{

		}
	}
}
