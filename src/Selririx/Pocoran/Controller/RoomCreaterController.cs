/*
 * Drives a gacha model-room preview. Init indexes the series' rooms by position, maps each item id
 * to the rooms containing it, builds the grid field and fetches another player's mannequin that
 * then wanders the grid. SetIndex rebuilds the item objects for one room, and ShowItem switches to
 * a room holding an item and moves the camera to it. Show hides the container by pushing it to z
 * -500, and the mannequin's visibility follows Show every LateUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Selririx.Pocoran.Manager;
using UniRx;
using UniRx.Triggers;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controller
{
	public class RoomCreaterController : MonoBehaviour {
		
		public RoomBaseController roomBaseController;        
        public GachaInteriorItemController itemPrefab;
        public Transform container;
        public GridWalkController gridWalkController;
		public ManekinSorting manekinSorting;
        
        private GachaSeries info;
		public int index = -1;
        private Dictionary<int,GachaModelRoom> datas = new Dictionary<int, GachaModelRoom>();
        private Dictionary<long,List<int>> itemIdsIndex = new Dictionary<long, List<int>>();
        
        private List<GachaInteriorItemController> items = new List<GachaInteriorItemController>();

		/// <summary>
		/// アイテムの読み込みが終わったかどうか。
		/// </summary>
		public bool IsInit()
		{
			// An empty item list counts as loaded; otherwise every item must report IsInit.
			return items.Count == 0 || items.TrueForAll(item => item.IsInit());
		}
        
		public bool Show  {
			set
            {
                // With no rooms the container is forced to z -500 whatever value is assigned, so
                // Show then reads false.
                if (info == null || info.modelRooms == null || info.modelRooms.Count == 0)
                {
                    container.gameObject.transform.localPosition = new Vector3(0, 0, -500);
                }
                else
                {
                    int z = value ? 0 : -500;
                    container.gameObject.transform.localPosition = new Vector3(0,0, z);
                }
            }
			// Show reads true only when z is exactly 0, the value the setter writes.
			get { return container.transform.localPosition.z == 0 ; }
		}
        
        public void Init(GachaSeries info)
        {
            this.info = info;
            datas.Clear();
            itemIdsIndex.Clear();
            // Resetting to -1 makes the next SetIndex rebuild even for index 0.
            index = -1;
            
            if (info.modelRooms != null)
            {
				InitGridField();
				
                int c = info.modelRooms.Count;
                for (var i = 0; i < c; ++i)
                {
                    var room = info.modelRooms[i];
                    datas[i] = room;
                    // ForEach runs immediately, so the captured loop variable i still holds this
                    // room's index. An item in rooms 0 and 2 maps to [0, 2].
                    room.RoomItemIds.ForEach(itemId =>
                    {
                        if (!itemIdsIndex.ContainsKey(itemId) )
                        {
                             itemIdsIndex[itemId] = new List<int>();
                        }
                        itemIdsIndex[itemId].Add(i);
                    });
                }
            }
			
			ApplicationMonoBehaviour<ManekinManager>.Instance.GetOtherPlayerManekin(
					(ManekinController manekin) => {
						
						// マネキンを持つ
						manekin.Hold();
						
						
						// マネキンのテクスチャを初期化
						manekin.TextureController.InitPlayer(0, () => 
						{
							// マネキンを張り付け
							manekin.Put(gridWalkController.transform, true);
							
							// マネキンのソート初期化
							manekinSorting.Initialize();
							
							// ランダム移動初期化
							gridWalkController.Initialize(manekin);
							
							// 位置
							var data = SingletonMonoBehaviour<GridManager>.Instance.GetBlankGrids();
							// The int overload's upper bound is exclusive, so any blank grid can
							// be picked.
							gridWalkController.SetPosition(data[UnityEngine.Random.Range(0, data.Count)], false);
							
							// 待ちタイム
							float time = 1;
							// time counts down each LateUpdate. When it drops below zero, a new
							// idle or walk is started and time is reset to its length.
							this.LateUpdateAsObservable().Subscribe(_ => 
							{
								time -= UnityEngine.Time.deltaTime;
								if (time < 0)
								{
                                    // About 5% of the time the mannequin plays the idle animation
                                    // and waits its duration. Otherwise it walks 3 to 5 steps and
                                    // waits 0.5–0.7 s per step; for example, 4 steps wait 2.0–2.8
                                    // s.
                                    if (UnityEngine.Random.Range(0f,1f) > 0.95f)
									{
										manekin.AnimationController.SetAnimation(ManekinAnimationController.Key.Taiki.ToString(),0,false,null);
										time = manekin.Manekin.state.GetCurrent(0).Animation.Duration;
									}
									else
									{
										 int z = UnityEngine.Random.Range(3,6);
										gridWalkController.RandomWalk(z);
										time = UnityEngine.Random.Range(0.5f,0.7f) * z;
									}
								}
								
								manekin.TextureController.Show = Show;
				        		
							}).AddTo(gridWalkController);
						});
					}, true
				);
        }

		public void SetIndex(int index)
        {
			// Reselecting the current room or passing an out-of-range index does nothing; before
			// any rooms are indexed, every index is out of range.
			if (this.index == index) return;
			if (index < 0 || index >= datas.Count) return;
			
			this.index = index;
            
            // The previous room's items are destroyed before the new room is built, so only one
            // room's items exist at a time.
            foreach(var oldItem in items)
                GameObject.Destroy(oldItem.gameObject);
            items.Clear();
            
            var itemData = datas[index].ModelRoom;
            // The full list goes to roomBaseController; only entries whose master is not a room
            // base get their own instance under container.
            roomBaseController.Initialize(itemData.ToArray());
            foreach (var room in itemData)
            {
                if (!room.GetMaster().IsRoomBase())
                {
                    var item = GameObject.Instantiate(itemPrefab);
                    item.transform.SetParent(container);
                    item.Init(room);
                    items.Add(item);
                }
            }
        }
        
        public void ShowItem(long itemId)
        {
            // Ids not found in any room are ignored.
            if (itemIdsIndex.ContainsKey(itemId))
            {
                var indexes = itemIdsIndex[itemId];
                // Stays in the current room if it holds the item; otherwise switches to the first
                // room listed for it.
                if (!indexes.Contains(index))
                {
                    SetIndex(indexes[0]);
                }

                var item = items.Find(candidate => candidate.info.itemId == itemId);
                if (item != null)
                {
                    var position = item.transform.position;
                    // Targets a point 3 units below the item's y.
                    var to = new Vector2(position.x, item.transform.position.y - 3f);
                    SingletonMonoBehaviour<CameraMoveManager>.Instance.DistablePlocamera2DCustomExtension();
					SingletonMonoBehaviour<CameraMoveManager>.Instance.Move(to, 0.5f);
                }
            }
        }
		
		/// <summary>
		/// グリッドフィールドを作成
		/// </summary>
		private void InitGridField()
		{
			// A field starting at (-9, -9), 20 wide, 20 deep and 40 high, with every cell starting
			// from the same GridState.
			FieldRange range = new FieldRange();
			range.originX = -9;
			range.originY = -9;
			range.depth = 20;
			range.width = 20;
			range.height = 40;
				
			GridState initialGridState = new GridState(false, true, true);
		
			SingletonMonoBehaviour<GridManager>.Instance.Initialize(range, initialGridState);
		}
	}
}
