/*
 * Groups banners and paid sale items for one popup behind plain getters, and ShowBanner tells
 * whether any banner is present.
 */
using System.Collections.Generic;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// ダイヤ（バナー＋有料販売アイテム）
    /// </summary>
    public class DiamondPopupModel
    {
        public List<BannerModel> banners;
        public List<PurchaseItem> paymentSaleItems;

        public DiamondPopupModel() { }

        public List<BannerModel> GetBanners()
        {
            return banners;
        }

        public List<PurchaseItem> GetPurchaseItems()
        {
            return paymentSaleItems;
        }

        /// <summary>
        /// Gives false for both a null and an empty banner list, so a caller needs only this call
        /// before using GetBanners.
        /// </summary>
        public bool ShowBanner()
        {
            if (banners == null || banners.Count == 0)
            {
                return false;
            }
            return true;
        }
    }
}
