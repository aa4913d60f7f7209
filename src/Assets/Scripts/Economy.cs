/*
 * Builds the store catalogue from the parsed Utilities.HELP tree in its constructor and hands it
 * out through the four IStoreAssets getters. Sections are read in a fixed order. Price decides for
 * each entry whether it is bought on the market or with a currency. Equippables turns a section
 * into one category of goods equipped one at a time. Levels turns an upgrade or skill into a base
 * good plus a chain of level goods linked by next and previous ids.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace Soomla.Store {

	// The game's store assets, read from Help.json: currencies, packs, machines, environments, slots, upgrades, features, magic, inventory, skills and no_ads.
	public class Economy : IStoreAssets {

		/* Prices of the upgrade and skill levels: level n costs [n-1] */
		public static int[] UPGRADE_PRICES = { 50, 100, 200, 400, 800, 1600, 3200, 6400, 12800, 25600 };
		/// <summary>
		/// Both tables hold ten prices, so a node may declare at most ten Levels before prices[n-1]
		/// runs past the end.
		/// </summary>
		public static int[] SKILL_PRICES = { 100, 200, 400, 800, 1600, 3200, 6400, 12800, 25600, 51200 };

		private List<VirtualCurrency> currencies = new List<VirtualCurrency> ();
		private List<VirtualCurrencyPack> packs = new List<VirtualCurrencyPack> ();
		private List<VirtualGood> goods = new List<VirtualGood> ();
		private List<VirtualCategory> categories = new List<VirtualCategory> ();

		public Economy () {
			JSONNode help = Utilities.HELP;
			// Currency keys become item ids, and other entries name these ids in their Currency
			// and Convert fields.
			foreach ( string id in help[ "Currencies" ].Keys ) {
				JSONNode currency = help[ "Currencies" ][ id ];
				currencies.Add( new VirtualCurrency( currency[ "Name" ].Value, currency[ "Description" ].Value, id ) );
			}
			foreach ( string id in help[ "Packs" ].Keys ) {
				JSONNode pack = help[ "Packs" ][ id ];
				packs.Add( new VirtualCurrencyPack( pack[ "Name" ].Value, pack[ "Description" ].Value, id, pack[ "Amount" ].AsInt, pack[ "Convert" ].Value, Price( id, pack ) ) );
			}
			// Machine and environment keys are used bare as ids, one category each, so equipping
			// one unequips the others of its category.
			Equippables( "machines", help[ "Machines" ], "" );
			Equippables( "environments", help[ "Environments" ], "" );
			foreach ( string environment in help[ "Environments" ].Keys ) {
				// Slot ids get the environment as prefix, e.g. slot a of environment moon becomes
				// moon_a in category moon_slots, the same id Universe gives that slot's level.
				Equippables( environment + "_slots", help[ "Environments" ][ environment ][ "Slots" ], environment + "_" );
			}
			foreach ( string machine in help[ "Machines" ].Keys ) {
				JSONNode data = help[ "Machines" ][ machine ];
				foreach ( string upgrade in data[ "Upgrades" ].Keys ) {
					Levels( machine + "_" + upgrade, data[ "Upgrades" ][ upgrade ], UPGRADE_PRICES );
				}
				foreach ( string feature in data[ "Features" ].Keys ) {
					string id = machine + "_" + feature;
					JSONNode node = data[ "Features" ][ feature ];
					goods.Add( new EquippableVG( EquippableVG.EquippingModel.LOCAL, node[ "Name" ].Value, node[ "Description" ].Value, id, Price( id, node ) ) );
				}
				goods.Add( new SingleUseVG( data[ "Magic" ][ "Name" ].Value, data[ "Magic" ][ "Description" ].Value, machine + "_magic", Price( machine + "_magic", data[ "Magic" ] ) ) );
			}
			foreach ( string id in help[ "Inventory" ].Keys ) {
				JSONNode node = help[ "Inventory" ][ id ];
				goods.Add( new SingleUseVG( node[ "Name" ].Value, node[ "Description" ].Value, id, Price( id, node ) ) );
			}
			foreach ( string id in help[ "Skills" ].Keys ) {
				Levels( id, help[ "Skills" ][ id ], SKILL_PRICES );
			}
			// Name and market price of 0.99 are fixed here rather than read from Help.json.
			goods.Add( new LifetimeVG( "No Ads", "No more ads", "no_ads", new PurchaseWithMarket( "no_ads", 0.99 ) ) );
		}

		/// <summary>
		/// A node with a true Market flag becomes a market product under the item's own id with a
		/// decimal price; any other node costs Price, as a whole number, of the currency named in
		/// Currency.
		/// </summary>
		private static PurchaseType Price ( string id, JSONNode node ) {
			if ( node[ "Market" ].AsBool ) {
				return new PurchaseWithMarket( id, node[ "Price" ].AsDouble );
			}
			return new PurchaseWithVirtualItem( node[ "Currency" ].Value, node[ "Price" ].AsInt );
		}

		// Goods equipped one at a time in their category
		private void Equippables ( string category, JSONNode node, string prefix ) {
			List<string> ids = new List<string> ();
			foreach ( string key in node.Keys ) {
				string id = prefix + key;
				goods.Add( new EquippableVG( EquippableVG.EquippingModel.CATEGORY, node[ key ][ "Name" ].Value, node[ key ][ "Description" ].Value, id, Price( id, node[ key ] ) ) );
				ids.Add( id );
			}
			categories.Add( new VirtualCategory( category, ids ) );
		}

		// A good with its levels <id>_<n>, level n priced prices[n-1] in the good's currency
		private void Levels ( string id, JSONNode node, int[] prices ) {
			string name = node[ "Name" ].Value;
			string description = node[ "Description" ].Value;
			int levels = node[ "Levels" ].AsInt;
			goods.Add( new LifetimeVG( name, description, id, Price( id, node ) ) );
			for ( int n = 1; n <= levels; n++ ) {
				// Empty ids end the chain both ways; e.g. Levels 3 gives id_1 (previous empty,
				// next id_2, price prices[0]), id_2, and id_3 (next empty, price prices[2]).
				string next = n < levels ? id + "_" + ( n + 1 ) : "";
				string previous = n > 1 ? id + "_" + ( n - 1 ) : "";
				PurchaseType price = new PurchaseWithVirtualItem( node[ "Currency" ].Value, prices[ n - 1 ] );
				goods.Add( new UpgradeVG( id, next, previous, name + " " + n, description, id + "_" + n, price ) );
			}
		}

		public VirtualCurrency[] GetCurrencies () {
			return currencies.ToArray();
		}

		public VirtualCurrencyPack[] GetCurrencyPacks () {
			return packs.ToArray();
		}

		public VirtualGood[] GetGoods () {
			return goods.ToArray();
		}

		public VirtualCategory[] GetCategories () {
			return categories.ToArray();
		}
	}
}
