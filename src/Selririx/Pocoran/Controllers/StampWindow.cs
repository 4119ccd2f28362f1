/*
 * Shows one modal window for a StampView in one of three kinds: message, error or delete
 * confirmation. Show and Hide only record the kind, the text and the visibility flag, then hand
 * off to the view's anime, so Init must run first to set the view. The delete kind wires its
 * buttons on each call and sends the delete through StampView.DeleteBook, which hides this window
 * again.
 */
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers.Common;

namespace Selririx.Pocoran.Controllers {

    public class StampWindow : Selririx.Framework.UIMonoBehaviour {
        [SerializeField] private RectTransform messageRect;
        [SerializeField] private Text messageText;
        [SerializeField] private UICommonButton messageOkButton;
        [SerializeField] private UICommonButton delete;
        [SerializeField] private UICommonButton deleteButton;

        public RectTransform MessageRect { get { return messageRect; } }
        public Text MessageText { get { return messageText; } }
        public UICommonButton Delete { get { return delete; } }

        private StampView view;
        private Graphic[] graphics;
        public Graphic[] Graphics { get { return graphics; } }

        private WindowType type = WindowType.Error;
        public WindowType Type { get { return type; } }

        private bool isShow = false;
        public bool IsShow { get { return isShow; } }

        private string message;
        public string Message {get { return message; }}

        public void Init(StampView view)
        {
            this.view = view;
            // GetComponentsInChildren includes this object's own Graphic and, by default, only
            // active children; the list is copied once at Init, so graphics added later are not
            // included.
            var graphics = GetComponentsInChildren<Graphic>();
            this.graphics = new Graphic[graphics.Length];
            for (int i = 0; i < graphics.Length; i++)
            {
                this.graphics[i] = graphics[i];
            }
            messageOkButton.SetAction(b => Hide());
        }

        public void ShowMessage(string message, System.Action onFinish = null)
        {
            // Only the message and error kinds set this text, so a delete window leaves the
            // previous message in place.
            this.message = message;
            Show(WindowType.Message, onFinish);
        }
        public void ShowError(string message, System.Action onFinish = null)
        {
            this.message = message;
            Show(WindowType.Error, onFinish);
        }
        public void ShowDelete(long deleteId, RectTransform icon, System.Action onFinish = null)
        {
            // Moves the confirm button to the icon's world position.
            deleteButton.transform.position = icon.position;
            delete.SetAction(b => Hide());
            // The confirm action captures deleteId from this call.
            deleteButton.SetAction(b => view.DeleteBook(deleteId));
            Show(WindowType.Delete, onFinish);
        }
        /// <summary>
        /// State is set before the animation starts, so IsShow is already true while the window is
        /// still animating in.
        /// </summary>
        private void Show(WindowType type, System.Action onFinish = null)
        {
            this.type = type;
            isShow = true;
            view.Anime.ShowWindow(onFinish);
        }

        public void Hide(System.Action onFinish = null)
        {
            // IsShow turns false at once, before the hide animation ends; onFinish may be null, so
            // it is checked inside the callback.
            isShow = false;
            view.Anime.HideWindow(() => {
                if (onFinish != null)
                {
                    onFinish();
                }
            });
        }
    }
}
