/*
 * Handles an item shortage by showing the configured message, either as an alert or as a text
 * balloon above this object, and then reports completion.
 */
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers.Outing;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    public class MessengerInItemsNotEnough : CustomMonoBehaviour, IBehaviorInItemsNotEnough
    {
        [SerializeField]
        [Multiline]
        private string message;

        [SerializeField]
        private bool useAlert;

        [SerializeField]
        private Vector3 offset;

        [SerializeField]
        private float autoCloseSeconds = 2.5f;

        [SerializeField]
        private Color textBalloonColor = new Color(1f, 1f, 1f, 0.7843137f);   //「メッセージ吹き出し」の背景色を#ffffffc8に。
        
        CommonTextBalloon textBalloon;

        public void Invoke(Pocoran.Model.ItemModel item, System.Action onCompleted)
        {
            if (useAlert)
            {
                AlertManager.Instance.ShowAlert(message, true);
            }
            else
            {
                // Closing the previous balloon first stops repeated calls from leaving several
                // balloons on screen.
                if (textBalloon != null)
                    textBalloon.Close();

                // The balloon is placed at this object's position plus offset, with its tip at
                // bottom centre, and closes itself after autoCloseSeconds.
                textBalloon = SingletonMonoBehaviour<PlayerBalloonManager>.Instance.CreateTextBalloon()
                    .SetTipPoint(CommonTextBalloon.TipPoint.DownCenter)
                    .SetBalloonColor(textBalloonColor)
                    .SetPosition(this.transform.position + offset)
                    .DoScaleY(0.3f, DG.Tweening.Ease.Linear)
                    .SetAutoClose(autoCloseSeconds);

                textBalloon.ReadMessage(message);
            }

            // This runs as soon as the message is shown, not when the balloon or alert closes.
            onCompleted();
        }
    }
}
