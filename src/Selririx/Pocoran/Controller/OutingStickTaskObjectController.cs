/*
 * Drives a task object that needs no press to start: joining players get a wand animation and a
 * tip effect, and the local player also gets a timing gauge. When the local player taps the gauge,
 * the gauge score scales the player's CodePoint. GetCurrentEffect turns that value into an effect
 * tier, which sets the particles, jump height, timings and colour. After delaySecond, an RPC sent
 * through the server makes every client run OnPunyuJumpRpc, which bounces the punyu object and
 * then clears the attached effects. Fields such as ps2Instanse, attachement and timingGuage hold
 * instances created in PlayAnimation and are destroyed later by the tap handler or the RPC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using DG.Tweening;
using UniRx;

using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Controller {
    /// <summary>
    /// 指さして開始のタスクオブジェクトコントローラ
    /// </summary>
    public class OutingStickTaskObjectController : SceneTaskObjectBaseController {
        /// <summary>
        /// 指さしジャンプエフェクトのパターン
        /// </summary>
        [SerializeField]
        List<PunyuJumpAmusementEffect> punyuJumpAmusementEffects;
        /// <summary>
        /// ぷにゅープライオブジェクト
        /// </summary>
        [SerializeField]
        GameObject punyuObj;
        /// <summary>
        /// アタッチするエフェクトのプレハブ
        /// </summary>
        [SerializeField]
        AttachementEffectController attachementPrefab;

        /// <summary>
        /// タイミングゲージのプレハブ
        /// </summary>
        [SerializeField]
        TimingGuage timingGuagePrefab;
        
        /// <summary>
        /// プレイ時のアニメーション
        /// </summary>
        [SerializeField]
        string entryAniamtion = "MagicWand_Guruguru";
        
        /// <summary>
        /// プレイヤーのアニメーション
        /// </summary>
        [SerializeField]
        string playerAniamtion = "MagicWand_Shot";
        /// <summary>
        /// タイミングゲージの座標
        /// </summary>
        [SerializeField]
        Vector3 timingGuagePosition = new Vector3(-1.25f, 4f, 0f);
        
        /// <summary>
        /// ナイスタイミング成功エフェクトのプレハブ
        /// </summary>
        [SerializeField]
        ParticleSystem betterSuccessPrefab;
        /// <summary>
        /// ナイスタイミング成功エフェクトの座標
        /// </summary>
        [SerializeField]
        Vector3 betterSuccessPos = new Vector3(0f, 0f, 0f);
        
        /// <summary>
        /// パーフェクトタイミング成功エフェクトのプレハブ
        /// </summary>
        [SerializeField]
        ParticleSystem bestSuccessPrefab;
        /// <summary>
        /// パーフェクトタイミング成功エフェクトの座標
        /// </summary>
        [SerializeField]
        Vector3 bestSuccessPos = new Vector3(0f, 0f, 0f);
        
        /// <summary>
        /// プレイヤーにアタッチしたエフェクト
        /// </summary>
        AttachementEffectController attachement;
        /// <summary>
        /// ぷにゅープレイのオブジェクトのRenderer
        /// </summary>
        Renderer punyuRenderer;
        /// <summary>
        /// ぷにゅープレイのオブジェクトの初期座標
        /// </summary>
        Vector3 punyuDefaultPosition;
        /// <summary>
        /// タイミングゲージ
        /// </summary>
        TimingGuage timingGuage;

        /// <summary>
        /// ジャンプ時のエフェクトのインスタンス
        /// </summary>
        ParticleSystem ps1Instanse;
        /// <summary>
        /// 先端のエフェクトのインスタンス
        /// </summary>
        ParticleSystem ps2Instanse;
        
        /// <summary>
        /// ソーティングオーダーを操作するRendererのリスト
        /// </summary>
        [SerializeField]
        List<Renderer> resourceRenderers;
        /// <summary>
        /// 成功エフェクトのインスタンス
        /// </summary>
        ParticleSystem successEffect;
        /// <summary>
        /// プレイヤーの位置が変わる必要があるかどうかを表すプロパティ
        /// </summary>
        [SerializeField]
        bool isMoveNeccessary = true;
        /// <summary>
        /// ジャンプ中に加算するソーティングオーダー
        /// </summary>
        [SerializeField]
        int punyuJumpSortingOrder = 1000;
        /// <summary>
        /// エフェクト表示までに待つ時間
        /// </summary>
        [SerializeField]
        float delaySecond = 0.5f;

        /// <summary>
        /// 開始操作が必要かどうかを表すプロパティ
        /// </summary>
        public override bool RequiredStart => false;
        /// <summary>
        /// 途中キャンセルが可能かどうかを表すプロパティ
        /// </summary>
        public override bool Cancellation => false;
        /// <summary>
        /// プレイヤーの位置が変わる必要があるかどうかを表すプロパティ
        /// </summary>
        public override bool IsMoveNecessary => isMoveNeccessary;
            
        /// <summary>
        /// 成功時にプレイヤーが再生するアニメーションの名前
        /// </summary>
        [SerializeField]
        string exitAnimation = "Glad";
        
        /// <summary>
        /// 初期化時に呼ばれるメソッド
        /// </summary>
        /// <param name="parent">タスクオブジェクトのオーナーコントローラ</param>
        /// <param name="fieldObject">タスクオブジェクトのフィールドオブジェクト</param>
        /// <param name="mappedFieldObject">タスクオブジェクトのマッピングされたフィールドオブジェクト</param>
        public override void Initialize(Transform parent, FieldObject fieldObject, MappedFieldObject mappedFieldObject)
        {
            // OnPunyuJumpRpc adds jumpValue to this resting local position for the jump and
            // returns the object to it afterwards.
            punyuDefaultPosition = punyuObj.transform.localPosition;
            punyuRenderer = punyuObj.GetComponent<Renderer>();

            base.Initialize(parent, fieldObject, mappedFieldObject);
        }

        /// <summary>
        /// ポインタを押した時に呼ばれるメソッドを設定する
        /// </summary>
        protected override void SetPointerDownEvent()
        {
        }

        /// <summary>
        /// ポインタを離した時に呼ばれるメソッドを設定する
        /// </summary>
        protected override void SetPointerUpEvent()
        {
        }
        /// <summary>
        /// プレイ時のアニメーションを再生する
        /// </summary>
        /// <param name="player">プレイヤーコントローラ</param>
        /// <param name="participationInfo">参加情報</param>
        /// <param name="inplay">指さしタスクオブジェクトに参加している最中かどうか</param>
        protected override void PlayAnimation(OutingPlayerController player, ParticipationInfo participationInfo, bool inplay) {
            // Only the local player's branch creates the timing gauge and sends the jump RPC.
            // Other participants only get the visual setup.
            if (participationInfo.IsMine) {
                attachement = Attache(player, participationInfo.actionPoint);
                var baseCodePoint = OutingPlayerManager.Instance.PlayerCodePoint;
                var currentEffect = GetCurrentEffect(baseCodePoint);

                player.SkeletonAnimation.SetAnimationEx(entryAniamtion, true);
                // The ps2Instanse null check stops a second tip effect being created if
                // PlayAnimation runs again while one still exists.
                if (currentEffect.ps2 != null && ps2Instanse == null) {
                    ps2Instanse = Instantiate(currentEffect.ps2);
                    ps2Instanse.transform.SetParent(player.Pivot, false);
                    ps2Instanse.Play();
                }
                timingGuage = CreateTimingGuage();
                // Declared as null first so that the completion callback below can refer to the
                // subscription it belongs to.
                IDisposable jumpButtonDisposable = null;
                jumpButtonDisposable = timingGuage.OnGuageTapFinishAsObservable
                    .Subscribe(x => {
                        attachement.PlayParticle();

                        // The gauge score scales the player's CodePoint, and the cast truncates;
                        // for example, a base of 800 with Score 0.5 gives 400, which then selects
                        // the effect tier.
                        var codePoint = (long)(baseCodePoint * x.Score);
                        var jumpEffect = GetCurrentEffect(codePoint);
                        if (jumpEffect.ps1 != null) {
                            // The tip effect is stopped here, so the jump particles replace it; it
                            // is destroyed later by the timer or the RPC.
                            if (ps2Instanse != null) {
                                ps2Instanse.Stop();
                            }
                            ps1Instanse = Instantiate(jumpEffect.ps1);
                            ps1Instanse.transform.SetParent(attachement.transform, false);
                            ps1Instanse.Play();
                        }
                        // Once the shot animation ends, a Best or Better result moves on to
                        // exitAnimation. The subscription is then disposed, so later gauge events
                        // no longer start another jump.
                        player.SetAnimationKeyExSync(playerAniamtion, false, () => {
                            if (x.IsBestSuccess || x.IsBetterSuccess) {
                                player.SetAnimationKeySync(exitAnimation);
                            }
                            jumpButtonDisposable.Dispose();
                        });
                        PlaySuccessEffect(x.SuccessLevel);
                        // Waits delaySecond so the RPC, the finish notice and the cleanup happen
                        // after the shot has started. AllViaServer means the sender also gets
                        // OnPunyuJumpRpc through the server, the same as every other client.
                        Observable.Timer(TimeSpan.FromSeconds(delaySecond))
                            .Subscribe(__ => {
                                photonView.RPC("OnPunyuJumpRpc", PhotonTargets.AllViaServer, codePoint, true);
                                // Reports the finish as a success together with the jump level of
                                // the tier chosen from the scaled CodePoint.
                                FinishNotify(true, jumpEffect.punyuJumpLevel);
                                if (ps2Instanse != null) {
                                    Destroy(ps2Instanse.gameObject);
                                }
                                if (timingGuage != null) {
                                    Destroy(timingGuage.gameObject);
                                }
                            });
                    });
            } else {
                // A remote participant's view passes CodePoint 0, so it selects the first tier
                // whose threshold is at least 0, or the last tier.
                player.SetAnimation(entryAniamtion, true);
                attachement = Attache(player, participationInfo.actionPoint);

                var currentEffect = GetCurrentEffect(0);
                if (currentEffect.ps2 != null && ps2Instanse == null) {
                    ps2Instanse = Instantiate(currentEffect.ps2);
                    ps2Instanse.transform.SetParent(player.Pivot, false);
                    ps2Instanse.Play();
                }
            }
        }
        
        /// <summary>
        /// プレハブのソーティングオーダーを設定する
        /// <remarks>
        /// このコントローラはプレハブのソーティングオーダーを操作する必要があります。
        /// 通常のソーティングではプレイ地面より場合によって上に表示されたり、
        /// 場合によって下に表示されて問題となるため操作できるようにしています。
        /// </remarks>
        /// </summary>
        /// <param name="sortingOrder">加算するソーティングオーダー</param>
        /// <param name="index">インデックス</param>
        public override void SetSortingOrder(int sortingOrder, int index = 0) {
            // A null or empty list makes this call do nothing.
            if (resourceRenderers == null || resourceRenderers.Count <= 0){
                return;        
            }
            for (var i = 0; i < resourceRenderers.Count; i++){
                // The value is added, not assigned, so two calls with 10 raise each renderer by 20
                // in total.
                resourceRenderers[i].sortingOrder += sortingOrder;
            }
        }

        /// <summary>
        /// タイミングゲージを生成する
        /// </summary>
        /// <returns>生成されたゲージ</returns>
        TimingGuage CreateTimingGuage() {
            var timingGuage = Instantiate(timingGuagePrefab);
            var commonCanvasInfo = CommonCanvasManager.Instance.GetCommonCanvasInfo("WorldSpaceCanvas.Low.Panel.TimingGuageCanvas");
            // The gauge is placed under the shared world-space canvas. Scale and local position
            // are reset first, then the world position is set to this object's position plus
            // timingGuagePosition; that last step decides where the gauge ends up.
            timingGuage.transform.SetParent(commonCanvasInfo.Rect);
            timingGuage.transform.localScale = Vector3.one;
            timingGuage.transform.localPosition = Vector3.zero;
            var v = transform.position + timingGuagePosition;
            timingGuage.transform.position = v;
            timingGuage.Initialize();
            return timingGuage;
        }
        /// <summary>
        /// 全員に、ジャンプのアニメーションを再生するためのネットワークイベント
        /// </summary>
        /// <param name="codePoint">再生するエフェクトを判定するためのCodePoint</param>
        [PunRPC]
        void OnPunyuJumpRpc(long codePoint, bool hasAttachedItem)
        {
            // Each client works out the tier from the CodePoint it received, so all clients show
            // the same colour, height and timing.
            var effect = GetCurrentEffect(codePoint);

            if (punyuObj == null)
            {
                return;
            }

            punyuRenderer.material.SetColor("_Color", effect.color);

            // The sorting order is raised for the whole jump and lowered by the same amount when
            // the descent tween completes, so the net change is zero once the jump ends.
            punyuRenderer.sortingOrder += punyuJumpSortingOrder;

            // The target height is relative to the resting position; for example, jumpValue 2 with
            // a resting y of 0.5 moves the object to y 2.5.
            var upValue = effect.jumpValue + punyuDefaultPosition.y;
            punyuObj.transform.DOLocalMoveY(upValue, effect.jumpUpSecond).SetEase(Ease.OutCirc);

            //ジャンプ自体を待機する
            var seconds = effect.jumpUpSecond + effect.jumpDownDelaySecond;
            // The descent starts jumpUpSecond + jumpDownDelaySecond after the rise begins, which
            // covers the rise plus a hold at the top.
            Observable.Timer(TimeSpan.FromSeconds(seconds))
                      .Subscribe(_ =>
                      {
                          punyuRenderer.material.SetColor("_Color", Color.white);
                          punyuObj.transform.DOLocalMoveY(punyuDefaultPosition.y, effect.jumpDownDelaySecond)
                                  .SetEase(Ease.InCirc)
                                  .OnComplete(() =>
                                  {
                                      punyuRenderer.sortingOrder -= punyuJumpSortingOrder;
                                  });

                          // The local player's RPC passes true, so the attached effect created in
                          // PlayAnimation is destroyed once the descent begins.
                          if (hasAttachedItem)
                          {
                              Destroy(attachement.gameObject);
                          }
                      });
            // The tip effect is removed as soon as the RPC arrives, without waiting for the jump
            // to finish.
            if (ps2Instanse != null) {
                Destroy(ps2Instanse.gameObject);
            }
        }

        /// <summary>
        /// 成功エフェクトを再生する
        /// </summary>
        /// <param name="result">成功レベル</param>
        void PlaySuccessEffect(int result){
            // Only one success effect exists at a time, because the previous one is destroyed
            // before a new one is made.
            if (successEffect != null) {
                Destroy(successEffect.gameObject);
            }

            successEffect = null;
            var v = Vector3.zero;
            // Results other than BEST or BETTER create no effect, and the method returns after the
            // null check below.
            if (result == TimingGuage.BEST){
                successEffect = Instantiate(bestSuccessPrefab);
                v = bestSuccessPos;
            } else if (result == TimingGuage.BETTER){
                successEffect = Instantiate(betterSuccessPrefab);
                v = betterSuccessPos;
            }
            
            if (successEffect == null){
                return;
            }
            // SetParent with worldPositionStays false keeps this local position, so v becomes an
            // offset from this object.
            successEffect.transform.localPosition = v;
            successEffect.transform.SetParent(gameObject.transform, false);
            successEffect.Play();
        }

        /// <summary>
        /// プレイヤーにエフェクトをアタッチする
        /// </summary>
        /// <param name="player">対象のプレイヤー</param>
        /// <param name="actionPoint">アクションポイント</param>
        /// <returns>アタッチしたエフェクト</returns>
        AttachementEffectController Attache(OutingPlayerController player, ActionPoint actionPoint) {
            var col = Instantiate(attachementPrefab);
            // The effect is attached to the player's manekinController at unit scale.
            col.Attach(player.manekinController, Vector3.one);
            return col;
        }

        /// <summary>
        /// 現在のエフェクト情報を返す
        /// </summary>
        /// <param name="codePoint">対象となるユーザーのCodePoint</param>
        /// <returns>指定のCodePointに対応するエフェクト</returns>
        public PunyuJumpAmusementEffect GetCurrentEffect(long codePoint)
        {
            // Picks the first entry whose threshold is at or above codePoint, with the last entry
            // as a catch-all. With thresholds 100, 500 and 1000, a codePoint of 300 picks the
            // second entry and 5000 picks the third. An empty list returns null.
            var r = punyuJumpAmusementEffects
                .Where((b,i) => codePoint <= b.threshold || i == punyuJumpAmusementEffects.Count - 1)
                .FirstOrDefault();
            return r;
        }
    }
}
