// Stand-in for SDKBOX Review (Sdkbox.Review): holds the prompt's texts; Show raises onDisplayAlert and then onRemindLater
// (nobody rates on this machine), on the calling frame.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Sdkbox
{
    public class Review : MonoBehaviour
    {
        [Serializable]
        public class Prompt
        {
            public string title = "", message = "", cancelButtonTitle = "", rateButtonTitle = "", rateLaterButtonTitle = "";
        }

        [Serializable]
        public class Callbacks
        {
            public UnityEvent onDisplayAlert = new UnityEvent();
            public UnityEvent onDeclineToRate = new UnityEvent();
            public UnityEvent onRate = new UnityEvent();
            public UnityEvent onRemindLater = new UnityEvent();
        }

        public Callbacks callbacks = new Callbacks();
        public Prompt prompt = new Prompt();
        public int significantEvents { get; private set; }

        public void SetTitle(string title) => prompt.title = title;
        public void SetMessage(string message) => prompt.message = message;
        public void SetCancelButtonTitle(string title) => prompt.cancelButtonTitle = title;
        public void SetRateButtonTitle(string title) => prompt.rateButtonTitle = title;
        public void SetRateLaterButtonTitle(string title) => prompt.rateLaterButtonTitle = title;
        public void UserDidSignificantEvent(bool canPromptForRating) => significantEvents++;

        public void Show(bool force)
        {
            callbacks.onDisplayAlert.Invoke();
            callbacks.onRemindLater.Invoke();
        }
    }
}
