/*
 * Makes the local player react to a raid: a successful or failed count attempt, and the raid being
 * achieved, each play a synced animation on the player. Start uses the player if it already
 * exists, otherwise it waits for the first connected player owned by this client, and Initialize
 * then subscribes to the raid controller's streams.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Managers.Outing;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// 討伐プレイヤーアニメーションコンポーネント.
    /// </summary>
    public class RaidPlayerAnimationComponent : MonoBehaviour
    {
        /// <summary>
        /// カウント成功アニメーションキー.
        /// </summary>
        [SerializeField]
        private string countSuccessAnimation = "Animal_Normal";

        /// <summary>
        /// カウント失敗アニメーションキー.
        /// </summary>
        [SerializeField]
        private string countFailAnimation = "Che!";

        /// <summary>
        /// 達成アニメーションキー.
        /// </summary>
        [SerializeField]
        private string achievedAnimation = "Glad";

        // ---- protected -------------------------------------------------------

        /// <summary>
        /// 初期化処理.
        /// </summary>
        private void Start()
        {
            var player = SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController;
            // When the player is not created yet, only the first connected player whose photonView
            // is owned here is used; later connections are ignored.
            if (player != null)
            {
                Initialize(player);
            }
            else
            {
                SingletonMonoBehaviour<OutingPlayerManager>.Instance.OnOutingPlayerConnectedAsObservable
                    .Where(x => x.photonView.isMine)
                    .FirstOrDefault()
                    .Subscribe(x => Initialize(x))
                    .AddTo(this.gameObject);
            }
        }

        /// <summary>
        /// プレイヤー生成後の初期化処理.
        /// </summary>
        private void Initialize(OutingPlayerController myPlayer)
        {
            var raidController = GetComponent<RaidBaseController>();

            // Each count attempt maps its success flag to one of the two animation keys.
            raidController.OnTryAddCountAsObservable.Select(x => x ? countSuccessAnimation : countFailAnimation)
                .Subscribe(x => myPlayer.SetAnimationKeySync(x, false, null, false))
                .AddTo(this.gameObject);

            // The achieved animation plays only if IsStand is true when the status turns
            // "achieved"; otherwise the event passes with no animation.
            raidController.Status.Where(x => x == "achieved" && myPlayer.IsStand())
                .Subscribe(x => myPlayer.SetAnimationKeySync(achievedAnimation, false, null, false))
                .AddTo(this.gameObject);
        }
    }
}
