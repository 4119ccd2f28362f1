/*
 * Shows a popup with campaign and invitation code fields. Each field's send button starts disabled
 * and becomes interactable once an edit ends with non-empty text. Pressing a send button only
 * shows a toast with the entered text, and the cancel action and cover click both run the caller's
 * callback.
 */
using System;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Selririx.Pocoran.Controllers.Config
{
    public class SerialCodeInputPopupController : BasePopup
    {
        public InputField campaignCodeInputField;
        public InputField invitationCodeInputField;
        public Button campaignCodeSendButton;
        public Button invitationCodeSendButton;

        public void SetInfo(Action onCancelAction)
        {

            campaignCodeSendButton.interactable = false;
            invitationCodeSendButton.interactable = false;

            campaignCodeInputField.OnEndEditAsObservable().Subscribe(inputText =>
                {
                    // This only ever enables the button; clearing the field later leaves it
                    // enabled.
                    if (inputText.Length > 0)
                    {
                        campaignCodeSendButton.interactable = true;
                    }

                });

            invitationCodeInputField.OnEndEditAsObservable().Subscribe(inputText =>
                {
                    if (inputText.Length > 0)
                    {
                        invitationCodeSendButton.interactable = true;
                    }
                }
            );

            campaignCodeSendButton.OnClickAsObservable().Subscribe(_ => 
                    {
                          ToastManager.Instance.Create("Campaign Code Send : " + campaignCodeInputField.text);
                    });

            invitationCodeSendButton.OnClickAsObservable().Subscribe(_ => 
                    {
                        ToastManager.Instance.Create("Invitation Code Send : " + invitationCodeInputField.text);
                    });


            // One callback serves both the popup's own action and a click on the cover.
            SetAction(onCancelAction);
            SetCoverClickedAction(onCancelAction);

            Open();
        }
    }
}
