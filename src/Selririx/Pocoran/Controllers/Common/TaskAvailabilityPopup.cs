/*
 * Lists why a task cannot be played: a time line if the date check fails, then the name of each
 * failed check, one per line. The button and the cover both close with onClose.
 */
using System;
using System.Text;
using UnityEngine.UI;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// タスクが今遊べない理由(満たしていない条件)を出すポップアップ
	/// </summary>
	public class TaskAvailabilityPopup : BasePopup
	{
		public Text txtMessage;

		public void Init(AvailabilityStatusResponse status, Action onClose)
		{
			var message = new StringBuilder();
			if (!status.isAvailableDate)
			{
				message.AppendLine("今は遊べない時間です");
			}
			if (status.checkList != null)
			{
				foreach (AvailabilityStatusCheckList check in status.checkList)
				{
					if (!check.result)
					{
						message.AppendLine(check.name);
					}
				}
			}
			if (txtMessage != null)
			{
				// TrimEnd drops the final line break; if nothing failed, the text is empty.
				txtMessage.text = message.ToString().TrimEnd();
			}
			SetAction(onClose);
			SetCoverClickedAction(onClose);
			Open();
		}
	}
}
