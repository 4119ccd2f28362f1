using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Controllers.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class OutfitRequirementPopup : BasePopup
	{
		public GameObject gachaSeriesLayout;
		public GachaImageListButton gachaImagePrefab;
		public SingleBannerController banner;
	}
}
