/*
 * Drives a networked maze in which switches found by tag open, close or randomize doors, and the
 * full door state is broadcast to every client by RPC. Init gathers the tagged switches and doors
 * and subscribes to each switch's play-animation stream. Only the local participant's press
 * changes doors; ChangeDoor then calls ChangeDoorSync, which sends every door id and state in
 * ascending id order. Receivers apply the states and, if the local player is walking during play,
 * repeat the last tap so movement follows the new layout. One prefab instance carries both this
 * singleton and the SyncAnimator singleton, and it is created on first access from either class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;

namespace Selririx.Pocoran.Controllers.Quest
{
    public class Labyrinth : MonoBehaviour
    {
        // Singleton
        private static Labyrinth instance;
        // 他プレイヤーからの利用に備えFrameworkのSingleが使えないので手動設定
        public static Labyrinth Instance
        {
            get
            {
                if (instance == null)
                {
                    // Creation is lazy: reading Instance or Status before any instance exists
                    // loads and instantiates the prefab.
                    CreateLabyrinthAndSyncAnimatorInstance();
                }
                return instance;
            }
        }

        public static LabyrinthStatus Status
        {
            // Both accessors go through Instance, so even setting Status can create the maze
            // object.
            get { return Instance.status; }
            set { Instance.status = value; }
        }

        /// <summary>
        /// Both singletons come from one prefab instance, so the SyncAnimator component must sit on
        /// the Labyrinth prefab root. Creating it from either getter fills both static fields.
        /// </summary>
        public static void CreateLabyrinthAndSyncAnimatorInstance()
        {
            // Labyrinth
            instance = Instantiate(Resources.Load<Labyrinth>("Prefabs/Outing/Labyrinth"));
            // SyncAnimator
            SyncAnimator.Instance = instance.GetComponent<SyncAnimator>();
        }

        [SerializeField]
        private PhotonView photonView;

        [SerializeField]
        private TapMessageViewer switchTutorialMessager;

        private List<LabyrinthSwitch> randomTargetSwitches = new List<LabyrinthSwitch>();
        private SortedList<int, LabyrinthDoor> allDoors = new SortedList<int, LabyrinthDoor>();
        private LabyrinthStatus status;
        private bool isSwitchTutorial = true;

        private void Start()
        {
            // A fixed view id lets every client address this scene object by the same id without
            // network instantiation, so RPCs reach the matching view everywhere.
            photonView.viewID = 200;
            photonView.instantiationId = photonView.viewID;

            // 途中からプレイヤが参加したときのために
            // マスタークライアント時にプレイヤ参加イベントでドア情報を送る
            PhotonManager.Instance.OnPhotonPlayerConnectedObservable
                .Where(photonPlayer => PhotonNetwork.isMasterClient)
                .SubscribeWithState(this, (_photonPlayer, _this) =>
                {
                    // Only the master client resends, and it sends the complete door table, so a
                    // newcomer gets every door state. AllViaServer also delivers it again to
                    // players already in the room.
                    _this.ChangeDoorSync();
                });
        }

        public void Init()
        {
            // Every object tagged with the class name is checked for both a switch and a door
            // component, so one object may be both.
            var objects = GameObject.FindGameObjectsWithTag(typeof(Labyrinth).Name);
            foreach (var obj in objects)
            {
                var switcher = obj.GetComponent<LabyrinthSwitch>();
                if (switcher != null)
                {
                    // Random-switch kinds are never added as targets. A random switch therefore
                    // never picks itself or another random switch, and ChangeDoorStatus always
                    // receives one of the kinds it handles.
                    if (switcher.Type != LabyrinthSwitch.SwitchType.SwitchRandom && switcher.Type != LabyrinthSwitch.SwitchType.AllSwitchRandom)
                    {
                        randomTargetSwitches.Add(switcher);
                    }

                    // Observables
                    switcher.OnPlayAnimationAsObservable()
                        .Subscribe(playAnimationInfo =>
                        {
                            var player = playAnimationInfo.Player;
                            var isMine = playAnimationInfo.Participation.IsMine;
                            // isSwitchTutorial is shared by all switches, so the tutorial message
                            // opens only on the first local press in this maze instance, and that
                            // press resumes when the message closes.
                            if (isMine && isSwitchTutorial)
                            {
                                isSwitchTutorial = false;
                                switchTutorialMessager.transform.position = switcher.transform.position;
                                switchTutorialMessager.Open(() => OnSwitchAnimation(switcher, player, isMine));
                            }
                            else
                            {
                                OnSwitchAnimation(switcher, player, isMine);
                            }
                        });
                }

                // Door
                var door = obj.GetComponent<LabyrinthDoor>();
                if (door != null)
                {
                    // The first Change call on a door always applies, even when the state is
                    // unchanged, so this pushes the serialized initial state to the door's
                    // animations and obstacles.
                    door.Change(door.IsOpen);
                    // SortedList.Add throws on a duplicate key, so each door needs a unique
                    // DoorId. The sorted order also fixes the array order used by ChangeDoorSync.
                    allDoors.Add(door.DoorId, door);
                }
            }
        }

        private void OnSwitchAnimation(LabyrinthSwitch switcher, OutingPlayerController player, bool isMine)
        {
            // Only the client whose participant pressed the switch changes doors; other clients
            // just show the push and wait for the door RPC.
            if (isMine)
            {
                if (player != null)
                {
                    player.Turn(switcher.transform.position);
                    player.SetAnimation(LabyrinthSwitch.PlayerPushAnime, false, () =>
                    {
                        // Doors change only after the push animation finishes, and OnFinish fires
                        // after the change, so listeners see the new state.
                        ChangeDoor(switcher.Type, switcher.Doors);
                        switcher.OnFinish();
                    });
                }
                else
                {
                    // Without a player controller, the change happens at once.
                    ChangeDoor(switcher.Type, switcher.Doors);
                    switcher.OnFinish();
                }
            }
            else
            {
                if (player != null)
                {
                    player.Turn(switcher.transform.position);
                    player.SetAnimation(LabyrinthSwitch.PlayerPushAnime, false, null);
                }
                // Remote clients finish the switch immediately, without waiting for the animation.
                switcher.OnFinish();
            }
        }

        private void ChangeDoor(LabyrinthSwitch.SwitchType type, List<LabyrinthDoor> doors)
        {
            // ランダムスイッチはここで先に整理
            if (type == LabyrinthSwitch.SwitchType.SwitchRandom || type == LabyrinthSwitch.SwitchType.AllSwitchRandom)
            {
                if (type == LabyrinthSwitch.SwitchType.SwitchRandom)
                {
                    // 対象のスイッチをランダムで１つ選ぶ
                    var target = randomTargetSwitches[UnityEngine.Random.Range(0, randomTargetSwitches.Count)];
                    ChangeDoorStatus(target.Type, target.Doors);
                }
                else
                {
                    // 対象のスイッチをそれぞれでランダムで選ぶ
                    foreach (var target in randomTargetSwitches)
                    {
                        // 選ばれるかどうかのランダム確率
                        if (UnityEngine.Random.Range(0, 2) == 0) ChangeDoorStatus(target.Type, target.Doors);
                    }
                }
            }
            else
            {
                ChangeDoorStatus(type, doors);
            }

            // The sync runs even when no door changed, for example with AllSwitchRandom when every
            // coin flip is 1, which simply rebroadcasts the current states.
            ChangeDoorSync();
        }

        private void ChangeDoorStatus(LabyrinthSwitch.SwitchType type, List<LabyrinthDoor> doors)
        {
            if (type == LabyrinthSwitch.SwitchType.Toggle || type == LabyrinthSwitch.SwitchType.AllToggle)
            {
                // Toggle uses the switch's own door list and AllToggle every registered door.
                // Kinds other than the four handled here change nothing.
                var loopTarget = (type == LabyrinthSwitch.SwitchType.Toggle ? doors : allDoors.Values);
                foreach (var d in loopTarget)
                {
                    var isOpen = !d.IsOpen;
                    d.Change(isOpen);
                }
            }
            else if (type == LabyrinthSwitch.SwitchType.Random || type == LabyrinthSwitch.SwitchType.AllRandom)
            {
                var loopTarget = (type == LabyrinthSwitch.SwitchType.Random ? doors : allDoors.Values);
                foreach (var d in loopTarget)
                {
                    // Each door gets an independent even-odds open or closed state, so a door may
                    // keep the state it had.
                    var isOpen = UnityEngine.Random.Range(0, 2) == 0;
                    d.Change(isOpen);
                }
            }
        }

        private void ChangeDoorSync()
        {
            // With no registered doors nothing is sent, which also covers the case where Init has
            // not run.
            if (allDoors.Count == 0) return;

            var doorIds = new int[allDoors.Count];
            var isOpens = new bool[allDoors.Count];
            var i = 0;
            // SortedList enumerates by ascending key, so ids 9, 2, 5 go out as [2, 5, 9], with
            // each door's state at the same index.
            foreach (var kvp in allDoors)
            {
                doorIds[i] = kvp.Key;
                isOpens[i] = kvp.Value.IsOpen;
                ++i;
            }
            // AllViaServer means the sender also applies the states from the server's copy, in the
            // same order as the other clients.
            photonView.RPC("ChangeLabyrinthDoorRpc", PhotonTargets.AllViaServer, doorIds, isOpens);
        }

        [PunRPC]
        private void ChangeLabyrinthDoorRpc(int[] doorIds, bool[] isOpens)
        {
            for (int i = 0; i < doorIds.Length; ++i)
            {
                var doorId = doorIds[i];
                var isOpen = isOpens[i];
                // Ids not registered on this client are skipped, so a door missing from this
                // client's maze causes no failure.
                if (allDoors.ContainsKey(doorId))
                {
                    allDoors[doorId].Change(isOpen);
                }
            }

            // 最初から入ってた人は通ってる道が消えているかもしれない
            // 他の人が入ってくるタイミングで途中にいる人は動けなくなるかもしれない
            var playerController = OutingPlayerManager.Instance.PlayerController;
            var outingBrain = OutingBrain.Instance;
            // The last tap is handled again, by its kind, only while the maze is in play, the
            // player is moving and the brain is idle. Other tap kinds are left alone.
            if (status == LabyrinthStatus.Playing
                && playerController.IsMoving
                && outingBrain.IsIdle)
            {
                var tapedObjectKind = outingBrain.TapedObjectKind;
                if (tapedObjectKind == TapObjectKind.TaskObject) outingBrain.OnTapTaskObject();
                else if (tapedObjectKind == TapObjectKind.NonTaskObject) outingBrain.OnTapNonTaskObject();
                else if (tapedObjectKind == TapObjectKind.Field) outingBrain.OnTapField();
            }
        }
    }
}
