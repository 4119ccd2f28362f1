/*
 * Tracks purchase state for the store: Init sets READY, and a purchase moves through PURCHASING to
 * SUCCESS or FAIL, with the reason kept in purchaseFailureReason.
 */
using System.Collections;
using Selririx.Framework;
using UnityEngine;

namespace Selririx.Pocoran.Manager
{
	/// <summary>
	/// 端末のストアでの課金
	/// 購入できたらレシートを billing/{developerPayload} に保存する(PurchaseManager がサーバーへ送る)
	/// このビルドにはストアのプラグインがつながっていないため、購入は成立しない
	/// </summary>
	public class BillingManager : SingletonMonoBehaviour<BillingManager>
	{
		public enum BillingState
		{
			NONE,
			READY,
			PURCHASING,
			SUCCESS,
			FAIL
		}

		public BillingState billingState = BillingState.NONE;

		public string purchaseFailureReason;

		public void Init()
		{
			purchaseFailureReason = null;
			billingState = BillingState.READY;
		}

		public IEnumerator BuyProductIdCoroutine(string productId, string developerPayload)
		{
			billingState = BillingState.PURCHASING;
			purchaseFailureReason = null;
			// After one frame, a state that is still PURCHASING ends as FAIL with reason
			// "StoreUnavailable"; callers can poll billingState to see the outcome.
			yield return null;
			if (billingState == BillingState.PURCHASING)
			{
				Debug.Log("[Billing] store unavailable: " + productId);
				purchaseFailureReason = "StoreUnavailable";
				billingState = BillingState.FAIL;
			}
		}
	}
}
