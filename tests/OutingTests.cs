/*
 * Covers the outing from the Room's treasure button into the field scene and its networked room.
 * The tests check entering and leaving, walking in real time, other players shown and removed,
 * gestures, the field's action objects and mini games, joined and solo tasks, resolves and
 * recasts, a raid boss, and a field answer that fails. Other players are added to the joined room
 * through PhotonNetwork, and their figures are driven by running RPCs as if they came from those
 * players. Time moves through EngineLoop.RunFrames and Host.Wait, and Look brings the screen to a
 * settled state. Sent counts request lines, so most checks demand a request exactly once.
 */
using System.IO;
using System.Linq;
using Pocoran.Player;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Xunit.Abstractions;

namespace Pocoran.Tests
{
    // The outing: the Room's treasure button, through Preload, to the field scene (OutingBrain) and its Photon room.
    public class OutingTests : PlayerTest
    {
        public OutingTests(ITestOutputHelper output) : base(output) { }

        /// <summary>
        /// Passing a server folder lets a test enter from altered answers; null keeps the default
        /// ones.
        /// </summary>
        string EnterTheField(string server = null)
        {
            StartInTheRoom(server);
            return TapAndLook("bottomMenu/btnTreasure");
        }

        // Another player in the field's room: their figure made as theirs, and their buffered IDRpc (the user's id).
        static PhotonPlayer AddPlayer(long userId, out GameObject figure)
        {
            // The player is named "p" plus the user id, as in "p3".
            var player = PhotonNetwork.StandInAddPlayer("p" + userId);
            // The figure is made at the origin from the outing player prefab as owned by that
            // player.
            figure = PhotonNetwork.StandInInstantiate(player, GlobalSettings.OutingPlayerPrefabPath, Vector3.zero, Quaternion.identity);
            // The IDRpc runs as sent by that player and carries the user id. That is how the
            // figure below reports UserId 3.
            figure.GetComponent<PhotonView>().ExecuteRpc("IDRpc", new object[] { userId }, player);
            return player;
        }

        [Fact]
        public void TheTreasureButtonLeadsToTheFieldWithItsRoomJoinedAndTheRoomButtonBack()
        {
            string screen = EnterTheField();
            Assert.Equal("field", Host.ActiveScene);
            Assert.True(OutingBrain.Instance.IsIdle);
            Assert.Equal(1, OutingBrain.Instance.FieldId);
            Assert.True(PhotonNetwork.inRoom);
            // The joined room's fieldId property is "field" plus the brain's FieldId, here
            // "field1".
            Assert.Equal("field1", PhotonNetwork.room.customProperties["fieldId"]);
            Assert.True(OutingPlayerManager.Instance.PlayerController.IsShow);
            Assert.Contains("txtMessage \"お出かけ広場に入りました\"", screen);
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/v2/users/@me/field/1/enter");
            TapAndLook("bottomMenu/btnRoom");
            Assert.Equal("Room", Host.ActiveScene);
            // Going back to the Room also leaves the networked room.
            Assert.False(PhotonNetwork.inRoom);
        }

        // The figure walks on the clock (OutingPlayerController: speed 0.02 a second), as real time passes on the device.
        [Fact]
        public void ATapOnTheGroundWalksTheFigureThereInRealTimeAndItArrivesWithTheCameraFollowing()
        {
            EnterTheField();
            var figure = OutingPlayerManager.Instance.PlayerController;
            // Null means no move end has been reported yet, which is distinct from a reported
            // false.
            bool? arrived = null;
            UniRx.ObservableSubscribeExtensions.Subscribe(OutingPlayerManager.Instance.OnMoveEndAsObservable, x => arrived = x);
            var target = figure.CurrentPosition + new Vector3(0.16f, 0, 0);
            // The tap goes to the screen point of a spot 0.16 units to the figure's right.
            var screen = Camera.main.WorldToScreenPoint(target);
            Host.TapAt(new Vector2(screen.x, screen.y));
            Look();
            Assert.True(figure.IsMoving);
            Assert.Null(arrived);
            // At 0.02 units a second, 0.16 units take 8 seconds, so waiting 8.5 leaves half a
            // second of margin for the arrival.
            Host.Wait(8.5);
            Assert.True(arrived);
            Assert.False(figure.IsMoving);
            Assert.True(Vector3.Distance(target, figure.CurrentPosition) < 0.01f);
            // The camera follows 2 units above the figure, compared to one decimal place.
            Assert.Equal(figure.CurrentPosition.y + 2f, Camera.main.transform.position.y, 1);
            Assert.True(OutingBrain.Instance.IsIdle);
        }

