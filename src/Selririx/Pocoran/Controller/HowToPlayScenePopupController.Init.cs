/*
 * Sets up the how-to-play popup so the header closes it only while the state machine is idle,
 * gives the scroll one slot per banner image, and opens and shows it after one frame.
 */
using System.Collections;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controller
{
	public partial class HowToPlayScenePopupController
	{
		/// <summary>
		/// 初期化. ヘッダーで閉じられるようにし、遊び方の画像を並べて開く
		/// </summary>
		private IEnumerator OnInit()
		{
			fsm = GetComponent<PlayMakerFSM>();
			btnHeader.SetAction(btn => Close(), () => fsm.IsIdle());
			wrapedScroll.maxCount = bannerImages.Count;
			yield return null;
			Open();
			Show();
		}
	}
}
