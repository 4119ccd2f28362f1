/*
 * On Awake, moves the background particle Renderers found through particleDir to the
 * contents_low_effect sorting layer. GetComponentsInChildren skips inactive objects by default, so
 * those keep their layer.
 */
using UniLinq;
using UniRx;
using UnityEngine;
using Selririx.Framework;

namespace Selririx.Pocoran.Controllers
{
    // アウティング背景エフェクトのコントローラクラス
    public class OutingBackgroundController : CustomMonoBehaviour
    {
        // パーティクルの格納フォルダ
        public Transform particleDir;

        // シェーダーのパス
        public string shaderPath;

        private void Awake()
        {
            // パーティクルのすべてのレンダラーを取得(親は含まない)
            var renderers = particleDir.GetComponentsInChildren<Renderer>();
            // レイヤーをエフェクト用に変更
            foreach (var x in Enumerable.Range(0, renderers.Length)) {
                renderers[x].sortingLayerName = "contents_low_effect";
            }
        }
    }
}
