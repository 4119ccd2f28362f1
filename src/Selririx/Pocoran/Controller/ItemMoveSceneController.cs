/*
 * Lets a scene object open the outing shop for its configured itemId when tapped. Initialize looks
 * up the item in the server master. If the item or its placement is missing, it stops quietly and
 * no tap handling is set up. Taps come from the collider's pointer clicks and are filtered by the
 * caller's predicate on each tap. ShowPopup hands the item id and both callbacks to the shop
 * controller. Both methods are virtual.
 */
using System;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Triggers;
using UniRx;

namespace Selririx.Pocoran.Controller
{
    public class ItemMoveSceneController : CustomMonoBehaviour
    {
        [SerializeField]
        protected Collider2D viewObjectCollider;
        
        [SerializeField]
        private long itemId;
    
    	private ItemModelAvailable model;
        private PlacementModel placement;
        
        // 判定Colliderコンポーネントを取得する.
        public Collider2D ViewObjectCollider
        {
            get
            {
                // Falls back to the first Collider2D in children when none is assigned, and caches
                // it.
                if (viewObjectCollider == null)
                {
                    viewObjectCollider = GetComponentInChildren<Collider2D>();
                }
                return viewObjectCollider;
            }
        }
        
        // ViewObjectがクリックされた事を知らせるトリガを取得する.
        public IObservable<ItemMoveSceneController> OnTapAsObservable
        {
            get
            {
                // Each access builds a new observable over the collider's clicks, with each click
                // mapped to this controller.
                return ViewObjectCollider.OnPointerClickEventAsObservable().Select(_ => this);
            }
        }
        
        // 初期化処理を行う.
        public virtual void Initialize(Func<bool> predicate, Action onClickedAction, Action onFinishAction)
        {
        	// アイテムモデルを取得
            model = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelAvailable>(itemId);
            if (model == null)
            {
                return;
            }
            
            // placement is only null-checked here; the tap wiring needs it to be present.
            placement = model.GetPlacement();
            if (placement == null)
            {
                return;
            }
            
            // タップ時、predicate が true ならポップアップを表示する
            OnTapAsObservable
                    .Where(_ => predicate())
                    .Subscribe(_ => ShowPopup(onClickedAction, onFinishAction))
                    .AddTo(this.gameObject);
        }
        
        // ポップアップを表示する.
        public virtual void ShowPopup(Action onClickedAction, Action onFinishAction)
        {
            // Reaches the shop through the OutingBrain singleton, which must exist by the time of
            // the tap.
            Selririx.Pocoran.Brains.OutingBrain.Instance.outingShopController.Show(this.itemId, onClickedAction, onFinishAction);
        }
    }
}
