/*
 * Sets up the garden scene once the base class is ready: EndOfReady builds the grid field, then
 * loads the user's islands, gardens, flower beds and natural objects into their controllers, wires
 * the patrol button and registers the player for communication. If Tutorial.Is reports tutorial
 * 101 equal to -1, or the new field tutorial is active, it hides the menus, chooses which
 * bottom-menu button stays tappable from the tutorial step, and turns off taps on garden items and
 * on natural objects; otherwise it creates visitors. UpdateTutorial moves the tutorial highlight
 * as the tree-removal and weed steps progress. Update polls every frame and loads another level
 * once PunyuQuestRecord's auto flag is set outside the new field tutorial. OnNormalStoryComplete
 * queues the closing tutorial stories when story 104 is at package 1040005.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Island;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Controller;

namespace Selririx.Pocoran.Brains
{
    public class GardenBrain : BaseBrain<GardenBrain>
    {
        public GardenGroupController gardenGroupController;
        public IslandBaseParentController islandBaseParent;
        public WateringDropGroupController wateringDropGroupController;
        public NaturalObjectGroupController naturalObjectGroupController;
        public VisitorGroupController visitorGroupController;
        public GardenPlayerController gardenPlayer;
        public RoomMenuePatrol btnPatrol;

        [HideInInspector]
        public List<UserIsland> userIslandList;
        [HideInInspector]
        public List<UserGarden> userGardenList;
        [HideInInspector]
        public Dictionary<long, FlowerBed> userFlowerBedMap;

        /// <summary>
        /// Gate for Update; cleared after the level load so the load is requested only once.
        /// </summary>
        private bool punyuClearCheck = true;

        protected override bool IsAutoDestroyTips
        {
            get
            {
                return false;
            }
        }

        protected override IEnumerator EndOfReady()
        {
            // The grid is initialized before any controller below is given its data.
            InitGridField();
            userIslandList = UserDataManager.Instance.GetIsland();
            userGardenList = UserDataManager.Instance.GetGarden();
            userFlowerBedMap = UserDataManager.Instance.GetFlowerBedMap();
            islandBaseParent.Initialize(userIslandList, true);
            gardenGroupController.Initialize(userGardenList, userFlowerBedMap);
            KadanManager.Instance.Initialzie(visitorGroupController);
            btnPatrol.SetAction(patrol =>
            {
                // The state machine stays busy for the whole random visit and returns to idle on
                // either the error or the success callback.
                fsm.GoBusy();
                patrol.RandomVisit(error => fsm.GoIdle(), () => fsm.GoIdle());
            });

            var userGardenNaturalObjects = UserDataManager.Instance.GetGardenNaturalObjects();
            naturalObjectGroupController.Initialize(userGardenNaturalObjects, userIslandList, true);
            // The communication targets are cleared, the player's gridWalk is added as the only
            // target, and then registration runs.
            CommunicationManager.Instance.Clear();
            CommunicationManager.Instance.AddTarget(gardenPlayer.gridWalk);
            CommunicationManager.Instance.RegisterCommunication();

            if (Tutorial.Is(101L, -1L, Tutorial.Operator.Equal) || Tutorial.IsNewFieldTutorial())
            {
                // Waits for the natural objects because the loops below read
                // naturalObjectControllers.
                yield return new WaitUntil(() => naturalObjectGroupController.IsInit);

                Menu.Instance.topMenu.diamond.btnBuy.gameObject.SetActive(false);
                Menu.Instance.leftMenu.gameObject.SetActive(false);
                Menu.Instance.rightMenu.gameObject.SetActive(false);
                btnPatrol.gameObject.SetActive(false);
                Tutorial.SetRaycastAndColor(false, Menu.Instance.bottomMenu.transform, null, false);

                // Steps are checked from the latest down. For example, at step 1010009 the first
                // test (greater than 1010009) fails and the second passes, so tutorial 101 ends
                // and the Outing button becomes tappable. Below those steps, story 104 at package
                // 1040005 or later picks the treasure button, and anything else picks the garden
                // button.
                if (Tutorial.Is(101L, 1010009L, Tutorial.Operator.Greater))
                {
                    Tutorial.SetRaycastAndColor(true, Menu.Instance.bottomMenu.btnTreasure.transform, null, false);
                }
                else if (Tutorial.Is(101L, 1010008L, Tutorial.Operator.Greater))
                {
                    Tutorial.End(101L);
                    Menu.Instance.bottomMenu.btnTreasure.btn.onClick.AddListener(delegate ()
                    {
                        TutorialStoryManager.Instance.ReceiveNormalStoryKey("tutorial:end", null);
                    });
                    Tutorial.SetRaycastAndColor(true, Menu.Instance.bottomMenu.transform.FindChild("Container/MainMenu/Outing"), null, false);
                }
                else if (Tutorial.Is(101L, 1010007L, Tutorial.Operator.Greater))
                {
                    Tutorial.SetRaycastAndColor(true, Menu.Instance.bottomMenu.btnItem.transform, null, false);
                }
                else if (UserDataManager.Instance.GetStory(104L).PackageId >= 1040005L)
                {
                    Tutorial.SetRaycastAndColor(true, Menu.Instance.bottomMenu.btnTreasure.transform, null, false);
                }
                else
                {
                    Tutorial.SetRaycastAndColor(true, Menu.Instance.bottomMenu.btnGarden.transform, null, false);
                }

                // 地面をタップしない 植木もタップしない
                int gridControllersCnt = gardenGroupController.gridItemControllers.Count;
                // Garden item colliders are disabled here, and tutorial code outside this loop
                // does not turn them back on.
                for (int i = 0; i < gridControllersCnt; i++)
                {
                    if (gardenGroupController.gridItemControllers[i].GetComponentInChildren<PolygonCollider2D>() != null)
                        gardenGroupController.gridItemControllers[i].GetComponentInChildren<PolygonCollider2D>().enabled = false;
                }

                // In the scoop step only the natural object with id 1400001 at (-6, -2) keeps its
                // collider, so it is the one tappable object.
                bool useScoop = Tutorial.Is(101L, 1010006L, Tutorial.Operator.Less) || Tutorial.IsNewFieldTutorial();
                bool findTree = false;
                int naturalObjectControllersCnt = naturalObjectGroupController.naturalObjectControllers.Count;
                for (int i = 0; i < naturalObjectControllersCnt; i++)
                {
                    var obj = naturalObjectGroupController.naturalObjectControllers[i];
                    if (useScoop && obj.model.naturalObjectId == 1400001L && obj.model.x == -6 && obj.model.y == -2)
                    {
                        findTree = true;
                    }
                    else
                    {
                        var collider = obj.GetComponent<PolygonCollider2D>();
                        if (collider != null)
                        {
                            collider.enabled = false;
                        }
                    }
                }
                // If that object is missing, every natural object collider is turned back on.
                if (useScoop && !findTree)
                {
                    int naturalObjectControllerCnt = naturalObjectGroupController.naturalObjectControllers.Count;
                    for (int i = 0; i < naturalObjectControllerCnt; i++)
                    {
                        if (naturalObjectGroupController.naturalObjectControllers[i].GetComponent<PolygonCollider2D>() != null)
                            naturalObjectGroupController.naturalObjectControllers[i].GetComponent<PolygonCollider2D>().enabled = true;
                    }
                }

            }
            else
            {
                // 友だちもリセットし直してからInit
                visitorGroupController.CreateAll(Rdb.Instance.GetDataSync<UserVisit>().ToArray(), true);
            }
            // Waits one frame before the new field tutorial story is requested.
            yield return null;

            if (Tutorial.IsNewFieldTutorial())
            {
                TutorialStoryManager.Instance.ReceiveNormalStoryKey("tutorial:punyu", null);
            }

        }

        void InitGridField()
        {
            // A field 100 wide and 100 deep, starting at origin (-50, -50), with height 14.
            var range = new FieldRange();
            range.originX = -50;
            range.originY = -50;
            range.depth = 100;
            range.width = 100;
            range.height = 14;
            var state = new GridState(true, true, true);
            GridManager.Instance.Initialize(range, state);
        }

        /// <summary>
        /// Handles two steps. At tutorial step 1010006, or story 104 at package 1040003, the tree
        /// counts as removed when isRemove is passed or when item 500003 has a count of 0. Removal
        /// then either schedules the remove_tree story 3.5 seconds later in the new field tutorial,
        /// or clears the fingers and re-enables the natural object colliders; in both cases the
        /// highlight moves from the garden button to the item button. At step 1010007, a garden
        /// with itemId 400002 plays the end and used stories.
        /// </summary>
        public void UpdateTutorial(bool isRemove = false)
        {
            var UserStoryModel = UserDataManager.Instance.GetStory(104L);
            bool useWeed = false;
            if (Tutorial.Is(101L, 1010006L, Tutorial.Operator.Equal) || UserStoryModel.PackageId == 1040003L)
            {
                bool local_remove = false;
                if (!isRemove)
                {
                    // A zero count also plays the remove story for item 1400001 and counts as
                    // removal in the block below.
                    int itemCount = OwnedItemManager.Instance.GetCommodityItemCount(500003L);
                    if (itemCount == 0)
                    {
                        local_remove = true;
                        TutorialStoryManager.Instance.ReceiveNormalStoryKey("remove:1400001", () =>
                        {
                        });
                    }
                }

                if (isRemove || local_remove)
                {
                    if (Tutorial.IsNewFieldTutorial())
                    {
                        CoroutineCommon.WaitForSeconds(3.5f, () =>
                        {
                            TutorialStoryManager.Instance.ReceiveNormalStoryKey("tutorial:remove_tree", null);
                        });
                    }
                    else
                    {
                        TutorialFingerManager.Instance.DestroyFingers();
                        int naturalObjectControllerCnt = naturalObjectGroupController.naturalObjectControllers.Count;
                        for (int i = 0; i < naturalObjectControllerCnt; i++)
                        {
                            if (naturalObjectGroupController.naturalObjectControllers[i].GetComponent<PolygonCollider2D>() != null)
                                naturalObjectGroupController.naturalObjectControllers[i].GetComponent<PolygonCollider2D>().enabled = true;
                        }
                    }
                    Tutorial.SetRaycastAndColor(true, Menu.Instance.bottomMenu.btnItem.transform, null, false);
                    Tutorial.SetRaycastAndColor(false, Menu.Instance.bottomMenu.btnGarden.transform, null, false);
                }
            }
            else if (Tutorial.Is(101L, 1010007L, Tutorial.Operator.Equal))
            {
                var garden = userGardenList.Find(g => g.itemId == 400002L);
                if (garden != null)
                {
                    useWeed = true;
                    TutorialStoryManager.Instance.ReceiveNormalStoryKey("tutorial:end", () =>
                    {
                        TutorialStoryManager.Instance.ReceiveNormalStoryKey("used:400002", () =>
                        {

                        });
                    });
                }
            }

            // At step 1010009, or after the weed garden is found above, the highlight moves from
            // the item button to the treasure button.
            if (Tutorial.Is(101L, 1010009L, Tutorial.Operator.Equal) || useWeed)
            {
                Tutorial.SetRaycastAndColor(true, Menu.Instance.bottomMenu.btnTreasure.transform, null, false);
                Tutorial.SetRaycastAndColor(false, Menu.Instance.bottomMenu.btnItem.transform, null, false);
            }
        }

        void Update()
        {
            if (!punyuClearCheck)
            {
                return;
            }
            // The level load waits until no API call is busy and no popup is shown.
            if (APIManager.Instance.IsBusy() || PopupCover.Instance.IsShow)
            {
                return;
            }

            MoveFieldPunyu();
        }

        /// <summary>
        /// 畑からパンユくんの移動
        /// </summary>
        void MoveFieldPunyu()
        {
            if (PunyuQuestRecord.Instance.ThunksAutoFlag && !Tutorial.IsNewFieldTutorial())
            {
                PhotonUtil.LoadLevel();
                // Clearing the gate stops Update from calling this again after the load is
                // requested.
                punyuClearCheck = false;
            }
        }

        protected override void OnNormalStoryComplete()
        {
            base.OnNormalStoryComplete();
            if (UserDataManager.Instance.GetStory(104L).PackageId == 1040005L)
            {
                // A treasure button press also marks the tutorial finished and tries the level
                // move right away.
                Menu.Instance.bottomMenu.btnTreasure.btn.onClick.AddListener(delegate ()
                {
                    Controller.PunyuQuestRecord.Instance.TutorialFinish = true;
                    MoveFieldPunyu();
                });

                bool tutorialEnd = false;
                // The action plays the last story and then the finish story. tutorialEnd, which
                // the second lambda returns, only becomes true in the finish callback, and the
                // level move there is put off by one frame after TutorialFinish is set.
                IdleTaskManager.AddAction(() =>
                {
                    TutorialStoryManager.Instance.ReceiveNormalStoryKey("tutorial:last", () =>
                    {
                        TutorialStoryManager.Instance.ReceiveNormalStoryKey("tutorial:finish", () =>
                        {
                            Controller.PunyuQuestRecord.Instance.TutorialFinish = true;
                            tutorialEnd = true;
                            CoroutineCommon.WaitForOneFrame(() =>
                            {
                                MoveFieldPunyu();
                            });
                        });
                    });
                }, () =>
                {
                    return tutorialEnd;
                }, IdleTaskManager.Priority.Lowest);


            }
        }
    }
}
