/*
 * Creates an object from Resources at this object's position when it starts and again when it is
 * destroyed; both paths default to a smoke effect.
 */
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// 開始時、終了時にリソースからオブジェクトを生成するスポーナー.
    /// </summary>
    public class ResourcesSpawerOnStartAndDestroy : MonoBehaviour
    {
        /// <summary>
        /// 開始時に生成するオブジェクトのパス.
        /// </summary>
        [SerializeField]
        private string spawnObjectOnStartPath = "Particles/Effect/Smoke";

        /// <summary>
        /// 終了時に生成するオブジェクトのパス.
        /// </summary>
        [SerializeField]
        private string spawnObjectOnDestroyPath = "Particles/Effect/Smoke";

        // ---- protected -------------------------------------------------

        /// <summary>
        /// 初期化処理.
        /// </summary>
        private void Start()
        {
            // An empty path turns off the spawn on that side.
            if (!string.IsNullOrEmpty(spawnObjectOnStartPath))
            {
                // The loaded asset is cast to GameObject, so the path must name a GameObject
                // prefab.
                var spawmObj = (GameObject)Instantiate(Resources.Load(spawnObjectOnStartPath));
                spawmObj.transform.position = this.transform.position;
            }
        }

        /// <summary>
        /// 破棄時処理.
        /// </summary>
        private void OnDestroy()
        {
            // OnDestroy also runs when the scene unloads, so the object is spawned then as well.
            if (!string.IsNullOrEmpty(spawnObjectOnDestroyPath))
            {
                var spawmObj = (GameObject)Instantiate(Resources.Load(spawnObjectOnDestroyPath));
                spawmObj.transform.position = this.transform.position;
            }
        }
    }
}
