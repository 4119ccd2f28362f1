/*
 * Runs a rock-paper-scissors task against a character. Start points the canvas at the blur camera,
 * starts the idle balloon cycle and binds each of myJankenist's three buttons to Pon with its hand
 * type. OnTaskStart fixes the camera and calls JanKen, which shows the choice panel and a shout. A
 * button press runs Pon, which picks the opponent's hand and shows both; after ponDisplayTime it
 * either loops back to JanKen on a tie or plays the result animations and message. Closing the
 * message applies the outcome and reports completion, and OnTaskEnd releases the camera and
 * restores the player.
 */
using System;
using UnityEngine;
using UniRx;
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Common;

namespace Selririx.Pocoran.Controllers.Quest {
    /// <summary>
    /// (タスク)じゃんけんイベント.
    /// </summary>
    public class Janken : TaskObjectBaseController {

        /// <summary>
        /// Result values double as indexes into playerResultAnimes and the message list: Win is 0
        /// and Lose is 2. Even never reaches them.
        /// </summary>
        public enum Result : int { Win, Even, Lose }
        public enum Target : int { I, You }
        /// <summary>
        /// The order is Rock, Scissors, Paper. Balloon sprites, hand slots and the opponent's
        /// random index all rely on 0, 1 and 2 in this order.
        /// </summary>
        public enum Type : int { Rock, Scissors, Paper }

        /// <summary>
        /// In development builds, a value of 0 or above fixes the opponent's hand to that index
        /// instead of a random one.
        /// </summary>
        [SerializeField] int millenniumEye = -1;
        [SerializeField] float balloonDuration = 1.5f;
        [SerializeField] float ponAnimeDuration = 0.17f;
        public float PonAnimeDuration { get { return ponAnimeDuration; } }
        [SerializeField] Ease ponAnimeEase = Ease.OutQuart;
        public Ease PonAnimeEase { get { return ponAnimeEase; } }
        /// <summary>
        /// Jankenist.Select applies the first scale instantly and tweens to each later one in turn.
        /// </summary>
        [SerializeField] Vector3[] ponAnimeScales = new Vector3[] {
            new Vector3(2.2f, 2.2f, 0), new Vector3(1.9f, 1.9f, 0), new Vector3(2f, 2f)
        };
        public Vector3[] PonAnimeScales { get { return ponAnimeScales; } }
        [SerializeField] float ponDisplayTime = 2f;

        [SerializeField] Selririx.Pocoran.Controller.TapMessageViewer messenger;
        [SerializeField] ObstacleEnabler obstacleEnabler;
        /// <summary>
        /// Each entry gives its Teleporter a percent chance of being triggered on a loss. Pon adds
        /// the chances up in array order.
        /// </summary>
        [SerializeField] Eliminate[] eliminates;
        [Serializable] class Eliminate { public int Percent; public Teleporter Teleporter; }
        [SerializeField] SkeletonAnimation chara;
        [SerializeField] string charaDefaultAnime = "default";
        [SerializeField] string charaCryAnime = "regret";
        [SerializeField] string charaPonAnime = "pon";
        [SerializeField] string charaPonWinAnime = "from_pon_to_regret";
        [SerializeField] string charaPonLoseAnime = "from_pon_to_default";

        [SerializeField] JankenBalloon balloon;
        [SerializeField] Canvas canvas;

        [SerializeField] Animation jankenShout;
        [SerializeField] Animation ponShout;
        [SerializeField] Animation aikodeShout;
        [SerializeField] Animation shoShout;

        [SerializeField] Jankenist myJankenist;
        [SerializeField] Jankenist yourJankenist;

        [SerializeField] string playerPonAnime = "MagicWand_Shot";

        /// <summary>
        /// Indexed by Result, so only entries 0 and 2 are used.
        /// </summary>
        [SerializeField] string[] playerResultAnimes = new string[]
            { "Glad",
             "Glad",
             "Sad" };

        /// <summary>
        /// True after a tie. It selects the aikode and sho shout variants for the replay and is
        /// reset in OnTaskStart.
        /// </summary>
        bool isEven;
        public bool HasMillenniumEye { get { return GlobalSettings.IsDevelopment && millenniumEye >= 0; } }

        public override bool RequiredStart { get { return false; } }
        public override bool Cancellation { get { return false; } }

        public OutingPlayerController Player { get { return OutingPlayerManager.Instance.PlayerController; } }
        public CameraMoveManager Camera { get { return CameraMoveManager.Instance; } }

        void Start() {
            canvas.worldCamera = Selririx.Framework.SingletonMonoBehaviour<BlurManager>.Instance.uiBlur.GetComponent<UnityEngine.Camera>();
            balloon.Play(balloonDuration);
            for (int i=0; i<3; i++) {
                // Copying i into val gives each button lambda its own value. Capturing the loop
                // variable directly would make every button see its final value, 3.
                Type val = (Type)i;
                myJankenist[i].Button.onClick.AddListener(() => { Pon(val); });
            }
        }