        [Fact]
        public void AnotherPlayerShowsUpWithTheirFigureNameAndGreetingBalloonAndLeaves()
        {
            StartInTheRoom();
            TapAndLook("bottomMenu/btnGarden");
            // This test enters the field from the Garden's menu, not the Room's.
            TapAndLook("bottomMenu/btnTreasure");
            var other = AddPlayer(3, out _);
            // 600 frames give the new player's figure time to show and take its name and greeting
            // balloon.
            EngineLoop.RunFrames(600);
            string screen = Look();
            // Single() also checks that exactly one other figure exists.
            var figure = OutingPlayerManager.Instance.OtherPlayerControllers.Single();
            Assert.Equal(3, figure.UserId);
            Assert.True(figure.IsShow);
            Assert.Contains("txtNormal \"おでかけさん\"", screen);
            Assert.NotNull(figure.greetingBalloonController);
            // Once the player is removed, its figure and its name text must be gone.
            PhotonNetwork.StandInRemovePlayer(other);
            screen = Look();
            Assert.Empty(OutingPlayerManager.Instance.OtherPlayerControllers);
            Assert.DoesNotContain("おでかけさん", screen);
        }

        [Fact]
        public void GesturesPlayOnTheSendersFigureThroughTheirRpc()
        {
            EnterTheField();
            // A tap on the user's own figure opens the gesture menu.
            string screen = TapAndLook("OutingPlayer(Clone)");
            Assert.Contains("txtLabel \"やっほー\"", screen);
            Assert.Contains("txtLabel \"キラキラ\"", screen);
            Assert.True(Host.Tap("balloon/container/cellPrefab(Clone)"));
            EngineLoop.RunFrames(10);
            var balloon = Object.FindObjectOfType<CommonTextBalloon>();
            // The user's gesture balloon is placed at the x of the user's figure's overhead point.
            Assert.Equal(OutingPlayerManager.Instance.PlayerController.Overhead.position.x, balloon.transform.position.x);
            AddPlayer(3, out var otherFigure);
            // The gesture RPC runs as if sent by the one other player. Its stamp must then appear
            // at that player's figure's overhead point, not the user's.
            otherFigure.GetComponent<PhotonView>().ExecuteRpc("ExecuteGestureRpc", new object[] { "gesture_500002_command_asset" }, PhotonNetwork.otherPlayers[0]);
            EngineLoop.RunFrames(10);
            var stamp = GameObject.Find("uiPrefab(Clone)");
            Assert.Equal(otherFigure.GetComponent<Selririx.Pocoran.Controllers.OutingPlayerController>().Overhead.position, stamp.transform.position);
        }

        [Fact]
        public void ThePunyuShowsItsRequestAndATapSendsTheFigureToIt()
        {
            string screen = EnterTheField();
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "GET /api/users/@me/punyu-quest");
            var punyu = PunyuQuestController.Instance;
            Assert.True(punyu.gameObject.activeSelf);
            TapAndLook("PunyuQuest(Clone)/prefabPunyu(Clone)");
            Assert.True(OutingBrain.Instance.IsIdle);
            // posPunyu is taken with z set to 0 and compared with the figure's last position,
            // within 0.01.
            Assert.True(Vector3.Distance(new Vector3(punyu.posPunyu.x, punyu.posPunyu.y, 0), OutingPlayerManager.Instance.PlayerController.LastPosition) < 0.01f);
        }

        static string Motion(Selririx.Pocoran.Controllers.OutingPlayerController figure)
        {
            // The name of the animation the figure's skeleton is playing now, used to check each
            // action's stage.
            return figure.SkeletonAnimation.AnimationName;
        }

