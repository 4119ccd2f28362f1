/*
 * Describes one purchasable product: price, amount, display text and optional payment bonus.
 */
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Model {
	public class PurchaseItem {
		public class PaymentBonus {
			public long diamond;
			public BonusItem bonusItem;
		}

		public long id;
		public string productId;
		public long price;
		public long amount;
		[System.Obsolete("use PaymentBonus.diamond. used <= 1.16.0")]
		public long bonus;
		public long color;
		public string priceString;
		public bool canPurchase;
		public string description;

		public PaymentBonus paymentBonus;

		/// <summary>
		/// Falls back to a yen sign plus price formatted by ToCommaString when no price text was
		/// supplied.
		/// </summary>
		public string GetPriceString() {
			if (string.IsNullOrEmpty(priceString)) return "¥" + price.ToCommaString();
			return priceString;
		}
	};
}
