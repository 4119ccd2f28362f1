/*
 * Sends screen views, events, purchase transactions and timings to Google Analytics through
 * GoogleAnalyticsV4.instance. Each method fills a hit builder and, where it can find the current
 * user, attaches custom dimension 1 (user account id) and custom dimension 2 (level). Every method
 * catches all exceptions and only logs them, so an analytics failure never reaches game code.
 * LogEventWithCustomDim collects the dimensions and then hands them to LogEvent.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using Debug = UnityEngine.Debug;

namespace Selririx.Pocoran.Util {
	public class ColomeGAUtil {

		/// <summary>
		/// ログ記録
		/// </summary>
		/// <param name="screenName">シーン名</param>
		public static void LogScreen (string screenName,Dictionary<int,string> customDimensions = null) {
			try {
				var viewHitBuilder = new AppViewHitBuilder ();

				viewHitBuilder.SetScreenName (screenName);
				if (customDimensions != null) {
					// Each key is sent as a custom dimension index, so the keys must match the
					// indexes set up on the analytics side, as 1 and 2 are used elsewhere in this
					// class.
					foreach (var reqCopy in customDimensions) {
						viewHitBuilder.SetCustomDimension (reqCopy.Key, reqCopy.Value);
					}
				}
				GoogleAnalyticsV4.instance.LogScreen (viewHitBuilder);

			} catch (Exception e) {
				Debug.Log (e);
			}
		}

		/// <summary>
		/// ログ記録
		/// </summary>
		/// <param name="category">カテゴリー名</param>
		/// <param name="action">アクション名</param>
		/// <param name="label">ラベル名</param>
		public static void LogEvent (string category, string action, string label, Dictionary<int,string> customDimensions = null) {
			try {
				
				var eventHitBuilder = new EventHitBuilder ();

				eventHitBuilder.SetEventCategory (category);
				eventHitBuilder.SetEventAction (action);
				eventHitBuilder.SetEventLabel (label);
				// Every event carries a value of 1, so summing the value in reports counts
				// occurrences.
				eventHitBuilder.SetEventValue (1);

				if (customDimensions != null) {
					foreach (var reqCopy in customDimensions) {
						eventHitBuilder.SetCustomDimension (reqCopy.Key, reqCopy.Value);
					}
				}

				GoogleAnalyticsV4.instance.LogEvent (eventHitBuilder);
			} catch (Exception e) {
				Debug.Log (e);
			}
		}

		/// <summary>
		/// ログ記録:カスタム(ログインユーザーのユーザーデータを足す)
		/// </summary>
		/// <param name="category">カテゴリー名</param>
		/// <param name="action">アクション名</param>
		/// <param name="label">ラベル名</param>
		public static void LogEventWithCustomDim (string category, string action, string label) {
			try {
				var customDimensions = new Dictionary<int, string> ();
				var userProfile = UserDataManager.Instance.GetProfile ();
				// With no profile the dictionary stays empty and the event is sent without
				// dimensions, not skipped.
				if (userProfile != null) {
					var userAccountId = userProfile.userAccountId;
					var level = userProfile.level;
					customDimensions.Add (1, userAccountId.ToString ());
					customDimensions.Add (2, level.ToString ());

				}
				// This call sits inside its own try, and LogEvent also catches, so a failure in
				// either place is only logged.
				LogEvent(category, action, label, customDimensions);

			} catch (Exception e) {
				Debug.Log (e);
			}
		}

		/// <summary>
		/// ダイアモンド購入ログ（トランザクション）
		/// </summary>
		/// <param name="purchaseItem">購入アイテム</param>
        public static void LogDiamondPurchase (Model.PurchaseItem purchaseItem) {
			try {

                // The hits are sent from the callback passed to GetTime. If GetTime runs that
                // callback later, exceptions inside it fall outside this try.
                DateTimeManager.Instance.GetTime(
                    date=>{
                        var userAccountId = UserSettings.GetId();
                        // The id is a 14-digit timestamp, an underscore and the account id, e.g.
                        // account 42 gives "<timestamp>_42"; the item hit below reuses it so both
                        // hits join into one transaction.
                        var transactionId = string.Format("{0}_{1}",date.ToString("yyyyMMddHHmmss"),userAccountId);

					    // The revenue is the price including tax, which is why tax and shipping
					    // are sent as 0.
					    GoogleAnalyticsV4.instance.LogTransaction (
						    new TransactionHitBuilder ()
					                .SetTransactionID (transactionId)
						            .SetAffiliation ("Diamond Store")
						            .SetRevenue (purchaseItem.price) // 税込金額
						            .SetTax (0)
                                    .SetShipping (0)
                                    .SetCustomDimension (1, userAccountId.ToString ())
                                    .SetCustomDimension (2, UserDataManager.Instance.GetCurrentLevel ().ToString ())
					        );
					
                        // The SKU is the item's price string, and the quantity is fixed at 1 per
                        // purchase.
                        GoogleAnalyticsV4.instance.LogItem (new ItemHitBuilder()
						    .SetTransactionID (transactionId)
						    .SetName ("Diamond")
						    .SetSKU (purchaseItem.priceString) // ※ 商品固有の値
						    .SetPrice (purchaseItem.price)
                            .SetQuantity (1)
					    );
                    }
                );

			} catch (Exception e) {
				Debug.LogError (e);
			}
		}
        public static void LogTiming(
            string category,
            long interval,
            string variable,
            string label)
        {
            try {
                TimingHitBuilder timingHit = new TimingHitBuilder()
                    .SetTimingCategory(category) // タイミングカテゴリー サーバから
                    .SetTimingInterval(interval) // ミリ 読み込みにかかった時間
                    .SetTimingName(variable) // どこどこが読み込み時間
                    .SetTimingLabel(label); // Dance Image.....
                // An id of 0 is taken to mean no signed-in user, in which case the timing is sent
                // without dimensions.
                var userAccountId = Models.UserSettings.GetId();
                if (userAccountId != 0) {
                    timingHit
                            .SetCustomDimension(1, userAccountId.ToString())
                            .SetCustomDimension(2, UserDataManager.Instance.GetCurrentLevel().ToString());
                }
                GoogleAnalyticsV4.instance.LogTiming(timingHit);
            } catch (Exception e) {
                Debug.Log(e);
            }

        }
    }
}
