/*
 * Keeps player settings, inventory, skills, visit history and score, using the store's inventory
 * and key-value storage. History and score are cached in static fields: they are read from storage
 * on first access and written back only by Save when the app pauses or quits. As a component, it
 * moves its transform after the machine each frame, clamps that movement sideways, and keeps the
 * interface, sky and shell panels placed around it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Soomla.Store;
 
public class Player : MonoBehaviour
{
	public const int VOUCHERS = 10;
	public const int MONEY = 100;
	
	private static List<string> history;
	private static int score = -1;
	private bool quit = false;
	 
	#region Settings
	
	/// <summary>
	/// Stored as a bool string; returns false until it has been set.
	/// </summary>
	public static bool Mute()
	{
		string str = Soomla.KeyValueStorage.GetValue("mute");
		if(!string.IsNullOrEmpty(str))
			return bool.Parse(str);
		return false;
	}
	
	public static void Mute(bool value)
	{
		Soomla.KeyValueStorage.SetValue("mute",value.ToString());
	}
	
	/// <summary>
	/// Returns true until it has been set, so the tutorial shows on first run.
	/// </summary>
	public static bool Tutorial()
	{
		string str = Soomla.KeyValueStorage.GetValue("tutorial");
		if(!string.IsNullOrEmpty(str))
			return bool.Parse(str);
		return true;
	}
	
	public static void Tutorial(bool value)
	{
		Soomla.KeyValueStorage.SetValue("tutorial",value.ToString());
	}
	
	#endregion
	
	#region Inventory
	
	/// <summary>
	/// Builds one item per inventory config entry; Hint, Action and Icon-Offset go in the custom
	/// table.
	/// </summary>
	public static List<JSONItem> Inventory()
	{
		List<JSONItem> items = new List<JSONItem>();
		foreach(string id in Utilities.HELP["Inventory"].Keys)
		{
			JSONItem item = new JSONItem {
				id = id,
				name = Utilities.HELP["Inventory"][id]["Name"].Value,
				description = Utilities.HELP["Inventory"][id]["Description"].Value,
				market = Utilities.HELP["Inventory"][id]["Market"].AsBool,
				currency = Utilities.HELP["Inventory"][id]["Currency"].Value,
				price = Utilities.HELP["Inventory"][id]["Price"].AsDouble,
				icon = Utilities.HELP["Inventory"][id]["Icon"].AsInt,
				custom = new Hashtable()
			};
			item.custom["Hint"] = Utilities.HELP["Inventory"][id]["Hint"].Value;
			item.custom["Action"] = Utilities.HELP["Inventory"][id]["Action"].Value;
			item.custom["Icon-Offset"] = Utilities.HELP["Inventory"][id]["Icon-Offset"].AsFloat;
			items.Add(item);
		}
		return items;
	}
	
	public static int InventoryCount(string id)
	{
		return StoreInventory.GetItemBalance(id);
	}

	/// <summary>
	/// An empty string means the purchase went through; otherwise the reason is returned for
	/// display. MONEY is used here as the carry limit of 100 per item.
	/// </summary>
	public static string InventoryAdd(string id)
	{
		int count = InventoryCount(id);
		string result = id;
		if(count < MONEY)
		{
			if(StoreInventory.CanAfford(id))
			{
				StoreInventory.BuyItem(id);
				return string.Empty;
			}
			result = "Not enough cash";
		}
		else
		{
			result = "You cannot carry more";
		}
		return result;
	}

	/// <summary>
	/// With error left true, this only confirms the item is held and returns an empty string,
	/// without using it. With false, it applies the effect and takes one item.
	/// </summary>
	public static string InventoryUse(string id, bool error = true)
	{
		int count = InventoryCount(id);
		if(count > 0)
		{
			if(error)
				return string.Empty;
			switch(id)
			{
				case "dynamite":
					// Inverts the tile x formula. With ten columns, a machine at x = -360 gives
					// -4.5 + 4 + 0.5 = 0. The row uses the same depth formula as the slot.
					int x = Mathf.RoundToInt((Utilities.MACHINE.position.x / 80 + ((Environment.ITERATIONS / 2) - 1) + 0.5f));
					int y = Mathf.RoundToInt(0.5f - Utilities.MACHINE.position.y / 80) - 1;
					// The eight neighbours explode in turn, top-left round to left, with offsets
					// falling from 0.175 to 0 so the tiles are staggered.
					Slot.Explode(x - 1, y - 1, 0.175f);
					Slot.Explode(x, y - 1, 0.15f);
					Slot.Explode(x + 1, y - 1, 0.125f);
					Slot.Explode(x + 1, y, 0.100f);
					Slot.Explode(x + 1, y + 1, 0.075f);
					Slot.Explode(x, y + 1, 0.05f);
					Slot.Explode(x - 1, y + 1, 0.025f);
					Slot.Explode(x - 1, y, 0.000f);
					break;
				case "c4":
					int x2 = Mathf.RoundToInt((Utilities.MACHINE.position.x / 80 + ((Environment.ITERATIONS / 2) - 1) + 0.5f));
					int y2 = Mathf.RoundToInt(0.5f - Utilities.MACHINE.position.y / 80) - 1;
					// The same ring of eight, then twelve tiles two away with the corners left
					// out, for twenty explosions.
					Slot.Explode(x2 - 1, y2 - 1, 0.190f);
					Slot.Explode(x2, y2 - 1, 0.180f);
					Slot.Explode(x2 + 1, y2 - 1, 0.170f);
					Slot.Explode(x2 + 1, y2, 0.160f);
					Slot.Explode(x2 + 1, y2 + 1, 0.150f);
					Slot.Explode(x2, y2 + 1, 0.140f);
					Slot.Explode(x2 - 1, y2 + 1, 0.130f);
					Slot.Explode(x2 - 1, y2, 0.120f);
					Slot.Explode(x2 - 1, y2 - 2, 0.110f);
					Slot.Explode(x2, y2 - 2, 0.100f);
					Slot.Explode(x2 + 1, y2 - 2, 0.090f);
					Slot.Explode(x2 + 2, y2 - 1, 0.080f);
					Slot.Explode(x2 + 2, y2, 0.070f);
					Slot.Explode(x2 + 2, y2 + 1, 0.060f);
					Slot.Explode(x2 + 1, y2 + 2, 0.050f);
					Slot.Explode(x2, y2 + 2, 0.040f);
					Slot.Explode(x2 - 1, y2 + 2, 0.030f);
					Slot.Explode(x2 - 2, y2 + 1, 0.020f);
					Slot.Explode(x2 - 2, y2, 0.010f);
					Slot.Explode(x2 - 2, y2 - 1, 0.000f);
					break;
				case "fast_refill":
					// Adds 30 fuel, capped at the capacity upgrade, and saves it. A tank that is
					// already full is left unchanged.
					float fuel_volume = Machine.Fuel(Machine.ID);
					if(fuel_volume < Machine.UPGRADES["fuel_capacity"])
					{
						fuel_volume += 30.0f;
						if(fuel_volume > Machine.UPGRADES["fuel_capacity"])
							fuel_volume = Machine.UPGRADES["fuel_capacity"];
						Machine.Fuel(Machine.ID,fuel_volume, false);
					}
					if(Utilities.INTERFACE.Board())
						Utilities.INTERFACE.Board(false);
					// Stops the fuel alert from looping only if that clip is the one on this
					// channel.
					if(Utilities.SFX[6].clip == Machine.AUDIOS["fuel_alert"])
						Utilities.SFX[6].loop = false;
					break;
				case "fast_repair":
					// Same as the refill, for hull integrity and the hull alert on channel 7.
					float hull_integrity = Machine.Hull(Machine.ID);
					if(hull_integrity < Machine.UPGRADES["hull_resistance"])
					{
						hull_integrity += 30.0f;
						if(hull_integrity > Machine.UPGRADES["hull_resistance"])
							hull_integrity = Machine.UPGRADES["hull_resistance"];
						Machine.Hull(Machine.ID,hull_integrity, false);
					}
					if(Utilities.INTERFACE.Board())
						Utilities.INTERFACE.Board(false);
					if(Utilities.SFX[7].clip == Machine.AUDIOS["hull_alert"])
						Utilities.SFX[7].loop = false;
					break;
				case "thermite":
					int x3 = Mathf.RoundToInt((Utilities.MACHINE.position.x / 80 + ((Environment.ITERATIONS / 2) - 1) + 0.5f));
					int y3 = Mathf.RoundToInt(0.5f - Utilities.MACHINE.position.y / 80) - 1;
					// Five tiles straight down below the machine.
					Slot.Explode(x3, y3 + 1, 0.160f);
					Slot.Explode(x3, y3 + 2, 0.120f);
					Slot.Explode(x3, y3 + 3, 0.080f);
					Slot.Explode(x3, y3 + 4, 0.040f);
					Slot.Explode(x3, y3 + 5, 0.000f);
					break;
				case "teleporter":
					Utilities.MACHINE.GetComponent<Machine>().Jam(true, false);
					Utilities.ANIMATOR.SetBool("Teleporting",true);
					break;
			}
			// Reached for any held item id, including ids with no effect above, so one item is
			// always consumed and its sound played.
			StoreInventory.TakeItem(id,1);
			Utilities.SFX[9].clip = Resources.Load("Audios/Inventory/"+id) as AudioClip;
			Utilities.SFX[9].Play();
			return string.Empty;
		}
		else
		{
			return "You don't have this item";
		}
	}
	
	#endregion
	
	#region Skills
	
	public static List<JSONItem> Skills()
	{
		List<JSONItem> items = new List<JSONItem>();
		foreach(string id in Utilities.HELP["Skills"].Keys)
		{
			JSONItem item = Skill(id);
			item.id = id;
			items.Add(item);
		}
		return items;
	}
	
	public static JSONItem Skill(string id)
	{
		JSONItem item = new JSONItem {
			name = Utilities.HELP["Skills"][id]["Name"].Value,
			description = Utilities.HELP["Skills"][id]["Description"].Value,
			market = Utilities.HELP["Skills"][id]["Market"].AsBool,
			currency = Utilities.HELP["Skills"][id]["Currency"].Value,
			custom = new Hashtable()
		};
		// The maximum upgrade level, read later by SkillIt.
		item.custom["Levels"] = Utilities.HELP["Skills"][id]["Levels"].AsInt;
		return item;
	}

	public static int SkillLevel(string id)
	{
		return StoreInventory.GetGoodUpgradeLevel(id);
	}
	
	public static double SkillPrice(int level)
	{
		return Economy.SKILL_PRICES[level];
	}
	
	/// <summary>
	/// The next upgrade is checked as its own store item, "id_level": a skill at level 2 checks
	/// "id_3". An empty result means success.
	/// </summary>
	public static string SkillIt(string id)
	{
		JSONItem item = Skill(id);
		int upgrade_level = SkillLevel(id);
		string result = "Maximum level reached";
		if(upgrade_level < (int)item.custom["Levels"])
		{
			upgrade_level++;
			if(StoreInventory.CanAfford(id+"_"+upgrade_level))
			{
				StoreInventory.UpgradeGood(id);
				return string.Empty;
			}
			result = "Not enough cash";
		}
		return result;
	}
	
	#endregion
	
	#region Experience
	
	/// <summary>
	/// Loaded once from a comma-separated string; later calls return the cached list.
	/// </summary>
	public static List<string> History()
	{
		if(history == null)
		{
			history = new List<string>();
			string storage = Soomla.KeyValueStorage.GetValue("history");
			if(!string.IsNullOrEmpty(storage))
				history.AddRange(storage.Split(new char[]{','}));
		}
		return history;
	}
	
	/// <summary>
	/// Replaces the cache; storage is written only when save is true.
	/// </summary>
	public static void History(List<string> items, bool save = false)
	{
		history = items;
		string storage = string.Join(",",items.ToArray());
		if(save)
			Soomla.KeyValueStorage.SetValue("history",storage);
	}

	public static bool InHistory(string item)
	{
		foreach(string history_item in History())
		{
			if(history_item == item)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Keeps entries unique; the addition stays in memory until Save persists it.
	/// </summary>
	public static void HistoryAdd(string item)
	{
		if(!InHistory(item))
		{
			List<string> nextHistory = History();
			nextHistory.Add(item);
			History(nextHistory);
		}
	}
	
	#endregion
	
	#region Score
	
	/// <summary>
	/// -1 marks "not loaded yet", so storage is read once and a missing value gives 0.
	/// </summary>
	public static int Score()
	{
		if(score < 0)
		{
			score = 0;
			string storage = Soomla.KeyValueStorage.GetValue("score");
			if(!string.IsNullOrEmpty(storage))
				score = int.Parse(storage);
		}
		return score;
	}
	
	/// <summary>
	/// With save true, the cached total is written and value is ignored; otherwise value is added
	/// to the cache.
	/// </summary>
	public static void Score(int value, bool save = false)
	{
		if(save)
			Soomla.KeyValueStorage.SetValue("score",Score().ToString());
		else
			score = Score() + value;
	}
	#endregion

	#region Events
	
	private Vector3 velocity = Vector3.zero;
	private void MoveCamera(bool animate = true)
	{
		// The offset between the machine and the viewport centre, in world units, is how far the
		// camera must move.
		Vector3 focus = camera.WorldToViewportPoint(Utilities.MACHINE.position);
		Vector3 eye_view = focus;
		eye_view.x = 0.5f;
		eye_view.y = 0.5f;
		Vector3 eye_diff = Utilities.MACHINE.position - camera.ViewportToWorldPoint(eye_view);
		Vector3 destination = transform.position + eye_diff;

		// Clamps horizontally: with a margin of 500, a target of -620 becomes -500.
		if(Mathf.Abs(destination.x) > Environment.MARGIN_CAMERA)
			destination.x = Environment.MARGIN_CAMERA * (destination.x < 0 ? -1 : 1);
		// SmoothDamp eases toward the target over about 0.2 seconds, using velocity kept across
		// frames.
		if(animate)
			transform.position = Vector3.SmoothDamp(
				transform.position,
				destination,
				ref velocity,
				0.2f
			);
		else
			transform.position = destination;
	}
	
	private void Save()
	{
		// History is written only if it was loaded, so an unread stored list is not overwritten
		// with an empty one.
		if(history != null)
			History(history, true);
		Score(score, true);
	}
	
	void Start()
	{
		// The sky and shell panels are scaled to width by height, and the camera snaps to the
		// machine without easing.
		Utilities.SKY.localScale = new Vector3(Utilities.WIDTH, Utilities.HEIGHT, 1);
		Utilities.SHELL.localScale = new Vector3(Utilities.WIDTH, Utilities.HEIGHT, 1);
		MoveCamera(false);
	}
	
	void Update()
	{
		MoveCamera(true);
		Utilities.INTERFACE.transform.position = new Vector3(transform.position.x, transform.position.y, -90);
		// The sky stays with its centre at HEIGHT/2 and follows the camera only above that height.
		// The shell does the same below -HEIGHT/2.
		Vector3 frame = new Vector3(transform.position.x, Utilities.HEIGHT / 2f, 100);
		if(transform.position.y > Utilities.HEIGHT / 2f)
			frame.y = transform.position.y;
		Utilities.SKY.position = frame;
		frame = new Vector3(transform.position.x, -Utilities.HEIGHT / 2f, 10);
		if(transform.position.y < -Utilities.HEIGHT / 2f)
			frame.y = transform.position.y;
		Utilities.SHELL.position = frame;
	}
	
	void OnApplicationPause(bool paused)
	{
		if(!quit && paused)
			Save();
	}
	
	void OnApplicationQuit()
	{
		// Setting quit after saving prevents a later pause event from saving again.
		Save();
		quit = true;
	}
	#endregion
}
