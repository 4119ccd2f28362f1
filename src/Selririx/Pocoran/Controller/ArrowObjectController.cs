using System;
using UnityEngine;
using UniRx;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller{

	public class ArrowObjectController : UIMonoBehaviour {

		public GameObject container;

		/// <summary>
		/// Right矢印
		/// </summary>
		/// <value>The right arrow.</value>
		public RectTransform rightArrow;
		/// <summary>
		/// Left矢印
		/// </summary>
		/// <value>The left arrow.</value>
		public RectTransform leftArrow;

		/// <summary>
		/// 更新登録
		/// </summary>
		private IDisposable disposable;

		/// <summary>
		/// 初期化.
		/// </summary>
		/// <param name="showArrowsTerm">アローを表示するかどうか.</param>
		/// <param name="showRightArrowTerm">右アローを表示するか.</param>
		/// <param name="showLeftArrowTerm">左アローを表示するか.</param>
		/// <param name="interval">アローを制御する間隔.</param>
		public void Init(Func<bool> showArrowsTerm, Func<bool> showRightArrowTerm, Func<bool> showLeftArrowTerm, float interval = 0.1f){

			// Calling Init again replaces the previous timer, so only one subscription polls the
			// terms.
			if(disposable != null){
				disposable.Dispose();
			}

			// The terms are polled every interval seconds (0.1 by default), not every frame. A
			// null term counts as true. AddTo ends the polling with this component.
			disposable = Observable.Interval(TimeSpan.FromSeconds(interval)).Subscribe(_ => {

				// 強制表示判定
				if(showArrowsTerm == null || showArrowsTerm()){

					// 表示
					container.SetActive(true);

					// RightArrow
					rightArrow.gameObject.SetActive(showRightArrowTerm == null || showRightArrowTerm());

					// LeftArrow
					leftArrow.gameObject.SetActive(showLeftArrowTerm == null || showLeftArrowTerm());
					
				}else{
					
				// 非表示
				container.SetActive(false);
				}

			}).AddTo(this);
		}
	}
}
