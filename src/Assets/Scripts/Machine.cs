/*
 * Drives the player's digging machine: static members load machine definitions from the Machines
 * section of Utilities.HELP, and keep fuel, hull, cargo, position and a repair deadline for the
 * current machine in memory, persisting them through Soomla key-value storage. The instance side
 * handles tilt and touch input, contact sides, tile drilling, collision damage, fuel drain and the
 * broken-and-repair cycle each frame. Save(id) has to run before gameplay, because it fills
 * UPGRADES, FEATURES, AUDIOS and ID, which Update, FixedUpdate and the drill code index directly.
 * Cached values load lazily from storage. Most setters only change memory, and SaveInstance writes
 * everything back on pause, quit or machine switch.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.Advertisements;

/// <summary>
/// Static state belongs to the machine whose key is in ID. Instance state covers only the moving
/// body, so every call into the static getters passes ID.
/// </summary>
public class Machine : MonoBehaviour {

	/* Constants */
	public const string DEFAULT = "nematode";

	/* Data */
	private Vector2 impact = Vector2.zero;
	/// <summary>
	/// Velocity stored by Jam(true) and put back by Jam(false), so a freeze resumes at the same
	/// speed.
	/// </summary>
	private Vector2 preserved = Vector2.zero;
	/// <summary>
	/// Fuel drained per second in Update. Save reads it from the machine's Efficacy entry.
	/// </summary>
	private static float efficacy = 0;
	/// <summary>
	/// Repair delay in seconds. Broken() adds it to the current UTC time, and Update uses it to
	/// scale the refill while waiting.
	/// </summary>
	private static int repair;
	/// <summary>
	/// Fuel and hull (next field) are cached values. A negative value means "not loaded yet", so
	/// the getters read them from storage on first access.
	/// </summary>
	private static float fuel;
	private static float hull;
	/// <summary>
	/// Repair deadline text. "-" means not loaded yet, and an empty string means the machine is not
	/// broken.
	/// </summary>
	private static string broken;
	/// <summary>
	/// Cached cargo list. Null means it is read from storage on the next Cargo call.
	/// </summary>
	private static List<string> cargo;
	public static string ID;
	/// <summary>
	/// Current value per upgrade, computed by Save as Initial + Step × purchased level.
	/// </summary>
	public static Dictionary<string, float> UPGRADES;
	public static Dictionary<string, bool> FEATURES;
	public static Dictionary<string, AudioClip> AUDIOS;
	/// <summary>
	/// Contact flags keyed "bottom", "top", "right" and "left". Start adds the keys, and every
	/// indexer elsewhere expects them to exist.
	/// </summary>
	private Dictionary<string, bool> collisions = new Dictionary<string, bool> ();

	/* Robot */
	public ParticleSystem exhaust;
	/// <summary>
	/// Input axes. Horizontal ranges over -1..1 from tilt or side drilling, and vertical is 1 while
	/// the touch area is held, else 0.
	/// </summary>
	private float axisHorizontal, axisVertical;
	private int drill = 0; // 0 - no | 1 - left | 2 - down | 3 - right
	/// <summary>
	/// Keeps the Refill bulb from being switched on again while the machine stays in that trigger.
	/// </summary>
	private bool bulb = false;
	/// <summary>
	/// Tile currently being dug. Non-null means a drill animation is running and physics is frozen.
	/// </summary>
	private Transform drilling = null;

	/* Sounds */
	private float hit = 0;
	/// <summary>
	/// Blocks further collision damage until every contact flag clears. hit (above) counts seconds
	/// in contact and gates the landing sound.
	/// </summary>
	private bool damaged = false;
	/// <summary>
	/// Target volume for the engine sound; FixedUpdate moves the audio source toward it.
	/// </summary>
	private float volume = 0;

	/* Combo */
	private int comboType = 0;
	/// <summary>
	/// Run of consecutive deep resources of one tile type (comboType), shown in the "N x name
	/// collected" popup.
	/// </summary>
	private int comboCount = 0;
	
	/* Methods */
	public static List<JSONItem> All () {
		// Builds one entry per key of the Machines section, in that section's key order, and
		// stamps each with its key because Single does not set id.
		List<JSONItem> all = new List<JSONItem> ();
		foreach ( string item in Utilities.HELP[ "Machines" ].Keys ) {
			JSONItem machine = Single( item );
			machine.id = item;
			all.Add( machine );
		}
		return all;
	}

	public static JSONItem Single ( string id ) {
		JSONItem item = new JSONItem ();
		// Each field is read straight from the machine's entry. A missing id or field fails here,
		// not later.
		item.name = Utilities.HELP[ "Machines" ][ id ][ "Name" ].Value;
		item.description = Utilities.HELP[ "Machines" ][ id ][ "Description" ].Value;
		item.market = Utilities.HELP[ "Machines" ][ id ][ "Market" ].AsBool;
		item.currency = Utilities.HELP[ "Machines" ][ id ][ "Currency" ].Value;
		item.price = Utilities.HELP[ "Machines" ][ id ][ "Price" ].AsDouble;
		return item;
	}

	// Save machine state
	private static void SaveInstance () {
		// Writes the machine identified by ID, using Utilities.MACHINE's position and the cached
		// fuel, hull and cargo. Save calls it before ID changes, so the old machine's state lands
		// under the old key.
		Position( ID, Utilities.MACHINE.position );
		Fuel( ID, fuel, true );
		Hull( ID, hull, true );
		Cargo( ID, cargo, true );
	}

	/// <summary>
	/// Upgrades and features are always rebuilt. With upgrades == false it also switches the active
	/// machine: it saves the previous one, moves the machine and camera to the stored position,
	/// resets the caches and loads the per-machine animator and sounds.
	/// </summary>
	public static void Save ( string id, bool upgrades = false ) {
		// Upgrades
		UPGRADES = new Dictionary<string, float> ();
		foreach ( JSONItem item in Machine.Upgrades( id ) ) {
			string name = item.id;
			float step = (float) item.custom[ "Step" ];
			float value = (float) item.custom[ "Initial" ];
			// Example: Initial 100, Step 25 and purchased level 2 give 150.
			value += step * UpgradeLevel( id, name );
			UPGRADES.Add( name, value );
		}

		// Features
		FEATURES = new Dictionary<string, bool> ();
		foreach ( JSONItem item in Machine.Features( id ) ) {
			string name = item.id;
			bool equipped = FeatureEquipped( id, name );
			FEATURES.Add( name, equipped );
		}

		// Reset
		if ( upgrades == false ) {
			if ( string.IsNullOrEmpty( ID ) == false ) {
				SaveInstance();
			}

			// Position
			Vector3 position = Position( id );
			// The camera takes the same x and y but z -100, placing it in front of the scene.
			Utilities.MACHINE.position = position;
			position.z = -100;
			Camera.main.transform.position = position;

			// Minimal efficacy
			efficacy = Utilities.HELP[ "Machines" ][ id ][ "Efficacy" ].AsFloat;

			// Repair
			repair = Utilities.HELP[ "Machines" ][ id ][ "Repair" ].AsInt;

			// Re-entry
			fuel = -1;
			// The negative values and the "-"/null markers force fuel, hull, repair deadline and
			// cargo to reload from storage under the new id on next access.
			hull = -1;
			broken = "-";
			cargo = null;

			// Save ID
			ID = id;

			// Animator
			Utilities.ANIMATOR.runtimeAnimatorController = Resources.Load( "Controllers/Machines/" + id ) as RuntimeAnimatorController;

			// Audios
			AUDIOS = new Dictionary<string, AudioClip> ();
			// The sound keys are fixed. A missing resource stores null, and later assignments to
			// an audio source's clip then use null.
			AUDIOS.Add( "fuel_alert", Resources.Load( "Audios/Machines/" + id + "_fuel_alert" ) as AudioClip );
			AUDIOS.Add( "hull_alert", Resources.Load( "Audios/Machines/" + id + "_hull_alert" ) as AudioClip );
			AUDIOS.Add( "cargo_add", Resources.Load( "Audios/Machines/" + id + "_cargo_add" ) as AudioClip );
			AUDIOS.Add( "cargo_drop", Resources.Load( "Audios/Machines/" + id + "_cargo_drop" ) as AudioClip );
			AUDIOS.Add( "refill", Resources.Load( "Audios/Machines/" + id + "_refill" ) as AudioClip );
			AUDIOS.Add( "repair", Resources.Load( "Audios/Machines/" + id + "_repair" ) as AudioClip );

			// Equip
			Soomla.Store.StoreInventory.EquipVirtualGood( id );
		}
	}

	/* Mechanics */
	public static JSONItem Life ( string machine, string field ) {
		// Reads only currency and price from the sub-object named by field.
		JSONItem life = new JSONItem ();
		life.currency = Utilities.HELP[ "Machines" ][ machine ][ field ][ "Currency" ].Value;
		life.price = Utilities.HELP[ "Machines" ][ machine ][ field ][ "Price" ].AsDouble;
		return life;
	}

	public static float Fuel ( string machine ) {
		// Lazy load: a missing stored value yields 0, and a stored value must parse as a float, or
		// float.Parse throws.
		if ( fuel < 0 ) {
			fuel = 0;
			string value = Soomla.KeyValueStorage.GetValue( machine + "_fuel" );
			if ( string.IsNullOrEmpty( value ) == false ) {
				fuel = float.Parse( value );
			}
		}
		return fuel;
	}

	public static void Fuel ( string machine, float value, bool save = false ) {
		// The cache always changes, but storage is written only with save = true. Per-frame drain
		// therefore stays in memory until SaveInstance.
		fuel = value;
		if ( save ) {
			Soomla.KeyValueStorage.SetValue( machine + "_fuel", fuel.ToString() );
		}
	}

	public static float Hull ( string machine ) {
		// Same lazy pattern as Fuel: a negative cache triggers one storage read, and a missing
		// value becomes 0.
		if ( hull < 0 ) {
			hull = 0;
			string value = Soomla.KeyValueStorage.GetValue( machine + "_hull" );
			if ( string.IsNullOrEmpty( value ) == false ) {
				hull = float.Parse( value );
			}
		}
		return hull;
	}

	public static void Hull ( string machine, float value, bool save = false ) {
		hull = value;
		if ( save ) {
			Soomla.KeyValueStorage.SetValue( machine + "_hull", hull.ToString() );
		}
	}

	public static JSONItem Magic ( string machine ) {
		// Like Single, plus the Icon-Offset stored in custom, which Update passes to the
		// broken-machine warning.
		JSONItem magic = new JSONItem ();
		magic.name = Utilities.HELP[ "Machines" ][ machine ][ "Magic" ][ "Name" ].Value;
		magic.description = Utilities.HELP[ "Machines" ][ machine ][ "Magic" ][ "Description" ].Value;
		magic.market = Utilities.HELP[ "Machines" ][ machine ][ "Magic" ][ "Market" ].AsBool;
		magic.currency = Utilities.HELP[ "Machines" ][ machine ][ "Magic" ][ "Currency" ].Value;
		magic.price = Utilities.HELP[ "Machines" ][ machine ][ "Magic" ][ "Price" ].AsDouble;
		magic.custom = new Hashtable ();
		magic.custom.Add( "Icon-Offset", Utilities.HELP[ "Machines" ][ machine ][ "Magic" ][ "Icon-Offset" ].AsFloat );
		return magic;
	}

	public static List<JSONItem> Upgrades ( string machine ) {
		// Stamps each upgrade with its key. Save uses that id as the UPGRADES key, and the drill
		// and movement code looks those keys up.
		List<JSONItem> all = new List<JSONItem> ();
		foreach ( string item in Utilities.HELP[ "Machines" ][ machine ][ "Upgrades" ].Keys ) {
			JSONItem upgrade = Upgrade( machine, item );
			upgrade.id = item;
			all.Add( upgrade );
		}
		return all;
	}

	public static JSONItem Upgrade ( string machine, string id ) {
		JSONItem upgrade = new JSONItem ();
		upgrade.name = Utilities.HELP[ "Machines" ][ machine ][ "Upgrades" ][ id ][ "Name" ].Value;
		upgrade.description = Utilities.HELP[ "Machines" ][ machine ][ "Upgrades" ][ id ][ "Description" ].Value;
		upgrade.market = Utilities.HELP[ "Machines" ][ machine ][ "Upgrades" ][ id ][ "Market" ].AsBool;
		upgrade.currency = Utilities.HELP[ "Machines" ][ machine ][ "Upgrades" ][ id ][ "Currency" ].Value;
		// Levels, Initial and Step go into custom as boxed int and float values. Callers cast them
		// back with those exact types, so the types must match.
		upgrade.custom = new Hashtable ();
		upgrade.custom.Add( "Levels", Utilities.HELP[ "Machines" ][ machine ][ "Upgrades" ][ id ][ "Levels" ].AsInt );
		upgrade.custom.Add( "Initial", Utilities.HELP[ "Machines" ][ machine ][ "Upgrades" ][ id ][ "Initial" ].AsFloat );
		upgrade.custom.Add( "Step", Utilities.HELP[ "Machines" ][ machine ][ "Upgrades" ][ id ][ "Step" ].AsFloat );
		return upgrade;
	}

	public static int UpgradeLevel ( string machine, string id ) {
		// The level comes from the store item named machine_id, for example "x_speed" for machine
		// "x" and upgrade "speed".
		return Soomla.Store.StoreInventory.GetGoodUpgradeLevel( machine + "_" + id );
	}

	public static double UpgradePrice ( int level ) {
		// No range check, so level must be a valid index into UPGRADE_PRICES.
		return Soomla.Store.Economy.UPGRADE_PRICES[ level ];
	}

	// Upper
	public static string UpgradeIt ( string machine, string id ) {
		// Returns an empty string on success, or a message for the interface. Affordability is
		// checked on the item for the next level, for example machine_id_3 when the current level
		// is 2.
		JSONItem upgrade = Upgrade( machine, id );
		int level = UpgradeLevel( machine, id );
		if ( level < (int) upgrade.custom[ "Levels" ] ) {
			level++;
			if ( Soomla.Store.StoreInventory.CanAfford( machine + "_" + id + "_" + level ) ) {
				Soomla.Store.StoreInventory.UpgradeGood( machine + "_" + id );
				return string.Empty;
			}
			else {
				return "Not enough cash";
			}
		}
		else {
			return "Maximum level reached";
		}
	}

	// Features
	public static List<JSONItem> Features ( string machine ) {
		// Key order of the Features section decides list order. Save stores each feature's
		// equipped state under its id.
		List<JSONItem> all = new List<JSONItem> ();
		foreach ( string item in Utilities.HELP[ "Machines" ][ machine ][ "Features" ].Keys ) {
			JSONItem feature = Feature( machine, item );
			feature.id = item;
			all.Add( feature );
		}
		return all;
	}

	public static JSONItem Feature ( string machine, string id ) {
		JSONItem feature = new JSONItem ();
		feature.name = Utilities.HELP[ "Machines" ][ machine ][ "Features" ][ id ][ "Name" ].Value;
		feature.description = Utilities.HELP[ "Machines" ][ machine ][ "Features" ][ id ][ "Description" ].Value;
		feature.market = Utilities.HELP[ "Machines" ][ machine ][ "Features" ][ id ][ "Market" ].AsBool;
		feature.currency = Utilities.HELP[ "Machines" ][ machine ][ "Features" ][ id ][ "Currency" ].Value;
		feature.price = Utilities.HELP[ "Machines" ][ machine ][ "Features" ][ id ][ "Price" ].AsDouble;
		return feature;
	}

	/// <summary>
	/// FEATURES caches this result at Save time. A later purchase shows up only after Save runs
	/// again.
	/// </summary>
	public static bool FeatureEquipped ( string machine, string id ) {
		return Soomla.Store.StoreInventory.IsVirtualGoodEquipped( machine + "_" + id );
	}

	/// <summary>
	/// Buys and equips in one step. An already equipped feature returns a message without checking
	/// the price.
	/// </summary>
	public static string FeatureEquip ( string machine, string id ) {
		if ( Soomla.Store.StoreInventory.IsVirtualGoodEquipped( machine + "_" + id ) == false ) {
			if ( Soomla.Store.StoreInventory.CanAfford( machine + "_" + id ) ) {
				Soomla.Store.StoreInventory.BuyItem( machine + "_" + id );
				Soomla.Store.StoreInventory.EquipVirtualGood( machine + "_" + id );
				return string.Empty;
			}
			else {
				return "Not enough cash";
			}
		}
		else {
			return "You own this feature";
		}
	}

	// Cargo
	public static List<string> Cargo ( string machine, bool distinct = false ) {
		// First access reads the comma-joined list. An empty or missing value leaves an empty
		// list, not a list holding one blank item.
		if ( cargo == null ) {
			cargo = new List<string> ();
			string line = Soomla.KeyValueStorage.GetValue( machine + "_cargo" );
			if ( string.IsNullOrEmpty( line ) == false ) {
				cargo = new List<string> ( line.Split( new char[] { ',' } ) );
			}
		}

		// Distinct keeps the first occurrence of each item in its original order. Example: a,b,a,c
		// becomes a,b,c.
		if ( distinct ) {
			List<string> result = new List<string> ();
			foreach ( string item in cargo ) {
				if ( result.IndexOf( item ) < 0 ) {
					result.Add( item );
				}
			}

			return result;
		}

		// Returns the cached list itself, so callers that change it also change the cache.
		return cargo;
	}

	public static void Cargo ( string machine, List<string> items, bool save = false ) {
		// Replaces the cache with the given list. Storage is written only with save = true.
		cargo = items;
		string line = string.Join( ",", items.ToArray() );
		if ( save ) {
			Soomla.KeyValueStorage.SetValue( machine + "_cargo", line );
		}
	}

	public static int CargoCount ( string machine ) {
		return Cargo( machine ).Count;
	}

	/// <summary>
	/// Splits an item at its last underscore followed only by digits, because the first group is
	/// greedy. Example: "ore_x_12" gives tile "ore_x" and id "12". A non-matching item leaves both
	/// empty.
	/// </summary>
	public static void CargoItem ( string item, out string tile, out string id ) {
		tile = string.Empty;
		id = string.Empty;
		Match match = Regex.Match( item, "^(.+)_([0-9]+)$" );
		if ( match.Success ) {
			tile = match.Groups[1].Value;
			id = match.Groups[2].Value;
		}
	}

	/// <summary>
	/// Counts exact matches of the whole item string, so id must be the full stored item, not just
	/// its numeric suffix.
	/// </summary>
	public static int CargoItems ( string machine, string id ) {
		int result = 0;
		List<string> cargo = Cargo( machine );
		foreach ( string item in cargo ) {
			if ( item == id ) {
				result++;
			}
		}

		return result;
	}

	public static string CargoAdd ( float capacity, string machine, string item ) {
		int count = CargoCount( machine );
		// Capacity is a float, so a fractional capacity rounds up. With 10.5, counts 0..10 pass
		// and the cargo can hold 11 items.
		if ( count < capacity ) {
			List<string> cargo = Cargo( machine );
			cargo.Add( item );
			// Adds to the cached list and keeps it in memory without saving. SaveInstance persists
			// it later.
			Cargo( machine, cargo );
			return string.Empty;
		}
		else {
			return "Your cargo is full";
		}
	}

	public static string CargoRemove ( string machine, string item ) {
		List<string> cargo = Cargo( machine );
		// Removes only the first matching entry and stops there.
		for ( int i = 0; i < cargo.Count; i++ ) {
			if ( cargo[ i ] == item ) {
				cargo.RemoveAt( i );
				Cargo( machine, cargo );
				return string.Empty;
			}
		}

		return "You don't have this";
	}

	public static string CargoSell ( string machine, bool doubler ) {
		List<string> cargo = Cargo( machine );
		if ( cargo.Count > 0 ) {
			// Each item is priced on its own, so duplicates pay once each. The doubler doubles
			// every item's price after Utilities.Price is applied.
			foreach ( string item in cargo ) {
				string tile = string.Empty;
				string id = string.Empty;
				CargoItem( item, out tile, out id );
				JSONItem resource = Tile.DeepResource( tile, id );
				int value = Utilities.Price( (int) resource.price );
				if ( doubler ) {
					value *= 2;
				}

				Utilities.Remunerate( resource.currency, value );
			}

			// Clear cargo
			Cargo( machine, new List<string> () );
			// The emptied cargo is kept in memory only and is written at the next SaveInstance.
			return string.Empty;
		}
		else {
			return "Cargo is empty";
		}
	}

	// Persistence
	private static Vector3 Position ( string id ) {
		// Default spawn point when nothing is stored. x and y are loaded separately, so a missing
		// coordinate keeps its default. z stays at -30, the machine's drawing depth.
		Vector3 result = new Vector3 ( 280f, 30f, -30f );
		string x = Soomla.KeyValueStorage.GetValue( id + "_x" );
		if ( string.IsNullOrEmpty( x ) == false ) {
			result.x = float.Parse( x );
		}

		string y = Soomla.KeyValueStorage.GetValue( id + "_y" );
		if ( string.IsNullOrEmpty( y ) == false ) {
			result.y = float.Parse( y );
		}

		return result;
	}

	public static void Position ( string id, Vector3 position ) {
		// Only x and y are stored. The loader always restores z as -30.
		Soomla.KeyValueStorage.SetValue( id + "_x", position.x.ToString() );
		Soomla.KeyValueStorage.SetValue( id + "_y", position.y.ToString() );
	}

	// Broken datetime
	public static string Broken ( string id ) {
		// "-" is the not-loaded marker set by Save. Any other value, including an empty string, is
		// returned as is.
		if ( broken == "-" ) {
			broken = Soomla.KeyValueStorage.GetValue( id + "_broken" );
		}
		return broken;
	}

	public static void Broken ( string id, string datetime ) {
		// Writes storage right away, unlike fuel and hull, so a repair deadline survives a crash.
		broken = datetime;
		Soomla.KeyValueStorage.SetValue( id + "_broken", datetime );
	}

	/* Input */
	public void AreaDown () {
		// Touching the area cancels any side or down drill request before asking for lift. Lift is
		// not applied while the body is frozen.
		Drill( 0 );
		if ( rigidbody2D.isKinematic == false ) {
			axisVertical = 1;
		}
	}

	public void AreaUp () {
		axisVertical = 0;
	}

	private bool Collisions () {
		// True while any side is in contact. Collision exit uses it to reset the hit timer.
		return collisions[ "bottom" ] || collisions[ "top" ] || collisions[ "right" ] || collisions[ "left" ];
	}

	private void Collisions ( bool state ) {
		// Setting every side at once happens when drilling starts, because physics is frozen and
		// real contacts will not report exit.
		collisions[ "bottom" ] = state;
		collisions[ "top" ] = state;
		collisions[ "right" ] = state;
		collisions[ "left" ] = state;
		if ( Collisions() == false ) {
			damaged = false;
		}
	}

	private void Collisions ( Vector3 target, bool state ) {
		// Angle from the other object to this machine in degrees, 0..360. Example: an object
		// directly below gives x = 0 and y > 0, so 90°, which counts as bottom.
		float x = transform.position.x - target.x;
		float y = transform.position.y - target.y;
		float degree = Mathf.Atan2( y, x ) * 180f / Mathf.PI % 360;
		if ( degree < 0 ) {
			degree += 360f;
		}

		// The bottom band is 45..135° when contact starts, and widens to 40..140° on exit, so a
		// contact ends up cleared even if the angle has moved a little.
		if ( degree >= 45 - ( state ? 0 : 5 ) && degree <= 135 + ( state ? 0 : 5 ) ) {
			collisions[ "bottom" ] = state;
		}

		if ( degree >= 225f && degree <= 315f ) {
			collisions[ "top" ] = state;
		}

		// Right and left use strict bounds. Exactly 0°, 45°, 135° and the gaps between bands set
		// no side flag.
		if ( degree > 140f && degree < 220f ) {
			collisions[ "right" ] = state;
		}

		if ( ( degree > 320f && degree < 360f ) || ( degree > 0 && degree < 45 ) ) {
			collisions[ "left" ] = state;
		}

		if ( Collisions() == false ) {
			damaged = false;
		}
	}

	/* Drill */
	public void Drill ( int state ) {
		// With physics active, any new request cancels a running one (toggle off). Otherwise the
		// state is taken as is: 0 none, 1 left, 2 down, 3 right.
		if ( rigidbody2D.isKinematic == false && drill > 0 ) {
			drill = 0;
		}
		else {
			drill = state;
		}
	}

	private Transform DrillCan ( string side ) {
		// Returns the tile to dig on the given side, or null if digging is not allowed this step.
		if ( Drilling() ) {
			return null;
		}
		else {

			// Optimization
			if ( side == "top" || side == "bottom" ) {
				// Moving faster than 40 across the drill direction blocks drilling, so a passing
				// contact does not start a dig.
				if ( Mathf.Abs( rigidbody2D.velocity.x ) > 40f ) {
					return null;
				}
			}
			else if ( Mathf.Abs( rigidbody2D.velocity.y ) > 40f ) {
					return null;
			}

			// Go ahead
			if ( collisions[ side ] ) {
				// Converts world position to grid cells 80 units wide. Example: y = -120 gives
				// round(0.5 + 1.5) - 1 = 1. x is shifted by half of Environment.ITERATIONS.
				int x = Mathf.RoundToInt( ( transform.position.x / 80 ) + Environment.ITERATIONS / 2 - 0.5f );
				int y = Mathf.RoundToInt( 0.5f - transform.position.y / 80 ) - 1;
				switch ( side ) {
					case "top":
						y -= 1;
						break;
					case "right":
						x += 1;
						break;
					case "bottom":
						y += 1;
						break;
					case "left":
						x -= 1;
						break;
				}

				// The absolute row is split into a level of 100 rows and a row inside it. Example:
				// row 250 is level 2, row 50.
				int level = y / 100;
				int yLevel = y % 100;
				Transform tile = Tile.Read( level, x, yLevel );
				if ( tile != null ) {
					if ( Tile.Digged( level, x, yLevel ) ) {
						return null;
					}
					else {
						// An existing, undug tile that cannot be reached plays the fail sound and
						// returns null.
						if ( DrillReachable( tile ) ) {
							return tile;
						}
						else {
							DrillFail();
						}
					}
				}
			}
		}
		return null;
	}

	private bool DrillReachable ( Transform tile ) {
		// Foundation tiles always refuse. Danger tiles need drill_titan or must themselves be
		// reachable. Any other tile is always diggable.
		Tile available = tile.GetComponent<Tile>();
		string type = available.type.ToString();
		if ( Tile.IsFoundation( Slot.TILE, type ) == false ) {
			if ( Tile.IsDanger( Slot.TILE, type ) ) {
				if ( FEATURES[ "drill_titan" ] ) {
					return true;
				}
				else {
					return Tile.IsReachable( Slot.TILE, type );
				}
			}
			else {
				return true;
			}
		}
		return false;
	}
	
	private void Drill ( Transform tile ) {
		Tile available = tile.GetComponent<Tile>();
		int id = available.type;
		string type = id.ToString();
		// Same grid conversion as DrillCan. It is used to tell the dig direction apart and to find
		// the depth level.
		int x = Mathf.RoundToInt( ( transform.position.x / 80 ) + Environment.ITERATIONS / 2 - 0.5f );
		int y = Mathf.RoundToInt( 0.5f - transform.position.y / 80 ) - 1;
		int level = Mathf.FloorToInt( y / 100 );

		// Time
		float time = UPGRADES[ "drill_speed" ];
		// Duration grows 4% per level, up to +50%, and doubles for danger tiles. Example:
		// drill_speed 2 at level 5 on a danger tile gives 2 × 1.2 × 2 = 4.8 seconds.
		time *= 1f + Mathf.Min( level * 0.04f, 0.5f );
		if ( Tile.IsDanger( Slot.TILE, type ) ) {
			time *= 2f;
		}

		// Reachable
		if ( Tile.IsDanger( Slot.TILE, type ) ) {
			// DrillCan already filters these, but this check stops a dig here too. Otherwise the
			// machine flashes red for the first half of the dig and fades back to white in the
			// second half, unless hull_invulnerability is on.
			if ( Tile.IsReachable( Slot.TILE, type ) == false && FEATURES[ "drill_titan" ] == false ) {
				return;
			}
			else {
				if ( FEATURES[ "hull_invulnerability" ] == false ) {
					AnimationExtended animation = transform.Find( "Graphic" ).GetComponent<AnimationExtended>();
					Color color = new Color ( 0.905f, 0.298f, 0.235f ); // #E74C3C
					animation.AnimateColor( color, time / 2f, true, true, () => {
						animation.AnimateColor( Color.white, time / 2f, true, true );
					} );
				}
			}
		}

		// Combo
		if ( Tile.IsDeepResource( Slot.TILE, type ) ) {
			// A new resource type restarts the count. The same type keeps adding only while
			// Utilities.INTERFACE.Popup() is true, and each step adds 2 with cargo_doubler, else
			// 1.
			if ( comboType != id ) {
				comboCount = FEATURES[ "cargo_doubler" ] ? 2 : 1;
			}
			else if ( Utilities.INTERFACE.Popup() ) {
				comboCount += FEATURES[ "cargo_doubler" ] ? 2 : 1;
			}
			else {
				comboCount = FEATURES[ "cargo_doubler" ] ? 2 : 1;
			}
			comboType = id;
		}
		
		// Freeze
		rigidbody2D.isKinematic = true;
		
		// Unlock drill action
		available.Drill();
		
		// Tab
		drilling = tile;
		
		// Gap placement
		float angle = 0;
		// Sets the gap's rotation and its two neighbour offsets from where the tile lies. 0° is a
		// tile below, 180° a tile above (machine row greater than tile row), 90° a tile on the
		// right, and 270° a tile on the left.
		int directionX = 1;
		int directionY = -1;
		int turnDirectionX = -1;
		int turnDirectionY = -1;
		if ( x == available.x ) {
			if ( y > available.level * 100 + available.y ) {
				angle = 180;
				directionX = -1;
				directionY = 1;
				turnDirectionX = 1;
				turnDirectionY = 1;
			}
		}
		else {
			angle = 90;
			directionX = -1;
			directionY = -1;
			turnDirectionX = -1;
			turnDirectionY = 1;
			if ( x > available.x ) {
				angle = 270;
				directionX = 1;
				directionY = 1;
				turnDirectionX = 1;
				turnDirectionY = -1;
			}
		}
		Utilities.GAP.eulerAngles = new Vector3 ( 0f, 0f, angle );
		Utilities.GAP.position = tile.position;
		
		// Gap appearance
		int gap = 0;
		// Checks the two neighbours of the dug tile that are still undug. Index 3 means both, 1
		// only the first, 2 only the second and 0 none, and it selects the matching sprite from
		// Slot.GAPS.
		bool gap1 = Tile.Digged( available.level, available.x + directionX, available.y + directionY ) == false;
		bool gap2 = Tile.Digged( available.level, available.x + turnDirectionX, available.y + turnDirectionY ) == false;
		if ( gap1 && gap2 ) {
			gap = 3;
		}
		else {
			if ( gap1 ) {
				gap = 1;
			}
			if ( gap2 ) {
				gap = 2;
			}
		}
		Utilities.GAP.GetChild( 0 ).GetComponent<SpriteRenderer> ().sprite = Slot.GAPS[ gap ];
		
		// Go ahead
		Vector3 destination = new Vector3 ( tile.position.x, tile.position.y - 9.9f, -30f );
		// Moves the machine onto the tile, 9.9 units below its centre, over the dig time.
		// DrillStep runs on each animation step and DrillFinish at the end. Collisions are then
		// cleared, because the frozen body will not report exits.
		GetComponent<AnimationExtended> ().AnimatePosition( destination, time, false, false, 
			new UnityEngine.Events.UnityAction( DrillFinish ),
			new UnityEngine.Events.UnityAction( DrillStep )
			);
		transform.Find( "Graphic" ).GetComponent<MachineGraphic>().DrillLoop();
		Collisions( false );
		
		// Particles
		for ( int i = 0; i < Slot.PARTICLES.Length; i++ ) {
			// Starts every particle system in Slot.PARTICLES, and DrillFinish stops them again.
			ParticleSystem particle = Slot.PARTICLES[ i ].GetComponent<ParticleSystem>();
			particle.Play();
		}
	}
	
	private void DrillStep () {
		// A gap rotated to 90° or 270° means a sideways dig, so progress is measured along x
		// instead of y.
		float distance = Mathf.Abs( transform.position.y - drilling.position.y );
		if ( Utilities.GAP.eulerAngles.z % 180 != 0 ) {
			distance = Mathf.Abs( transform.position.x - drilling.position.x );
		}
		
		// Reveals gap stages as the machine closes in on the tile: under 48 units Level-1, under
		// 25 Level-2, under 2 Level-3. Each stage hides the ones below it.
		if ( distance < 2 ) {
			if ( Utilities.GAP.Find( "Level-3" ).gameObject.activeSelf == false ) {
				Utilities.GAP.Find( "Level-3" ).gameObject.SetActive( true );
				Utilities.GAP.Find( "Level-2" ).gameObject.SetActive( false );
				Utilities.GAP.Find( "Level-1" ).gameObject.SetActive( false );
			}
			return;
		}
		
		if ( distance < 25 ) {
			if ( Utilities.GAP.Find( "Level-2" ).gameObject.activeSelf == false ) {
				Utilities.GAP.Find( "Level-2" ).gameObject.SetActive( true );
				Utilities.GAP.Find( "Level-1" ).gameObject.SetActive( false );
			}
			return;
		}
		
		if ( distance < 48 ) {
			if ( Utilities.GAP.Find( "Level-1" ).gameObject.activeSelf == false ) {
				Utilities.GAP.Find( "Level-1" ).gameObject.SetActive( true );
			}
			
			Tile tile = drilling.GetComponent<Tile>();
			// Level-0 is not shown for the tile at level 0, row 0.
			if ( tile.level < 1 && tile.y < 1 ) {
				return;
			}
			
			if ( Utilities.GAP.Find( "Level-0" ).gameObject.activeSelf == false ) {
				Utilities.GAP.Find( "Level-0" ).gameObject.SetActive( true );
			}
			return;
		}
	}
	
	private void DrillFail () {
		// Channel 2 plays the fail sound only when idle, so repeated attempts do not restart it
		// each physics step.
		if ( Utilities.SFX[ 2 ].isPlaying == false ) {
			Utilities.SFX[ 2 ].clip = Slot.AUDIOS[ "drill_fail" ];
			Utilities.SFX[ 2 ].Play();
		}
	}

	public bool Drilling () {
		return drilling != null;
	}

	private void DrillFinish () {
		// Machine animation
		transform.Find( "Graphic" ).GetComponent<MachineGraphic>().DrillEmpty();
		// Hides every gap stage and unfreezes physics before the tile is released. The rewards
		// below run in the order earth, resource, artifact, danger.
		foreach ( Transform gap in Utilities.GAP ) {
			gap.gameObject.SetActive( false );
		}
		
		// Remove fixing
		rigidbody2D.isKinematic = false;
		
		// Get tile
		Tile tile = drilling.GetComponent<Tile>();
		// The type is read before drilling is cleared, because every reward branch below keys on
		// Slot.TILE and this type.
		string type = tile.type.ToString();

		// Unlock drilling
		tile.FinishDrill();
		
		// Free tab
		drilling = null;

		// Particles
		for ( int i = 0; i < Slot.PARTICLES.Length; i++ ) {
			// Stops each particle system started when the dig began.
			ParticleSystem particle = Slot.PARTICLES[ i ].GetComponent<ParticleSystem>();
			particle.Stop();
		}
		
		// Entire tile
		if ( Tile.IsEntire( Slot.TILE, type ) ) {
			// Entire tiles can pay their price with cargo_sell_earth, and add fuel with fuel_bio.
			// Their price is always added to the score.
			JSONItem entire = Tile.Single( Slot.TILE );
			
			// Sell earth
			if ( FEATURES[ "cargo_sell_earth" ] ) {
				Utilities.Remunerate( entire.currency, Utilities.Price( (int) entire.price ) );
			}
			
			// Fuel bio
			if ( FEATURES[ "fuel_bio" ] ) {
				// fuel_bio adds up to 1 fuel without going over capacity. Example: with capacity
				// 100 and 99.5 left, it adds 0.5.
				float fuel = Machine.Fuel( Machine.ID );
				if ( fuel < UPGRADES[ "fuel_capacity" ] ) {
					fuel += Mathf.Min( UPGRADES[ "fuel_capacity" ] - fuel, 1f );
					Machine.Fuel( Machine.ID, fuel );
				}
			}

			Player.Score( (int) entire.price );
		}
		
		// Cargo resource
		if ( Tile.IsDeepResource( Slot.TILE, type ) ) {
			// The item is stored as Slot.TILE + "_" + type, the format CargoItem splits. On a full
			// cargo, the popup shows the message and Drop is called, but the score is still added.
			JSONItem resource = Tile.DeepResource( Slot.TILE, type );
			string added = CargoAdd( UPGRADES[ "cargo_capacity" ], ID, Slot.TILE + "_" + type );
			if ( added != string.Empty ) {
				Utilities.INTERFACE.Popup( added, 1f, 200 );
				Utilities.INTERFACE.Drop();
			}
			else {
				// The first find of a resource opens its help page and records it in history.
				// Later finds show the combo count.
				if ( Player.InHistory( Slot.TILE + "_" + type ) ) {
					Utilities.INTERFACE.Popup( comboCount + " x " + resource.name + " collected", 0.8f, 200 );
				}
				else {
					Utilities.INTERFACE.Settings();
					Utilities.INTERFACE.Help( "deep_resources", resource.icon, false );
					Player.HistoryAdd( Slot.TILE + "_" + type );
				}
				Utilities.SFX[ 4 ].clip = AUDIOS[ "cargo_add" ];
				Utilities.SFX[ 4 ].Play();
			}
			
			Player.Score( (int) resource.price );
		}
		
		// Artifact resource
		if ( Tile.IsArtifact( Slot.TILE, type ) ) {
			// Artifacts pay out every time. The first find also opens its help page.
			JSONItem artifact = Tile.Artifact( Slot.TILE, type );
			if ( Player.InHistory( Slot.TILE + "_" + type ) ) {
				Utilities.INTERFACE.Popup( "You are lucky", 0.4f, 200 );
			}
			else {
				Utilities.INTERFACE.Settings();
				Utilities.INTERFACE.Help( "artifacts", artifact.icon, false );
				Player.HistoryAdd( Slot.TILE + "_" + type );
			}

			switch ( artifact.custom[ "Type" ].ToString() ) {
				case "random":
					int priceFrom = (int) artifact.custom[ "Price-From" ];
					Player.Score( priceFrom );
					// The "random" type scores Price-From and pays a random integer in
					// [Price-From, Price-To), since UnityEngine.Random.Range with int arguments
					// leaves out the upper bound.
					int price = UnityEngine.Random.Range( (int) artifact.custom[ "Price-From" ], (int) artifact.custom[ "Price-To" ] );
					Utilities.Remunerate( artifact.currency, price );
					break;
				case "amplify":
					float percent = (float) artifact.custom[ "Percent" ];
					// The "amplify" type pays Percent of the current balance of that currency and
					// scores Percent × 10000. Example: 0.05 on a balance of 2000 pays 100 and
					// scores 500.
					int finalPercent = Mathf.FloorToInt( percent * 10000f );
					Player.Score( finalPercent );
					int finalValue = Mathf.FloorToInt( Utilities.Balance( artifact.currency ) * percent );
					Utilities.Remunerate( artifact.currency, finalValue );
					break;
			}
			
			Utilities.SFX[ 4 ].clip = Slot.AUDIOS[ "artifact" ];
			Utilities.SFX[ 4 ].Play();
		}
		
		// Detect danger
		if ( Tile.IsDanger( Slot.TILE, type ) ) {
			// Dangers are added to history on first contact. Damage applies only if the tile was
			// reachable or drill_titan is on, and not with hull_invulnerability. The "Ouch" popup
			// appears only for known dangers.
			JSONItem danger = Tile.Danger( Slot.TILE, type );
			bool known = Player.InHistory( Slot.TILE + "_" + type );
			
			if ( known == false ) {
				Utilities.INTERFACE.Settings();
				Utilities.INTERFACE.Help( "dangers", danger.icon, false );
				Player.HistoryAdd( Slot.TILE + "_" + type );
			}
			
			if ( Tile.IsReachable( Slot.TILE, type ) || FEATURES[ "drill_titan" ] ) {
				switch ( danger.custom[ "Type" ].ToString() ) {
					case "damage":
						if ( FEATURES[ "hull_invulnerability" ] == false ) {
							if ( known ) {
								Utilities.INTERFACE.Popup( "Ouch! Be careful", 0.4f, 200 );
							}
							int damage = (int) danger.custom[ "Damage" ];
							if ( damage > 0 ) {
								Damage( damage );
							}
						}
						break;
				}
			}
		}
	}

	public void Jam ( bool jam, bool preserve = true ) {
		// preserve = false clears the stored velocity and leaves the exhaust untouched. Update
		// uses this when a broken machine is frozen.
		if ( preserve ) {
			if ( jam ) {
				preserved = rigidbody2D.velocity;
				exhaust.Stop();
			}
			else {
				rigidbody2D.velocity = preserved;
				exhaust.Play();
			}
		}
		else {
			preserved = Vector2.zero;
		}

		// Other code reads the animator's "Jam" flag as the frozen state, so it must stay in step
		// with isKinematic.
		rigidbody2D.isKinematic = jam;
		Utilities.ANIMATOR.SetBool( "Jam", jam );
	}

	public void Broken () {
		// Saves the position and stores a deadline of UTC now plus repair seconds, as yyyy/MM/dd
		// HH:mm:ss. Update reads it back with DateTime.Parse.
		Position( ID, transform.position );
		DateTime current = DateTime.UtcNow.AddSeconds( repair );
		string datetime = current.ToString( "yyyy/MM/dd HH:mm:ss" );
		Broken( ID, datetime );
	}

	private void Repair () {
		// Unfreezes only when no loader is showing. Fuel and hull refill to their upgrade caps in
		// memory only.
		if ( Utilities.INTERFACE.Loader() == false ) {
			Jam( false );
		}
		Broken( ID, string.Empty );
		Fuel( ID, UPGRADES[ "fuel_capacity" ] );
		Hull( ID, UPGRADES[ "hull_resistance" ] );
		Utilities.INTERFACE.Board( false );
		Utilities.INTERFACE.Warning( false );
		Utilities.INTERFACE.Refill();
		Utilities.INTERFACE.Repair();
	}

	public void MagicFree () {
		// Nothing happens if no rewarded video is ready, and the repair runs only when the video
		// finished.
		if ( Advertisement.IsReady( "rewardedVideoZone" ) ) {
			Advertisement.Show( "rewardedVideoZone", new ShowOptions {
				resultCallback = result => {
					if ( result == ShowResult.Finished ) {
						Repair();
					}
				}
			} );
		}
	}

	public void MagicPay () {
		// Spends one magic item if Utilities.Shop allows it. Otherwise the interface shows an
		// error.
		if ( Utilities.Shop( ID + "_magic" ) ) {
			Utilities.Steal( ID + "_magic", 1 );
			Repair();
		}
		else {
			Utilities.INTERFACE.Error();
		}
	}

	private void Damage ( int damage ) {
		// Above 20 hp the hull just goes down. At 20 or below, the alert loop starts and the board
		// shows. Below 0, the machine breaks and hp is clamped to 0.
		float hp = Machine.Hull( Machine.ID );
		hp -= damage;
		if ( hp > 20 ) {
			Machine.Hull( Machine.ID, hp );
			return;
		}
		else {
			if ( hp < 0 ) {
				Broken();
				Utilities.SFX[ 7 ].Stop();
				hp = 0;
			}
			else if ( Utilities.SFX[ 7 ].isPlaying == false ) {
				Utilities.SFX[ 7 ].clip = AUDIOS[ "hull_alert" ];
				Utilities.SFX[ 7 ].loop = true;
				Utilities.SFX[ 7 ].Play();
			}

			if ( Utilities.INTERFACE.Board() == false ) {
				Utilities.INTERFACE.Board( true );
			}
		}
		Machine.Hull( Machine.ID, hp );
	}

	public void HideMill () {
		// Clears the Fly flag only while touching ground.
		if ( collisions[ "bottom" ] ) {
			Utilities.ANIMATOR.SetBool( "Fly", false );
		}
	}

	private void Save () {
		// A dig in progress is completed at once: animations stop, the machine snaps to where the
		// dig would end, and its rewards are applied before saving.
		if ( Drilling() ) {
			GetComponent<AnimationExtended>().StopAll();
			Vector3 destination = drilling.position;
			destination.y -= 9.9f;
			destination.z = -30f;
			transform.position = destination;

			DrillFinish();
		}

		SaveInstance();
	}
	
	/* Events */
	private void Start () {
		// Adds the four contact keys that every collisions lookup needs.
		collisions.Add( "bottom", false );
		collisions.Add( "top", false );
		collisions.Add( "right", false );
		collisions.Add( "left", false );
	}
	
	/// <summary>
	/// Nothing runs until Save has set ID.
	/// </summary>
	private void Update () {
		if ( string.IsNullOrEmpty( ID ) ) {
			return;
		}

		// While a repair deadline is set, the machine is frozen, the board and warning are shown,
		// and fuel and hull refill over the wait.
		if ( string.IsNullOrEmpty( Broken( ID ) ) == false ) {
			if ( Utilities.INTERFACE.Board() == false ) {
				Utilities.INTERFACE.Board( true );
			}

			if ( Utilities.ANIMATOR.GetBool( "Jam" ) == false ) {
				if ( Drilling() ) {
					Utilities.ANIMATOR.SetBool( "Drill-Down", false );
				}
				Jam( true, false );
			}

			if ( Utilities.INTERFACE.Menu() == false && Utilities.INTERFACE.Warning() == false ) {
				JSONItem magic = Machine.Magic( Machine.ID );
				Utilities.INTERFACE.Warning( magic.name, "Wait to repair your machine", magic.description, (float) magic.custom[ "Icon-Offset" ] );
				Utilities.SFX[ 7 ].loop = false;
			}

			// Compares UTC now against the stored deadline. Storage text that DateTime.Parse
			// cannot read makes this throw.
			DateTime current = System.DateTime.UtcNow;
			DateTime repaired = DateTime.Parse( Broken( Machine.ID ) );

			TimeSpan time = repaired - current;
			int t = (int) time.TotalSeconds;
			if ( t > 0 ) {
				// Refill follows the time elapsed. Example: repair 600 with 150 seconds left gives
				// 75% of capacity. Values only rise and are kept in memory only.
				float fuel = UPGRADES[ "fuel_capacity" ] * ( 1f - t / (float) repair );
				if ( fuel > Machine.Fuel( Machine.ID ) ) {
					Machine.Fuel( Machine.ID, fuel, false );
				}

				float hull = UPGRADES[ "hull_resistance" ] * ( 1f - t / (float) repair );
				if ( hull > Machine.Hull( Machine.ID ) ) {
					Machine.Hull( Machine.ID, hull, false );
				}

				// Formats the remaining seconds as MM:SS. Example: 125 gives "02:05".
				int minutes = t / 60;
				t -= minutes * 60;
				string timer = ( minutes < 10 ? "0" : string.Empty ) + minutes + ":" + ( t < 10 ? "0" : string.Empty ) + t;
				Utilities.INTERFACE.Warning( timer );

				// Anim
				Vector3 rotation = transform.eulerAngles;
				// LerpAngle(15, -15, 0.5) is 0, so the machine turns level at 80 degrees per
				// second while waiting.
				rotation.z = Mathf.MoveTowardsAngle( rotation.z, Mathf.LerpAngle( 15f, -15f, 0.5f ), 80f * Time.deltaTime );
				transform.eulerAngles = rotation;
			}
			else {
				Repair();
				if ( Utilities.INTERFACE.Loader() == false ) {
					if ( Advertisement.IsReady( "defaultZone" ) ) {
						Advertisement.Show( "defaultZone" );
					}
				}
			}
		}

		// Normal play: altitude, steering, fuel drain and regeneration run only while not frozen.
		if ( Utilities.ANIMATOR.GetBool( "Jam" ) == false ) {
			Slot.Altitude( Environment.ID, Slot.ID, Mathf.FloorToInt( transform.position.y ) / 6 - 5 );

			// Side drilling overrides tilt. State 1 gives -0.8 and state 3 gives 0.8.
			if ( drill == 1 || drill == 3 ) {
				axisHorizontal = drill * 0.8f - 1.6f;
			}
			else {
				// Tilt under 0.2 g gives 0, at 0.6 g or more gives full ±1, and 0.4 g gives ±0.5.
				axisHorizontal = Mathf.Sign( Input.acceleration.x ) * Mathf.Clamp( Mathf.InverseLerp( 0.2f, 0.6f, Mathf.Abs( Input.acceleration.x ) ), 0, 1 );
			}

			// Fuel
			float fuel = Machine.Fuel( Machine.ID );
			// Below 20 fuel the alert loops and the board shows. Below 0 the machine breaks and
			// fuel is clamped to 0. The board hides again only if the hull is above 20 too.
			fuel -= efficacy * Time.deltaTime;
			if ( fuel < 20 ) {
				if ( fuel < 0 ) {
					Broken();
					Utilities.SFX[ 6 ].Stop();
					fuel = 0;
				}
				else if ( Utilities.SFX[ 6 ].isPlaying == false ) {
					Utilities.SFX[ 6 ].clip = AUDIOS[ "fuel_alert" ];
					Utilities.SFX[ 6 ].loop = true;
					Utilities.SFX[ 6 ].Play();
				}

				if ( Utilities.INTERFACE.Board() == false ) {
					Utilities.INTERFACE.Board( true );
				}
			}
			else if ( Utilities.INTERFACE.Board() && Machine.Hull( Machine.ID ) > 20 ) {
				Utilities.INTERFACE.Board( false );
			}

			Machine.Fuel( Machine.ID, fuel );

			// Hull regeneration
			if ( FEATURES[ "hull_regeneration" ] ) {
				// Hull regeneration adds 1 hp per second while under hull_resistance. Above 20 it
				// hides the board and lets the hull alert stop looping.
				float hp = Machine.Hull( Machine.ID );
				if ( hp < UPGRADES[ "hull_resistance" ] ) {
					hp += Time.deltaTime;
					if ( hp > 20 ) {
						if ( Utilities.INTERFACE.Board () ) {
							Utilities.INTERFACE.Board( false );
						}

						if ( Utilities.SFX[ 7 ].clip == AUDIOS[ "hull_alert" ] ) {
							Utilities.SFX[ 7 ].loop = false;
						}
					}
					Machine.Hull( Machine.ID, hp );
				}
			}
		}
	}
	
	private void FixedUpdate () {
		// Sounds & Particles
		float velocity = Mathf.Max( Mathf.Abs( collisions[ "bottom" ] ? rigidbody2D.velocity.x : rigidbody2D.velocity.y ) / UPGRADES[ "speed_fly" ] / 0.6f + 1f, 1f );
		// Channel 1 is the ground engine sound and channel 3 the air one. Only the active channel
		// is updated.
		int sfx = collisions[ "bottom" ] ? 1 : 3;
		Utilities.SFX[ sfx ].pitch = Mathf.MoveTowards( Utilities.SFX[ sfx ].pitch, velocity, 10f * Time.deltaTime );
		Utilities.SFX[ sfx ].volume = Mathf.MoveTowards( Utilities.SFX[ sfx ].volume, volume, 10f * Time.deltaTime );
		exhaust.emissionRate = 200f * ( velocity - 1f ) + 20f;
		
		// The sound update above still runs while frozen, and all movement below is skipped.
		if ( Utilities.ANIMATOR.GetBool( "Jam" ) ) {
			return;
		}
		
		Vector2 vector = rigidbody2D.velocity;
		// Fly
		if ( Drilling() == false && axisVertical > 0 ) {
			// Lift is applied only once a clip named with "Fly" is playing. Vertical speed rises
			// by speed_fly per second, up to speed_fly / 2.
			if ( Utilities.ANIMATOR.GetBool( "Fly" ) ) {
				string animation = Utilities.ANIMATOR.GetCurrentAnimationClipState( 0 )[ 0 ].clip.name;
				if ( animation.IndexOf( "Fly" ) >= 0 ) {
					vector.y = Mathf.Min( vector.y + axisVertical * UPGRADES[ "speed_fly" ] * Time.deltaTime, UPGRADES[ "speed_fly" ] / 2f );
				}
			}
			else {
				Utilities.ANIMATOR.SetBool( "Fly", true );
			}
		}
		
		// Drill
		if ( drill == 2 ) {
			// Digging down waits until a "Drilling-Down" clip is playing, so the dig starts after
			// the animation has lined up.
			Transform tile = DrillCan( "bottom" );
			if ( tile != null ) {
				axisHorizontal = 0;
				if ( Utilities.ANIMATOR.GetBool( "Drill-Down" ) ) {
					string animation = Utilities.ANIMATOR.GetCurrentAnimationClipState( 0 )[ 0 ].clip.name;
					if ( animation.IndexOf( "Drilling-Down" ) >= 0 ) {
						Drill( tile );
					}
				}
				else {
					Utilities.ANIMATOR.SetBool( "Drill-Down", true );
				}
			}
		}
		else {
			// Stop drilling
			if ( Drilling() == false ) {
				// Stops the drill-down animation when no down request is active and no dig is
				// running.
				Utilities.ANIMATOR.SetBool( "Drill-Down", false );
			}
		}
		
		// Track/Wheel
		rigidbody2D.gravityScale = 70f;
		// Inside the side margin the machine steers normally. Outside it, the code below snaps x
		// back to the margin and zeroes horizontal speed.
		if ( Mathf.Abs( transform.position.x ) <= Environment.MARGIN_MACHINE ) {
			// Standing exactly at the margin and pushing outward with full input drops the input.
			if ( transform.position.x == Environment.MARGIN_MACHINE * axisHorizontal ) {
				axisHorizontal = 0;
			}
			
			volume = 0.6f;
			if ( axisHorizontal != 0 ) {
				if ( Drilling() == false ) {
					bool go = true;
					bool fast = false;
					float direction = Mathf.Sign( axisHorizontal );
					if ( direction * vector.x > -10 ) {
						// When the requested direction times the graphic's x-scale is above -1,
						// the Rotate flag is set and no thrust is applied this step. Braking
						// against fast motion (over 10 the other way) doubles the thrust instead.
						if ( direction * transform.Find( "Graphic" ).localScale.x > -1 ) {
							Utilities.ANIMATOR.SetBool( "Rotate", true );
							go = false;
						}
					}
					else {
						fast = true;
					}
					
					if ( go ) {
						float speed = 0;
						if ( Utilities.ANIMATOR.GetBool( "Fly" ) ) {
							// Acceleration is speed_fly/4 in flight, speed_tracks on ground, and 0
							// when neither applies. The result is clamped to ±speed_fly.
							speed = UPGRADES[ "speed_fly" ] / 4;
						}
						else if ( collisions[ "bottom" ] ) {
							speed = UPGRADES[ "speed_tracks" ];
						}
						
						Utilities.ANIMATOR.SetBool( "Tracking", true );
						vector.x = Mathf.Clamp( vector.x + axisHorizontal * ( fast ? 2 : 1 ) * speed * Time.deltaTime, -UPGRADES[ "speed_fly" ], UPGRADES[ "speed_fly" ] );
						// Creeping slowly on ground with no side contact turns gravity off for
						// this step. The default of 70 is set again at the start of every step.
						if ( Mathf.Abs( vector.x ) < 10 && collisions[ "bottom" ] && collisions[ "left" ] == false && collisions[ "right" ] == false ) {
							rigidbody2D.gravityScale = 0;
						}
						volume = 1;
					}
				}
			}
			else {
				Utilities.ANIMATOR.SetBool( "Tracking", false );
				// Without input, horizontal speed drops toward 0 at the track rate on ground, or
				// at speed_fly/4 in the air.
				vector.x = Mathf.MoveTowards( vector.x, 0, ( collisions[ "bottom" ] ? UPGRADES[ "speed_tracks" ] : UPGRADES[ "speed_fly" ] / 4f ) * Time.deltaTime );
			}
			
			// Side drilling
			if ( drill == 1 || drill == 3 ) {
				// With drill_in_air, a side dig starts at once. Otherwise the machine needs ground
				// contact and an "Idle" clip, and the Drill-Down and Fly flags are cleared before
				// that.
				Transform tile = DrillCan( drill < 2 ? "left" : "right" );
				if ( tile != null ) {
					if ( FEATURES[ "drill_in_air" ] ) {
						Utilities.ANIMATOR.SetBool( "Drill-Down", false );
						Utilities.ANIMATOR.SetBool( "Fly", false );
						Drill( tile );
					}
					else if ( collisions[ "bottom" ] ) {
						if ( Utilities.ANIMATOR.GetBool( "Drill-Down" ) == false 
							&& Utilities.ANIMATOR.GetBool( "Fly" ) == false ) {
							string animation = Utilities.ANIMATOR.GetCurrentAnimationClipState( 0 )[ 0 ].clip.name;
							if ( animation.IndexOf( "Idle" ) >= 0 ) {
								Drill( tile );
							}	
						}
						else {
							Utilities.ANIMATOR.SetBool( "Drill-Down", false );
							Utilities.ANIMATOR.SetBool( "Fly", false );
						}
					}
				}
			}
		}
		else {
			Vector3 position = transform.position;
			position.x = Mathf.Sign( transform.position.x ) * Environment.MARGIN_MACHINE;
			transform.position = position;
			vector.x = 0;
		}
		
		// Back
		if ( vector.y < 0 ) {
			// Fall speed is capped at 2300. impact keeps this final velocity for the collision
			// handlers.
			vector.y = Mathf.Max( vector.y, -2300f );
		}
		impact = vector;
		rigidbody2D.velocity = vector;
		
		// Rotation
		float direct = 0;
		// Tilts toward ±15° only while flying. Otherwise it turns back to 0 at speed_fly/25
		// degrees per second. Input -1 targets 15°, 0 targets 0° and 1 targets -15°.
		if ( Utilities.ANIMATOR.GetBool( "Fly" ) ) {
			direct = axisHorizontal;
		}  
		Vector3 euler = transform.eulerAngles;
		euler.z = Mathf.MoveTowardsAngle( euler.z, Mathf.LerpAngle( 15f, -15f, ( direct + 1f ) / 2f ), UPGRADES[ "speed_fly" ] / 25f * Time.deltaTime );
		transform.eulerAngles = euler;
	}

	private void OnCollisionEnter2D ( Collision2D collision ) {
		Collisions( collision.transform.position, true );

		// The landing sound plays only in the first 0.2 seconds of contact, and only after falling
		// faster than 200.
		if ( hit < 0.2f ) {
			if ( Mathf.Abs( impact.y ) > 200 && collisions[ "bottom" ] ) {
				if ( Utilities.SFX[ 8 ].isPlaying == false ) {
					Utilities.SFX[ 8 ].clip = Slot.AUDIOS[ "hit" ];
					Utilities.SFX[ 8 ].Play();
				}
			}
		}

		if ( damaged == false ) {
			// Side hits above 600 deal |x|/40 and vertical hits above 800 deal |y|/50, each capped
			// at 45. Example: x 1000 gives 25 and y 1200 gives 24.
			if ( Mathf.Abs( impact.x ) > 600 ) {
				if ( collisions[ "left" ] || collisions[ "right" ] ) {
					Damage( Mathf.FloorToInt( Mathf.Min( Mathf.Abs( impact.x ) / 40, 45 ) ) );
					damaged = true;
					if ( Utilities.SFX[ 8 ].isPlaying == false ) {
						Utilities.SFX[ 8 ].clip = Slot.AUDIOS[ "hit" ];
						Utilities.SFX[ 8 ].Play();
					}
				}
			}

			if ( Mathf.Abs( impact.y ) > 800 ) {
				Damage( Mathf.FloorToInt( Mathf.Min( Mathf.Abs( impact.y ) / 50, 45 ) ) );
				damaged = true;
				if ( Utilities.SFX[ 8 ].isPlaying == false ) {
					Utilities.SFX[ 8 ].clip = Slot.AUDIOS[ "hit" ];
					Utilities.SFX[ 8 ].Play();
				}
			}
		}
	}

	private void OnCollisionStay2D ( Collision2D collision ) {
		Collisions( collision.transform.position, true );

		// Counts contact time for the landing-sound gate. It resets once every side is clear.
		hit += Time.deltaTime;
	}
	
	private void OnCollisionExit2D ( Collision2D collision ) {
		// While drilling, exits are ignored, because Drill already cleared all sides.
		if ( Drilling() == false ) {
			Collisions( collision.transform.position, false );
		}

		if ( Collisions () == false ) {
			hit = 0;
		}
	}
	
	private void OnTriggerStay2D ( Collider2D collider ) {
		// Shows a prompt based on the trigger object's name. The Refill bulb turns on once per
		// stay and not while frozen.
		switch ( collider.transform.name ) {
			case "Refill":
				if ( Utilities.INTERFACE.Button() == false ) {
					Utilities.INTERFACE.Button( true, "Recharge" );
				}
				if ( Utilities.ANIMATOR.GetBool( "Jam" ) == false && bulb == false ) {
					if ( Utilities.INTERFACE.Bulb() == false ) {
						Utilities.INTERFACE.Bulb( true );
					}
					bulb = true;
				}
				break;
			case "Upgrades":
				if ( Utilities.INTERFACE.Button() == false ) {
					Utilities.INTERFACE.Button( true, "Enter Shop" );
				}
				break;
			case "Storage":
				if ( Utilities.INTERFACE.Button() == false ) {
					Utilities.INTERFACE.Button( true, "Sell All" );
				}
				break;
		}
	}
	
	private void OnTriggerExit2D ( Collider2D collider ) {
		// Leaving a trigger hides its prompt. Refill also hides the bulb and allows it to turn on
		// again on the next visit.
		switch ( collider.transform.name ) {
			case "Refill":
				Utilities.INTERFACE.Button( false, "Recharge" );
				Utilities.INTERFACE.Bulb( false );
				bulb = false;
				break;
			case "Upgrades":
				Utilities.INTERFACE.Button( false, "Enter Shop" );
				break;
			case "Storage":
				Utilities.INTERFACE.Button( false, "Sell All" );
				break;
		}
	}

	/// <summary>
	/// Set after the save on quit, so a pause event after quitting does not save again.
	/// </summary>
	private bool quit = false;

	private void OnApplicationPause ( bool paused ) {
		// Saves only when pausing, not when resuming.
		if ( quit == false ) {
			if ( paused ) {
				Save();
			}
		}
	}

	private void OnApplicationQuit () {
		Save();
		quit = true;
	}
}
