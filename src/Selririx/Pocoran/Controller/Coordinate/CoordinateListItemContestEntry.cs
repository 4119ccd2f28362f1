/*
 * Shows one coordinate list entry that is tied to a contest, built on the shared
 * CoordinateListItem base. Bind first runs the base binding into avatarPlacementNode. Only when a
 * contest is active does InitializeForActive pick the serialized view data whose phase matches
 * that contest and set up the header, drop button, phase label, action button and result texts
 * from it. The item stays hidden from Awake until that setup reaches its end, so a bind with no
 * active contest never makes it visible. Drop taps are passed to the owner through
 * OnDropContestEntryClick. The action button loads the contest level at once for hosts, or after a
 * confirmation popup for other users.
 */
using System;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Model.Coordinate;
using Selririx.Pocoran.Util;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller.Coordinate
{

    public class CoordinateListItemContestEntry : CoordinateListItem
    {

        /// <summary>
        /// Per-phase display settings; ViewDataAt returns the first entry whose Phase matches, so
        /// any later duplicate for the same phase is ignored.
        /// </summary>
        [SerializeField]
        private ContestEntryViewData[] viewDatas;

        [SerializeField]
        private UIImageButton actionButton;

        [SerializeField]
        private GameObject actionTextNode;

        [SerializeField]
        private UIImageButton dropEntryButton;

        [SerializeField]
        private GameObject dropEntryTextNode;


        [SerializeField]
        private GameObject phaseNameNode;

        [SerializeField]
        private Transform avatarPlacementNode;


        [SerializeField]
        private GameObject resultTextNode;

        [SerializeField]
        private Text resultScoreText;

        private Text phaseNameText;
        private Text resultText;


        private ContestEntryViewData data;
        private bool isHostUser = false;


        #region events

        /// <summary>
        /// Emits this item when the drop button is tapped; the subscriber decides what dropping the
        /// entry does.
        /// </summary>
        public readonly Subject<CoordinateListItemContestEntry> OnDropContestEntryClick = new Subject<CoordinateListItemContestEntry>();

        #endregion events

        #region initialize

        private void Awake()
        {
            // Kept hidden until InitializeForActive finishes, so an item whose contest setup is
            // skipped never shows half-configured.
            this.gameObject.SetActive(false);

            resultText  = resultTextNode.GetComponentInChildren<Text>();
            phaseNameText = phaseNameNode.GetComponentInChildren<Text>();
        }

        private void InitializeForActive(bool isHostUser, CoordinateModel model, CoordinateContestModel activeContest)
        {
            // Chosen by the active contest's phase, while the result block further down checks the
            // phase of the model's own entry.
            this.data = ViewDataAt(activeContest.Phase);
            this.isHostUser = isHostUser;
            AvatarPart.SetTitleEditable(false);

            CoordinateContestModel contestModel = model.contestEntryModel;
            if (contestModel == null)
            {
                // データが無い場合はアイテムを非表示にする。 MetaData不整合を防ぐ為
                this.gameObject.SetActive(false);
                return;
            }
            else
            {
                AvatarPart.SetHeaderText(data.GetTitleText(contestModel));
            }
            
            if (isHostUser)  // Host
            {
                this.dropEntryTextNode.SetActive(this.data.IsDropButtonTextVisibled);
                this.dropEntryButton.gameObject.SetActive(this.data.IsDropButtonVisibled);
                // The second argument is the enable condition, so a tap only goes through while
                // this phase's view data allows the drop button.
                this.dropEntryButton.SetAction(_ =>
                {
                    OnDropContestEntryClick.OnNext(this);
                }, () => isHostUser && this.data.IsDropButtonVisibled);

                // Hosts see the drop controls in place of the phase label.
                this.phaseNameNode.SetActive(false);
            }
            else
            {
                this.dropEntryTextNode.SetActive(false);
                this.dropEntryButton.gameObject.SetActive(false);

                string phaseName = this.data.GetPhaseString();
                // An empty phase string from the view data hides the label instead of showing a
                // blank box.
                if (string.IsNullOrEmpty(phaseName))
                {
                    this.phaseNameNode.SetActive(false);
                }
                else
                {
                    this.phaseNameText.text = phaseName;
                    this.phaseNameNode.SetActive(true);
                }
            }

            Sprite buttonImage = this.data.ActionButtonImage;
            // A phase whose view data has no button sprite shows a plain text node in the button's
            // place.
            if (buttonImage == null)
            {
                this.actionButton.gameObject.SetActive(false);
                this.actionTextNode.SetActive(true);
            }
            else
            {
                this.actionButton.imgButton.sprite = this.data.ActionButtonImage;
                // Sizes the image to the sprite's pixel size, so each phase's artwork sets the
                // button size.
                this.actionButton.imgButton.SetNativeSize();
                this.actionButton.SetAction(_ =>
                {
                    this.OnActionButtonClick();
                }, () => this.data != null);

                this.actionButton.gameObject.SetActive(true);
                this.actionTextNode.SetActive(false);
            }
            
            // ----- アクションボタン周り End -----

            if (contestModel.Phase == ContestPhase.Result)
            {
                // Score and result text are shown only once the model's entry is in the Result
                // phase; every other phase hides both.
                resultScoreText.text = "投票された数：" + contestModel.Score;
                resultText.text = contestModel.GetResultString();

                resultScoreText.gameObject.SetActive(true);
                resultTextNode.SetActive(true);
            }
            else
            {
                resultScoreText.gameObject.SetActive(false);
                resultTextNode.SetActive(false);
            }

            this.gameObject.SetActive(true);
        }

        /// <summary>
        /// Linear search over viewDatas; returns null when no entry is configured for the phase.
        /// </summary>
        private ContestEntryViewData ViewDataAt(ContestPhase phase)
        {
            foreach (var viewData in this.viewDatas)
            {
                if (viewData.Phase == phase) return viewData;
            }
            return null;                
        }
        #endregion initialize

        #region override view

        /// <summary>
        /// Entry point for the owner. The base binding always runs; the contest setup runs only
        /// with an active contest and when the model has either no entry record or an active one,
        /// so a model holding only an inactive entry skips it.
        /// </summary>
        public void Bind(bool isHostUser, CoordinateModel model, CoordinateContestModel activeContest)
        {
            // スコア表示が表示されてもそのまま。。。
            // ホストじゃない場合で表示もしない。
            base.Bind(isHostUser, model, this.avatarPlacementNode);

            if (activeContest != null)
            {
                if (model.contestEntryModel == null || model.HasActiveContestEntry)
                {
                    InitializeForActive(isHostUser, model, activeContest);
                }
            }
        }

        /// <summary>
        /// Blocked so callers must pass the contest; the placement parent is fixed to
        /// avatarPlacementNode by the overload above.
        /// </summary>
        public override void Bind(bool isHostUser, CoordinateModel model, Transform parent)
        {
            throw new NotSupportedException("use Bind(bool isHostUser, CoordinateModel model, CoordinateContestModel activeContest)");
        }

        #endregion override view


        #region event callback

        /// <summary>
        /// Only Entry, Vote and Result lead anywhere; any other phase in the view data makes the
        /// tap do nothing.
        /// </summary>
        private void OnActionButtonClick()
        {
            // 入力・評価画面に行く処理。
            if (this.data == null) return;

            switch (this.data.Phase)
            {
                case ContestPhase.Entry:
                case ContestPhase.Vote:
                case ContestPhase.Result:
                    if (isHostUser)
                    {
                        // Hosts move to the contest level without a confirmation step.
                        PhotonUtil.LoadLevel();
                    }
                    else
                    {
                        // Other users confirm first; Cancel only closes the popup and OK loads the
                        // same level a host would get.
                        PopupManager.Instance.CreateBasicCoverPopup(
                            "コンテスト会場のある広場に\nおでかけしますか？",
                            () => { },
                            new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, null),
                            new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () =>
                            {
                                PhotonUtil.LoadLevel();
                            }));
                    }
                    break;
            }
        }

        #endregion event callback
    }
}
