/*
 * Manages the dug terrain for the active slot. Save switches slots: it loads that slot's sprites,
 * particles and audio, then calls LevelAdd. LevelAdd loads a 100-row block of tiles from a
 * per-level file, or generates and writes one, and queues its rows. Update then instantiates one
 * queued row per frame and adds blocks above or below as the machine nears a block edge. Rows are
 * the same 80 units high everywhere. The static fields carry state between these calls, and levels
 * are written back to disk on pause and quit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Soomla.Levelup;
using Soomla.Store;

public class Slot : MonoBehaviour
{
	/// <summary>
	/// Index of the level object the latest LevelAdd created, or -1 if that level already existed;
	/// Update builds all remaining rows at once only while the machine is in this level.
	/// </summary>
	private static int build;
	/// <summary>
	/// Pending "type:rotate" strings keyed "x-y" for the level being built; TileAdd reads it and
	/// FinishTiles sets it to null.
	/// </summary>
	private static Hashtable tiles;
	/// <summary>
	/// Row cursor as level*100 + row; rows are still queued while queue_from differs from queue_to.
	/// </summary>
	private static int queue_from = 0;
	private static int queue_to = 0;
	private bool initialized = false;
	private bool quit = false;
	
	public static string ID;
	public static string TILE;
	/// <summary>
	/// Non-null only while a freshly generated level is being built; LevelAdd uses it to show the
	/// scan message.
	/// </summary>
	public static Hashtable GENERATED = null;
	public static Sprite[] SPRITES;
	public static Sprite[] GAPS;
	public static SimpleJSON.JSONNode TUNNELS;
	public static Dictionary<string,AudioClip> AUDIOS = null;
	
	public static ParticleSystem[] PARTICLES = new ParticleSystem[0];
	
	/// <summary>
	/// Each slot listed under the environment's config becomes one item, with its key copied into
	/// id.
	/// </summary>
	public static List<JSONItem> All(string environment)
	{
		List<JSONItem> slots = new List<JSONItem>();
		foreach(string id in Utilities.HELP["Environments"][environment]["Slots"].Keys)
		{
			JSONItem slot = Single(environment,id);
			slot.id = id;
			slots.Add(slot);
		}
		return slots;
	}
	
	public static JSONItem Single(string environment, string id)
	{
		return new JSONItem {
			name = Utilities.HELP["Environments"][environment]["Slots"][id]["Name"].Value,
			description = Utilities.HELP["Environments"][environment]["Slots"][id]["Description"].Value,
			market = Utilities.HELP["Environments"][environment]["Slots"][id]["Market"].AsBool,
			currency = Utilities.HELP["Environments"][environment]["Slots"][id]["Currency"].Value,
			price = Utilities.HELP["Environments"][environment]["Slots"][id]["Price"].AsDouble
		};
	}

	public static string Default(string environment)
	{
		return Utilities.HELP["Environments"][environment]["Default"].Value;
	}
	 
	/// <summary>
	/// The order matters: the previous level is ended first, and LevelAdd runs while ID still names
	/// the old slot, so leftover blocks are saved under the old slot's files.
	/// </summary>
	public static void Save(string environment, string id)
	{
		//save data
		if(!string.IsNullOrEmpty(ID))
		{
			Level previous = (Level)Utilities.UNIVERSE.InnerWorldsMap[environment].InnerWorldsMap[environment+"_"+ID];
			previous.End(false);
		}
		TILE = Utilities.HELP["Environments"][environment]["Slots"][id]["Type"].Value;
		// Converts the machine's y into a row index: y = -440 gives round(0.5 + 5.5) - 1 = 5;
		// anything above ground is clamped to 0.
		int depth = Mathf.RoundToInt(0.5f - Utilities.MACHINE.position.y / 80) - 1;
		if(depth < 0)
			depth = 0;
		// Integer division, so rows 0-99 are level 0 and rows 100-199 are level 1.
		int current = Mathf.FloorToInt(depth/100);
		Utilities.INTERFACE.Loader("");
		Utilities.INTERFACE.Loader(true);
		
		// Passing current + 1 as next queues the rows from 99 up to 0.
		LevelAdd(environment,id,current,current + 1);
		ID = id;
		//setup data
		SPRITES = Tile.Sprites(TILE);
		GAPS = Resources.LoadAll<Sprite>("Graphics/Tiles/"+TILE+"/Gaps");
		// Gap children 1 to 3 take sprites 4 to 6 of the loaded gap set.
		for(int i = 1; i < 4; i++)
			Utilities.GAP.GetChild(i).GetComponent<SpriteRenderer>().sprite = GAPS[i+3];
		//setup casuality
		TUNNELS = Utilities.HELP["Tiles"][TILE]["Tunnels"];
		
		//setup particles
		if(PARTICLES.Length > 0)
		{
			// Particle systems from the previous tile type are destroyed before new ones are made
			// for this type.
			for(int i = 0; i < PARTICLES.Length; i++)
				Destroy(PARTICLES[i].gameObject);
		}
		int particle_count = Utilities.HELP["Tiles"][TILE]["Particles"].AsInt;
		Material[] materials = new Material[particle_count];
		for(int i = 0; i < particle_count; i++)
			materials[i] = Resources.Load("Materials/Tiles/"+TILE+"-Particle-"+i,typeof(Material)) as Material;
		Transform particleSystemPrefab = Resources.Load("Prefabs/Tiles/"+TILE+"-Particle",typeof(Transform)) as Transform;
		PARTICLES = new ParticleSystem[particle_count];
		for(int i = 0; i < particle_count; i++)
		{
			Transform particle = Instantiate(particleSystemPrefab,Vector3.zero,Quaternion.identity) as Transform;
			particle.parent = Utilities.MACHINE;
			particle.localPosition = new Vector3(0,50,-20);
			particle.eulerAngles = new Vector3(270,0,0);
			particle.name = "Particle-"+(i+1);
			ParticleSystemRenderer renderer = particle.GetComponent<ParticleSystemRenderer>();
			renderer.material = materials[i];
			PARTICLES[i] = particle.GetComponent<ParticleSystem>();
		}
		//setup audio
		AUDIOS = new Dictionary<string, AudioClip>();
		AUDIOS.Add("drill_fail",Resources.Load("Audios/Tiles/"+TILE+"_drill_fail") as AudioClip);
		AUDIOS.Add("drill_idle",Resources.Load("Audios/Tiles/"+TILE+"_drill_idle") as AudioClip);
		AUDIOS.Add("hit",Resources.Load("Audios/Tiles/"+TILE+"_hit") as AudioClip);
		AUDIOS.Add("artifact",Resources.Load("Audios/Tiles/"+TILE+"_artifact") as AudioClip);
		//sync to storage
		StoreInventory.EquipVirtualGood(environment+"_"+id);
		//sync to level
		Level level = (Level)Utilities.UNIVERSE.InnerWorldsMap[environment].InnerWorldsMap[environment+"_"+id];
		// Starts the altitude tracker from the level's stored temporary score; Altitude only ever
		// lowers it.
		altitude = (float)level.GetSingleScore().GetTempScore();
		level.Start();
	}

	private static float altitude;
	public static void Altitude(string environment, string id, float value)
	{
		if(value < altitude)
			altitude = value;
	}

	/// <summary>
	/// Returns null when that level object is not present under the slot root.
	/// </summary>
	public static Transform Level(int level)
	{
		return Utilities.SLOT.Find("Level-"+level);
	}

	public static bool HasLevel(int level)
	{
		return (Level(level) != null);
	}

	public static void LevelAdd(string environment, string id, int level, int next)
	{
		// Before a new block is built, every level object except the one holding the machine is
		// saved and destroyed, so at most the current block and the new one stay loaded.
		if(Utilities.SLOT.childCount > 1)
		{
			int depth = Mathf.RoundToInt(0.5f - Utilities.MACHINE.position.y / 80) - 1;
			int current = Mathf.FloorToInt(depth/100);
			foreach(Transform child in Utilities.SLOT)
			{
				if(child.name != "Level-"+current && child.name.StartsWith("Level-"))
				{
					// Parses the level index after the "Level-" prefix, e.g. "Level-3" gives 3.
					LevelRemove(environment,ID,int.Parse(child.name.Substring(6)),true);
				}
			}
		}
		//create level structure
		build = -1;
		if(!HasLevel(level))
		{
			GameObject levelObject = new GameObject("Level-"+level);
			levelObject.transform.parent = Utilities.SLOT;
			levelObject.layer = 8;
			// One level is 100 rows of 80 units, so level 2 starts at y = -16000.
			Vector3 levelPosition = new Vector3(0, -200 * 40 * level, 0);
			levelObject.transform.position = levelPosition;
			build = level;
		}
		//setup data
		string tileStorage = Application.persistentDataPath+"/"+environment+"_"+id+"_"+level+".exp";
		tiles = new Hashtable();
		// A saved file wins over generation, so a level keeps its layout and digging between
		// visits.
		if(File.Exists(tileStorage))
		{
			GENERATED = null;
			tiles = TilesLoad(tileStorage);
		}
		else
		{
			GENERATED = new Hashtable();
			string TYPE = Utilities.HELP["Environments"][environment]["Slots"][id]["Type"].Value;
			SimpleJSON.JSONNode CASUALITY = Utilities.HELP["Environments"][environment]["Casuality"];
			SimpleJSON.JSONNode BUILDINGS = Utilities.HELP["Environments"][environment]["Buildings"];
			SimpleJSON.JSONNode OVERHEADS = Utilities.HELP["Tiles"][TYPE]["Overheads"];
			SimpleJSON.JSONNode ENTRIES = Utilities.HELP["Tiles"][TYPE]["Entires"];
			for(int x = 0; x < Environment.ITERATIONS; x++)
			{
				for(int y = 0; y < 100; y++)
				{

					int type = 0;
					int rotate = 0;
					// The top row of level 0 is surface: a random overhead tile, or the foundation
					// type in the column that matches a building entry plus 25. It is never added
					// to GENERATED.
					if(level < 1 && y < 1)
					{
						type = OVERHEADS[Random.Range(0,OVERHEADS.Count)].AsInt;
						//building
						for(int i = 0; i < BUILDINGS.Count; i++)
						{
							if(x == BUILDINGS[i].AsInt + 25)
							{
								type = Utilities.HELP["Environments"][environment]["Foundation"].AsInt;
								break;
							}
						}
						tiles.Add(x+"-"+y,type+":"+rotate);
					}
					else
					{
						//main squares
						type = ENTRIES[Random.Range(0,ENTRIES.Count)].AsInt;
						// Rows 0 and 1 below the surface keep plain entry tiles.
						if(y > 1)
						{
							if(Utilities.RandomPercent(false) <= Utilities.HELP["Environments"][environment]["Mineral-Rate"].AsFloat)
							{
								// Casuality tables are per level; any deeper level reuses the last
								// table.
								int looper = level;
								if(level >= CASUALITY.Count)
									looper = CASUALITY.Count - 1;
								float percent = Utilities.RandomPercent(true);
								float maxpercent = 0;
								// Cumulative pick: with weights {"3":20,"4":30} and a roll of 35,
								// 35 > 20, then 35 <= 50 selects type 4; if no key matches, the
								// entry tile stays.
								foreach(string textureType in CASUALITY[looper].Keys)
								{
									if(percent <= CASUALITY[looper][textureType].AsFloat + maxpercent)
									{
										type = int.Parse(textureType);
										break;
									}
									maxpercent += CASUALITY[looper][textureType].AsFloat;
								}
							}
							//shake
							if(Utilities.RandomPercent(false) <= Utilities.HELP["Environments"][environment]["Earthquake-Rate"].AsFloat && y < 99)
							{
								type = -2;
							}
						}
						if(type >= 0)
							rotate = Random.Range(0,4);
						tiles.Add(x+"-"+y,type+":"+rotate);
						GENERATED.Add(x+"-"+y,type+":"+rotate);
					}
					
				}
			}
			//save data
			TilesWrite(tileStorage,tiles);
		}
		// Level 3 with next 2 gives 200 to 300 and builds rows 0 to 99. Level 2 with next 3 gives
		// 300 to 200 and builds rows 99 down to 0. Either way the rows nearest the machine are
		// built first.
		queue_from = next * 100;
		queue_to = level * 100;
		//use loader instead busy
		if(!Utilities.INTERFACE.Loader())
		{
			if(GENERATED != null)
			{
				Utilities.INTERFACE.Loader("New land is scanned");
				Utilities.INTERFACE.Loader(true);
			}
		}
	}

	public static void LevelRemove(string environment, string id, int level, bool dump = true)
	{
		// Must run before the destroy, because the saved tiles are read from the level's children.
		TilesSave(environment,id,level);
		if(dump)
			Destroy(Level(level).gameObject);
	}

	public static void TilesSave(string environment, string id, int level)
	{
		Hashtable newTiles = new Hashtable();
		foreach(Transform slot in Level(level))
		{
			Tile tile = slot.GetComponent<Tile>();
			int x = tile.x;
			int y = tile.y;
			int type = tile.type;
			int rotate = tile.rotate;
			newTiles.Add(x+"-"+y,type+":"+rotate);
		}
		string tileStorage = Application.persistentDataPath+"/"+environment+"_"+id+"_"+level+".exp";
		TilesWrite(tileStorage,newTiles);
	}

	private static Hashtable TilesLoad(string tileStorage)
	{
		Hashtable loaded = new Hashtable();
		foreach(string line in File.ReadAllLines(tileStorage))
		{
			// Splits at the first '='; lines without one, or starting with one, are skipped.
			int separator = line.IndexOf('=');
			if(separator > 0)
				loaded[line.Substring(0,separator)] = line.Substring(separator+1);
		}
		return loaded;
	}

	private static void TilesWrite(string tileStorage, Hashtable data)
	{
		// Overwrites the file, writing one "x-y=type:rotate" line per tile.
		using(StreamWriter writer = new StreamWriter(tileStorage, false))
		{
			foreach(DictionaryEntry entry in data)
				writer.WriteLine(entry.Key+"="+entry.Value);
		}
	}

	public static void TileRead(Hashtable tiles, int x, int y, out int type, out int rotate)
	{
		// Parses the stored string, e.g. "-2:0" gives type -2 and rotate 0; the key must be
		// present.
		string data = tiles[x+"-"+y].ToString();
		int separator = data.IndexOf(":");
		type = int.Parse(data.Substring(0,separator));
		rotate = int.Parse(data.Substring(separator+1));
	}

	public static void TileAdd(int level, int x, int y)
	{
		Transform piece = Instantiate(Utilities.TILE) as Transform;
		piece.parent = Level(level);

		// Centres the columns on x = 0: with ten columns, column 0 sits at -360 and column 9 at
		// 360.
		Vector3 position = new Vector3(x * 80 - Mathf.FloorToInt(Environment.ITERATIONS/2)*80 + 40, -40 - y * 80, 0);
		piece.localPosition = position;
		piece.name = "Tile-"+x+"-"+y;

		Tile tile = piece.GetComponent<Tile>();
		tile.level = level;
		tile.x = x;
		tile.y = y;
		TileRead(tiles,x,y,out tile.type,out tile.rotate);
	}

	public static void Explode(int x, int y, float offset)
	{
		// The global row is split into its level and a row within it, e.g. 257 gives level 2, row
		// 57.
		int level = Mathf.FloorToInt(y/100);
		int _y = y % 100;
		
		if(y >= 0 && x >= 0 && x <= Environment.ITERATIONS - 1)
		{
			Tile tileComponent = Level(level).Find("Tile-"+x+"-"+_y).GetComponent<Tile>();
			string tile = tileComponent.type.ToString();
			if(!Tile.IsFoundation(TILE,tile) && !tileComponent.digged)
			{
				// Uses the global row and the slot root, which gives the same world spot as the
				// tile inside its level object.
				Vector3 position = new Vector3(x * 80 - Mathf.FloorToInt(Environment.ITERATIONS/2)*80 + 40, -40 - y * 80);
				Transform piece = Instantiate(Utilities.TILE,position,Quaternion.identity) as Transform;
				piece.parent = Utilities.SLOT;
				piece.name = "Explode-"+x+"-"+y;
				
				Tile explodeComponent = piece.GetComponent<Tile>();
				explodeComponent.level = level;
				explodeComponent.x = x;
				explodeComponent.y = _y;
				
				Animator animator = piece.gameObject.AddComponent<Animator>();
				animator.runtimeAnimatorController = Resources.Load("Controllers/Tiles/"+TILE) as RuntimeAnimatorController;
				// The offset is a normalized start time, so a larger value starts the explosion
				// further along its animation.
				animator.Play("Explode",-1,offset);
			}
		}
	}

	#region Events
	
	/// <summary>
	/// Builds every queued row in one frame, using the same row formula and direction as Update.
	/// </summary>
	private void TilesHurry()
	{
		while(Mathf.Abs(queue_from - queue_to) > 0)
		{
			bool loopup = queue_from > queue_to;
			int yy = (queue_from - (loopup?1:0) + (loopup?0:1) * 100) % 100;
			for(int x = 0; x < Environment.ITERATIONS; x++)
			{
				TileAdd(queue_to / 100,x,yy);
			}
			queue_from += loopup?-1:1;
		}
		//last step to finish tiles
		FinishTiles();
	}
	
	/// <summary>
	/// Clears the build state and the loader; the first completed build also signals that loading
	/// is done.
	/// </summary>
	private void FinishTiles()
	{
		tiles = null;
		if(GENERATED != null)
			GENERATED = null;
		//hide loader
		if(Utilities.INTERFACE.Loader())
			Utilities.INTERFACE.Loader(false);
		//if first entered level, unloader
		if(!initialized)
		{
			Utilities.INTERFACE.Loaded();
			initialized = true;
		}
	}
	
	/// <summary>
	/// Finishes any half-built level first, so that each saved file holds every row.
	/// </summary>
	private void Save()
	{
		if(Mathf.Abs(queue_from - queue_to) > 0)
			TilesHurry();
		foreach(Transform child in Utilities.SLOT)
		{
			if(child.name.StartsWith("Level-"))
				LevelRemove(Environment.ID,ID,int.Parse(child.name.Substring(6)),false);
		}
	}

	void Update()
	{
		if(string.IsNullOrEmpty(ID))
			return;

		// Same row formula as Save; yy is the row within the current level.
		int depth = Mathf.RoundToInt(0.5f - Utilities.MACHINE.position.y / 80) - 1;

		int yy = depth % 100;
		int current = Mathf.FloorToInt(depth/100);
		//delay loop generate land
		float looper = Mathf.Abs(queue_from - queue_to);
		if(looper > 0)
		{
			bool loopup = queue_from > queue_to;
			// Counting down, the next row is (queue_from - 1) % 100; counting up, it is queue_from
			// % 100.
			int row = (queue_from - (loopup?1:0) + (loopup?0:1) * 100) % 100;
			
			for(int i = 0; i < Environment.ITERATIONS; i++)
			{
				TileAdd(queue_to / 100,i,row);
			}
			//loader
			if(Utilities.INTERFACE.Loader())
				Utilities.INTERFACE.Loader(true,1f - looper / 100);
			
			// Fires when the row just added was the last one, before the cursor makes the two
			// values equal.
			if(Mathf.Abs(queue_from - queue_to) < 2)
				FinishTiles();
			queue_from += loopup?-1:1;
		}
		
		// Blocks are never added or rushed while the loader is shown or the machine is drilling.
		if(Utilities.INTERFACE.Loader() || Utilities.MACHINE.GetComponent<Machine>().Drilling()) return;
		
		
		//all clear to drill on
		//query cached data
		if(current > 0)
		{
			if(current == build && looper > 0)
			{
				// With 60 rows left, stop = clamp(38, 4, 49) = 38, so all remaining rows are built
				// once the machine is in rows 38 to 49.
				int stop = Mathf.Clamp(Mathf.FloorToInt((98 - looper)),4,49);
				if(yy >= stop && yy < 50)
					TilesHurry();
			}
			// Within 10 rows of the top, the level above is queued starting from its bottom row.
			if(yy < 10 && !HasLevel(current - 1))
				LevelAdd(Environment.ID,ID,current - 1,current);
		}
		if(current == build && looper > 0)
		{
			// With 60 rows left, stop = clamp(62, 51, 96), so rows 50 to 61 trigger building all
			// remaining rows.
			int stop = Mathf.Clamp(Mathf.FloorToInt(looper + 2),51,96);
			if(yy >= 50 && yy < stop)
				TilesHurry();
		}
		// Within 10 rows of the bottom, the level below is queued starting from its top row.
		if(yy > 89 && !HasLevel(current + 1))
			LevelAdd(Environment.ID,ID,current + 1,current);
	}
	
	void OnApplicationPause(bool paused)
	{
		// The quit flag stops a pause that comes after quitting from saving a second time.
		if(!quit && paused)
			Save();
	}
	
	void OnApplicationQuit()
	{
		Save();
		quit = true;
	}
	#endregion
}
