/*
 * Fills one quest button cell from a QuestModel. The status image takes the quest status as its
 * index and the state view is initialised. The present slot shows only the first present, or is
 * hidden when there is none.
 */
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	public class QuestCellController : UICommonButton
	{
		public int row;

		public ImageSelector imgStatus;

		public QuestStateController state;

		public QuestPresentUIController present;

		public QuestModel info;

		public void Init(QuestModel info)
		{
			this.info = info;
			this.imgStatus.Set((int)info.GetQuestStatus(), true);
			this.state.Init(info);
			if (info.GetPresents() != null && info.GetPresents().Count > 0)
			{
				this.present.gameObject.SetActive(true);
				this.present.Init(info.GetPresents()[0]);
			}
			else
			{
				this.present.gameObject.SetActive(false);
			}
		}
	}
}
