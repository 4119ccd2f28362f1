/*
 * Gives each player in the skating rink effects chosen from the effect tags in their profile. With
 * no qualifying tag the local player slips at random; the lower tag adds footprints, and the
 * higher tag adds both footprints and a walk effect. Setup waits until the local player and all
 * players exist. It applies effects to the local player directly and to the others after their
 * profiles are fetched, then keeps applying them to players who connect later. For other players,
 * turning the Manekin switch off disables their footprint and walk effect, and turning it on
 * fetches their profile and reapplies both.
 */
using System.Collections;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using UniRx;
using UniLinq;
using UnityEngine;
using Collider = UnityEngine.Collider;

namespace Selririx.Pocoran.Controllers
{
    /// <summary>
    /// 溜まり場「スケートリンク」にアタッチする. プレイヤー毎のエフェクト、エモートを管理する.
    /// </summary>
    public class SkatingRink : CustomMonoBehaviour
    {
        /// <summary>
        /// These tags are matched against the profile's manekinEffect entries, and the rank 3 tag
        /// is tested before the rank 2 tag.
        /// </summary>
        [SerializeField]
        private string MANEKIN_EFFECT_RANK2 = "manekinEffect:skating_rank2";
        [SerializeField]
        private string MANEKIN_EFFECT_RANK3 = "manekinEffect:skating_rank3";
        [SerializeField]
        private IFootPrint footPrintPrefab;
        [SerializeField]
        private PlayingArea slipArea;
        [SerializeField]
        private bool isSlipAreaLimited = true;
        [SerializeField]
        private SkatingWalkEffect walkEffectPrefab;
        [SerializeField]
        private string slipAnimation = "FallDown";
        [SerializeField]
        private int slipPercentag = 20;
        [SerializeField]
        private float slipCheckInterval = 1.0f;

        /// <summary>
        /// These are the ranks returned by GetEffectRank. The footprint and walk-effect checks use
        /// a lower bound, so rank 2 gets both, while slip applies only at exactly 0.
        /// </summary>
        private static readonly int THRESHOLD_SLIP = 0;
        private static readonly int THRESHOLD_FOOT_PRINT = 1;
        private static readonly int THRESHOLD_WALK_EFFECT = 2;

        SkatingWalkEffect _walkEffect;

        private void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
                StartCoroutine(InnerInit());
        }

        private IEnumerator InnerInit()
        {
            // The local controller and the other players' controllers are read only after both
            // conditions hold.
            yield return new WaitUntil(() => OutingPlayerManager.Instance.PlayerController != null);
            yield return new WaitUntil(() => OutingPlayerManager.Instance.IsInstantiateAll());

            var myPlayer = OutingPlayerManager.Instance.PlayerController;
            var myProfile = UserDataManager.Instance.GetProfile();

            // Slip is applied only to the local player, since its timer checks the local
            // controller's movement.
            TryApplySlipEffect(myProfile, myPlayer);
            TryApplyFootPrint(myProfile, myPlayer);
            TryApplyWalkEffect(myProfile, myPlayer);

            var existsOthers = OutingPlayerManager.Instance.OtherPlayerControllers;
            for (int i = 0; i < existsOthers.Count; i++)
            {
                var other = existsOthers[i];

                // Other players' profiles arrive through a callback, so their effects appear only
                // after the fetch completes; fetch errors are only logged.
                OtherUserDataManager.Instance.Get(other.UserId,
                    otherUserInformation =>
                    {
                        var otherProfile = otherUserInformation.userProfile;
                        TryApplyFootPrint(otherProfile, other);
                        TryApplyWalkEffect(otherProfile, other);
                    }, Debug.LogException);
            }

            OutingPlayerManager.Instance.OnOutingPlayerConnectedAsObservable
                .Subscribe(anyPlayer =>
                {
                    // The local user reuses the profile read at setup instead of fetching it
                    // again.
                    if (anyPlayer.IsLoginUser)
                    {
                        TryApplyFootPrint(myProfile, myPlayer);
                        TryApplyWalkEffect(myProfile, myPlayer);
                    }
                    else
                    {
                        OtherUserDataManager.Instance.Get(anyPlayer.UserId,
                            otherUserInformation =>
                            {
                                var otherProfile = otherUserInformation.userProfile;
                                TryApplyFootPrint(otherProfile, anyPlayer);
                                TryApplyWalkEffect(otherProfile, anyPlayer);
                            }, Debug.LogException);
                    }
                })
                .AddTo(gameObject);
            
            var otherPlayers = OutingPlayerManager.Instance.OtherPlayerControllers;
            for (int i = 0; i < otherPlayers.Count; i++)
            {
                var otherPlayer = otherPlayers[i];
                
                // Only the other players present at this point get a Manekin switch subscription.
                otherPlayer.OnSwitchManekinAsObservable
                    .Subscribe(x => OnSwitchManekin(otherPlayer, x));
            }
        }

