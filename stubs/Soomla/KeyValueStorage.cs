// Stand-in for Soomla's KeyValueStorage and VirtualItemReward (store/billing, level-up, sign-in bookkeeping): every value in one key=value file, soomla.kv under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Soomla {
	public static class KeyValueStorage {
		private static string path;
		private static Dictionary<string, string> values;

		private static Dictionary<string, string> Values () {
			string file = Path.Combine( Application.persistentDataPath, "soomla.kv" );
			if ( file != path ) {
				path = file;
				values = new Dictionary<string, string> ();
				if ( File.Exists( file ) ) {
					foreach ( string line in File.ReadAllLines( file ) ) {
						int i = line.IndexOf( '=' );
						values[ line.Substring( 0, i ) ] = line.Substring( i + 1 );
					}
				}
			}
			return values;
		}

		private static void Save () {
			List<string> lines = new List<string> ();
			foreach ( KeyValuePair<string, string> pair in values ) {
				lines.Add( pair.Key + "=" + pair.Value );
			}
			File.WriteAllLines( path, lines );
		}

		public static string GetValue ( string key ) {
			string value;
			Values().TryGetValue( key, out value );
			return value;
		}

		public static void SetValue ( string key, string val ) {
			Values()[ key ] = val;
			Save();
		}

		public static void DeleteKeyValue ( string key ) {
			if ( Values().Remove( key ) ) {
				Save();
			}
		}
	}

	public class VirtualItemReward {
		public string ID;
		public string AssociatedItemId;
		public int Amount;

		/// <summary>
		/// The name argument is dropped here; Soomla's reward keeps it as its Name.
		/// </summary>
		public VirtualItemReward ( string id, string name, string associatedItemId, int amount ) {
			ID = id;
			AssociatedItemId = associatedItemId;
			Amount = amount;
		}

		public bool Owned {
			get { return KeyValueStorage.GetValue( "reward." + ID ) != null; }
		}

		public void Give () {
			Store.StoreInventory.GiveItem( AssociatedItemId, Amount );
			KeyValueStorage.SetValue( "reward." + ID, "true" );
		}
	}
}
