/*
 * Sets up a scene point that owns a circle collider. Init stores the action model, the parent grid
 * item controller and the start and end markers, sizes the collider from the model and sends taps
 * to the RendouItemManager singleton's TapPlay. The getters return world positions for the markers
 * and for this object. A marker left at its local origin falls back to a spot next to the grid
 * tile.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Selririx.Pocoran.Controller{
	/// <summary>
	/// アニメーションポイント
	/// </summary>
	public class AnimationPoint : Framework.CustomMonoBehaviour {

		/// <summary>
		/// 演武アクションモデル
		/// </summary>
		/// <value>The action model.</value>
		public RendouActionModel actionModel;
		/// <summary>
		/// 当たり判定オブジェクト
		/// </summary>
		/// <value>The point collider.</value>
		public CircleCollider2D pointCollider;

		/// <summary>
		/// 親のコントローラー
		/// </summary>
		/// <value>The grid item controller.</value>
		public GridItemController gridItemController;


		/// <summary>
		/// タッチすると始点に行くやつ
		/// </summary>
		/// <value>The start point.</value>
		public GameObject startPoint;

		/// <summary>
		/// アニメーションの前と最後に表示するやつ（来たし方行く末）
		/// </summary>
		/// <value>The end point.</value>
		public GameObject endPoint;

		/// <summary>
		/// Passes the collider's long-press stream on to callers; each read calls the extension
		/// again.
		/// </summary>
		public System.IObservable<PointerEventData>  OnLongPointerDownAsObservable  => pointCollider.OnLongPointerDownAsObservable(); 

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="actionModel">Action model.</param>
		/// <param name="gridItemController">Grid item controller.</param>
		/// <param name="sp">Sp.</param>
		/// <param name="ep">Ep.</param>
		public void Init(RendouActionModel actionModel, GridItemController gridItemController, GameObject sp, GameObject ep ){

			this.gridItemController = gridItemController;  

			this.actionModel = actionModel;

			startPoint = sp;
			endPoint = ep;

			// With no model, the collider keeps its current radius.
			if (actionModel != null) {
				pointCollider.radius = actionModel.colliderRadius;
			}

			// タップ
			pointCollider.OnPointerClickEventAsObservable ()
				.Subscribe ((pointerEventData) => {

					// Each Init adds another tap subscription, which AddTo ties to this
					// component's lifetime.
					SingletonMonoBehaviour<RendouItemManager>.Instance.TapPlay  (this);

				}).AddTo (this);

	}

		public Vector3 GetStartPos()
		{
			return GetSafeValue(startPoint.transform);
			
		}
		
		public Vector3 GetEndPos()
		{
			return GetSafeValue(endPoint.transform);
			
		}

		
		public Vector3 GetAnimationPos()
		{
			return  this.gameObject.transform.position;
			
		}

		/// <summary>
		/// A marker at local x and y of 0 counts as unset. In that case the position one step below
		/// the grid tile's minimum in x and y, with the same z, is converted to world space
		/// instead. Example: a Min of (4, 6, 0) gives (3, 5, 0).
		/// </summary>
		private Vector3 GetSafeValue(Transform value)
		{
			
			Vector3 localPos = value.localPosition;
			
			if(localPos.x == 0 && value.localPosition.y == 0)
			{
				IsometricPosition min = gridItemController.gridTile.Min;
				
				IsometricPosition newPos = new Pocoran.Models.IsometricPosition(min.x-1, min.y-1, min.z);
				
				return	 newPos.IsometricToWorldPoint();//現在地が0,0ならgridItemの位置からやる
				
			}
			else
			{
				return value.position;
			}
			
		}
		


	}
}