        // The field's action objects, one of each: the playground that the field's scene held under its group (slide, swing,
        // warp, bench, ride) and the trampoline, treasure, pond (with the shop) and animal of its init answer, each from a tap on it.
        [Fact]
        public void EachActionObjectOfTheFieldDoesWhatItsControllerDoes()
        {
            EnterTheField();
            var figure = OutingPlayerManager.Instance.PlayerController;
            // The figure's starting screen point, used later for the taps that end an action.
            Vector3 at = Camera.main.WorldToScreenPoint(figure.CurrentPosition);
            Assert.True(Host.Tap("slide"));
            // Motion is read after two frames, while the action still plays. The following Look is
            // followed by an idle check, and the motion is then back to "stand".
            EngineLoop.RunFrames(2);
            Assert.Equal("SlidingBed", Motion(figure));
            Look();
            Assert.True(OutingBrain.Instance.IsIdle);
            Assert.Equal("stand", Motion(figure));

            // the swing starts under the finger (a long press: a short tap's release would be the jump), swings, and jumps as the
            // art marks its swing (an event) on the next tap
            Assert.True(Host.Hold("swing/seat", 60));
            EngineLoop.RunFrames(10);
            Assert.Equal("Swing2", Motion(figure));
            // Raises the art's "normal" event on track 0 by hand. The next tap then takes the
            // "Swing3_Jump_Normal" jump.
            figure.SkeletonAnimation.state.StandInRaiseEvent(0, new Spine.Event(0, new Spine.EventData("normal") { String = "normal" }));
            Host.TapAt(at);
            EngineLoop.RunFrames(2);
            Assert.Equal("Swing3_Jump_Normal", Motion(figure));
            Look();
            Assert.True(OutingBrain.Instance.IsIdle);

            bool warped = false;
            // The warp reports its end through OnFinishAsObservable; the flag proves the fall
            // finished.
            UniRx.ObservableSubscribeExtensions.Subscribe(GameObject.Find("warp").GetComponent<Selririx.Pocoran.Controllers.Quest.AliceInWarp>().OnFinishAsObservable, _ => warped = true);
            Assert.True(Host.Tap("warp"));
            EngineLoop.RunFrames(2);
            Assert.Equal("Fall", Motion(figure));
            Look();
            Assert.True(warped);
            // After the warp the figure's scale is back to one.
            Assert.Equal(Vector3.one, figure.GetScale());

            TapAndLook("bench");
            Assert.Equal("SitDown2", Motion(figure));
            Host.TapAt(at);
            Look();
            Assert.Equal("stand", Motion(figure));
            TapAndLook("ride");
            // Riding parents the figure under the "machine" object, and a tap takes it off again.
            Assert.Equal("machine", figure.transform.parent.name);
            Host.TapAt(at);
            Look();
            Assert.Null(figure.transform.parent);

            string screen = TapAndLook("fieldobject_trampoline(Clone)");
            Assert.Contains("txtMessage \"☆ヒアウィーゴー★\"", screen);
            Assert.Equal("Athletic_Trampoline2", Motion(figure));
            Host.TapAt(at);
            Look();
            // The trampoline's resolve must carry its status in the body.
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/field-objects/103/resolve" && r.Body.Contains("status=fieldobject3_status01"));
            Assert.True(OutingBrain.Instance.IsIdle);

            // The treasure's item 501 goes from 3 to 4 once its popup is closed.
            Assert.Equal(3, OwnedItemManager.Instance.GetCommodityItemCount(501));
            screen = TapAndLook("fieldobject_treasure(Clone)");
            Assert.Contains("imageName \"りんご\"", screen);
            TapAndLook("newItemPopupPrefab(Clone)/Button0");
            Assert.Equal(4, OwnedItemManager.Instance.GetCommodityItemCount(501));
            Assert.True(OutingBrain.Instance.IsIdle);

            // the pond asks for a swim ring that the user lacks: the shop sells it, then the pond takes it
            screen = TapAndLook("fieldobject_stand(Clone)");
            // The pond needs item 602, held 0 times. Buying it makes the quantity 1, and the pond
            // then uses it, leaving 0.
            Assert.Contains("txtQuantity \"0\"", screen);
            screen = TapAndLook("itemConsumePrefab(Clone)/buttonContainer/buttonPrefab(Clone)");
            Assert.Contains("txtName \"うきわ\"", screen);
            screen = TapAndLook("confirmPopup(Clone)/Button0");
            Assert.Equal(1, Sent("POST /api/users/@me/shop/purchase"));
            Assert.Contains("txtQuantity \"1\"", screen);
            TapAndLook("itemConsumePrefab(Clone)/buttonContainer/buttonPrefab(Clone)");
            Assert.Equal(1, Sent("POST /api/users/@me/field-objects/110/resolve"));
            Assert.Equal(0, OwnedItemManager.Instance.GetCommodityItemCount(602));
            Assert.True(OutingBrain.Instance.IsIdle);

            Assert.True(Host.Tap("fieldobject_animal(Clone)"));
            // The animal's motion needs 30 frames to start before it is read.
            EngineLoop.RunFrames(30);
            Assert.Equal("Animal_Rare", Motion(figure));
            Look();
            Assert.Equal(1, Sent("POST /api/users/@me/field-objects/105/resolve"));
            Assert.True(OutingBrain.Instance.IsIdle);
        }

