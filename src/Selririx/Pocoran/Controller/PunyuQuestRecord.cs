/*
 * Holds, as a lazily created singleton, whether a quest is contracted, its item name, the thanks
 * and auto-thanks flags, and the tutorial-finished flag. Two setters keep the flags dependent on
 * each other.
 */
namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// プニュー依頼受諾状況を管理する
	/// </summary>
	public class PunyuQuestRecord
	{
		// シングルトン
		private static PunyuQuestRecord inst = null;

		// サンクス状態管理
		private bool thunksFlag = false;


		// サンクスオート状態管理
		private bool thunksAutoFlag = false;

		// 依頼が受諾しているか
		private bool contractFlag = false;

		// チュートリアルが終わっているか
		private bool tutorialFinish = false;
	

		// 受諾した依頼の対象物の名前
		private string contractItemName = " ";		

		/// <summary>
		/// The private constructor makes Instance the only way to get the shared record.
		/// </summary>
		private PunyuQuestRecord()
		{
		}

		public static PunyuQuestRecord Instance {
			get{
				if(inst == null){
					inst = new PunyuQuestRecord();
				}
				return inst;
			}
		}

		public bool ThunksFlag {
			get{
				return thunksFlag;
			}
		}

		public bool ThunksAutoFlag {
			get{
				return thunksAutoFlag;
			}
			// This setter writes the flag directly, without the thanksFlag check in
			// SetThunksAutoPlay.
			set
			{
				thunksAutoFlag = value;
			}
		}

		public bool ContractFlag {
			get{
				return contractFlag;
			}
		}

		public string ContractItemName {
			get{
				return contractItemName;
			}
		}

		public void ContractQuest(string item_name)
		{
			contractFlag = true;
			contractItemName = item_name;
		}

		public void SetThunksFlag(bool flag)
		{
			// 依頼を受諾していなければfalseになる
			thunksFlag = contractFlag == false ? false : flag;
			
			SetThunksAutoPlay(thunksFlag);
		}

		public void SetThunksAutoPlay(bool flag)
		{
			// Auto-thanks can only be true while thunksFlag is true.
			thunksAutoFlag = thunksFlag == false ? false : flag;
		}

		public bool TutorialFinish
		{
			get
			{
				return tutorialFinish;
			}
			set
			{
				tutorialFinish = value;
			}
		}

	}
}
