using System;

// An item of the treasure shop: resources for gems, or a gem pack bought for money, which may be
// on sale for a limited number of purchases.
public class TreasureItem {
	public enum Type {
		GEM,
		GOLD,
		ELIXIR,
		DARK_ELIXIR
	}

	public Type type;
	public string name;
	public int quantity;
	public string iconName;
	public int gemPrice;
	public float usdPrice;
	public int saleQuantity;
	public int salePercentage;
	public string productID;
	public bool isOnSale;
	public bool isLimitedSale;
	public UILabel lblPrice;

	public TreasureItem(Type type, string name, int quantity, string iconName, int gemPrice) {
		this.type = type;
		this.name = name;
		this.quantity = quantity;
		this.iconName = iconName;
		this.gemPrice = gemPrice;
	}

	public TreasureItem(Type type, string name, int quantity, string iconName, int gemPrice, float usdPrice, int saleQuantity, int salePercentage, string productID)
		: this(type, name, quantity, iconName, gemPrice) {
		this.usdPrice = usdPrice;
		this.saleQuantity = saleQuantity;
		this.salePercentage = salePercentage;
		this.productID = productID;
		UpdateIAPPromo();
	}

	// A sale limited by the server's promo count ends when no purchases of it are left.
	public void UpdateIAPPromo() {
		int i = productID == null ? -1 : Array.IndexOf(AccountManager.IAP_PRODUCT_IDS, productID);
		bool limited = i >= 0 && i < AccountManager.IAP_PROMO_LIMIT_COUNT.Length;
		isLimitedSale = limited && AccountManager.IAP_PROMO_LIMIT_COUNT[i] > 0;
		isOnSale = saleQuantity > 0 && (!limited || isLimitedSale);
	}
}
