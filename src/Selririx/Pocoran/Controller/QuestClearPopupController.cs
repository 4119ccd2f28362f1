/*
 * Opens the quest-clear popup for a QuestModel. It sets the name, the detail view and, for
 * beginner quests only, a numbered background sprite, and it flags the present manager for refresh
 * when the quest has rewards. Every button and the cover are routed to one close callback.
 * Tutorial quests are marked clear on the stored model, and closing one asks the tutorial story
 * manager for its next check.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class QuestClearPopupController : BasePopup
	{
		public const string imgBackgroundPath = "Sprite/QuestClearPopup";

		public Text txtName;

		public Image imgBackground;

		public QuestPopupDetailController imgDetails;

		public QuestModel info;

		public void SetInfo(QuestModel info, Action onClosedAction, bool displayBackground = true)
		{
			this.info = info;
			this.txtName.text = info.GetName();
			this.txtName.text = QuestStateController.GetInsertNewLineToNamePunyu(info);
			this.imgDetails.Init(info, () => this.IsIdel);
			this.imgBackground.enabled = info.IsBeginnerQuest;
			if (this.imgBackground.enabled)
			{
				if (displayBackground)
				{
					// The quest number is padded to two digits, so quest 3 loads
					// welcome_clear_back_text_03. With displayBackground false the image stays
					// enabled with whatever sprite it already had.
					this.imgBackground.sprite = Resources.Load<Sprite>("Sprite/QuestClearPopup/welcome_clear_back_text_" + info.GetQuestNumber().ToString("00"));
				}
			}
			if (info != null && info.GetPresents() != null && info.GetPresents().Count > 0)
			{
				ApplicationMonoBehaviour<PresentManager>.Instance.IsNeedUpdate = true;
			}
			base.SetCoverClickedAction(onClosedAction);
			base.SetAction(new Action[]
			{
				onClosedAction,
				onClosedAction,
				onClosedAction
			});
			if (info.IsTutorialQuest)
			{
				// The flag is set on the entry found by id, so code reading that entry through
				// QuestModel.Find sees the clear.
				QuestModel questModel = QuestModel.Find((QuestModel a) => a.id == info.id);
				if (questModel != null)
				{
					questModel.IsClear = true;
				}
			}
			base.Open();
		}

		public override void Close()
		{
			base.Close();
			if (this.info.IsTutorialQuest)
			{
				ApplicationMonoBehaviour<TutorialStoryManager>.Instance.NormalStoryCheck(null, null);
			}
		}
	}
}
