// Stand-in for Soomla Store (store/billing): balances, upgrades and equipped goods kept in KeyValueStorage; the billing always answers unpaid (cancelled).
using System;
using System.Collections.Generic;

namespace Soomla.Store {
	public interface IStoreAssets {
		VirtualCurrency[] GetCurrencies ();
		VirtualCurrencyPack[] GetCurrencyPacks ();
		VirtualGood[] GetGoods ();
		VirtualCategory[] GetCategories ();
	}

	public abstract class PurchaseType {
	}

	public class PurchaseWithMarket : PurchaseType {
		/// <summary>
		/// Both arguments are ignored here; Soomla's class builds a market item from the product id
		/// and price.
		/// </summary>
		public PurchaseWithMarket ( string productId, double price ) {
		}
	}

	public class PurchaseWithVirtualItem : PurchaseType {
		public string TargetItemId;
		public int Amount;

		public PurchaseWithVirtualItem ( string targetItemId, int amount ) {
			TargetItemId = targetItemId;
			Amount = amount;
		}
	}

	public abstract class VirtualItem {
		public string ItemId;

		/// <summary>
		/// Name and description are dropped here; Soomla's items keep them.
		/// </summary>
		protected VirtualItem ( string name, string description, string itemId ) {
			ItemId = itemId;
		}

		internal virtual void Give ( int amount ) {
			StoreInventory.SetBalance( ItemId, StoreInventory.GetItemBalance( ItemId ) + amount );
		}
	}

	public class VirtualCurrency : VirtualItem {
		public VirtualCurrency ( string name, string description, string itemId ) : base( name, description, itemId ) {
		}
	}

	public abstract class PurchasableVirtualItem : VirtualItem {
		public PurchaseType PurchaseType;

		protected PurchasableVirtualItem ( string name, string description, string itemId, PurchaseType purchaseType ) : base( name, description, itemId ) {
			PurchaseType = purchaseType;
		}
	}

	public class VirtualCurrencyPack : PurchasableVirtualItem {
		public int CurrencyAmount;
		public string CurrencyItemId;

		public VirtualCurrencyPack ( string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType ) : base( name, description, itemId, purchaseType ) {
			CurrencyAmount = currencyAmount;
			CurrencyItemId = currencyItemId;
		}

		internal override void Give ( int amount ) {
			StoreInventory.GiveItem( CurrencyItemId, amount * CurrencyAmount );
		}
	}

	public abstract class VirtualGood : PurchasableVirtualItem {
		protected VirtualGood ( string name, string description, string itemId, PurchaseType purchaseType ) : base( name, description, itemId, purchaseType ) {
		}
	}

	public class SingleUseVG : VirtualGood {
		public SingleUseVG ( string name, string description, string itemId, PurchaseType purchaseType ) : base( name, description, itemId, purchaseType ) {
		}
	}

	public class LifetimeVG : VirtualGood {
		public LifetimeVG ( string name, string description, string itemId, PurchaseType purchaseType ) : base( name, description, itemId, purchaseType ) {
		}

		internal override void Give ( int amount ) {
			StoreInventory.SetBalance( ItemId, 1 );
		}
	}

	public class EquippableVG : LifetimeVG {
		public enum EquippingModel { LOCAL, CATEGORY }

		public EquippingModel Equipping;

		public EquippableVG ( EquippingModel equippingModel, string name, string description, string itemId, PurchaseType purchaseType ) : base( name, description, itemId, purchaseType ) {
			Equipping = equippingModel;
		}
	}

	public class UpgradeVG : LifetimeVG {
		public string GoodItemId;
		public string NextItemId;
		public string PrevItemId;

		public UpgradeVG ( string goodItemId, string nextItemId, string prevItemId, string name, string description, string itemId, PurchaseType purchaseType ) : base( name, description, itemId, purchaseType ) {
			GoodItemId = goodItemId;
			NextItemId = nextItemId;
			PrevItemId = prevItemId;
		}

		internal override void Give ( int amount ) {
			KeyValueStorage.SetValue( "upgrade." + GoodItemId, ItemId );
		}
	}

	public class VirtualCategory {
		public string Name;
		public List<string> GoodItemIds;

		public VirtualCategory ( string name, List<string> goodItemIds ) {
			Name = name;
			GoodItemIds = goodItemIds;
		}
	}

	public static class StoreInfo {
		internal static Dictionary<string, VirtualItem> Items;
		internal static Dictionary<string, VirtualCategory> Categories;
		internal static Dictionary<string, VirtualCategory> GoodsCategories;

		internal static void SetStoreAssets ( IStoreAssets assets ) {
			Items = new Dictionary<string, VirtualItem> ();
			Categories = new Dictionary<string, VirtualCategory> ();
			GoodsCategories = new Dictionary<string, VirtualCategory> ();
			List<VirtualItem> items = new List<VirtualItem> ( assets.GetCurrencies() );
			items.AddRange( assets.GetCurrencyPacks() );
			items.AddRange( assets.GetGoods() );
			foreach ( VirtualItem item in items ) {
				Items[ item.ItemId ] = item;
			}
			foreach ( VirtualCategory category in assets.GetCategories() ) {
				Categories[ category.Name ] = category;
				foreach ( string id in category.GoodItemIds ) {
					GoodsCategories[ id ] = category;
				}
			}
		}

