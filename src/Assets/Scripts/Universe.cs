using Soomla.Levelup;

// The game's level tree: a World per environment, holding a Level (with its Score) per slot, id <env>_<slot>
public class Universe {

	public World BigBang () {
		World universe = new World( "universe" );
		foreach ( string environment in Utilities.HELP[ "Environments" ].Keys ) {
			World world = new World( environment );
			foreach ( string slot in Utilities.HELP[ "Environments" ][ environment ][ "Slots" ].Keys ) {
				Level level = new Level( environment + "_" + slot );
				level.AddScore( new Score( environment + "_" + slot + "_score" ) );
				world.AddInnerWorld( level );
			}
			universe.AddInnerWorld( world );
		}
		return universe;
	}
}
