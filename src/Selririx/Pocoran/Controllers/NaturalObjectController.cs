/*
 * Controls a natural object on the island grid, covering its placement, touch animation and
 * removal. Initialize adds a GridTile and, once the server master data is ready, places the tile
 * at the object's coordinates plus the island offset and sets the draw order. It also adds an
 * origin pivot child and a navigation target. Both Remove overloads play the "remove" animation,
 * advance the tutorial when needed, and send a removal request whose success runs InnerRemove.
 * Only the overload taking OwnedCommodity destroys the object after the animation ends, and it
 * removes the user-data entry before the request instead of after it succeeds.
 */
using System;

using UnityEngine;

using UniRx;
using UniRx.Triggers;

using Selririx.Framework;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controllers
{
    [RequireComponent(typeof(TerritoryController))]
    public class NaturalObjectController : CustomMonoBehaviour
    {
        public GridTile gridTile = null;
        public UserIslandNaturalObject model = null;

        [HideInInspector] private SkeletonAnimation sk;
        public GameObject originPivot;
        private bool sqliteChk = false;

        /// <summary>
        /// RemoveProcess polls this flag, and the End handler attached in Remove sets it to false.
        /// </summary>
        private bool IsPlaying = true;

        public void Initialize(UserIslandNaturalObject model, UserIsland island)
        {
            this.model = model;
            this.sk = this.GetComponent<SkeletonAnimation>();
            this.gridTile = this.gameObject.AddComponent<GridTile>();
            CoroutineCommon.WaitForCondition(() =>
            {
                // Setup waits until the server master data is initialized, because the territory
                // comes from the object's master data.
                return ApplicationMonoBehaviour<ServerMasterManager>.Instance.IsInit() && this.gridTile != null;
            }, () =>
            {
                ItemTerritoryModel territory = this.model.GetMasterData().territoryModel;
                this.gridTile.Init(territory);
                // The island offset is added to x and y but not to z. For example, an object at
                // (3, 2, 0) on an island at (10, 20) lands at (13, 22, 0).
                this.gridTile.SetPosition(new IsometricPosition((int)model.x + (int)island.x, (int)model.y + (int)island.y, (int)model.z));
                var pos = (this.gridTile.Min + this.gridTile.Max) / 2;
                int height = GridManager.Instance.FieldRange.height;
                // The order comes from the tile's centre. For example, a centre of (13, 22, 0)
                // with a field height of 50 gives -(35 * 50 + 0) = -1750, so a larger x + y draws
                // further back. Fractions are truncated by the int cast.
                this.GetComponent<Renderer>().sortingOrder = -(int)((pos.x + pos.y) * height + pos.z);
            });
            this.OnPointerDownAsObservable().Subscribe(_ =>
            {
                // Each pointer-down restarts the "touch" animation on track 0 without looping.
                this.sk.state.SetAnimation(0, "touch", false);
            });

            originPivot = new GameObject("originPivot");
            originPivot.transform.SetParent(this.gameObject.transform);
            // The pivot sits at the territory origin in the object's local space.
            originPivot.gameObject.transform.localPosition = new Vector3(this.model.GetMasterData().territoryModel.OriginX, this.model.GetMasterData().territoryModel.OriginY,0);
            var navi = base.GetOrAddComponent<NaviComponent>(this.gameObject);
            // The navigation id is built from the object id; for example, id 7 gives "natural_7".
            navi.SetTargetId("natural_" + this.model.naturalObjectId);
        }

        public void Remove()
        {
            if (Tutorial.Is(101, -1, Tutorial.Operator.Equal) || Tutorial.IsNewFieldTutorial())
            {
                SingletonMonoBehaviour<GardenBrain>.Instance.UpdateTutorial(true);
            }

            sk.state.SetAnimation(0, "remove", false);
            // Each call adds another End handler to the same animation state.
            sk.state.End += (state, trakIndex) =>
            {
                this.IsPlaying = false;
            };

            NaturalObjectRemoveDao dao = new NaturalObjectRemoveDao();
            // The error callback does nothing, so after a failed request neither InnerRemove nor
            // the user-data removal runs in this overload.
            dao.Request(this.model, (response) =>
            {
                this.InnerRemove(response);
                ApplicationMonoBehaviour<UserDataManager>.Instance.RemoveNaturalObject(this.model.id);
            }, (ex) =>
            {

            });
        }

        public void Remove(OwnedCommodity data)
        {
            if (Tutorial.Is(101, -1, Tutorial.Operator.Equal) || Tutorial.IsNewFieldTutorial())
            {
                SingletonMonoBehaviour<GardenBrain>.Instance.UpdateTutorial(true);
            }

            sk.state.SetAnimation(0, "remove", false);
            sk.state.End += (state, trakIndex) =>
            {
                this.IsPlaying = false;
            };

            // Destruction waits only for the animation end, not for the server response.
            base.StartCoroutine(this.RemoveProcess());

            // Here the entry is removed from user data immediately, before the request is sent.
            ApplicationMonoBehaviour<UserDataManager>.Instance.RemoveNaturalObject(this.model.id);
            NaturalObjectRemoveDao dao = new NaturalObjectRemoveDao();
            dao.Request(this.model, (response) =>
            {
                this.InnerRemove(response);
            }, (ex) =>
            {

            });
        }

        private System.Collections.IEnumerator RemoveProcess()
        {
            while (IsPlaying)
            {
                yield return null;
            }

            // The object is deactivated before Destroy so it disappears at once, since Unity
            // completes the destruction only at the end of the frame.
            this.gameObject.SetActive(false);
            Destroy(this.gameObject);
        }

        private void InnerRemove(UserActivityResponse response) {
            // The status gain effect appears at the skeleton's world position.
            SingletonMonoBehaviour<CollectibleManager>.Instance.GetStatusGain(sk.gameObject.transform.position, response.result.statusGain);
            this.gridTile.Off();

            // ストーリー
            bool isFinish = false;
            // The story runs as an idle task at Story priority, keyed like "remove:7". The task
            // counts as done once the story manager's callback sets isFinish.
            IdleTaskManager.AddAction(() => {
                string key = "remove:" + model.naturalObjectId;
                ApplicationMonoBehaviour<TutorialStoryManager>.Instance.ReceiveNormalStoryKey(key, () => {
                    isFinish = true;
                });
            }, () => isFinish, IdleTaskManager.Priority.Story);
        }
    }
}
