/*
 * Holds the setup of an action shared by a mannequin and an item: animation names, pivot, start
 * and end points, flip and collider radius. The Get…Point methods lift the float pairs into
 * Vector3 with z 0. The Get…Animations methods split the comma-separated itemAnimation into front,
 * back and middle layers by the marker text each entry contains.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
	[System.Serializable]
	public class RendouActionModel
	{
		public string manekinAnimation;
		public string itemAnimation;
		public float animationPivotX;
		public float animationPivotY;
		public float startPointX;
		public float startPointY;
		public float endPointX;
		public float endPointY;
		public int animationFlipX;
		public float colliderRadius;

		public string ManekinAnimation { get { return manekinAnimation; } }
		public string ItemAnimation { get { return itemAnimation; } }
		public float AnimationPivotX { get { return animationPivotX; } }
		public float AnimationPivotY { get { return animationPivotY; } }
		public float StartPointX { get { return startPointX; } }
		public float StartPointY { get { return startPointY; } }
		public float EndPointX { get { return endPointX; } }
		public float EndPointY { get { return endPointY; } }
		public int AnimationFlipX { get { return animationFlipX; } }
		public float ColliderRadius { get { return colliderRadius; } }

		/// <summary>
		/// 起点座標
		/// </summary>
		public Vector3 GetAnimationPivot()
		{
			return new Vector3( animationPivotX, animationPivotY, 0 );
		}

		/// <summary>
		/// 始点座標
		/// </summary>
		/// <returns></returns>
		public Vector3 GetStartPoint()
		{
			return new Vector3( startPointX, startPointY, 0 );
		}

		/// <summary>
		/// 終点座標
		/// </summary>
		/// <returns></returns>
		public Vector3 GetEndPoint()
		{
			return new Vector3( endPointX, endPointY, 0 );
		}

		/// <summary>
		/// 左右反転表示するか
		/// </summary>
		/// <returns></returns>
		public bool IsFlip()
		{
			// Only -1 flips; 0, 1 or any other value leaves the animation unflipped.
			return AnimationFlipX == -1;
		}

		/// <summary>
		/// アイテムアニメーションが存在するか
		/// </summary>
		/// <returns></returns>
		public bool HasItemAnimation()
		{
			// Checks only for null, so an empty string still counts as an animation.
			return null != ItemAnimation;
		}

		/// <summary>
		/// 前後レイヤー表示するアイテムアニメーションが存在するか
		/// </summary>
		/// <returns></returns>
		public bool HasMultilayerItemAnimation()
		{
			if ( null == ItemAnimation )
				return false;
			// Needs both "front" and "back" somewhere in the whole string, not in one entry;
			// middle entries play no part.
			if ( ItemAnimation.Contains( "front" ) && ItemAnimation.Contains( "back" ) )
				return true;
			return false;
		}

		/// <summary>
		/// 全前方レイヤーのアイテムアニメーション取得
		/// </summary>
		/// <returns></returns>
		public string[] GetFrontAnimations()
		{
			List<string> list = new List<string>();

			if ( null == itemAnimation )
				return list.ToArray();

			// Splits on commas without trimming, so spaces stay in names; "front@hat,back@cap"
			// gives "hat" here and "cap" from GetBackAnimations.
			string[] all = itemAnimation.Split( ',' );
			foreach ( string a in all )
			{
				// Any entry containing "front" is kept, but only the exact "front@" text is
				// removed, so "hat_front" is returned whole.
				if ( !a.Contains( "front" ) )
					continue;
				string name = a.Replace( "front@", string.Empty );
				list.Add( name );
			}

			return list.ToArray();
		}

		/// <summary>
		/// 全背面レイヤーのアイテムアニメーション取得
		/// </summary>
		/// <returns></returns>
		public string[] GetBackAnimations()
		{
			List<string> list = new List<string>();

			if ( null == itemAnimation )
				return list.ToArray();

			string[] all = itemAnimation.Split( ',' );
			foreach ( string a in all )
			{
				if ( !a.Contains( "back" ) )
					continue;
				// As with the front layer, entries containing "back" without the "back@" text are
				// kept whole.
				string name = a.Replace( "back@", string.Empty );
				list.Add( name );
			}

			return list.ToArray();
		}

		/// <summary>
		/// 全中間レイヤーのアイテムアニメーション取得
		/// </summary>
		/// <returns></returns>
		public string[] GetMiddleAnimations()
		{
			List<string> list = new List<string>();

			if ( null == itemAnimation )
				return list.ToArray();

			string[] all = itemAnimation.Split( ',' );
			foreach ( string a in all )
			{
				// Uses the same splitting as the other layers, keyed on "middle" and "middle@".
				if ( !a.Contains( "middle" ) )
					continue;
				string name = a.Replace( "middle@", string.Empty );
				list.Add( name );
			}

			return list.ToArray();
		}
	}
}
