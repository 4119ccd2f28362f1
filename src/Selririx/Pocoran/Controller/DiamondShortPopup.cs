/*
 * Requests purchase items when the component starts, with the single parameter ag set to tier3,
 * and uses the response only for the banner: the banner is shown when the model asks for it and
 * hidden when the request fails.
 */
using System.Collections.Generic;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Model;

using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    public class DiamondShortPopup : MonoBehaviour
    {
        public PlayMakerFSM fsm;

        public SingleBannerController banner; 

        void Start()
        {
            var paramaters = new Dictionary<string, string>();
            paramaters.Add("ag", "tier3");
            var purchaseItemDao = new PurchaseItemDao();
            purchaseItemDao.Request(paramaters, popupModel => {
                if (popupModel.ShowBanner()) {
                    banner.SetInfos(popupModel.GetBanners());
                    banner.Show();
                }
            }, ex => {
                // A successful response without the banner flag leaves the banner as it was.
                Debug.Log("PurchaseItemAPI call FAIL.");
                banner.Hide();
            });
        }

        void Update()
        {
        
        }
    }
}
