/*
 * Keeps the game's shared state in static fields: screen-fitted view sizes, the parsed Help JSON,
 * and scene objects looked up once by name. It also wraps the Soomla store, profile and level-up
 * calls. Initialize must run first, because the other methods read HELP and INTERFACE and rely on
 * the Soomla modules it starts. The Soomla event handlers then set up the starting currency,
 * machine, environment and slot, and pass purchase and login results to the game GUI.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System.Collections;
using SimpleJSON;
using Soomla.Levelup;
using Soomla;
using Soomla.Store;
using Soomla.Profile;
using System;
using System.Collections.Generic;

public static class Utilities {
	public static float WIDTH;
	public static float HEIGHT;
	public static float SCROLL;
	public static JSONNode HELP;
	public static World UNIVERSE;
	public static GameGUI INTERFACE;
	public static Transform ENVIRONMENT;
	public static Transform SKY;
	public static Transform SHELL;
	public static Transform MACHINE;
	public static Transform SLOT;
	public static Transform TILE;
	public static Transform GAP;
	public static AudioSource[] SFX;
	public static Animator ANIMATOR;
	/// <summary>
	/// Sets the orthographic size to half the height, so one world unit equals one reference pixel.
	/// WIDTH ends near Screen.width, limited to 480–640, and HEIGHT keeps the screen's aspect
	/// ratio. Integer division cuts off fractions: at 1080×1920, WIDTH becomes 640 and HALF_HEIGHT
	/// becomes 320*1920/1080 = 568, so HEIGHT is 1136.
	/// </summary>
	public static void Resize () {
		float HALF_HEIGHT = Screen.height / 2;
		WIDTH = 2 * HALF_HEIGHT * Screen.width / Screen.height;
		if (WIDTH < 480) {
			WIDTH = 480;
			HALF_HEIGHT = 240 * Screen.height / Screen.width;
		}
		if (WIDTH > 640) {
			WIDTH = 640;
			HALF_HEIGHT = 320 * Screen.height / Screen.width;
		}
		if (Screen.dpi > 240 && Screen.width > 640) {
			WIDTH = 640;
			HALF_HEIGHT = 320 * Screen.height / Screen.width;
		}
		HEIGHT = 2 * HALF_HEIGHT;
		// SCROLL is the height left after subtracting a fixed 242.
		SCROLL = HEIGHT - 242;
		Camera.main.orthographicSize = HALF_HEIGHT;
	}
	/// <summary>
	/// The luckiness bonus can push the result above 1; for example, level 50 adds 0.05.
	/// </summary>
	public static float RandomPercent (bool balanced) {
		float randomPercent = UnityEngine.Random.Range(0f, 1f);
		if (balanced) {
			randomPercent += Player.SkillLevel("luckiness") * 0.001f;
		}
		return randomPercent;
	}
	/// <summary>
	/// Adds 20% per barter level and rounds down; for example, value 100 at level 3 gives 160.
	/// </summary>
	public static int Price (int value) {
		float price = value * (Player.SkillLevel("barter_skill") * 0.2f + 1);
		return Mathf.FloorToInt(price);
	}
	public static int Balance (string item) {
		return StoreInventory.GetItemBalance(item);
	}
	/// <summary>
	/// Buys only when the item is affordable, and returns whether it was.
	/// </summary>
	public static bool Shop (string item) {
		bool canAfford = StoreInventory.CanAfford(item);
		if (canAfford) {
			StoreInventory.BuyItem(item);
		}
		return canAfford;
	}
	public static void Remunerate (string item, int amount) {
		StoreInventory.GiveItem(item, amount);
	}
	public static void Steal (string item, int amount) {
		StoreInventory.TakeItem(item, amount);
	}
	public static void FacebookLogin () {
		SoomlaProfile.Login(Provider.FACEBOOK);
	}
	public static bool IsFacebookLoggedIn () {
		return SoomlaProfile.IsLoggedIn(Provider.FACEBOOK);
	}
	public static void FacebookLogout () {
		SoomlaProfile.Logout(Provider.FACEBOOK);
	}
	/// <summary>
	/// Builds one entry per key under Currencies in the Help JSON, so Initialize must have loaded
	/// HELP first.
	/// </summary>
	public static List<JSONItem> Currencies () {
		List<JSONItem> currencies = new List<JSONItem>();
		List<string> currency_ids = new List<string>();
		currency_ids.AddRange(HELP["Currencies"].Keys);
		foreach (string currency_id in currency_ids) {
			currencies.Add(
				new JSONItem {
					id = currency_id,
					name = HELP["Currencies"][currency_id]["Name"].Value,
					description = HELP["Currencies"][currency_id]["Description"].Value,
					icon = HELP["Currencies"][currency_id]["Icon"].AsInt
				}
			);
		}
		return currencies;
	}
	public static List<JSONItem> Packs () {
		List<JSONItem> packs = new List<JSONItem>();
		List<string> pack_ids = new List<string>();
		pack_ids.AddRange(HELP["Packs"].Keys);
		foreach (string pack_id in pack_ids) {
			packs.Add(
				new JSONItem {
					id = pack_id,
					name = HELP["Packs"][pack_id]["Name"].Value,
					description = HELP["Packs"][pack_id]["Description"].Value,
					market = HELP["Packs"][pack_id]["Market"].AsBool,
					currency = HELP["Packs"][pack_id]["Currency"].Value,
					price = HELP["Packs"][pack_id]["Price"].AsDouble,
					custom = new Hashtable {
						{ "Convert", HELP["Packs"][pack_id]["Convert"].Value },
						{ "Amount", HELP["Packs"][pack_id]["Amount"].AsInt }
					}
				}
			);
		}
		return packs;
	}
	/// <summary>
	/// Returns "Market" for real-money packs, whose outcome arrives later through the market
	/// events. It returns a message when the pack can't be afforded, and an empty string after a
	/// successful purchase.
	/// </summary>
	public static string PackPurchase (string id) {
		bool market = HELP["Packs"][id]["Market"].AsBool;
		if (market) {
			StoreInventory.BuyItem(id);
			return "Market";
		} else {
			bool afford = StoreInventory.CanAfford(id);
			if (afford) {
				StoreInventory.BuyItem(id);
			} else {
				return "Not enough cash";
			}
		}
		return string.Empty;
	}
	public static List<JSONItem> Rewards () {
		List<JSONItem> rewards = new List<JSONItem>();
		List<string> reward_ids = new List<string>();
		reward_ids.AddRange(HELP["Rewards"].Keys);
		foreach (string reward_id in reward_ids) {
			JSONItem reward = Reward(reward_id);
			reward.id = reward_id;
			rewards.Add(reward);
		}
		return rewards;
	}
	/// <summary>
	/// Leaves id unset; Rewards fills it in afterwards.
	/// </summary>
	public static JSONItem Reward (string id) {
		return new JSONItem {
			name = HELP["Rewards"][id]["Name"].Value,
			description = HELP["Rewards"][id]["Description"].Value,
			currency = HELP["Rewards"][id]["Currency"].Value,
			price = HELP["Rewards"][id]["Price"].AsInt,
			custom = new Hashtable {
				{ "Reset", HELP["Rewards"][id]["Reset"].AsInt },
				{ "Type", HELP["Rewards"][id]["Type"].Value }
			}
		};
	}
	/// <summary>
	/// Returns the share of the cooldown still left for an owned resettable reward; for example,
	/// Reset 3600 with 900 seconds left gives 0.25, and an expired cooldown gives 0. Other rewards
	/// give 1 when owned and 0 when not.
	/// </summary>
	public static float Rewarded (string id) {
		JSONItem reward = Reward(id);
		VirtualItemReward item_reward = new VirtualItemReward(
			id,
			reward.name,
			reward.currency,
			(int)reward.price
		);
		int reward_reset = (int)reward.custom["Reset"];
		if (reward_reset > 0 && item_reward.Owned) {
			System.DateTime now = System.DateTime.UtcNow;
			// The stored time is the UTC deadline that RewardIt wrote with AddSeconds.
			string value = KeyValueStorage.GetValue(id + "_reset");
			System.DateTime then = System.DateTime.Parse(value);
			int then_time = (int)(then - now).TotalSeconds;
			bool has_time = then_time > 0;
			if (has_time) {
				return (float)then_time/reward_reset;
			} else {
				return 0f;
			}
		} else {
			if (item_reward.Owned) {
				return 1f;
			} else {
				return 0f;
			}
		}
	}
	/// <summary>
	/// Returns an empty string on success or a message saying why not. With give false it only
	/// checks, and stores nothing and grants nothing. A negative Reset means a one-time reward, a
	/// positive Reset is a cooldown in seconds, and zero allows it every time.
	/// </summary>
	public static string RewardIt (string id, bool give = true) {
		JSONItem reward = Reward(id);
		VirtualItemReward item_reward = new VirtualItemReward(
			id,
			reward.name,
			reward.currency,
			(int)reward.price
		);
		int reward_reset = (int)reward.custom["Reset"];
		if (reward_reset < 0 && item_reward.Owned) {
			return "You own this reward";
		} else {
			if (reward_reset > 0) {
				System.DateTime now = System.DateTime.UtcNow;
				if (item_reward.Owned) {
					string reset = KeyValueStorage.GetValue(id + "_reset");
					System.DateTime then = System.DateTime.Parse(reset);
					int then_time = (int)(then - now).TotalSeconds;
					if (then_time > 0) {
						return "Please wait some time";
					}
				}
				// The next claim becomes possible reset seconds after now.
				now = now.AddSeconds(reward_reset);
				string value = now.ToString("yyyy/MM/dd HH:mm:ss");
				if (give) {
					KeyValueStorage.SetValue(id + "_reset", value);
				}
			}
			if (give) {
				item_reward.Give();
			}
			return string.Empty;
		}
	}
	/// <summary>
	/// The order matters: HELP is loaded before anything that reads it, and every named GameObject
	/// must exist in the scene. Handlers are attached before each Soomla module starts, so they
	/// receive its initialization events.
	/// </summary>
	public static void Initialize () {
		if (Advertisement.isSupported) {
			Advertisement.Initialize ("YOUR_ADS_GAME_ID", false);
		}
		Resize();
		TextAsset txt = Resources.Load("Texts/Help") as TextAsset;
		HELP = JSON.Parse(txt.text);
		INTERFACE = GameObject.Find("GUI").GetComponent<GameGUI>();
		ENVIRONMENT = GameObject.Find("Environment").transform;
		SKY = GameObject.Find("Sky").transform;
		SHELL = GameObject.Find("Shell").transform;
		MACHINE = GameObject.Find("Machine").transform;
		SFX = Camera.main.transform.GetComponents<AudioSource>();
		ANIMATOR = GameObject.Find("Machine/Graphic").GetComponent<Animator>();
		SLOT = GameObject.Find("Slot").transform;
		TILE = Resources.Load("Prefabs/Tile", typeof(Transform)) as Transform;
		GAP = GameObject.Find("Gap").transform;
		#region SOOMLA ;D
		StoreEvents.OnSoomlaStoreInitialized += OnSoomlaStoreInitialized;
		StoreEvents.OnMarketPurchaseStarted += OnMarketPurchaseStarted;
		StoreEvents.OnMarketPurchase += OnMarketPurchase;
		StoreEvents.OnMarketPurchaseCancelled += OnMarketPurchaseCancelled;
		StoreEvents.OnMarketRefund += OnMarketRefund;
		LevelUpEvents.OnLevelUpInitialized += OnLevelUpInitialized;
		ProfileEvents.OnLoginFinished += OnLoginFinished;
		ProfileEvents.OnLogoutFinished += OnLogoutFinished;
		Economy storeAssets = new Economy();
        SoomlaStore.Initialize(storeAssets);
		SoomlaProfile.Initialize();
		Universe levelupAssets = new Universe();
		// BigBang builds the level-up world, which is stored and then handed to SoomlaLevelUp.
		UNIVERSE = levelupAssets.BigBang();
		SoomlaLevelUp.Initialize(UNIVERSE);
		#endregion
	}
	#region SOOMLA events
	/// <summary>
	/// Grants the starting vouchers and coins only once, by checking whether their rewards are
	/// owned. It then equips the nematode machine with base fuel and hull if no machine is
	/// equipped.
	/// </summary>
	private static void OnSoomlaStoreInitialized () {
		VirtualItemReward free_voucher;
		free_voucher = new VirtualItemReward("free_vouchers", "First vouchers", "voucher", Player.VOUCHERS);
		VirtualItemReward free_money;
		free_money = new VirtualItemReward("free_money", "First coins", "money", Player.MONEY);
		if (!free_voucher.Owned) {
			free_voucher.Give();
		}
		if (!free_money.Owned) {
			free_money.Give();
		}
		VirtualGood machine;
		machine = StoreInventory.GetEquippedVirtualGood(StoreInfo.GetCategoryByName("machines"));
		if (machine != null) {
			Machine.Save(machine.ItemId, false);
		} else {
			StoreInventory.BuyItem("nematode");
			Machine.Save("nematode", false);
			Machine.Fuel(Machine.ID, Machine.UPGRADES["fuel_capacity"], false);
			Machine.Hull(Machine.ID, Machine.UPGRADES["hull_resistance"], false);
		}
	}
	/// <summary>
	/// Opens the market overlay; each of the three handlers below shows a result and closes it.
	/// </summary>
	private static void OnMarketPurchaseStarted (PurchasableVirtualItem item) {
		INTERFACE.Market(true);
		INTERFACE.Market("Connecting to PlayStore");
	}
	private static void OnMarketPurchase (PurchasableVirtualItem item, string payload, Dictionary<string, string> extra) {
		INTERFACE.Market("Successfully! It's beautiful!");
		INTERFACE.Market(false);
	}
	private static void OnMarketPurchaseCancelled (PurchasableVirtualItem item) {
		INTERFACE.Market("Oh no... Canceled!");
		INTERFACE.Market(false);
	}
	private static void OnMarketRefund (PurchasableVirtualItem item) {
		INTERFACE.Market("That's it! Refunded!");
		INTERFACE.Market(false);
	}
	/// <summary>
	/// Makes sure an environment and one of its slots are equipped. It then tells the GUI that
	/// setup is done.
	/// </summary>
	private static void OnLevelUpInitialized () {
		VirtualGood environment;
		environment = StoreInventory.GetEquippedVirtualGood(StoreInfo.GetCategoryByName("environments"));
		if (environment != null) {
			Environment.Save(environment.ItemId);
		} else {
			StoreInventory.BuyItem("highlands");
			Environment.Save("highlands");
		}
		VirtualGood slot;
		slot = StoreInventory.GetEquippedVirtualGood(StoreInfo.GetCategoryByName(Environment.ID + "_slots"));
		if (slot != null) {
			// Slot item ids are the environment id plus "_" plus the slot id, so this removes that
			// prefix.
			string slot_id = slot.ItemId.Substring(Environment.ID.Length + 1);
			Slot.Save(Environment.ID, slot_id);
		} else {
			string slot_id = Slot.Default(Environment.ID);
			StoreInventory.BuyItem(Environment.ID + "_" + slot_id);
			Slot.Save(Environment.ID, slot_id);
		}
		INTERFACE.Completed();
	}
	private static void OnLoginFinished (UserProfile profile, string payload) {
		INTERFACE.SetSocial("Logout from Facebook");
		// Grants the login reward under its usual Reset rules, then refreshes the reward list
		// shown in the GUI.
		RewardIt("facebook_login");
		INTERFACE.RefreshRewards();
	}
	private static void OnLogoutFinished (Provider provider) {
		INTERFACE.SetSocial("Login to Facebook");
	}
	#endregion
}