		public static VirtualCategory GetCategoryByName ( string name ) {
			return Categories[ name ];
		}

		public static UpgradeVG GetFirstUpgradeForVirtualGood ( string goodItemId ) {
			foreach ( VirtualItem item in Items.Values ) {
				UpgradeVG upgrade = item as UpgradeVG;
				if ( upgrade != null && upgrade.GoodItemId == goodItemId && string.IsNullOrEmpty( upgrade.PrevItemId ) ) {
					return upgrade;
				}
			}
			return null;
		}
	}

	public static class SoomlaStore {
		public static void Initialize ( IStoreAssets storeAssets ) {
			StoreInfo.SetStoreAssets( storeAssets );
			StoreEvents.OnSoomlaStoreInitialized();
		}
	}

	public static class StoreEvents {
		public static Action OnSoomlaStoreInitialized = delegate { };
		public static Action<PurchasableVirtualItem> OnMarketPurchaseStarted = delegate { };
		public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase = delegate { };
		public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled = delegate { };
		public static Action<PurchasableVirtualItem> OnMarketRefund = delegate { };
	}

	public static class StoreInventory {
		internal static void SetBalance ( string itemId, int balance ) {
			// No balance-changed event is sent here, unlike Soomla, which raises one on every
			// balance change.
			KeyValueStorage.SetValue( "balance." + itemId, balance.ToString() );
		}

		public static int GetItemBalance ( string itemId ) {
			return int.Parse( KeyValueStorage.GetValue( "balance." + itemId ) ?? "0" );
		}

		public static bool CanAfford ( string itemId ) {
			PurchaseWithVirtualItem price = ( (PurchasableVirtualItem) StoreInfo.Items[ itemId ] ).PurchaseType as PurchaseWithVirtualItem;
			return price == null || GetItemBalance( price.TargetItemId ) >= price.Amount;
		}

		public static void BuyItem ( string itemId ) {
			PurchasableVirtualItem item = (PurchasableVirtualItem) StoreInfo.Items[ itemId ];
			PurchaseWithVirtualItem price = item.PurchaseType as PurchaseWithVirtualItem;
			if ( price == null ) {
				StoreEvents.OnMarketPurchaseStarted( item );
				StoreEvents.OnMarketPurchaseCancelled( item );
			} else if ( CanAfford( itemId ) ) {
				TakeItem( price.TargetItemId, price.Amount );
				item.Give( 1 );
			}
		}

		public static void GiveItem ( string itemId, int amount ) {
			// An unknown id throws KeyNotFoundException here; Soomla throws
			// VirtualItemNotFoundException.
			StoreInfo.Items[ itemId ].Give( amount );
		}

		public static void TakeItem ( string itemId, int amount ) {
			SetBalance( itemId, Math.Max( 0, GetItemBalance( itemId ) - amount ) );
		}

		public static int GetGoodUpgradeLevel ( string goodItemId ) {
			int level = 0;
			for ( string id = KeyValueStorage.GetValue( "upgrade." + goodItemId ); !string.IsNullOrEmpty( id ); id = ( (UpgradeVG) StoreInfo.Items[ id ] ).PrevItemId ) {
				level++;
			}
			return level;
		}

		public static void UpgradeGood ( string goodItemId ) {
			string id = KeyValueStorage.GetValue( "upgrade." + goodItemId );
			BuyItem( id == null ? StoreInfo.GetFirstUpgradeForVirtualGood( goodItemId ).ItemId : ( (UpgradeVG) StoreInfo.Items[ id ] ).NextItemId );
		}

		public static void EquipVirtualGood ( string goodItemId ) {
			// Equips without checking that the good is owned; Soomla throws
			// NotEnoughGoodsException when its balance is zero.
			if ( ( (EquippableVG) StoreInfo.Items[ goodItemId ] ).Equipping == EquippableVG.EquippingModel.CATEGORY ) {
				foreach ( string id in StoreInfo.GoodsCategories[ goodItemId ].GoodItemIds ) {
					KeyValueStorage.DeleteKeyValue( "equipped." + id );
				}
			}
			KeyValueStorage.SetValue( "equipped." + goodItemId, "true" );
		}

		public static bool IsVirtualGoodEquipped ( string goodItemId ) {
			return KeyValueStorage.GetValue( "equipped." + goodItemId ) != null;
		}

		public static VirtualGood GetEquippedVirtualGood ( VirtualCategory category ) {
			foreach ( string id in category.GoodItemIds ) {
				if ( IsVirtualGoodEquipped( id ) ) {
					return (VirtualGood) StoreInfo.Items[ id ];
				}
			}
			return null;
		}
	}
}