        // The mini games of the field's init answer, each from its object to its result sent: the labyrinth's start and its
        // restart, the pool jumper (a tap as each jump lands), janken (a hand until it is no draw) and the slingshot (a pull
        // back from it, the shot flying to the field's target).
        [Fact]
        public void EachMiniGamePlaysFromItsObjectAndSendsItsResult()
        {
            EnterTheField();
            var figure = OutingPlayerManager.Instance.PlayerController;
            string screen = TapAndLook("fieldobject_labyrinth(Clone)");
            // The labyrinth checks its availability once before it starts and then resolves object
            // 106.
            Assert.Equal(1, Sent("GET /api/users/@me/maze/availability/status"));
            Assert.Contains("txtMessage \"☆迷路スタート★\"", screen);
            Assert.Equal(Selririx.Pocoran.Controllers.Quest.LabyrinthStatus.Playing, Selririx.Pocoran.Controllers.Quest.Labyrinth.Status);
            Assert.Equal(1, Sent("POST /api/users/@me/field-objects/106/resolve"));
            // walked on inside the labyrinth, the restart takes the figure back to the start
            var labyrinth = Object.FindObjectOfType<Selririx.Pocoran.Controllers.Quest.LabyrinthStart>();
            // The figure is put 3 right and 2 up from the start's arrival point. Confirming the
            // restart must bring it back to that point exactly.
            figure.WarpManekin(labyrinth.StartTeleporter.Destination + new Vector3(3, 2, 0));
            screen = TapAndLook("labyrinthRestart");
            Assert.Contains("message \"スタートに戻りますか？\"", screen);
            screen = TapAndLook("basicPopupPrefab(Clone)/OK");
            Assert.DoesNotContain("スタートに戻りますか", screen);
            Assert.Equal(labyrinth.StartTeleporter.Destination, figure.CurrentPosition);

            Assert.True(Host.Tap("fieldobject_pooljumper(Clone)"));
            // Waits up to 600 frames for the first hop, so a stuck game fails the asserts instead
            // of looping forever.
            for (int frame = 0; Motion(figure) != "Jump_Hop_First" && frame < 600; frame++) EngineLoop.RunFrames(1);
            Assert.Equal(1, Sent("GET /api/users/@me/quest/102011/status"));
            float start = Time.time;
            // Each step taps 0.1 s after landing[step] into it, and the steps follow each other at
            // total[step]. Taps fall at 0.991, 2.207 (1.782 + 0.325 + 0.1), 3.388, 4.569 and 5.750
            // seconds from the first hop.
            float[] total = { 1.782f, 1.056f, 1.056f, 1.056f, 1.056f }, landing = { 0.891f, 0.325f, 0.45f, 0.575f, 0.7f };
            for (int step = 0; step < total.Length; start += total[step], step++)
            {
                while (Time.time < start + landing[step] + 0.1f) EngineLoop.RunFrames(1);
                Host.TapAt(new Vector2(375, 600));
            }
            // Waits up to 300 frames for the Glad motion after the last landing.
            for (int frame = 0; Motion(figure) != "Glad" && frame < 300; frame++) EngineLoop.RunFrames(1);
            Look();
            Assert.Equal(1, Sent("POST /api/users/@me/field-objects/107/resolve"));
            Assert.True(OutingBrain.Instance.IsIdle);

            TapAndLook("fieldobject_janken(Clone)");
            // Plays rock every 75 frames until the hand controls close, at most 20 rounds, since a
            // draw repeats the round.
            for (int draw = 0; GameObject.Find("myJankenist") != null && draw < 20; draw++)
            {
                Assert.True(Host.Tap("myJankenist/rockButton"));
                EngineLoop.RunFrames(75);
            }
            // A win or a loss may end the game; both send its resolve.
            Assert.Contains(Motion(figure), new[] { "Glad", "Sad" });
            Look();
            Assert.Equal(1, Sent("POST /api/users/@me/field-objects/108/resolve"));
            Assert.True(OutingBrain.Instance.IsIdle);

            var slingshot = GameObject.Find("fieldobject_slingshot(Clone)");
            TapAndLook("fieldobject_slingshot(Clone)");
            Assert.Equal("MagicWand_Guruguru", Motion(figure));
            // Pulls back 150 pixels below the slingshot's screen point, which fires the shot.
            Assert.True(Host.Drag("fieldobject_slingshot(Clone)", UnityEngine.EventSystems.StandInPointer.ScreenPointOf(slingshot) - new Vector2(0, 150)));
            Assert.Equal("MagicWand_Shot", Motion(figure));
            var shot = Object.FindObjectOfType<SlingshotBullet>();
            var pulled = shot.transform.position;
            EngineLoop.RunFrames(5);
            // The shot must have moved within five frames of the release.
            Assert.NotEqual(pulled, shot.transform.position);
            // Waits up to 600 frames for the slingshot's resolve.
            for (int frame = 0; Sent("POST /api/users/@me/field-objects/111/resolve") == 0 && frame < 600; frame++) EngineLoop.RunFrames(1);
            Look();
            Assert.Equal(1, Sent("POST /api/users/@me/field-objects/111/resolve"));
            Assert.True(OutingBrain.Instance.IsIdle);
        }

