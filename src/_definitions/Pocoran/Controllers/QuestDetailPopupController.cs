using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class QuestDetailPopupController : BasePopup
	{
		public QuestModel info;

		public ImageSelector imgTop;

		public QuestStateController imgState;

		public QuestPopupDetailController imgDetails;

		public Button clearDetailButton;

		public Button clearDetailView;

		public Text textNextMessage;
	}
}
