/*
 * Runs a settings popup made of ten cells, each opening a web page, a sub-popup or an external
 * URL. Awake collects the serialized cells and binds each cell's method event to its handler, and
 * Start wraps every cell so a tap first clears isIdle and then fires that event. The handlers set
 * isIdle back to true when the web view or sub-popup they opened calls back, so only one action
 * runs at a time. While the popup exists it holds the camera still if nothing else already did.
 * Closing runs onCloseAction, plays the slide animation backwards and destroys the object once it
 * stops.
 */
using System;
using System.Collections;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Config;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using UnityEngine;
namespace Selririx.Pocoran.Brains
{
    public class ConfigPopupController : MonoBehaviour
    {
        // --------- Inspector user assignments -----------
        public const string Prefab = "Prefabs/Common/ConfigPopup";
        public CommonHeader header;
        [SerializeField]
        private ConfigCellController passbookButton;
        [SerializeField]
        private ConfigCellController giftHistoryButton;
        [SerializeField]
        private ConfigCellController graphicButton;
        [SerializeField]
        private ConfigCellController soundButton;
        [SerializeField]
        private ConfigCellController notificationButton;
        [SerializeField]
        private ConfigCellController snsCooperationButton;
        [SerializeField]
        private ConfigCellController agreementButton;
        [SerializeField]
        private ConfigCellController siteButton;
        [SerializeField]
        private ConfigCellController helpButton;
        [SerializeField]
        private ConfigCellController contactButton;
        /// <summary>
        /// Prefabs passed to PopupManager.Create by OnNotice, OnGraphic and OnSound.
        /// </summary>
        public NotificationConfigPopupController notificationConfigPopupPrefab;
        public GraphicConfigPopupController graphicConfigPopupPrefab;
        public SoundConfigPopupController soundConfigPopupPrefab;
        /// <summary>
        /// Shared gate for the cells and the header: it starts false, so taps are refused until
        /// Start finishes, and stays false from a tap until the opened view's close callback runs.
        /// </summary>
        private bool isIdle;
        [SerializeField]
        private Animation openCloseAnimation;
        private Action onCloseAction;
        /// <summary>
        /// True only when this popup itself switched stopCameraMove on, so OnDestroy releases only
        /// a stop it set and leaves another owner's stop alone.
        /// </summary>
        private bool isCameraStopped;
        private ConfigCellController[] cellControllers;
        // --------- Unity lifecycle -----------
        private void Awake()
        {
            // Every serialized cell must be assigned, because the AddListener calls below
            // dereference each one and a missing cell throws NullReferenceException.
            this.cellControllers = new ConfigCellController[]
            {
                this.passbookButton,
                this.giftHistoryButton,
                this.graphicButton,
                this.soundButton,
                this.notificationButton,
                this.snsCooperationButton,
                this.agreementButton,
                this.siteButton,
                this.helpButton,
                this.contactButton
            };
            this.passbookButton.method.AddListener(this.OnBankbook);
            this.giftHistoryButton.method.AddListener(this.OnGiftHistory);
            this.graphicButton.method.AddListener(this.OnGraphic);
            this.soundButton.method.AddListener(this.OnSound);
            this.notificationButton.method.AddListener(this.OnNotice);
            this.snsCooperationButton.method.AddListener(this.OnSNSCooperation);
            this.agreementButton.method.AddListener(this.OnPolicy);
            this.siteButton.method.AddListener(this.OnOfficial);
            this.helpButton.method.AddListener(this.OnHelp);
            this.contactButton.method.AddListener(this.OnContact);
        }
        private void Start()
        {
            // The camera is stopped only if it was still free; if some other code already stopped
            // it, that code keeps ownership of the flag.
            if (!SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove)
            {
                SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
                this.isCameraStopped = true;
            }
            ConfigCellController[] array = this.cellControllers;
            for (int i = 0; i < array.Length; i++)
            {
                // Declared inside the loop so that each closure captures its own cell rather than
                // the last one in the array.
                ConfigCellController theCell = array[i];
                theCell.SetAction(delegate(ConfigCellController btn)
                {
                    // isIdle is cleared before the handler runs, so a second tap on any cell or on
                    // the header is refused until the handler's callback sets it back.
                    this.isIdle = false;
                    theCell.method.Invoke();
                }, () => this.isIdle);
            }
            // The header's back action shares the same isIdle gate as the cells.
            this.header.Init(delegate
            {
                this.OnBack();
            }, () => this.isIdle);
            this.isIdle = true;
        }
        // --------- Actions -----------
        private void OnIdle()
        {
        }
        public void OnBankbook()
        {
            base.StartCoroutine(this.InnerOnBankbook());
        }
        private IEnumerator InnerOnBankbook()
        {
            // Waits for the receipt resend to finish before the passbook page opens.
            yield return PurchaseManager.Instance.ResendAllUncompletedReceipt();
            this.ToWebPage("/passbook/@me");
            yield break;
        }
        public void OnPolicy()
        {
            this.ToWebPage("/policy");
        }
        public void OnSNSCooperation()
        {
            // Opens the same endpoint-based web view as ToWebPage, at the path "/social/link".
            PopupManager.Instance.CreateWebView(GlobalSettings.ApiEndPointUrl + "/social/link", delegate
            {
                this.isIdle = true;
            });
        }
        public void OnGraphic()
        {
            GraphicConfigPopupController c = PopupManager.Instance.Create<GraphicConfigPopupController>(this.graphicConfigPopupPrefab, null);
            c.SetInfo(delegate
            {
                this.isIdle = true;
            });
        }
        public void OnSound()
        {
            SoundConfigPopupController c = PopupManager.Instance.Create<SoundConfigPopupController>(this.soundConfigPopupPrefab, null);
            c.SetInfo(delegate
            {
                this.isIdle = true;
            });
        }
        public void OnNotice()
        {
            NotificationConfigPopupController c = PopupManager.Instance.Create<NotificationConfigPopupController>(this.notificationConfigPopupPrefab, null);
            c.SetInfo(delegate
            {
                this.isIdle = true;
            });
        }
        public void OnOfficial()
        {
            // No view stays open here to call back, so isIdle is restored straight away.
            Application.OpenURL(GlobalSettings.WebSiteUrl);
            this.isIdle = true;
        }
        public void OnHelp()
        {
            this.ToWebPage("/help");
        }
        public void OnContact()
        {
            this.ToWebPage("/inquiry");
        }
        public void OnGiftHistory()
        {
            this.ToWebPage("/gift/@me");
        }
        public void OnBack()
        {
            this.StartClose();
        }
        /// <summary>
        /// The path is appended to GlobalSettings.ApiEndPointUrl; for example "/help" becomes
        /// ApiEndPointUrl + "/help". Closing the web view restores isIdle.
        /// </summary>
        private void ToWebPage(string url)
        {
            PopupManager.Instance.CreateWebView(GlobalSettings.ApiEndPointUrl + url, delegate
            {
                this.isIdle = true;
            });
        }
        /// <summary>
        /// Rewinds the clip, then sets speed 1 from time 0 to play it forward, or speed -1 from its
        /// full length to play it backward from the last frame.
        /// </summary>
        private AnimationState SetupAnimation(bool isOpen)
        {
            this.openCloseAnimation.Rewind();
            AnimationState state = this.openCloseAnimation["slideright_animation"];
            if (isOpen)
            {
                state.speed = 1f;
                state.time = 0f;
            }
            else
            {
                state.speed = -1f;
                state.time = state.length;
            }
            return state;
        }
        /// <summary>
        /// onCloseAction runs before the closing animation starts, not after the object is
        /// destroyed.
        /// </summary>
        private void StartClose()
        {
            if (this.onCloseAction != null)
            {
                this.onCloseAction();
            }
            this.SetupAnimation(false);
            this.openCloseAnimation.Play("slideright_animation", PlayMode.StopAll);
            base.StartCoroutine(this.DestroyOnAnimationEnd());
        }
        /// <summary>
        /// Checks once per second whether the clip is still playing, so the object can be destroyed
        /// up to about a second after the animation actually ends.
        /// </summary>
        private IEnumerator DestroyOnAnimationEnd()
        {
            while (base.gameObject != null)
            {
                if (this.openCloseAnimation.isPlaying)
                {
                    yield return new WaitForSeconds(1f);
                }
                else
                {
                    UnityEngine.Object.Destroy(base.gameObject);
                    break;
                }
            }
            yield break;
        }
        private void OnDestroy()
        {
            if (this.isCameraStopped)
            {
                SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = false;
                this.isCameraStopped = false;
            }
        }
        /// <summary>
        /// Reuses any ConfigPopupController already in the scene. An existing instance is returned
        /// unchanged and keeps its own close action; only a newly loaded one receives
        /// onCloseAction.
        /// </summary>
        public static ConfigPopupController ShowPopup(Action onCloseAction)
        {
            ConfigPopupController instance = FindObjectOfType<ConfigPopupController>();
            if (instance == null)
            {
                // The instance is created without a parent and then given unit scale and zero
                // local position.
                instance = UnityEngine.Object.Instantiate(Resources.Load<ConfigPopupController>(ConfigPopupController.Prefab));
                instance.transform.localScale = Vector3.one;
                instance.transform.localPosition = Vector3.zero;
                instance.onCloseAction = onCloseAction;
            }
            return instance;
        }
    }
}
