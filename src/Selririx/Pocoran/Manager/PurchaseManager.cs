/*
 * Runs diamond purchases as a PlayMaker state machine, driven by the events IDLE, SHOW, SUCCESS,
 * FAILED and CANCEL. A purchase prepares a payload on the server, buys through BillingManager,
 * reports to Adjust, reads the stored receipt, and confirms it on the server. The receipt file is
 * deleted only after confirmation. Files left in the billing folder are resent on init and before
 * the diamond list opens. Success and cancel callbacks are stored per flow and run when the result
 * popup closes or on cancel.
 */
namespace Selririx.Pocoran.Manager
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using com.adjust.sdk;
	using Selririx.Framework;
	using Selririx.Pocoran.Brains;
	using Selririx.Pocoran.Common;
	using Selririx.Pocoran.Controller;
	using Selririx.Pocoran.Controllers.Common;
	using Selririx.Pocoran.Dao;
	using Selririx.Pocoran.Managers;
	using Selririx.Pocoran.Model;
	using Selririx.Pocoran.Util;
	using Selririx.Pocoran.Utils;
	using UnityEngine;

	public class PurchaseManager : SingletonMonoBehaviour<PurchaseManager>
	{
		[HideInInspector]
		public PurchaseAgeConfirmPopup ageConfirmPopup;

		private PlayMakerFSM fsm;

		private Action onSuccessedAction;

		private Action onCanceledAction;

		[HideInInspector]
		public string selectedAge;

		/// <summary>
		/// Resources paths for the popups this manager loads.
		/// </summary>
		public string POPUP_AGE_PATH = "Prefabs/Popup/PurchaseAgeConfirmPopup";

		public string POPUP_DIAMOND_PATH = "Prefabs/Popup/DiamondPopup";

		public string POPUP_SHORT_PATH = "Prefabs/Popup/DiamondShortPopup";

		public bool IsIdle
		{
			get
			{
				// Compares the active state name with "Idle". The FSM is looked up in Awake, so
				// this depends on Awake having run.
				return this.fsm.ActiveStateName == "Idle";
			}
		}

		protected override void Awake()
		{
			base.Awake();
			// The FSM comes from the same GameObject, and every event send below depends on it.
			this.fsm = base.GetComponent<PlayMakerFSM>();
		}

		private void OnInit()
		{
			// The resend is queued as an idle task once user data is ready. The IDLE event is sent
			// immediately, without waiting for the resend.
			if (this.HasUncompleteReceipt())
			{
				CoroutineCommon.WaitForCondition(() => ApplicationMonoBehaviour<UserDataManager>.Instance.IsInit(), delegate
				{
					IdleTaskManager.AddAction(delegate
					{
						this.StartCoroutine(this.ResendAllUncompletedReceipt());
					}, null, 0);
				});
			}
			this.fsm.SendEvent("IDLE");
		}

		private void OnIdle()
		{
			// Hides the cover registered under this object's name, which is the same key
			// OnShowAgeConfirmPopup uses to show it.
			PopupCover.Instance.Hide(base.name);
		}

		private void OnShowAgeConfirmPopup()
		{
			PopupCover.Instance.Show(base.name);
			PurchaseAgeConfirmPopup original = Resources.Load<PurchaseAgeConfirmPopup>(this.POPUP_AGE_PATH);
			this.ageConfirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create<PurchaseAgeConfirmPopup>(original, null);
			// Closing the age popup through this action sends CANCEL.
			this.ageConfirmPopup.Init(new Action(this.Cancel));
		}

		private void OnSuccess()
		{
			Action closedAction = delegate
			{
				if (this.onSuccessedAction != null)
				{
					this.onSuccessedAction();
				}
				ColomeGAUtil.LogScreen("DiamondPurchaseCompletePopup", null);
				this.fsm.SendEvent("IDLE");
			};
			// Header and menu are refreshed only when present in the scene, so the new diamond
			// balance shows.
			CommonHeader commonHeader = UnityEngine.Object.FindObjectOfType<CommonHeader>();
			if (commonHeader != null)
			{
				commonHeader.Refresh();
			}
			Menu menu = UnityEngine.Object.FindObjectOfType<Menu>();
			if (menu != null)
			{
				menu.topMenu.Refresh();
			}
			// The same closedAction is given as the popup's close action and as the OK button's
			// action.
			SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicPopup("ダイヤを購入しました", closedAction, new BasicPopup.ButtonInfo[]
			{
				new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, closedAction, true)
			});
			// Invalidates cached user data after the success popup is created.
			ApplicationMonoBehaviour<UserDataManager>.Instance.Invalidate();
		}

		private void OnFailed()
		{
			Action closedAction = delegate
			{
				if (this.onCanceledAction != null)
				{
					this.onCanceledAction();
				}
				this.fsm.SendEvent("IDLE");
			};
			ColomeGAUtil.LogScreen("DiamondPurchaseFailPopup", null);
			SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicPopup("ダイヤが購入できませんでした", closedAction, new BasicPopup.ButtonInfo[]
			{
				new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CLOSE, closedAction, true)
			});
		}

		private void OnCancel()
		{
			if (this.onCanceledAction != null)
			{
				this.onCanceledAction();
			}
			this.fsm.SendEvent("IDLE");
		}

		public void ShowStartPurchasePopup(Action onSuccessedAction, Action onCanceledAction = null)
		{
			// In beta builds the FSM is not touched: an alert is shown and the cancel callback
			// runs at once.
			if (GlobalSettings.IsBeta)
			{
				AlertManager.Instance.ShowAlert("β版につき\nご利用できません", false);
				if (onCanceledAction != null)
				{
					onCanceledAction();
				}
				return;
			}
			Debug.Log("SHOW SATART PURCHASE POPUP ");
			// Callbacks are stored in fields, so a later flow replaces those of an earlier one.
			this.onSuccessedAction = onSuccessedAction;
			this.onCanceledAction = onCanceledAction;
			this.fsm.SendEvent("SHOW");
		}

		public void ShowDiamondShortPopup(Action onSuccessedAction, Action onCanceledAction)
		{
			BasePopup original = Resources.Load<BasePopup>(this.POPUP_SHORT_PATH);
			BasePopup popup = SingletonMonoBehaviour<PopupManager>.Instance.Create<BasePopup>(original, null);
			// The first action restarts the purchase flow with the same callbacks. The second and
			// third actions, and a click on the cover, all run the cancel callback.
			popup.SetAction(new Action[]
			{
				delegate
				{
					this.ShowStartPurchasePopup(onSuccessedAction, onCanceledAction);
				},
				onCanceledAction,
				onCanceledAction
			});
			popup.Open();
			popup.SetCoverClickedAction(onCanceledAction);
		}

		public void ShowDiamondPopup()
		{
			Debug.Log("Selected Age is " + this.selectedAge);
			this.StartCoroutine(this.InnerShowDiamondPopup());
		}

		private IEnumerator InnerShowDiamondPopup()
		{
			if (!Support.CheckDataManagersInit())
			{
				SingletonMonoBehaviour<Support>.Instance.InitDataManagers(false, null, null, null, false);
				while (!Support.CheckDataManagersInit())
				{
					yield return null;
				}
				Support.RefreshDataManagers();
			}
			// Stale receipts are confirmed before the item list is requested.
			yield return this.ResendAllUncompletedReceipt();
			Dictionary<string, string> param = new Dictionary<string, string>();
			// Sends the age chosen in the age popup as the "ag" parameter.
			param.Add("ag", this.selectedAge);
			new PurchaseItemDao().Request(param, delegate(DiamondPopupModel e)
			{
				Debug.Log("request e: " + e);
				DiamondPopup original = Resources.Load<DiamondPopup>(this.POPUP_DIAMOND_PATH);
				DiamondPopup diamondPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create<DiamondPopup>(original, null);
				diamondPopup.SetInfo(e, delegate(DiamondButton btn)
				{
					// Each diamond button starts billing for its own item. Cancel on the list
					// sends CANCEL.
					this.ProcessBilling(btn.info);
				}, new Action(this.Cancel));
			}, delegate(Exception ex)
			{
				Debug.Log("PurchaseItemAPI call FAIL.");
				this.Cancel();
			});
			yield break;
		}

		private void ProcessBilling(PurchaseItem purchaseItems)
		{
			this.StartCoroutine(this.InnerProcessBilling(purchaseItems));
		}

		private IEnumerator InnerProcessBilling(PurchaseItem purchaseItems)
		{
			Dictionary<string, string> prepareParam = new Dictionary<string, string>();
			prepareParam.Add("productId", purchaseItems.productId);
			// developerPayload uses null to mean "still waiting" and string.Empty to mean "prepare
			// failed". WaitWhile ends on either value.
			string developerPayload = null;
			string adjustReportTag = null;
			long price = 0L;
			new PurchasePrepareDao().PrepareRequest(prepareParam, delegate(PurchasePrepareResponse response)
			{
				developerPayload = response.developerPayload;
				adjustReportTag = response.adjustTag;
				price = response.price;
			}, delegate(Exception ex)
			{
				Debug.Log("PurchasePrepareAPI call FAIL.");
				developerPayload = string.Empty;
			});
			yield return new WaitWhile(() => developerPayload == null);
			if (string.Empty.Equals(developerPayload))
			{
				this.Failed();
				yield break;
			}
			Debug.Log("PurchasePrepareAPI call SUCCESS. developerPayload : " + developerPayload);
			yield return SingletonMonoBehaviour<BillingManager>.Instance.BuyProductIdCoroutine(purchaseItems.productId, developerPayload);
			// The billing coroutine alone is not relied on. This line also polls until the billing
			// state reaches SUCCESS or FAIL.
			yield return new WaitUntil(() => SingletonMonoBehaviour<BillingManager>.Instance.billingState == BillingManager.BillingState.SUCCESS || SingletonMonoBehaviour<BillingManager>.Instance.billingState == BillingManager.BillingState.FAIL);
			if (SingletonMonoBehaviour<BillingManager>.Instance.billingState == BillingManager.BillingState.FAIL)
			{
				// A failure with reason "UserCancelled" goes to CANCEL. Any other failure goes to
				// FAILED.
				if (SingletonMonoBehaviour<BillingManager>.Instance.purchaseFailureReason == "UserCancelled")
				{
					Debug.Log("PurchaseManager : 決済処理をユーザがキャンセルした");
					this.Cancel();
				}
				else
				{
					Debug.Log("PurchaseManager : 決済処理が失敗した");
					this.Failed();
				}
				yield break;
			}
			Debug.Log("PurchaseManager : プラットフォームの決済処理が完了");
			// Adjust reporting is wrapped so that an exception there is only logged and does not
			// stop receipt confirmation.
			try
			{
				Debug.Log("[adjust] report to adjust => tag:" + adjustReportTag);
				AdjustEvent adjustEvent = new AdjustEvent(adjustReportTag);
				adjustEvent.setRevenue(price, "JPY");
				Adjust.trackEvent(adjustEvent);
				string eventTag = "ADJUST_EVENT_TOKEN";
				AdjustEvent purchaseEvent = new AdjustEvent(eventTag);
				Adjust.trackEvent(purchaseEvent);
			}
			catch (Exception e)
			{
				Debug.Log("PurchaseManager : Adjustへの報告失敗");
				Debug.LogWarning(e);
			}
			ColomeGAUtil.LogDiamondPurchase(purchaseItems);
			Debug.Log("PurchaseManager : UnityIAP レシート取得開始");
			// The receipt is stored under billing/ in persistent data, named by the developer
			// payload. That same folder is scanned by GetUncompletedReceiptFileNames.
			string receiptPath = string.Concat(new string[]
			{
				PersistenceUtility.GetAbsolutePersistentDataPath(),
				"/",
				"billing/",
				developerPayload
			});
			Debug.Log("PurchaseManager : receiptPath=>" + receiptPath);
			// Without the receipt file the purchase is marked failed and nothing is sent to the
			// server.
			if (!PersistenceUtility.EsExist(receiptPath))
			{
				Debug.Log("PurchaseManager : レシートが取得不可");
				this.Failed();
				yield break;
			}
			Debug.Log("PurchaseManager : PersistenceUtility.ESDefaultLoad");
			string receipt = PersistenceUtility.ESRead<string>(receiptPath, true);
			Debug.Log("PurchaseManager : UnityIAP レシート取得完了");
			Debug.Log("PurchaseManager : レシート取得後、FURYU側決済処理呼び出し開始。");
			new PurchaseConfirmDao().ConfirmRequest(receipt, delegate(PurchaseConfirmResponse res)
			{
				res.Execute();
				this.CheckDiamond(purchaseItems, res);
				// The file is deleted only after the server confirms. If confirmation does not
				// succeed, it stays on disk for ResendAllUncompletedReceipt.
				PersistenceUtility.EsDelete(receiptPath);
				this.Success();
			}, null);
			yield break;
		}

		private bool CheckDiamond(PurchaseItem item, PurchaseConfirmResponse result)
		{
			// Compares the item's amount and bonus with the diamonds granted, logging the first
			// mismatch and returning false.
			if (item.amount != result.gainedDiamond)
			{
				Debug.Log(string.Format("Incorrect price. selectItemPrice : {0}, result : {1}", item.amount, result.gainedDiamond));
				return false;
			}
			if (item.bonus != result.gainedFreeDiamond)
			{
				Debug.Log(string.Format("Incorrect bonus. selectItemBonus : {0}, result : {1}", item.bonus, result.gainedFreeDiamond));
				return false;
			}
			return true;
		}

		public IEnumerator ResendAllUncompletedReceipt()
		{
			string receiptDirectory = PersistenceUtility.GetAbsolutePersistentDataPath() + "/billing/";
			string[] fileNames = this.GetUncompletedReceiptFileNames();
			if (fileNames.Length == 0)
			{
				yield break;
			}
			List<string> sendedReceiptList = new List<string>();
			// Each receipt is sent in turn without waiting for the previous response.
			foreach (string fileName in fileNames)
			{
				string filePath = receiptDirectory + fileName;
				string receipt = PersistenceUtility.ESRead<string>(filePath, true);
				new PurchaseConfirmDao().ConfirmRequest(receipt, delegate(PurchaseConfirmResponse res)
				{
					res.Execute();
					PersistenceUtility.EsDelete(filePath);
					// Success and failure both count toward completion, so the wait below ends
					// once every request has answered. Only confirmed receipts are deleted, so
					// failed ones are retried on a later call.
					sendedReceiptList.Add(receipt);
				}, delegate(Exception erro)
				{
					sendedReceiptList.Add(receipt);
				});
			}
			// For example, with 3 files this waits until 3 callbacks have fired, in any mix of
			// success and error.
			yield return new WaitUntil(() => sendedReceiptList.Count == fileNames.Length);
			yield break;
		}

		public string[] GetUncompletedReceiptFileNames()
		{
			string directoryPath = PersistenceUtility.GetAbsolutePersistentDataPath() + "/" + "billing/";
			return PersistenceUtility.EsGetFiles(directoryPath);
		}

		public bool HasUncompleteReceipt()
		{
			return this.GetUncompletedReceiptFileNames().Length > 0;
		}

		private void Success()
		{
			this.fsm.SendEvent("SUCCESS");
		}

		private void Failed()
		{
			this.fsm.SendEvent("FAILED");
		}

		private void Cancel()
		{
			this.fsm.SendEvent("CANCEL");
		}
	}
}
