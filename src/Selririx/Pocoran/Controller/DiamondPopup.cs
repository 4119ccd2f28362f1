/*
 * Builds a diamond purchase popup: every purchase item gets its own instantiated DiamondButton
 * under the container, and the current diamond count is read from the user status. Either SetInfo
 * overload fills the list, registers the same cancel callback for the cancel action and for a
 * cover click, and calls Open only once the buttons exist. A button click stores the caller's
 * callback in the inherited onClickedAction field and then closes the popup. Start wires two
 * further buttons to web views of policy pages on the API endpoint.
 */
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    public class DiamondPopup : BasePopup
    {
        public SingleBannerController banner;

        public RectTransform container;

        public DiamondButton prefab;

		public Text txtCurrent;

        public Button btnCommercial;
        public Button btnSettlement;

        /// <summary>
        /// Both web views get an empty callback, so closing them triggers nothing in this popup.
        /// </summary>
        void Start()
        {
            btnCommercial.OnClickAsObservable()
                .Subscribe(_ =>
                    {
                        PopupManager.Instance.CreateWebView(
                            GlobalSettings.ApiEndPointUrl + "/policy/specifiedCommercialCode",
                            () => { });
                    });
            btnSettlement.OnClickAsObservable()
                .Subscribe(_ =>
                    {
                        PopupManager.Instance.CreateWebView(
                            GlobalSettings.ApiEndPointUrl + "/policy/fundSettlement",
                            () => { });
                    });
        }

		/// <summary>
		/// Model overload: shows the banner when the model asks for it and passes the same banner
		/// flag to every button.
		/// </summary>
		public void SetInfo(DiamondPopupModel info, Action<DiamondButton> onClickedAction, Action onCanceledAction)
		{
            if (info.ShowBanner())
            {
                banner.SetInfos(info.GetBanners());
                banner.Show();
            }

		    txtCurrent.text = UserDataManager.Instance.GetStatus().diamond.ToString();
			var count = info.GetPurchaseItems().Count;
			for (var i = 0; i < count; i++)
			{
			    var ui = Instantiate(prefab);
			    ui.transform.SetParent(container);
			    // SetParent keeps the world transform by default, which changes the local scale,
			    // so the scale is reset to one after re-parenting.
			    ui.transform.localScale = Vector3.one;
			    ui.SetInfo(info.GetPurchaseItems()[i], info.ShowBanner());

			    // Inside the closure, onClickedAction is the method parameter and
			    // this.onClickedAction is the inherited field. A null parameter stores a no-op,
			    // and the popup still closes. IsIdel is wrapped in a lambda, so the button reads
			    // its value when it evaluates the delegate, not at setup.
			    ui.SetAction(btn =>
			        {
			            this.onClickedAction = () =>
			                {
			                    if (onClickedAction != null)
			                    {
			                        onClickedAction(btn);
                                }
			                };
			            Close();
			        }, () => IsIdel);
			}
			SetAction(onCanceledAction);
			SetCoverClickedAction(onCanceledAction);
			Open();
        }

        public void SetInfo(List<PurchaseItem> infos, Action<DiamondButton> onClickedAction, Action onCanceledAction)
        {
            StartCoroutine(InnerSetInfo(infos, onClickedAction, onCanceledAction));
        }

        /// <summary>
        /// Waits one frame before building, then runs the same steps as the model overload without
        /// touching the banner. Each button's flag comes from that item's bonus being above zero.
        /// </summary>
        IEnumerator InnerSetInfo(List<PurchaseItem> infos, Action<DiamondButton> onClickedAction, Action onCanceledAction)
        {
            yield return null;

            txtCurrent.text = UserDataManager.Instance.GetStatus().diamond.ToString();
            var count = infos.Count;
            for (var i = 0; i < count; i++)
            {
                var ui = Instantiate(prefab);
                ui.transform.SetParent(container);
                ui.transform.localScale = Vector3.one;
                ui.SetInfo(infos[i], infos[i].bonus > 0);

                ui.SetAction(btn =>
                {
                    this.onClickedAction = () =>
                    {
                        if (onClickedAction != null)
                        {
                            onClickedAction(btn);
                        }
                    };
                    Close();
                }, () => IsIdel);
            }
            SetAction(onCanceledAction);
            SetCoverClickedAction(onCanceledAction);
            Open();
        }
    }
}
