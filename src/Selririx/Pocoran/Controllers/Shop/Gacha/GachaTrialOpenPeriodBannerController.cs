/*
 * Writes a trial gacha's end time into the banner title as a date followed by a time.
 */
using UnityEngine;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;
using Selririx.Framework;
using JsonFx;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Extension;
using System;
using SmartLocalization;
using DG.Tweening;

namespace Selririx.Pocoran.Controllers.Shop.Gacha
{
	/// <summary>
	/// ガチャのバナー制御
	/// </summary>
	public class GachaTrialOpenPeriodBannerController : CustomMonoBehaviour
	{
		public Text titleText;

		public void SetInfo (DateTime openLimitDate)
		{
			string dateItem = openLimitDate.ToString ("yyyy年MM月dd日");
			// The colon here is the full-width character, which the format treats as a literal
			// rather than the time separator.
			string timeItem = openLimitDate.ToString ("HH：mm");
			titleText.text = string.Format ("お試し３連ガチャ：{0}{1}まで", dateItem, timeItem);
		}
	}
}