        public override void OnTaskStart() {
            IsParticipating = true;
            Camera.FixPostion(true, chara.transform.position, 0.5f);
            Player.Turn(chara.transform.position);
            isEven = false;
            JanKen();
        }
        void JanKen() {
            // The idle balloon is hidden while the player chooses.
            balloon.Stop();
            myJankenist.gameObject.SetActive(true);
            Animation a = isEven ? aikodeShout : jankenShout;
            a.gameObject.SetActive(true);
            a.Play();
            chara.SetAnimation(charaDefaultAnime, true);
            Player.SetAnimation(Player.StandAnimation.motion, true);
        }
        void Pon(Type myType) {
            jankenShout.gameObject.SetActive(false);
            aikodeShout.gameObject.SetActive(false);
            // Both start shouts are hidden first, since either one may be showing.
            Animation a = isEven ? shoShout : ponShout;
            a.gameObject.SetActive(true);
            a.Play();
            chara.SetAnimation(charaPonAnime, false);
            Player.SetAnimation(playerPonAnime, false);

            int myIdx = (int)myType;
            // Select also disables my buttons, so no further choice is taken until Release runs.
            myJankenist.Select(myIdx);

            // Random.Range with int bounds excludes the maximum, so the opponent's index is 0, 1
            // or 2.
            int yourIdx = HasMillenniumEye ? millenniumEye : UnityEngine.Random.Range(0, 3);
            Type yourType = (Type)yourIdx;
            yourJankenist.gameObject.SetActive(true);
            yourJankenist.Select(yourIdx);

            Result result;
            // Each type beats the next one in the cycle: Rock beats Scissors, Scissors beats Paper
            // and Paper beats Rock. The reverse pairs lose and equal types tie.
            if ((myType == Type.Rock && yourType == Type.Scissors) || (myType == Type.Scissors && yourType == Type.Paper) || (myType == Type.Paper && yourType == Type.Rock)) result = Result.Win;
            else if ((myType == Type.Rock && yourType == Type.Paper) || (myType == Type.Scissors && yourType == Type.Rock) || (myType == Type.Paper && yourType == Type.Scissors)) result = Result.Lose;
            else result = Result.Even;

            Observable.Timer(TimeSpan.FromSeconds(ponDisplayTime)).Subscribe(t => {
                ponShout.gameObject.SetActive(false);
                shoShout.gameObject.SetActive(false);

                myJankenist.Release(myIdx);
                myJankenist.gameObject.SetActive(false);

                yourJankenist.Release(yourIdx);
                yourJankenist.gameObject.SetActive(false);

                // A tie restarts the round with the tie shouts. The loop has no limit and ends
                // only on a win or a loss.
                if (result == Result.Even) {
                    isEven = true;
                    JanKen();
                }
                else {
                    int resultIdx = (int)result;
                    Player.SetAnimationKeySync(playerResultAnimes[resultIdx], false);

                    string charaEndAnime = result == Result.Win ? charaPonWinAnime : charaPonLoseAnime;
                    // After a win the character settles into its cry loop; after a loss it returns
                    // to default.
                    string charaDefaltAnime = result == Result.Win ? charaCryAnime : charaDefaultAnime;
                    chara.SetAnimationEx(charaEndAnime, false, () => {
                        chara.SetAnimation(charaDefaltAnime, true);
                    });

                    messenger
                        .Open()
                        .SetMessageIdx(resultIdx)
                        .OnClose(() => {
                            // A win switches the obstacle and hides the balloon. A loss may
                            // trigger one teleporter and restarts the balloon cycle.
                            if (result == Result.Win) {
                                obstacleEnabler.Change();
                                balloon.Stop();
                            } else {
                                // p runs from 1 to 100, and the first entry whose running total
                                // reaches p fires. With Percents 30 and 50, p 45 picks the second
                                // entry, and p above 80 picks none.
                                int p = UnityEngine.Random.Range(1, 101);
                                int total = 0;
                                for (int i = 0; i < eliminates.Length; i++) {
                                    total += eliminates[i].Percent;
                                    if (p <= total) {
                                        eliminates[i].Teleporter.Fly();
                                        break;
                                    }
                                }
                                balloon.Play(balloonDuration);
                            }
                            // Completion is reported as true for both a win and a loss.
                            FinishNotify(true, "accomplished");
                        });
                }
            });
        }

        public override void OnTaskEnd() {
            IsParticipating = false;
            Camera.FixPostion(false, default(Vector3), 0.5f);
            Player.SetAnimationKeySync(Player.StandAnimation.motion, true);
            Player.Turn(chara.transform.position);
        }
    }
}
