/*
 * Steps through the messages one per GoNext call, starting from index -1 so the first call shows
 * the first message. The call after the last message marks the panel complete and deactivates it,
 * and any later call does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 案内文を一つずつ出すパネル. 最後まで出し終えると完了して閉じる
	/// </summary>
	public class MessagePanelController : UIMonoBehaviour
	{
		public Text txtMessage;
		public List<string> messages = new List<string>();

		private int index = -1;
		private bool isComplete;

		public bool IsComplete()
		{
			return isComplete;
		}

		/// <summary>次の案内文を出す. もう無ければ閉じる</summary>
		public void GoNext()
		{
			if (isComplete) return;
			index++;
			if (index >= messages.Count)
			{
				isComplete = true;
				gameObject.SetActive(false);
				return;
			}
			if (txtMessage != null)
			{
				txtMessage.text = messages[index];
			}
		}
	}
}
