/*
 * Shows the object paired with a contest's current phase and hides the one shown before, on each
 * non-null state from the schedule stream.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using UnityEngine;
using UniRx;
using Selririx.Pocoran.Common;

namespace Selririx.Pocoran.Controller {
    /// <summary>
    /// コンテストフェーズに応じてオブジェクトを切り替える
    /// </summary>
    public class ChangeableContestObject : CustomMonoBehaviour {
        [SerializeField]
        private long contestId;

        [SerializeField]
        private ContestPhaseObjectPair[] phaseObjects;

        private GameObject currentObject;

        void Start () {
            // コンテスト状態取得
            var contest_state = SingletonMonoBehaviour<ContestScheduleManager>.Instance.GetContestState(contestId);
            contest_state.Where(c => c != null)
                .Subscribe(c => {
                    // The previous object is hidden first, so a phase without a pair leaves no
                    // object shown.
                    if (currentObject != null) {
                        currentObject.SetActive(false);
                        currentObject = null;
                    }
                    for (var i = 0; i < phaseObjects.Length; i++) {
                        var pair = phaseObjects[i];
                        // The search stops at the first match, so later pairs with the same phase
                        // are never shown.
                        if (pair.phase == c.phase) {
                            currentObject = pair.gameObject;
                            break;
                        }
                    }
                    if (currentObject != null) {
                        currentObject.SetActive(true);
                    }
                });
        }
    }
}
