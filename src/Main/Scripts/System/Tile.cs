/*
 * Represents one ground tile of a level and answers questions about tile kinds from the Tiles
 * section of Utilities.HELP. The static helpers look up a tile set by name and test a type against
 * its Entires, Overheads and Foundations lists or its keyed groups. They also build JSONItem
 * records whose extra fields go into custom. Each instance holds its grid position and sprite
 * index: Start shows the sprite or opens the tile, Drill then FinishDrill take it from solid to
 * dug, and Read and Digged reach other tiles through Slot.Level.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class Tile : MonoBehaviour {

	/* Data */
	public int level;
	public int x;
	public int y;
	/// <summary>
	/// Index into Slot.SPRITES for a solid tile; a negative value makes Start open the tile instead
	/// of drawing it.
	/// </summary>
	public int type;
	/// <summary>
	/// Quarter turns about z: Start sets the angle to rotate * 90, e.g. 3 gives 270 degrees.
	/// </summary>
	public int rotate;
	public bool digged = false;

	/* Methods */
	public static Sprite[] Sprites ( string tile ) {
		return Resources.LoadAll<Sprite>( "Graphics/Tiles/" + tile + "/Tiles" );
	}

	private static JSONNode Data ( string tile ) {
		return Utilities.HELP[ "Tiles" ][ tile ];
	}

	/// <summary>
	/// Linear scan comparing each entry's string Value with type; an empty list gives false.
	/// </summary>
	private static bool Contains ( JSONNode list, string type ) {
		for ( int i = 0; i < list.Count; i++ ) {
			if ( list[ i ].Value == type ) {
				return true;
			}
		}
		return false;
	}

	private static JSONItem Item ( string tile, string group, string type ) {
		JSONNode data = Data( tile )[ group ][ type ];
		JSONItem item = new JSONItem ();
		item.id = type;
		item.name = data[ "Name" ].Value;
		item.description = data[ "Description" ].Value;
		item.currency = data[ "Currency" ].Value;
		item.price = data[ "Price" ].AsDouble;
		item.icon = data[ "Icon" ].AsInt;
		item.custom = new Hashtable ();
		item.custom.Add( "Type", data[ "Type" ].Value );
		return item;
	}

	private static List<JSONItem> Items ( string tile, string group, Func<string, string, JSONItem> single ) {
		List<JSONItem> all = new List<JSONItem> ();
		foreach ( string type in Data( tile )[ group ].Keys ) {
			all.Add( single( tile, type ) );
		}
		return all;
	}

	// Plain earth
	public static JSONItem Single ( string tile ) {
		// Only currency and price are set, from the tile set's top level; id, name and custom stay
		// unset.
		JSONItem item = new JSONItem ();
		item.currency = Data( tile )[ "Currency" ].Value;
		item.price = Data( tile )[ "Price" ].AsDouble;
		return item;
	}

	public static bool IsEntire ( string tile, string type ) {
		return Contains( Data( tile )[ "Entires" ], type ) || Contains( Data( tile )[ "Overheads" ], type );
	}

	public static bool IsFoundation ( string tile, string type ) {
		return Contains( Data( tile )[ "Foundations" ], type );
	}

	// Deep resources
	public static bool IsDeepResource ( string tile, string type ) {
		// A type is listed when its entry has at least one field, so a key absent from the group
		// counts as not listed.
		return Data( tile )[ "Deep-Resources" ][ type ].Count > 0;
	}

	public static JSONItem DeepResource ( string tile, string type ) {
		return Item( tile, "Deep-Resources", type );
	}

	public static List<JSONItem> DeepResources ( string tile ) {
		return Items( tile, "Deep-Resources", DeepResource );
	}

	// Artifacts
	public static bool IsArtifact ( string tile, string type ) {
		return Data( tile )[ "Artifacts" ][ type ].Count > 0;
	}

	public static JSONItem Artifact ( string tile, string type ) {
		JSONItem item = Item( tile, "Artifacts", type );
		JSONNode data = Data( tile )[ "Artifacts" ][ type ];
		item.custom.Add( "Price-From", data[ "Price-From" ].AsInt );
		item.custom.Add( "Price-To", data[ "Price-To" ].AsInt );
		item.custom.Add( "Percent", data[ "Percent" ].AsFloat );
		return item;
	}

	public static List<JSONItem> Artifacts ( string tile ) {
		return Items( tile, "Artifacts", Artifact );
	}

	// Dangers
	public static bool IsDanger ( string tile, string type ) {
		return Data( tile )[ "Dangers" ][ type ].Count > 0;
	}

	public static JSONItem Danger ( string tile, string type ) {
		JSONItem item = Item( tile, "Dangers", type );
		item.custom.Add( "Damage", Data( tile )[ "Dangers" ][ type ][ "Damage" ].AsInt );
		return item;
	}

	public static List<JSONItem> Dangers ( string tile ) {
		return Items( tile, "Dangers", Danger );
	}

	public static bool IsReachable ( string tile, string type ) {
		return Data( tile )[ "Dangers" ][ type ][ "Reachable" ].AsBool;
	}

	// Ground
	public static Transform Read ( int level, int x, int y ) {
		// Tiles are found as children named Tile-<x>-<y> of the level's transform; a missing level
		// or child gives null.
		Transform parent = Slot.Level( level );
		if ( parent == null ) {
			return null;
		}
		return parent.Find( "Tile-" + x + "-" + y );
	}

	public static bool Digged ( int level, int x, int y ) {
		Transform tile = Read( level, x, y );
		return tile != null && tile.GetComponent<Tile>().digged;
	}

	// The machine moves into it
	public void Drill () {
		// Only the collider goes off; the sprite stays until FinishDrill clears it.
		GetComponent<BoxCollider2D>().enabled = false;
	}

	// Dug tunnel, saved as -1
	public void FinishDrill () {
		type = -1;
		Open();
	}

	private void Open () {
		digged = true;
		GetComponent<SpriteRenderer>().sprite = null;
		GetComponent<BoxCollider2D>().enabled = false;
	}

	/* Events */
	private void Start () {
		if ( type < 0 ) {
			Open();
		}
		else {
			GetComponent<SpriteRenderer>().sprite = Slot.SPRITES[ type ];
			transform.eulerAngles = new Vector3 ( 0f, 0f, rotate * 90f );
		}
	}

	// Sent by the tile controller's "Explode" state to an explosion piece
	private void Explode () {
		FinishDrill();
		// The piece shares level, x and y with the ground tile it stands for, so Read finds that
		// tile and digs it too before the piece is removed.
		Read( level, x, y ).GetComponent<Tile>().FinishDrill();
		Destroy( gameObject );
	}
}
