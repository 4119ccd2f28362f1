/*
 * Loads banner entries for a placement. Request stores the placement in a field that
 * ApiEndpointUrl appends to the path, then either builds local placeholder banners or queues an
 * authorized download without a retry popup. Because placement is instance state, each Request
 * changes the URL used by later calls on the same object.
 */
using System.Collections.Generic;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Dao
{
    public class BannerModelDao : DaoBase<BannerModel[]>
    {
        /// <summary>
        /// Stays null until Request sets it, and then ApiEndpointUrl ends in "/banner/".
        /// </summary>
        private string placement;
        override protected string ApiEndpointUrl
        {
            get { return "/api/users/@me/banner/" + placement; }
        }
        protected override bool IsShowRetryPopup
        {
            get { return false; }
        }
        public override bool IsDummy
        {
            get
            {
                return false;
            }
        }
        public override bool ReqireAuthorization
        {
            get
            {
                return true;
            }
        }
        public void Request(string postId, System.Action<BannerModel[]> onNext, System.Action<System.Exception> onError)
        {
            var param = new Dictionary<string, string>();
            placement = postId;
            // In dummy mode, items are returned synchronously and onError is never called.
            if (IsDummy)
            {
                if (onNext != null)
                    onNext(CreateDummy(postId));
            }
            else
            {
                // param is empty, so no fields are sent; GetUrl reads the placement that was just
                // stored.
                Download(param, onNext, onError);
            }
        }
        BannerModel[] CreateDummy(string postId)
        {
            var items = new List<BannerModel>();
            var dummyImages = new string[]{ "bn_alphatest_wannyan_png", "bnr_01_png", "bnr_exchange_03_png",  "bnr_exchange_04_png" };
            for (int i = 0; i < dummyImages.Length; i++ )
            {
                // Ids containing "Bottom" get only the first image, with order 0; other ids get
                // all four images, ordered 0 to 3.
                if (postId.Contains("Bottom") && i > 0)
                    break;
                var adInformation = new BannerModel();
                adInformation.id = postId;
                adInformation.imageUrl = dummyImages[i];
                adInformation.order = i;
                items.Add(adInformation);
            }
            return items.ToArray();
        }
    }
}
