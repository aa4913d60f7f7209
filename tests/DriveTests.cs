// Driving and flying, the scenery.
public class DriveTests
{
    [Fact]
    public void TiltDrivesBothWaysTouchFliesItUpThenItLandsAndFuelBurns()
    {
        Game game = Game.Saved();
        // The tracks upgrade at its level 4.
        game.Save("upgrade.nematode_speed_tracks", "nematode_speed_tracks_4");
        game.Run("wait 2.5", "tilt 0.6", "tilt 0", "wait 2", "machine AreaDown", "wait 2", "machine AreaUp", "wait 6",
            "tilt 0.6", "tilt -0.6", "wait 1.5", "tilt 0", "wait 30");
        // at[k] is the machine's position on Screens[k + 2], as [x, y].
        int[][] at = game.Screens.Skip(2).Select(Game.Machine).ToArray();
        Assert.Equal(280, at[0][0]);
        Assert.True(at[1][0] > 300);
        Assert.True(at[5][1] > 300);
        Assert.True(Altitude(game.Screens[7]) > 50);
        // Back at y = 30, the surface height the first start shows, after the flight.
        Assert.Equal(30, at[7][1]);
        Assert.True(Altitude(game.Screens[9]) <= 0);
        // The tracks upgrade drives it at least as far after landing as before the flight.
        Assert.True(at[8][0] - at[7][0] >= at[1][0] - at[0][0]);
        Assert.True(at[10][0] < at[9][0]);
        // The fuel at the end reads lower than on screen 2.
        Assert.True(double.Parse(game["fuel"]) < double.Parse(Game.Line(game.Screens[2], "fuel")));

        // Driving left tops out at the jet's 800 a second, as driving right does: 400 in half a second.
        game.Save("nematode_x", "1900");
        game.Run("wait 2.5", "tilt -0.6", "wait 3", "wait 0.5");
        // Allows 10 either side of the 400 expected in half a second.
        Assert.InRange(Game.Machine(game.Screens[4])[0] - Game.Machine(game.Screen)[0], 390, 410);
    }

    /// <summary>
    /// Altitude lines read as a number followed by "ft".
    /// </summary>
    static int Altitude(string screen) => int.Parse(Game.Line(screen, "altitude").Replace("ft", ""));

    [Fact]
    public void CloudsDriftTerrainsFollowTheCameraAndColoursFollowTheHeight()
    {
        Game game = Game.Saved();
        game.Ground(28, 1, 2);
        game.Ground(28, 2, 2);
        game.Run("wait 2.5", "wait 2", "machine AreaDown", "wait 3", "machine AreaUp", "wait 6", "machine Drill 2", "wait 2");
        string[] scenery = game.Screens.Select(s => Game.Line(s, "scenery")).ToArray();
        // The scenery line holds fields split by " | ". Only waiting lies between screens 2 and 3,
        // so a change in field 0 there is drift.
        string[] surface = scenery[2].Split(" | "), high = scenery[5].Split(" | "), deep = scenery[8].Split(" | ");
        Assert.NotEqual(surface[0], scenery[3].Split(" | ")[0]);
        Assert.NotEqual(surface[1], high[1]);
        Assert.NotEqual(surface[2], high[2]);
        // Field 3 stays the same in flight but changes after drilling below ground. Field 2
        // changes in flight and is back to its surface value on screen 7.
        Assert.Equal(surface[3], high[3]);
        Assert.NotEqual(surface[3], deep[3]);
        Assert.Equal(surface[2], scenery[7].Split(" | ")[2]);
    }
}