        private void OnSwitchManekin(OutingPlayerController player, bool switchResult)
        {
            // False turns effects off without removing them. True fetches the profile again, so
            // the current rank decides what is re-enabled.
            if (switchResult == false)
            {
                var footPrint = player.gameObject.GetComponentInChildren<IFootPrint>(true);
                if (footPrint != null)
                {
                    footPrint.enabled = false;
                }
                var walkEffect = player.Pivot.GetComponentInChildren<SkatingWalkEffect>();
                if (walkEffect != null)
                {
                    walkEffect.DisableEffect();
                }
            }
            else
            {
                OtherUserDataManager.Instance.Get(player.UserId,
                    info =>
                    {
                        TryApplyFootPrint(info.userProfile, player);
                        TryApplyWalkEffect(info.userProfile, player);
                    }, Debug.LogException);
            }
        }

        /// <summary>
        /// 転倒する
        /// </summary>
        private void TryApplySlipEffect(UserProfile profile, OutingPlayerController player)
        {
            var rank = GetEffectRank(profile);
            if (rank == THRESHOLD_SLIP)
            {
                // Every slipCheckInterval seconds a roll is made, but only while the local player
                // is moving and, when the area is limited, while the player's pivot is inside
                // slipArea. A successful roll stops the player and plays the slip animation.
                Observable.Interval(System.TimeSpan.FromSeconds(slipCheckInterval))
                    .Where(_ => OutingPlayerManager.Instance.PlayerController.IsMoving)
                    .Where(_ => !isSlipAreaLimited || slipArea.IsInArea(player.Pivot.position))
                    .Subscribe(x =>
                    {
                        // The integer range is 1 to 99, so with slipPercentag 20 a roll of 1 to 20
                        // slips: 20 of 99 outcomes, about 20.2%.
                        var per = UnityEngine.Random.Range(1, 100);
                        if (per > slipPercentag) return;
                        player.StopMoving();
                        player.SetAnimationKeySync(slipAnimation, false);
                    })
                    .AddTo(gameObject);
            }
        }

        /// <summary>
        /// 足跡を付ける
        /// </summary>
        private bool TryApplyFootPrint(UserProfile profile, OutingPlayerController player)
        {
            var rank = GetEffectRank(profile);
            if (rank < THRESHOLD_FOOT_PRINT)
            {
                return false;
            }

            // The search includes inactive children, so an existing footprint is re-enabled
            // instead of added a second time.
            var current = player.gameObject.GetComponentInChildren<FootPrint>(true);
            if (current == null)
            {
                var instance = Instantiate(footPrintPrefab);
                instance.Initialize(player);
                instance.transform.SetParent(player.transform);
            }
            else
            {
                current.enabled = true;
            }

            return true;
        }

        /// <summary>
        /// スリップエフェクトを付ける
        /// </summary>
        private bool TryApplyWalkEffect(UserProfile profile, OutingPlayerController player)
        {
            var rank = GetEffectRank(profile);
            if (rank < THRESHOLD_WALK_EFFECT)
            {
                return false;
            }
            
            var effect = player.Pivot.GetComponentInChildren<SkatingWalkEffect>();
            if (effect == null)
            {
                effect = Instantiate(walkEffectPrefab);
                // The effect is parented with its world position kept, so it moves with the pivot.
                // EnableEffect then plays the animation for both new and reused effects.
                effect.transform.SetParent(player.Pivot, true);
                effect.Initialize(player);
            }
            effect.EnableEffect();

            return true;
        }
        
        /// <summary>
        /// もっているマネキンソフトの中から、スケートリンクでのエフェクト閾値を取得する
        /// </summary>
        private int GetEffectRank(UserProfile userProfile)
        {
            if (userProfile.manekinEffect.IsNullOrEmpty())
            {
                return THRESHOLD_SLIP;
            }

            // Rank 3 is tested first, so a profile holding both tags gets 2, and a profile with
            // only other tags falls to 0. For example, only the rank 2 tag gives 1, which adds
            // footprints but neither the walk effect nor slip.
            if (userProfile.manekinEffect.Contains(MANEKIN_EFFECT_RANK3))
            {
                return THRESHOLD_WALK_EFFECT;
            }

            if (userProfile.manekinEffect.Contains(MANEKIN_EFFECT_RANK2))
            {
                return THRESHOLD_FOOT_PRINT;
            }

            return THRESHOLD_SLIP;
        }
        
    }
}
