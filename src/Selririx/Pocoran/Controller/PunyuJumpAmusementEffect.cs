using System;
using UnityEngine;

namespace Selririx.Pocoran.Controller {
    /// <summary>
    /// ぷにゅージャンプのエフェクト設定
    /// </summary>
    [Serializable]
    public class PunyuJumpAmusementEffect {
        /// <summary>
        /// ジャンプのレベル
        /// </summary>
        public string punyuJumpLevel;
        /// <summary>
        /// このエフェクトを使うCodePointの上限
        /// </summary>
        public long threshold;
        /// <summary>
        /// ジャンプの高さ
        /// </summary>
        public float jumpValue;
        /// <summary>
        /// 上昇にかかる時間
        /// </summary>
        public float jumpUpSecond;
        /// <summary>
        /// 下降までの待ち時間
        /// </summary>
        public float jumpDownDelaySecond;
        /// <summary>
        /// 下降にかかる時間
        /// </summary>
        public float jumpDownSecond;
        /// <summary>
        /// ジャンプ時のエフェクト
        /// </summary>
        public ParticleSystem ps1;
        /// <summary>
        /// 先端のエフェクト
        /// </summary>
        public ParticleSystem ps2;
        /// <summary>
        /// ジャンプ中の色
        /// </summary>
        public Color color;
    }
}
