/*
 * Tints renderers by the current phase of one contest, using an inspector table with a default
 * color for unlisted phases. Each non-null state from the schedule stream recolors every renderer.
 * When the stream completes, the renderers switch to the grayscale material.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using UnityEngine;
using UniRx;

namespace Selririx.Pocoran.Controller {
    /// <summary>
    /// コンテストフェーズに応じて色を変える
    /// </summary>
    public class ChangeableContestColor : CustomMonoBehaviour {
        [SerializeField]
        private long contestId;

        [SerializeField]
        private Material grayScaleMaterial;

        [SerializeField]
        private Renderer[] targetRenderers;

        [SerializeField]
        private ContestPhaseColorPair[] phaseColors;

        [SerializeField]
        private Color defaultColor;

        void Start () {
            // コンテスト状態取得
            var contest_state = SingletonMonoBehaviour<ContestScheduleManager>.Instance.GetContestState(contestId);
            // Null states are filtered out, so the previous color stays in place.
            contest_state.Where(c => c != null)
                .Subscribe(c => SetColor(GetPhaseColor(c.phase)),
                    () => SetMaterial(grayScaleMaterial));
        }

        /// <summary>
        /// 現在フェーズに応じたColorを適用
        /// </summary>
        public void SetColor (Color color) {
            for (var i = 0; i < targetRenderers.Length; i++) {
                // Renderer.material returns a per-renderer instance, so the tint does not change a
                // shared material asset.
                targetRenderers[i].material.color = color;
            }
        }

        /// <summary>
        /// マテリアルを変える
        /// </summary>
        /// <param name="material">Material.</param>
        public void SetMaterial(Material material) {
            for (var i = 0; i < targetRenderers.Length; i++) {
                targetRenderers[i].material = material;
            }
        }
        /// <summary>
        /// フェーズからカラーを得る
        /// </summary>
        public Color GetPhaseColor (ContestPhase phase) {
            // The first pair whose phase matches wins. Later duplicates are ignored, and a phase
            // with no pair gets defaultColor.
            for (var i = 0; i < phaseColors.Length; i++) {
                var pair = phaseColors[i];
                if (pair.phase == phase) {
                    return pair.color;
                }
            }
            return defaultColor;
        }

        /// <summary>
        /// コンテストフェーズとカラーのペア
        /// </summary>
        [Serializable]
        class ContestPhaseColorPair {
            public ContestPhase phase;
            public Color color;
        }
    }
}
