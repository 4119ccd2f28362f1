/*
 * Sets the stamp entrance's notice mark from BrowsStatusManager's stamp status. It only changes
 * when Init is called.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Controllers
{
	/// <summary>
	/// 部屋のスタンプ入口. 届いたスタンプがあればお知らせ印を出す
	/// </summary>
	public class StampEntrance : UIMonoBehaviour
	{
		public UINoticeButton noticeButton;

		public UINoticeButton NoticeButton
		{
			get { return noticeButton; }
		}

		/// <summary>お知らせ印を今の状態にする</summary>
		public void Init()
		{
			if (noticeButton != null)
			{
				// A copy at the time of the call. Status changes afterwards are not reflected
				// until Init runs again.
				noticeButton.ShowNotice = BrowsStatusManager.Instance.MenuStampStatus;
			}
		}
	}
}
