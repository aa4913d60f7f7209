// First start, tutorial, save and resume, quit.
public class StartTests
{
    [Fact]
    public void FirstStartGivesTheGiftsAndTheMachineAndScansTheGroundBeforeTheTutorial()
    {
        Game game = new Game();
        // The ground scan shows a loader on screen 1, gone by the end.
        game.Run("wait 3");
        Assert.NotNull(Game.Line(game.Screens[1], "loader"));
        Assert.Null(game["loader"]);
        Assert.Equal("100", game["money"]);
        Assert.Equal("10", game["vouchers"]);
        Assert.Equal("0.57", game["fuel"]);
        Assert.Equal("0.57", game["hull"]);
        Assert.Equal("280 30", game["machine"]);
        Assert.Equal("drill", game["tutorial"]);
        // The whole of level 0 is written on the first start: 50 columns by 100 rows.
        Assert.Equal(5000, File.ReadAllLines(Path.Combine(game.Data, "highlands_valley_0.exp")).Length);
    }

    [Fact]
    public void TutorialClosesAfterItsLastStepAndTheGiftsAreGivenOnce()
    {
        Game game = Game.Saved();
        // Saved's next-to-last screen still shows the tutorial's last step, settings.
        Assert.Equal("settings", Game.Line(game.Screens[^2], "tutorial"));
        game.Run("wait 3");
        Assert.DoesNotContain("tutorial:", game.Output);
        Assert.Equal("100", game["money"]);
        Assert.Equal("10", game["vouchers"]);
    }

    [Fact]
    public void QuitSavesTheMachineCargoScoreHistoryAndGroundAndTheNextStartResumes()
    {
        Game game = Game.Saved();
        game.Ground(28, 1, 10);
        game.Ground(28, 2, 10);
        game.Ground(28, 3, 5);
        // Quitting from pause while the Deep Resources menu is open still saves rows 0 and 1 as
        // dug.
        game.Run("wait 2.5", "machine Drill 2", "wait 2", "pause", "quit");
        Assert.Equal("Deep Resources [Back]", game["menu"]);
        string[] lines = File.ReadAllLines(Path.Combine(game.Data, "highlands_valley_0.exp"));
        Assert.Contains("28-0=-1:0", lines);
        Assert.Contains("28-1=-1:0", lines);

        game.Run("wait 2.5", "machine Drill 2", "wait 0.5", "wait 0.5", "wait 0.5");
        // The next start resumes with score 9 and one coal, at y = -130 (row 1). Drilling the
        // second coal on row 2 raises this to 17 and 0.20 and opens no menu.
        Assert.Equal("9", Game.Line(game.Screens[1], "score"));
        Assert.Equal("0.10", Game.Line(game.Screens[2], "cargo"));
        Assert.Equal(-130, Game.Machine(game.Screens[2])[1]);
        Assert.DoesNotContain("menu:", game.Output);
        Assert.Contains("popup: 1 x Coal collected!", game.Output);
        Assert.Equal("17", game["score"]);
        Assert.Equal("0.20", game["cargo"]);
    }

    [Fact]
    public void BackKeyAsksToQuitOrGoesBackAndQuitEndsTheGame()
    {
        Game game = Game.Saved();
        game.Run("wait 2.5", "tilt 0.6", "tilt 0", "wait 2", "back", "back", "gui Settings", "gui Help artifacts", "back", "back", "back",
            "gui Quit", "gui Return", "tilt 0.6", "wait 2");
        string[] menus = game.Screens.Skip(6).Select(s => Game.Line(s, "menu")).ToArray();
        Assert.Equal(new[] { "Quit game! [Exit to game]", null, "Settings [Exit to game]", "Artifacts [Back]",
            "Settings [Exit to game]", null, "Quit game! [Exit to game]" }, menus);
        // Quit saved where the last screen showed the machine, and ended the game: the taps after it did nothing.
        string x = File.ReadAllLines(Path.Combine(game.Data, "soomla.kv")).Last(l => l.StartsWith("nematode_x="))[11..];
        Assert.NotEqual(280, Game.Machine(game.Screen)[0]);
        // The saved x, rounded, matches the last screen, which is not the start's 280. So the
        // final tilt after Quit moved nothing.
        Assert.Equal(Game.Machine(game.Screen)[0], (int)Math.Round(double.Parse(x)));
    }
}
