using System;
using SQLite4Unity3d;
using UnityEngine;
using JsonFx.Json;

using Selririx.Framework;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 領地アイテムの情報のモデルクラスです
	/// </summary>
	[Serializable]
	public class ItemTerritoryModel
	{
	    /// <summary>
	    /// 横幅
	    /// </summary>
	    public int width;
	    /// <summary>
	    /// 奥行
	    /// </summary>
	    public int depth;
	    /// <summary>
	    /// 高さ
	    /// </summary>
		public int height = 0;
		
	    /// <summary>
	    /// 原点X
	    /// </summary>
	    public float originX;
	    /// <summary>
	    /// 原点Y
	    /// </summary>
	    public float originY;
	
		/// <summary>
		/// キャラクターが領地アイテム上に立ち上がれるかどうかを表すフラグ
		/// </summary>
		public bool canStandOn;

		/// <summary>
		/// 領地アイテム上に物を置けるかどうかを表すフラグ
		/// </summary>
		public bool canPutOn;
	
		/// <summary>
		/// 横の数を返します
		/// </summary>
		/// <value>The width.</value>
	    public int Width
		{
			get
			{
			    return width;
			}
		}
	
		/// <summary>
		/// 奥の数を返します
		/// </summary>
		/// <value>The depth.</value>
	    public int Depth
		{
			get
			{
			    return depth;
			}
		}
	
		/// <summary>
		/// 高さを返します
		/// </summary>
		/// <value>The height.</value>
	    public int Height
		{
			get
			{
			    return height;
			}
		}
	
		/// <summary>
		/// 原点の X 座標を返します
		/// </summary>
		/// <value>The origin x.</value>
	    public float OriginX
		{
			get
			{
			    return originX;
			}
		}
	
		/// <summary>
		/// 原点の Y 座標を返します
		/// </summary>
		/// <value>The origin y.</value>
		public float OriginY
		{
			get
			{
			    return originY;
			}
		}
	
		/// <summary>
		/// 乗れるかどうかのフラグを返す
		/// </summary>
		/// <value><c>true</c> if a character can stand on this item; otherwise, <c>false</c>.</value>
		public bool CanStandOn
		{
			get
			{
				return canStandOn;
			}
		}
		/// <summary>
		/// 置けるかどうかのフラグを返す
		/// </summary>
		/// <value><c>true</c> if things can be put on this item; otherwise, <c>false</c>.</value>
		public bool CanPutOn
		{
			get
			{
				return canPutOn;
			}
		}
	
		/// <summary>
		/// 原点の 座標を返します
		/// </summary>
		/// <value>The get origin.</value>
		public Vector3 GetOrigin
		{
			get
			{
			    // Z is always 0; originX and originY become X and Y.
			    return new Vector3(originX, originY, 0);
			}
		}
	
		/// <summary>
		/// 床上アイテムかどうかを返す
		/// </summary>
		/// <value><c>true</c> if this instance is floor; otherwise, <c>false</c>.</value>
		public bool IsFloor
		{
			get
			{
				// Height 0 marks an item that sits on the floor; ItemModelTerritory.IsFloorItem
				// uses the same test.
				return height == 0;
			}
		}

		public void Rotate()
		{
			// Swaps width and depth in place while height and origin stay unchanged, so two calls
			// restore the footprint. Example: width 2, depth 3 becomes width 3, depth 2.
			int temp = depth;
			depth = width;
			width = temp;
		}
	}
}
