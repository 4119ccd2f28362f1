/*
 * Describes one mannequin motion from master data and chooses which motion to play for a key.
 * GetAnimations(key, outfit) takes the key's master list and drops motions needing attributes the
 * outfit lacks. GetAnimation then keeps the highest priority, may prefer motions with attributes,
 * and draws one at random weighted by rate. GetAnimations(itemId) instead lists motions that have
 * attributes, all of them covered by the item's attributes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// マネキンのモーション情報
	/// </summary>
	[System.Serializable()]
	public class ManekinMotionModel
	{
		/// <summary>モーションキー</summary>
		public string motionKey;
		/// <summary>モーション</summary>
		public string motion;
		/// <summary>優先度</summary>
		public int priority;
		/// <summary>アニメ比率</summary>
		public int rate;
		/// <summary>ループするか</summary>
		public bool loop;
		/// <summary>属性</summary>
		public List<string> attributes;

		/// <summary>モーションキー</summary>
		public string Key { get { return motionKey; } }
		/// <summary>モーション</summary>
		public string Motion { get { return motion; } }
		/// <summary>優先度</summary>
		public int Priority { get { return priority; } }
		/// <summary>アニメ比率</summary>
		public int Rate { get { return rate; } }
		/// <summary>ループするか</summary>
		public bool Loop { get { return loop; } }
		/// <summary>属性</summary>
		public List<string> Attributes { get { return attributes; } }

		/// <summary>モーション名取得</summary>
		public string GetMotion()
		{
			return Motion;
		}

		/// <summary>モーション取得</summary>
		public static ManekinMotionModel GetAnimation( string key, UserOutfit outfit, bool isForcePlayAttribute = false, bool isForceRandomAnim = false )
		{
			// Returns null when nothing is found; a lone candidate is returned as is, skipping
			// priority, attribute and rate checks, even with rate 0.
			List<ManekinMotionModel> keys = GetAnimations( key, outfit );

			if ( keys != null && keys.Count > 0 )
			{
				if ( keys.Count == 1 )
				{
					return keys[0];
				}

				// 優先度高い方を残す
				int max = int.MinValue;
				// Keeps only the motions sharing the top priority; priorities 1, 3, 3 leave the
				// two motions with 3.
				for ( var i = 0; i < keys.Count; ++i )
				{
					var anim = keys[i];
					max = Mathf.Max( keys[i].Priority, max );
				}
				keys = keys.FindAll( a => a.Priority == max );
				if ( keys.Count == 1 )
				{
					return keys[0];
				}

				// 取り急ぎ、属性ありのアイテム着用中の場合はそちらを優先
				if ( isForcePlayAttribute )
				{
					// Motions with attributes replace the tied set only if at least one exists;
					// otherwise all tied motions stay.
					List<ManekinMotionModel> attrKeys = keys.FindAll( a => 0 < a.Attributes.Count );
					if ( 0 < attrKeys.Count )
					{
						keys = attrKeys;
					}
				}

				// アニメの抽選比率でアニメを絞る
				var list = new List<ManekinMotionModel>();
				// Each motion is added rate times, so rates 3 and 1 give four entries and a 3-in-4
				// chance for the first. With isForceRandomAnim each motion with a positive rate is
				// added once. Rates of 0 or less add nothing, and if every rate is, null is
				// returned.
				for ( var i = 0; i < keys.Count; ++i )
				{
					var anim = keys[i];
					for ( var j = 0; j < anim.rate; ++j )
					{
						list.Add( anim );
						// 強制ランダム時は比率を無視する
						if ( isForceRandomAnim )
							break;
					}
				}

				if ( list.Count > 0 )
				{
					return list[UnityEngine.Random.Range( 0, list.Count )];
				}
			}

			return null;
		}

		/// <summary>モーション名取得リスト</summary>
		public static List<ManekinMotionModel> GetAnimations( string key, UserOutfit outfit )
		{
			// 絞り込み前のリストを取得
			List<ManekinMotionModel> list = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetManekinMotion( key );

			// Without an outfit the key's list is returned unfiltered.
			if ( outfit != null )
			{
				if ( list != null )
				{
					var attributes = outfit.GetAttributes();
					// A motion without attributes always passes; otherwise each of its attributes
					// must be among the outfit's, so ["a"] passes an outfit with ["a","b"] but
					// ["a","c"] does not.
					list = list.FindAll( delegate( ManekinMotionModel a )
					{
						if ( a.Attributes.Count == 0 )
							return true;

						return a.Attributes.TrueForAll( m =>
						{
							// 一致したらtrue
							return attributes.Contains( m );
						} );
					} );
				}
			}

			return list;
		}

		public static List<ManekinMotionModel> GetAnimations( long itemId )
		{
			// アイテムの属性をとってきて、属性に一致するモーションリストを取得する
			// 絞り込み前のリストを取得
			ItemModelCategorized item = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelCategorized>( itemId );
			// An item with no attributes matches nothing and yields an empty list, not null.
			if ( item == null || item.attributes == null || item.attributes.Count == 0 )
			{// 一致するアニメがなかった
				return new List<ManekinMotionModel>();
			}

			// Unlike the outfit filter, motions without attributes are excluded here, and every
			// motion in the master is searched, not one key.
			return ApplicationMonoBehaviour<ServerMasterManager>.Instance.ManekinMotion.FindAll( a =>
			{
				if ( a.Attributes.Count == 0 )
					return false;

				return a.Attributes.TrueForAll( attr =>
				{
					// 一致したらtrue
					return item.attributes.Contains( attr );
				} );
			} );
		}
	}
}
