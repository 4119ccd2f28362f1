/*
 * Runs a timing-gauge task in which the player raises and rotates takoObj. PlayAnimation starts
 * the flight on every client, attaches an effect to the player and draws a line from takoObj to
 * that attachment. Only the local participant gets a TimingGuage; its tap scores accumulate in
 * _totalScore and are sent by RPC to all clients, which tween the object to the tier target. The
 * finish RPC reports the result through FinishNotify only on the client that owns the gauge and
 * plays a tier effect on every client. After takoJumpDownSecond it resets the object and removes
 * the attachment and the line.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using UniRx;
using UnityEngine;
using DG.Tweening;


namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// タコアゲタスク
    /// </summary>
    public class TakoageTaskObjectController : SceneTaskObjectBaseController
    {
		[SerializeField]
        string entryAnimation = "MagicWand_Guruguru";
        [SerializeField]
        AttachementEffectController attachementPrefab;
        [SerializeField]
        TimingGuage timingGuagePrefab;
        [SerializeField]
        Vector3 timingGuagePosition = new Vector3(0, -2, 0);
        [SerializeField]
        TimingGuageStatusIconSet guageIconSetPrefab;
        [SerializeField]
        Vector3 iconSetPosition = new Vector3(166, -62);
        AttachementEffectController _attachement;
        TimingGuage _timingGuage;
        TimingGuageStatusIconSet _iconSet;
        /// <summary>
        /// Reset to 0 by TakoFlyStart, raised by each gauge tap and clamped so it never drops below
        /// 0.
        /// </summary>
        float _totalScore;
        [SerializeField]
        string apiParamFail = "item2990001_progress01";
        [SerializeField]
        string apiParamBetterSuccess = "item2990001_progress02";
        [SerializeField]
        string apiParamBestSuccess = "item2990001_progress03";

        /// <summary>
        /// Tier targets are local positions for takoObj tweens; the matching score fields are the
        /// minimum totals for each tier.
        /// </summary>
        [SerializeField]
        Vector3 jumpValueLv3 = new Vector3(4.5f, 9, 0);

        [SerializeField]
        float scoreLv3 = 3;
        
        [SerializeField]
        Vector3 jumpValueLv2 = new Vector3(3, 6, 0);
        
        [SerializeField]
        float scoreLv2 = 2;
        
        [SerializeField]
        Vector3 jumpValueLv1 = new Vector3(1.5f, 3, 0);
        
        [SerializeField]
        float scoreLv1 = 1;
        
        [SerializeField]
        Vector3 jumpValueDefault = new Vector3(0.5f, 1, 0);


        /// <summary>
        /// Duration of each rise tween, and the delay after finishing before takoObj is reset.
        /// </summary>
        [SerializeField]
        float takoJumpSecond = 1.5f;
        [SerializeField]
        float takoJumpDownSecond = 5.5f;
        /// <summary>
        /// Degrees of Z rotation added per point of tap score; rotateAtFlying is both the starting
        /// angle and the lower bound.
        /// </summary>
        [SerializeField]
        float rotatePerScore = 10;

        [SerializeField]
        float rotateAtFlying = 20;

        [SerializeField]
        string start = "flying_start";
        [SerializeField]
        string exit = "flying_end";
        [SerializeField]
        string success = "flying_success";
        [SerializeField]
        string motionKey = "flying_mode";
        [SerializeField]
        bool isFocusCamera;

        [SerializeField]
        GameObject takoObj;

        [SerializeField]
        GameObject takoRenderer;

        [SerializeField]
        Vector3 effectPos = new Vector3(0, 0, 0);

        [SerializeField]
        Animator takoAnimation;

        [SerializeField]
        UnityEngine.LineRenderer lineRenderer;

        [SerializeField]
        ParticleSystem effectBetterSuccess;

        [SerializeField]
        ParticleSystem effectBestSuccess;
        System.IDisposable _lineDisposable;


        public override bool RequiredStart
        {
            get { return false; }
        }

        public override bool Cancellation
        {
            get { return false; }
        }

        public override bool IsMoveNecessary
        {
            get { return true; }
        }

        /// <summary>
        /// Picks the highest tier the total reaches. With the defaults, a total of 2.5 returns
        /// jumpValueLv2 (3, 6, 0), and 0.5 returns jumpValueDefault.
        /// </summary>
        public Vector3 JumpValue
        {
            get
            {
                if (_totalScore >= scoreLv3)
                {
                    return jumpValueLv3;
                }
                else if (_totalScore >= scoreLv2)
                {
                    return jumpValueLv2;
                }
                else if (_totalScore >= scoreLv1)
                {
                    return jumpValueLv1;
                }
                else
                {
                    return jumpValueDefault;
                }
            } 
        }

        /// <summary>
        /// Only two thresholds count here, so a total that reaches scoreLv1 but not scoreLv2 still
        /// reports apiParamFail.
        /// </summary>
        public string ApiParam
        {
            get
            {
                if (_totalScore >= scoreLv3)
                {
                    return apiParamBestSuccess;
                }
                else if (_totalScore >= scoreLv2)
                {
                    return apiParamBetterSuccess;
                }
                else
                {
                    return apiParamFail;
                }

            }
        }

        protected override void PlayAnimation(OutingPlayerController player, ParticipationInfo participationInfo, bool inplay)
        {
            // Every client runs the start tween, while only the owning client builds the gauge and
            // its tap handling.
            TakoFlyStart();

            if (participationInfo.IsMine)
            {
                //プレイヤーの場合、タイミングゲージ処理
                _attachement = Attache(player, participationInfo.actionPoint);
                lineRenderer.enabled = true;
                // Drawn one order above the attachment so the line shows over it.
                lineRenderer.sortingOrder = _attachement.AttachmentRenderer.sortingOrder + 1;
                // Both line endpoints are recomputed whenever the Y position of either end
                // changes.
                _lineDisposable = Observable.Merge(
                    takoRenderer.transform.ObserveEveryValueChanged(t => t.position.y),
                    _attachement.transform.ObserveEveryValueChanged(t => t.position.y))
                    .Subscribe(x =>
                    {
                        lineRenderer.SetPosition(0, takoObj.transform.position);
                        lineRenderer.SetPosition(1, _attachement.transform.position);

                    });

                player.SkeletonAnimation.SetAnimationEx(entryAnimation, true);

                _timingGuage = CreateTimingGuage();
                _iconSet = Instantiate(guageIconSetPrefab);
                _iconSet.SetStatus(0);
                // The icon set has no parent yet, so this value becomes its local offset once
                // SetParent keeps local values under the gauge.
                _iconSet.transform.position = iconSetPosition;
                _iconSet.transform.localScale = Vector3.one;
                _iconSet.transform.SetParent(_timingGuage.transform, false);
                // Example: a total of 1 and a tap scoring -2 give -1, which is clamped to 0, so
                // the icon shows status 0.
                _timingGuage.OnGuageTapAsObservable.Subscribe(x =>
                {
                    _totalScore += x.Score;
                    _totalScore = _totalScore < 0 ? 0 : _totalScore;
                    _iconSet.SetStatus((int)_totalScore);

                    // The jump target is computed locally from the new total and sent through the
                    // server to all clients, including this one, so every client tweens to the
                    // same position.
                    photonView.RPC("OnTakoFlyUpRpc", PhotonTargets.AllViaServer, true, JumpValue, x.Score);
                    if (isFocusCamera == true)
                    {
                        var point = takoObj.transform.position;
                        SingletonMonoBehaviour<CameraMoveManager>.Instance.Move(point, 1);
                    }

                    // A total of 3 ends the task at once; the gauge's own finish event also sends
                    // the finish RPC.
                    if (_totalScore >= 3)
                    {
                        photonView.RPC("TakoFlyFinishRPC", PhotonTargets.AllViaServer, _totalScore);
                    }


                });
                _timingGuage.OnGuageTapFinishAsObservable.Subscribe(x =>
                {
                    photonView.RPC("TakoFlyFinishRPC", PhotonTargets.AllViaServer, _totalScore);
                });
            }
            else
            {
                //それ以外の場合、アニメーションとタコだけえだす
                player.SetAnimation(entryAnimation, true);
                _attachement = Attache(player, participationInfo.actionPoint);
                lineRenderer.enabled = true;
                lineRenderer.sortingOrder = _attachement.AttachmentRenderer.sortingOrder + 1;
                _lineDisposable = Observable.Merge(
    takoRenderer.transform.ObserveEveryValueChanged(t => t.position.y),
    _attachement.transform.ObserveEveryValueChanged(t => t.position.y))
    .Subscribe(x =>
    {
        lineRenderer.SetPosition(0, takoObj.transform.position);
        lineRenderer.SetPosition(1, _attachement.transform.position);

    });

                player.SetAnimation(entryAnimation, true);
            }
        }

        /// <summary>
        /// Resets the score and starts the flight pose at rotateAtFlying, rising to
        /// jumpValueDefault.
        /// </summary>
        void TakoFlyStart()
        {
            _totalScore = 0;
            takoAnimation.SetTrigger(start);
            takoObj.transform.SetLocalRotationZ(rotateAtFlying);
            takoObj.transform.DOLocalMove(jumpValueDefault, takoJumpSecond);
        }

        /// <summary>
        /// Runs on every client. _timingGuage is set only where CreateTimingGuage ran, so
        /// FinishNotify is called only on that client. FinishNotify uses the local _totalScore
        /// through ApiParam, while effects use the received total.
        /// </summary>
        [PunRPC]
        void TakoFlyFinishRPC(float totalScore)
        {
            bool isMine = false;
            if (_timingGuage != null)
            {
                //プレイヤーが触ったときの処理
                isMine = true;
                FinishNotify(true, ApiParam);
                Destroy(_timingGuage.gameObject, 1);
            }

            // A total below scoreLv2 has no effect, and only a total of at least scoreLv3 triggers
            // the success animation.
            var effect = GetFinishEffect(totalScore);
            if (effect != null)
            {
                var p = Instantiate(effect);
                p.transform.localPosition = effectPos;
                p.transform.SetParent(this.gameObject.transform, false);
                p.Play();
            }

            if (isSuccessFinish(totalScore))
            {
                takoAnimation.SetTrigger(success);           

            }


            //成功するか失敗するかに限らず、タコだけは退避させる
            Observable.Timer(TimeSpan.FromSeconds(takoJumpDownSecond))
                .Subscribe(__ =>
                {
                    //カメラ動かす
                    if (isMine == true)
                    {
                        if (isFocusCamera == true)
                        {
                            SingletonMonoBehaviour<CameraMoveManager>.Instance.Move(this.gameObject.transform.position, 1);
                        }
                    }

                    //タコの見た目をリセット
                    takoObj.transform.localPosition = Vector3.zero;
                    takoObj.transform.SetLocalRotationZ(0);

                    if (takoAnimation != null)
                    {
                        takoAnimation.SetTrigger(exit);
                        takoAnimation.SetInteger(motionKey, 0);
                    }

                    if (_attachement != null)
                    {
                        Destroy(_attachement.gameObject);
                    }

                    if (_lineDisposable != null)
                    {
                        _lineDisposable.Dispose();
                    }
                    lineRenderer.enabled = false;
                });
        }

        [PunRPC]
        void OnTakoFlyUpRpc(bool hasAttachedItem,Vector3 jumpValue, float score)
        {
            // A positive tap score selects motion 1; zero or a negative score selects motion 0.
            int param = score > 0 ? 1 : 0;
            takoAnimation.SetInteger(motionKey, param);
            // Example: at 20 degrees, a score of 1 with rotatePerScore 10 gives 30, while a score
            // of -2 gives 0, which is raised back to rotateAtFlying (20).
            float oldRotate = takoObj.transform.localEulerAngles.z;
            oldRotate += score * rotatePerScore;

            oldRotate = Mathf.Max(rotateAtFlying, oldRotate);
            takoObj.transform.SetLocalRotationZ(oldRotate);
            takoObj.transform.DOLocalMove(jumpValue, takoJumpSecond);
        }

        /// <summary>
        /// タイミングゲージ生成・初期化
        /// </summary>
        private TimingGuage CreateTimingGuage()
        {
            var result = Instantiate(timingGuagePrefab);

            // Parents the gauge under the shared world-space canvas, then places it at this
            // object's position plus timingGuagePosition, and only then calls Initialize.
            var canvas = SingletonMonoBehaviour<CommonCanvasManager>.Instance.GetCommonCanvasInfo("WorldSpaceCanvas.Low.Panel.TimingGuageCanvas");
            result.transform.SetParent(canvas.Rect);
            result.transform.localScale = Vector3.one;
            result.transform.localPosition = Vector3.zero;
            var pos = this.transform.position + timingGuagePosition;
            result.transform.position = pos;


            result.Initialize();

            return result;
        }

        AttachementEffectController Attache(OutingPlayerController player, ActionPoint actionPoint)
        {
            // Reuses an existing attachment, so repeated calls before the reset keep a single
            // instance.
            if (_attachement != null) return _attachement;

            var result = Instantiate(attachementPrefab);
            result.Attach(player.manekinController, Vector3.one);
            return result;
        }

        public bool isSuccessFinish(float score)
        {
            // Success means reaching scoreLv3, the same bound as the best tier.
            return score >= scoreLv3;
        }

        public ParticleSystem GetFinishEffect(float score)
        {
            // Returns the best or better effect by tier, and null below scoreLv2.
            if (score >= scoreLv3)
            {
                return effectBestSuccess;
            }
            else if (score >= scoreLv2)
            {
                return effectBetterSuccess;
            }
            return null;
        }
    }
}