        // Another player starts the rock that needs one more to push (their TaskInfoRpc): their help balloon takes the user's
        // tap to the join, and the rock moves when the host ends it (their FinishNotifyRpc).
        [Fact]
        public void AnotherPlayersTaskIsJoinedFromTheirHelpBalloonAndAccomplished()
        {
            EnterTheField();
            var other = AddPlayer(3, out _);
            Look();
            var rock = Object.FindObjectOfType<PushTaskObjectController>();
            var view = rock.GetComponent<PhotonView>();
            // Runs TaskInfoRpc as sent by the other player. It reports task 5009 on this rock,
            // with that player taking part at the rock's current action point.
            view.ExecuteRpc("TaskInfoRpc", new object[] { 5009L, 1, -1L, 1, new Selririx.Pocoran.Controllers.ParticipationInfo(rock.GetCurrentActionPoint(), other), other }, other);
            string screen = Look();
            Assert.Contains("text \"あと1人\"", screen);
            // the help balloon (the greeting balloon over the same figure is made from the same prefab)
            var help = Object.FindObjectsOfType<Selririx.Pocoran.Controllers.Quest.PlayerBalloonController>().Single(b => b.image.sprite != null && b.image.sprite.name == "outing_help");
            UnityEngine.EventSystems.StandInPointer.Click(help.gameObject);
            Look();
            Assert.Equal(1, Sent("POST /api/users/@me/field-tasks/5009/join"));
            // The join makes two participants: the other player and the user.
            Assert.Equal(2, rock.JoinCount);
            Assert.Equal("PlayTask", OutingBrain.Instance.fsm.ActiveStateName);
            // The finish RPC for task 5009 makes the user send its accomplish and turns the rock's
            // taps off.
            view.ExecuteRpc("FinishNotifyRpc", new object[] { 5009L, true }, other);
            Look();
            Assert.Equal(1, Sent("POST /api/users/@me/field-tasks/5009/accomplish"));
            Assert.False(rock.TapEnable);
            Assert.True(OutingBrain.Instance.IsIdle);
        }

        /// <summary>
        /// Counts requests, so callers can demand a request exactly once or wait until it first
        /// appears.
        /// </summary>
        int Sent(string request)
        {
            return Host.Server.Requests.Count(r => r.ToString() == request);
        }

        [Fact]
        public void AFieldTaskIsPreparedStartedAndAccomplished()
        {
            EnterTheField();
            string screen = TapAndLook("fieldobject_switch(Clone)");
            Assert.Contains("text2 \"必要ポイント：5pt\"", screen);
            // While the task's confirm popup is open, the brain's state is "Task"; Button1 goes on
            // to prepare, start and accomplish.
            Assert.Equal("Task", OutingBrain.Instance.fsm.ActiveStateName);
            TapAndLook("simpleImageConfirmPopupPrefab(Clone)/Button1");
            Assert.Equal(1, Sent("POST /api/users/@me/field-objects/102/prepare"));
            Assert.Equal(1, Sent("POST /api/users/@me/field-objects/102/start"));
            Assert.Equal(1, Sent("POST /api/users/@me/field-tasks/5002/accomplish"));
            Assert.True(OutingBrain.Instance.IsIdle);
        }

