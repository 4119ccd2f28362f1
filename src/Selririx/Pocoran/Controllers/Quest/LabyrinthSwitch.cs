/*
 * Switch object in the maze. It exposes its switch kind, its own door list and a finish stream,
 * which Labyrinth fires once the press has been handled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Selririx.Pocoran.Controllers.Outing;

namespace Selririx.Pocoran.Controllers.Quest
{
    public class LabyrinthSwitch : NonTaskObjectBaseController
    {
        // switchTypeの定義
        public enum SwitchType
        {
            Toggle,         // 使用するオブジェクトそれぞれについて切り替え
            Random,         // 使用するオブジェクトそれぞれについてランダムで切り替え
            AllToggle,      // 全体に対して一括で切り替え （Toggleを置き換え）
            AllRandom,      // 全体に対して一括でランダムで切り替え （Randomを置き換え）
            SwitchRandom,   // 全体へのランダムの切り替えスイッチごとに一括で、切り替えスイッチ自体をToggle
            AllSwitchRandom,// 全スイッチの切り替えスイッチを対象に、切り替えスイッチごとランダムでToggle
        }

        /// <summary>
        /// Player animation name that Labyrinth plays when a participant pushes a switch.
        /// </summary>
        public static readonly string PlayerPushAnime = "Switch_On";

        [SerializeField]
        private SwitchType type = SwitchType.Toggle;
        public SwitchType Type { get { return type; } }
        [SerializeField]
        private List<LabyrinthDoor> doors;
        /// <summary>
        /// Used only by Toggle and Random; the All kinds act on every door Labyrinth registered.
        /// </summary>
        public List<LabyrinthDoor> Doors { get { return doors; } }

        Subject<NonTaskObjectBaseController> onFinish = new Subject<NonTaskObjectBaseController>();
        public override IObservable<NonTaskObjectBaseController> OnFinishAsObservable
        {
            get { return onFinish; }
        }
        public override bool Cancellation
        {
            get { return false; } // キャンセル不可
        }

        public void OnFinish()
        {
            // Emits this switch without completing the stream, so it can fire for every press.
            onFinish.OnNext(this);
        }
    }
}
