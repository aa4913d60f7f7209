// Stand-in for Soomla LevelUp (level-up): worlds, levels and their single score, held in memory.
using System;
using System.Collections.Generic;

namespace Soomla.Levelup {
	public class World {
		public string ID;
		public Dictionary<string, World> InnerWorldsMap = new Dictionary<string, World> ();
		private Score score;

		public World ( string id ) {
			ID = id;
		}

		public void AddInnerWorld ( World world ) {
			InnerWorldsMap[ world.ID ] = world;
		}

		public void AddScore ( Score score ) {
			this.score = score;
		}

		public Score GetSingleScore () {
			return score;
		}
	}

	public class Level : World {
		public Level ( string id ) : base( id ) {
		}

		public void Start () {
		}

		public void End ( bool completed ) {
		}
	}

	public class Score {
		public Score ( string id ) {
		}

		/// <summary>
		/// Always 0 in this stub, unlike Soomla, where it returns the score gathered during the
		/// level.
		/// </summary>
		public double GetTempScore () {
			return 0;
		}
	}

	public static class SoomlaLevelUp {
		public static void Initialize ( World initialWorld ) {
			LevelUpEvents.OnLevelUpInitialized();
		}
	}

	public static class LevelUpEvents {
		public static Action OnLevelUpInitialized = delegate { };
	}
}
