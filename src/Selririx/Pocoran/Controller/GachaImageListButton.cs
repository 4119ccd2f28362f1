/*
 * Shows one gacha series as an image button whose label carries a sale-status prefix.
 */
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;

using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;
using Selririx.Pocoran.Common;

namespace Selririx.Pocoran.Controller
{
    public class GachaImageListButton : UIImageButton
    {
        public enum ImageType {
            back,
            footer,
            header,
            menu,
            menu_change
        }

        public GachaSeries info;

        public UIImageItem item;

        public Text txtInfo;

        public void SetInfo(GachaSeries info, ImageType imgaeType, System.DateTime now)
        {
            var path = string.Empty;
            this.info = info;
            // Picks the image variant by replacing every occurrence of menu in the URL with the
            // type's name. With type header a URL containing menu loads the header variant, and
            // type menu leaves the URL unchanged.
            item.LoadFromAssetBundle(this.info.imageUrl.Replace(ImageType.menu.ToString(), imgaeType.ToString()));
            item.spriteImage.SetNativeSize();
            // The prefix reads on sale while the series is in period, in preparation before it
            // starts, and sale ended otherwise; the series name follows it.
            if (info.IsPeriod(now))
            {
                path = "【販売中】";
            }
            else if (!info.IsStartPeriod(now))
            {
                path = "【準備中】";
            }
            else
            {
                path = "【販売終了】";
            }
            txtInfo.text = path + info.name;
        }
    }
}