        [Fact]
        public void AResolvedTaskGivesItsCandyAndComesBackForDiamondsOrAfterItsRecastTime()
        {
            string server = Copy("server");
            string status = Path.Combine(server, "GET", "api", "users", "@me", "status.json");
            // The user's diamonds are set to 10, whatever spacing follows the colon, so the
            // recast's cost shows as a drop to 5.
            File.WriteAllText(status, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(status), "\"diamond\": *\\d+", "\"diamond\": 10"));
            EnterTheField(server);
            string screen = TapAndLook("fieldobject_food(Clone)");
            // Each resolve adds 30 to the shown value, from 100 (the value a refused resolve
            // leaves) to 130, 160 and 190.
            Assert.Contains("txtValue \"130\"", screen);
            screen = TapAndLook("fieldobject_food(Clone)");
            // A second tap on a resolved object shows its remaining time instead of resolving
            // again.
            Assert.Contains("txtTime \"00:00:", screen);
            Assert.Equal(1, Sent("POST /api/users/@me/field-objects/101/resolve"));
            TapAndLook("timeBarPopupPrefab(Clone)/btnPromote");
            screen = TapAndLook("diamondConfirmPopupPrefab(Clone)/Button0");
            Assert.Equal(1, Sent("POST /api/users/@me/field-objects/101/recast"));
            Assert.Contains("txtValue \"5\"", screen);
            screen = TapAndLook("fieldobject_food(Clone)");
            Assert.Contains("txtValue \"160\"", screen);
            TapAndLook("fieldobject_food(Clone)");
            Assert.Equal(2, Sent("POST /api/users/@me/field-objects/101/resolve"));
            // 1200 frames let the recast time pass, so the next tap resolves a third time.
            EngineLoop.RunFrames(1200);
            screen = TapAndLook("fieldobject_food(Clone)");
            Assert.Equal(3, Sent("POST /api/users/@me/field-objects/101/resolve"));
            Assert.Contains("txtValue \"190\"", screen);
        }

        [Fact]
        public void AResolveThatTheServerRefusesSaysSoAndGivesNothing()
        {
            string server = Copy("server");
            // A 400 on object 101's resolve must show the failure alert, keep the value at 100 and
            // leave the brain idle.
            File.WriteAllText(Path.Combine(server, "POST", "api", "users", "@me", "field-objects", "101", "resolve.json.status"), "400");
            EnterTheField(server);
            string screen = TapAndLook("fieldobject_food(Clone)");
            Assert.Contains("txtMessage \"通信に失敗しました。\"", screen);
            Assert.Contains("txtValue \"100\"", screen);
            Assert.True(OutingBrain.Instance.IsIdle);
        }

        [Fact]
        public void ARaidBossFromTheInitAnswerIsPolledAttackedAndEnds()
        {
            string server = Copy("server");
            EnterTheField(server);
            var boss = Object.FindObjectOfType<RaidBaseController>();
            Assert.Equal(701, boss.Id);
            // More than one boss post shows the boss is polled repeatedly.
            Assert.True(Sent("POST /api/users/@me/boss/701") > 1);
            bool hit = false;
            UniRx.ObservableSubscribeExtensions.Subscribe(boss.OnTryAddCountAsObservable, x => hit = x);
            // the first tap aims at the boss, the next (standing by it) attacks
            TapAndLook("raid_boss(Clone)/raidCollider");
            TapAndLook("raid_boss(Clone)/raidCollider");
            Assert.True(hit);
            // Rewriting the answer as achieved ends the boss at the next poll.
            File.WriteAllText(Path.Combine(server, "POST", "api", "users", "@me", "boss", "701.json"),
                "{\"entry\":{\"result\":{\"bossInstanceId\":701,\"status\":\"achieved\",\"currentCount\":3,\"countToArchieve\":3}}}");
            Look();
            // Unity's == also reports a destroyed object as null, which Assert.Null would not see.
            Assert.True(boss == null);
        }

        [Fact]
        public void AFieldThatCannotBeReadStopsInPreloadWithTheAlert()
        {
            string server = Copy("server");
            StartInTheRoom(server);
            // The status is written after the Room has loaded, so only the field read fails and
            // the player stops in Preload.
            File.WriteAllText(Path.Combine(server, "POST", "api", "v2", "users", "@me", "field", "1.json.status"), "500");
            string screen = TapAndLook("bottomMenu/btnTreasure");
            Assert.Equal("Preload", Host.ActiveScene);
            Assert.Contains("message \"通信エラーが発生しました", screen);
        }
    }
}
