/*
 * Fills a list item shown when the user has no contest entry, taking its title, body, button
 * sprite and phase label from the serialized view data that matches the contest's phase.
 * Initialize must run after Awake, because it writes into the phase label found there. The button
 * handler reads the host flag, contest model and view data that Initialize stores. A tap either
 * opens the contest's help URL or loads the contest level, depending on the phase and on whether
 * the user is the host.
 */
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Model.Coordinate;
using Selririx.Pocoran.Utils;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Controller.Coordinate
{
    public class CoordinateListItemNoContestEntry : MonoBehaviour
    {

        [SerializeField]
        private NoContestEntryViewData[] viewDatas;

        [SerializeField]
        private Text title;

        [SerializeField]
        private Text body;

        [SerializeField]
        private UIImageButton button;

        [SerializeField]
        private GameObject phaseTextNode;

        private Text phaseText;

        private bool isHostUser;
        private CoordinateContestModel contestModel;
        private NoContestEntryViewData data;


        private void Awake()
        {
            // Looked up once here; Initialize later writes the phase label into it.
            phaseText = phaseTextNode.GetComponentInChildren<Text>();
        }

        public void Initialize(bool isHostUser, CoordinateContestModel contestModel)
        {
            // Cleared first and set only together with a matching view data, so the help URL used
            // on click comes from the contest passed to this call.
            this.contestModel = null;

            // The first view data whose phase matches wins; later duplicates are ignored.
            foreach (var viewData in viewDatas)
            {
                if (viewData.Phase == contestModel.Phase)
                {
                    this.data = viewData;
                    this.contestModel = contestModel;
                    break;
                }
            }

            if (this.data != null)
            {
                title.text = this.data.GetTitleText(contestModel);
                body.text = this.data.GetMessageText(isHostUser, contestModel);
                // The enable condition keeps taps from reaching OnButtonClick while no view data
                // is set.
                this.button.SetAction(_ =>
                {
                    // タップすると何かしらする。
                    OnButtonClick();
                }, () => this.data != null);

                this.button.imgButton.sprite = this.data.GetButtonSprite(isHostUser);

                string phaseTextString = this.data.GetPhaseText(isHostUser);
                // An empty phase text hides the label node entirely.
                if (string.IsNullOrEmpty(phaseTextString))
                {
                    phaseTextNode.SetActive(false);
                }
                else
                {
                    phaseTextNode.SetActive(true);
                    this.phaseText.text = phaseTextString;
                }
            }

            // Stored for OnButtonClick, which branches on it.
            this.isHostUser = isHostUser;
        }

        /// <summary>
        /// Outcome by phase: Entry opens the help URL for hosts and loads the level for others;
        /// Vote and Result load the level for everyone; Aggregation opens the help URL; any other
        /// phase does nothing.
        /// </summary>
        private void OnButtonClick()
        {
            // Rule：Photonにも依存しているのでその辺のフレームワークにも依存している。
            //          ボタンタップでお題入力ボタンに飛ぶようにするのは、出題者であること。 -> btn表示表示 -> btn表示が表示されていること。
            switch (this.data.Phase)
            {
                case ContestPhase.Entry:
                    if (isHostUser)
                    {
                        // 表示時点でeとURLハッピーじゃない事は保証されて居るため省略。
                        UrlSchemeUtil.Execute(this.contestModel.HelpUrl, null, true);
                    }
                    else
                    {
                        // コンテスト広場に移動。
                        // 入力画面に遷移する。
                        PhotonUtil.LoadLevel();
                    }
                    return;
                case ContestPhase.Vote:
                    // 投票画面に遷移する。
                    PhotonUtil.LoadLevel();
                    return;
                case ContestPhase.Aggregation:
                    UrlSchemeUtil.Execute(this.contestModel.HelpUrl, null, true);
                    return;
                case ContestPhase.Result:
                    PhotonUtil.LoadLevel();
                    return;
            }
        }

    }

}
