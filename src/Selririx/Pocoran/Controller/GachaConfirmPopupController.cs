/*
 * Fills and opens the gacha confirmation popup, with one button per way to roll. SetInfo first
 * hides the optional buttons, then asks the DateTimeManager for the current time. In that callback
 * it decides which of the ticket, non-duplicate ticket, trial and reserved-trial buttons to show,
 * counts them and resizes the popup for three or four buttons. The header image switches between
 * two sprites depending on whether any ticket button is shown; on a time error only the default
 * sprite is set. SetAction and Open are called once GetTime returns, apart from which buttons the
 * callback turns on.
 */
using Selririx.Framework;
using Selririx.Pocoran;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    public class GachaConfirmPopupController : BasePopup
    {
        public RectTransform bgTrans;
        public Image imgTop;

        public Transform buttonsTrans;

        public Text txtDiamond;
        public Text txtTicket;
        public Text txtReservedTrialRemainedTime;

        public GameObject objDiamond;
        public GameObject objTicket;
        public GameObject objNonDuplicateTicket;
        public GameObject objTrial;
        public GameObject objCheckReservedTrial;

        /// <summary>
        /// texts[0] is the header sprite used without ticket buttons, and texts[1] the one used
        /// when a ticket button is shown.
        /// </summary>
        public Sprite[] texts;

        /// <summary>
        /// Taken from the new-gacha tutorial state on each SetInfo; it hides the trial button and,
        /// when a ticket button shows, the diamond button.
        /// </summary>
        public bool tutorial = false;

        // ガチャ詳細データの表示
        public void SetInfo(GachaSeries info, Action<GachaRollType> positive, Action negative, GachaReservedTrialResultResponse reservedTrialResult)
        {
            txtDiamond.text = string.Format("{0}ダイヤ/1回", info.requirement.diamond);
            // Every optional button starts hidden, so a reused popup does not keep buttons from an
            // earlier series.
            objTicket.SetActive(false);
            objNonDuplicateTicket.SetActive(false);
            objTrial.SetActive(false);
            objCheckReservedTrial.SetActive(false);

            tutorial = Selririx.Pocoran.Manager.Tutorial.IsNewGachaTutorial();

            Selririx.Framework.ApplicationMonoBehaviour<DateTimeManager>.Instance.GetTime(now =>
            {
                var isTicketVisible = info.IsCommonTicketEnable(now);
                var isNonDuplicateTicketVisible = info.IsNonDuplicateTicketEnable(now);

                var trialGacha = Selririx.Framework.ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetGachaTrialSchedule();
                var dateTime = now;
                var reservedTrialInformation = reservedTrialResult.trialResult;

                // A reserved trial shows only when one exists, has not been received, and belongs
                // to this series.
                var isReservedTrialVisible = reservedTrialInformation != null &&
                                           !reservedTrialInformation.isReceived &&
                                           info.seriesId == reservedTrialInformation.gachaSeriesId;
                // The regular trial needs no tutorial, no reserved trial at all (received or not,
                // any series) and an open trial schedule.
                var isTrialVisible = !tutorial && reservedTrialInformation == null && trialGacha != null &&
                                     trialGacha.IsOpen(dateTime);

                // Starts at 1 for the diamond button, which is counted even when the tutorial
                // hides it.
                var buttonCount = 1;

                // When requiredItems is null, the date-based ticket flags are kept as they are.
                if (info.requirement != null && info.requirement.requiredItems != null)
                {
                    var hasTicketItem = false;
                    for (int i = 0; i < info.requirement.requiredItems.Count; i++)
                    {
                        if (info.requirement.requiredItems[i].IsTicketItem())
                        {
                            hasTicketItem = true;
                            break;
                        }
                    }
                    // If required items exist but none is a ticket, both ticket buttons are turned
                    // off whatever the dates say.
                    if (!hasTicketItem)
                    {
                        // 両方非表示に
                        isTicketVisible = isNonDuplicateTicketVisible = false;
                    }
                }

                if (isTicketVisible == true)
                {
                    ShowTicketButton(info);
                    buttonCount++;
                    if (tutorial)
                    {
                        objDiamond.SetActive(false);
                    }
                }

                if (isNonDuplicateTicketVisible == true)
                {
                    ShowNonDuplicateTicketButton(info);
                    buttonCount++;
                }

                // チュートリアル中はトライアルガチャ非表示
                if (isTrialVisible)
                {
                    ShowTrialButton();
                    buttonCount++;
                }

                if (isReservedTrialVisible)
                {
                    ShowCheckReservedTrialButton(reservedTrialInformation.expiredAt);
                    buttonCount++;
                }

                // Counts other than 3 or 4 leave the prefab layout unchanged; e.g. diamond plus
                // ticket gives 2 and no resize, while diamond, ticket and trial give 3.
                switch (buttonCount)
                {
                    case 3:
                        SetThreeButtonLayout();
                        break;
                    case 4:
                        SetFourButtonLayout();
                        break;
                }

                // This replaces the sprite the Show*TicketButton methods already set, then resizes
                // the image to the chosen sprite.
                if (isTicketVisible == true || isNonDuplicateTicketVisible == true)
                {
                    imgTop.sprite = texts[1];
                }
                else
                {
                    imgTop.sprite = texts[0];
                }
                imgTop.SetNativeSize();
            }, e =>
            {
                imgTop.sprite = texts[0];
                imgTop.SetNativeSize();
            });

            // Each lambda passes its own GachaRollType to positive; negative is passed last.
            SetAction(
                () =>
                {
                    positive(GachaRollType.Diamond);
                }
                ,
                () =>
                {
                    positive(GachaRollType.NormalTicket);
                }
                ,
                () =>
                {
                    positive(GachaRollType.NonDuplicateTicket);
                }
                ,
                () =>
                {
                    positive(GachaRollType.Trial);
                }
                ,
                () =>
                {
                    positive(GachaRollType.CheckReservedTrial);
                }
                ,
                negative
                );
            // Tapping outside the popup runs the same negative action.
            SetCoverClickedAction(negative);

            Open();
        }

        void ShowTicketButton(GachaSeries info)
        {
            objTicket.SetActive(true);
            // The count shown is the quantity of the first required item; e.g. a quantity of 2
            // shows 2 tickets per roll.
            txtTicket.text = string.Format("{0}チケット/1回", info.requirement.requiredItems[0].quantity);
            imgTop.sprite = texts[1];
        }

        void ShowNonDuplicateTicketButton(GachaSeries info)
        {
            objNonDuplicateTicket.SetActive(true);
            txtTicket.text = string.Format("{0}チケット/1回", info.requirement.requiredItems[0].quantity);
            imgTop.sprite = texts[1];
        }

        void ShowTrialButton()
        {
            objTrial.SetActive(true);
        }

        void ShowCheckReservedTrialButton(DateTime limit)
        {
            objCheckReservedTrial.SetActive(true);

            // Only the time of day of the expiry is shown, in 24-hour HH:mm form, e.g. 18:30.
            txtReservedTrialRemainedTime.text = String.Format("期限：本日 {0}まで", limit.ToString("HH:mm"));
        }

        /// <summary>
        /// Moves the background down and makes it taller, then places the header image and the
        /// button group to match; the four-button layout uses the same steps with a background 204
        /// units taller, raised 64, and header and buttons 104 higher.
        /// </summary>
        void SetThreeButtonLayout()
        {
            bgTrans.localPosition = new Vector2(bgTrans.localPosition.x, -206f);

            bgTrans.sizeDelta = new Vector2(bgTrans.sizeDelta.x, 872);

            var topButtonsTrans = imgTop.rectTransform;
            topButtonsTrans.localPosition = new Vector2(topButtonsTrans.localPosition.x, 321.1f);

            // The x comes from the header image's position, so the button group lines up with it
            // horizontally.
            buttonsTrans.localPosition = new Vector2(topButtonsTrans.localPosition.x, 228f);
        }

        void SetFourButtonLayout()
        {
            bgTrans.localPosition = new Vector2(bgTrans.localPosition.x, -142f);

            bgTrans.sizeDelta = new Vector2(bgTrans.sizeDelta.x, 1076);

            var topButtonsTrans = imgTop.rectTransform;
            topButtonsTrans.localPosition = new Vector2(topButtonsTrans.localPosition.x, 425.1f);

            buttonsTrans.localPosition = new Vector2(topButtonsTrans.localPosition.x, 332f);
        }
    }
}
