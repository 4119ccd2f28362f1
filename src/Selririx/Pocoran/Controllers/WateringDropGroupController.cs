/*
 * Spawns and collects water drops in the garden. Initialize loads the notification state; if
 * watering activity is flagged, it downloads unchecked waterings, creates one drop per watering at
 * a random position and locks camera movement and the player. Each frame the mouse button is held,
 * with no popup shown and the pointer not over a button, the next drop in creation order is
 * touched. Once every drop is touched, the waterings are sent for checking, a time alert is shown,
 * the garden notice is cleared and both locks are released.
 */
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace Selririx.Pocoran.Controllers
{
    /// <summary>
    /// 水滴グループをコントロールするクラス
    /// </summary>
    public class WateringDropGroupController : CustomMonoBehaviour
    {
        private List<WateringDropController> wateringDropList = new List<WateringDropController>();

        private List<Watering> waterings;

        //水滴のプレハブ
        public WateringDropController wateringDropPrefab;

        /// <summary>
        /// 初期化する
        /// </summary>
        public void Initialize()
        {
            StartCoroutine(OnInit());
        }

        private IEnumerator OnInit()
        {
            // NotificationState取ってくる
            bool complete = false;
            ApplicationMonoBehaviour<BrowsStatusManager>.Instance.LoadNewNotification(() => complete = true);

            // Polls once per frame until the notification load calls back.
            while (!complete)
            {
                yield return null;
            }

            if (ApplicationMonoBehaviour<BrowsStatusManager>.Instance.WateringActivityStatus)
            {
                UncheckedWateringDao dao = new UncheckedWateringDao();
                dao.Download(a => waterings = a.ArrayToList());
                yield return new WaitWhile(() => waterings == null);
                // An empty download ends here, so no drops are created and the camera and player
                // stay unlocked.
                if (waterings.IsNullOrEmpty())
                {
                    yield break;
                }

                int wateringCnt = waterings.Count;
                for (int i = 0; i < wateringCnt; i++)
                {
                    WateringDropController dropInstance = Instantiate(wateringDropPrefab);
                    dropInstance.transform.SetParent(transform);
                    
                    // Integer Random.Range excludes the upper bound, so each coordinate falls from
                    // -2.00 to 1.49 in steps of 0.01.
                    float x = UnityEngine.Random.Range(-200, 150) / 100f;
                    float y = UnityEngine.Random.Range(-200, 150) / 100f;
                    dropInstance.transform.position = new Vector3(x, y, 0);
                    dropInstance.Initialize(waterings[i]);
                    // Scale is reset after SetParent, which keeps the world position and can
                    // change the local scale.
                    dropInstance.transform.localScale = Vector3.one;
                    wateringDropList.Add(dropInstance);
                }
                
                SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
                SingletonMonoBehaviour<PlayerManager>.Instance.stop = true;
                
                int dropCount = wateringDropList.Count;
                // While the button is held this fires every frame, so drops are touched one per
                // frame in list order through the index counter.
                this.UpdateAsObservable()
                    .Where(_ => Input.GetMouseButton(0) && !Common.PopupCover.Instance.IsShow && !UGUIUtil.IsOverBtn())
                    .Subscribe(_ =>
                    {
                        if (index < dropCount)
                        {
                            wateringDropList[index].DropTouched();

                            // DropTouched sets isTouched at once, so the completion check passes
                            // on the same frame the last drop is touched.
                            if (IsTouchedAllComplete())
                            {
                                CheckWatering();
                                // The alert shows the drop count times 3; with 4 drops it shows
                                // 12.
                                AlertManager.Instance.ShowAlert(string.Format("ー{0}分", dropCount * 3), false);
                                Common.Menu.Instance.bottomMenu.btnGarden.ShowNotice = false;
                                SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = false;
                                SingletonMonoBehaviour<PlayerManager>.Instance.stop = false;
                            }

                            // Once index reaches dropCount, further frames do nothing.
                            index++;
                        }
                    }).AddTo(this);
            }
        }

        /// <summary>
        /// Index of the next drop to touch, advanced by the subscription in OnInit.
        /// </summary>
        private int index;

        /// <summary>
        /// 水滴のタッチチェック
        /// </summary>
        /// <returns></returns>
        public bool IsTouchedAllComplete()
        {
            foreach (var each in wateringDropList)
            {
                if (!each.isTouched)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Set when the check request is sent, so a second call to CheckWatering returns without
        /// sending another request.
        /// </summary>
        private bool isCheckWateringRequestRunning = false;

        /// <summary>
        /// カダンの更新
        /// </summary>
        private void CheckWatering()
        {
            if (isCheckWateringRequestRunning) return;

            var wateringIds = new List<long>();
            // The ids of all downloaded waterings are sent in a single request.
            waterings.ForEach(a => { wateringIds.Add(a.id); });

            var flowerBeds = new List<FlowerBed>();
            isCheckWateringRequestRunning = true;
            var dao = new WateringCheckDao();
            dao.Request(wateringIds, response =>
            {
                flowerBeds.AddRange(response.result.flowerBeds);
                // Kadans with no matching flower bed in the response keep their current state.
                KadanManager.Instance.kadans.ForEach(kadan =>
                {
                    var updatedModel = flowerBeds.Find(each => each.ownedIdentifiedItemId == kadan.ownedItemId);
                    if (updatedModel != null)
                    {
                        kadan.Refresh(updatedModel);
                    }
                });
            });
        }
    }
}
