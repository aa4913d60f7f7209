// Drilling, deeper levels, the inventory's explosives and tools.
public class DiggingTests
{
    [Fact]
    public void DrillsDownRightAndLeftScoringEarthUntilFoundationsRefuse()
    {
        Game game = Game.Saved();
        // Type 5 is the tile that the saved ground below still shows undug at 28-1, 25-0 and 30-0.
        game.Ground(28, 1, 5);
        // Drill 2 digs down, 3 goes right and 1 goes left, going by the positions the checks read.
        // Tiles on row 0 sit at y = -50.
        game.Run("wait 2.5", "machine Drill 2", "wait 2", "machine Drill 2", "machine Drill 3", "wait 3", "machine Drill 3",
            "machine Drill 1", "wait 5");
        Assert.Equal(new[] { 280, -50 }, Game.Machine(game.Screens[4]));
        Assert.Equal("1", Game.Line(game.Screens[4], "score"));
        Assert.Equal(new[] { 370, -50 }, Game.Machine(game.Screens[7]));
        Assert.Equal("2", Game.Line(game.Screens[7], "score"));
        // The leftward drilling stops somewhere between x = 100 and 130, so only a range is
        // checked.
        Assert.InRange(Game.Machine(game.Screen)[0], 100, 130);
        Assert.Equal("4", game["score"]);
        // Each saved tile is a line "column-row=type:0". A dug tile is saved as type -1.
        string[] ground = File.ReadAllLines(Path.Combine(game.Data, "highlands_valley_0.exp"));
        // Row 0 is dug from column 26 to 29. Columns 25 and 30 and the tile under the start keep
        // type 5, so drilling stopped at them on every side.
        Assert.Equal(new[] { "25-0=5:0", "26-0=-1:0", "27-0=-1:0", "28-0=-1:0", "29-0=-1:0", "30-0=5:0", "28-1=5:0" },
            new[] { "25-0", "26-0", "27-0", "28-0", "29-0", "30-0", "28-1" }.Select(k => ground.Single(l => l.StartsWith(k + "="))));
    }

    [Fact]
    public void MineralsGoToTheCargoArtifactsPayAndDangersHurtOrRefuseTheDrill()
    {
        Game game = Game.Saved();
        // Types for rows 1 to 9 of column 28, drilled straight down from the start.
        int[] column = { 10, 10, 10, 10, 20, 20, 30, 30, 31 };
        for (int y = 0; y < column.Length; y++)
            game.Ground(28, y + 1, column[y]);
        List<string> commands = new List<string> { "wait 2.5", "machine Drill 2", "wait 2" };
        for (int i = 0; i < 3; i++)
        {
            // Each round closes a find's menu with two Return taps, then lets 3 seconds of
            // drilling pass in short waits.
            commands.AddRange(new[] { "gui Return", "gui Return" });
            commands.AddRange(Enumerable.Repeat("wait 0.2", 15));
        }
        game.Run(commands.ToArray());
        Assert.Contains("menu: Deep Resources [Back]", game.Output);
        Assert.Contains("popup: 1 x Coal collected!", game.Output);
        Assert.Contains("popup: 2 x Coal collected!", game.Output);
        Assert.Contains("menu: Artifacts [Back]", game.Output);
        Assert.Contains("popup: You are lucky!", game.Output);
        Assert.Contains("menu: Dangers [Back]", game.Output);
        Assert.Contains("popup: Ouch! Be careful!", game.Output);
        Assert.Equal("0.40", game["cargo"]);
        Assert.Equal("73", game["score"]);
        // Only a range is checked for the money from the artifact.
        Assert.InRange(int.Parse(game["money"]), 140, 260);
        // The danger tiles take the hull down to 0.40.
        Assert.Equal("0.40", game["hull"]);
        // Rows lie 80 apart from y = -50 on row 0, so -690 is row 8 (-50 - 80 × 8). The machine
        // never drills the type 31 tile on row 9.
        Assert.Equal(new[] { 280, -690 }, Game.Machine(game.Screen));
    }

    [Fact]
    public void EarthSellerPaysAndBioFuelFuelsForEarthAndAFullCargoTakesNoMore()
    {
        Game game = Game.Saved();
        game.Own("nematode_cargo_sell_earth");
        game.Own("nematode_fuel_bio");
        game.Save("nematode_fuel", "50");
        // Ten coals are saved, so the cargo reads 1.00: 0.10 each.
        game.Save("nematode_cargo", string.Join(",", Enumerable.Repeat("earth_10", 10)));
        // Plain earth (type 2) fills rows 1 to 4. It is sold by the earth seller and fuels the
        // machine through bio fuel. The type 11 ore below it does not fit.
        int[] column = { 2, 2, 2, 2, 11, 5 };
        for (int y = 0; y < column.Length; y++)
            game.Ground(28, y + 1, column[y]);
        game.Run("wait 2.5", "machine Drill 2", "wait 0.5", "wait 0.5", "wait 0.5", "wait 0.5", "wait 0.5", "wait 0.5", "wait 0.5", "wait 1");
        // The earth sold for 5 on top of the 100 gift.
        Assert.Equal("105", game["money"]);
        Assert.True(double.Parse(game["fuel"]) > double.Parse(Game.Line(game.Screens[2], "fuel")));
        Assert.Contains("popup: Your cargo is full!", game.Output);
        Assert.Equal("1.00", game["cargo"]);
    }

    [Fact]
    public void TheTitanDrillGoesThroughGraniteAndTheShieldTakesNoDamage()
    {
        Game game = Game.Saved();
        game.Own("nematode_drill_titan");
        game.Own("nematode_hull_invulnerability");
        // With both types already in the history, no find menus open.
        game.Save("history", "earth_30,earth_31");
        game.Ground(28, 1, 31);
        game.Ground(28, 2, 30);
        game.Ground(28, 3, 5);
        game.Run("wait 2.5", "machine Drill 2", "wait 4");
        // -210 is row 2 (-50 - 80 × 2). The titan drill went through types 31 and 30 and stopped
        // above the type 5 on row 3. The shield keeps the hull at the full 0.57.
        Assert.Equal(new[] { 280, -210 }, Game.Machine(game.Screen));
        Assert.Equal("0.57", game["hull"]);
        Assert.DoesNotContain("popup: Ouch", game.Output);
    }

    // A saved game with the machine standing in a shaft on row 88 of level 0, earth below it down to the level's end.
    static Game NearTheBottom()
    {
        Game game = Game.Saved();
        // -7010 = -50 - 80 × 87, the height of the dug tile 28-87 by the row spacing.
        game.Save("nematode_y", "-7010");
        game.Ground(28, 87, -1);
        // A level has 100 rows: its 5000 saved tiles are 50 columns by 100 rows. This earth
        // reaches the last row, 99.
        for (int y = 88; y < 100; y++)
            game.Ground(28, y, 2);
        return game;
    }

    [Fact]
    public void NearTheBottomTheNextLevelIsGeneratedBehindTheLoader()
    {
        Game game = NearTheBottom();
        game.Run("wait 2.5", "machine Drill 2", "wait 2", "wait 0.5", "wait 3");
        Assert.Equal(new[] { 280, -7010 }, Game.Machine(game.Screens[2]));
        Assert.Contains("New land is scanned...", Game.Line(game.Screens[5], "loader"));
        Assert.Null(game["loader"]);
        // The new level is saved in full, 50 × 100 lines, and drilling went on through row 89 of
        // level 0.
        Assert.Equal(5000, File.ReadAllLines(Path.Combine(game.Data, "highlands_valley_1.exp")).Length);
        Assert.Contains("28-89=-1:0", File.ReadAllLines(Path.Combine(game.Data, "highlands_valley_0.exp")));
    }

    [Fact]
    public void ANextLevelSavedBeforeIsLoadedFromItsFileWithItsTunnelsDug()
    {
        Game game = NearTheBottom();
        File.WriteAllLines(Path.Combine(game.Data, "highlands_valley_1.exp"),
            Enumerable.Range(0, 5000).Select(i => i % 50 + "-" + i / 50 + "=" + (i == 28 ? 10 : i == 78 ? -1 : i == 128 ? 5 : 2) + ":0"));
        game.Run("wait 2.5", "machine Drill 2", "wait 10", "gui Return", "gui Return", "wait 2");
        Assert.DoesNotContain("New land is scanned", game.Output);
        Assert.Equal("Deep Resources [Back]", Game.Line(game.Screens[4], "menu"));
        // -8130 is 14 rows below -7010: row 101, that is row 1 of level 1. The saved tunnel was
        // kept, and the type 5 below it stopped the drill.
        Assert.Equal(new[] { 280, -8130 }, Game.Machine(game.Screen));
        // The coal at the top of level 1 was drilled, opening Deep Resources, and saved as dug.
        Assert.Contains("28-0=-1:0", File.ReadAllLines(Path.Combine(game.Data, "highlands_valley_1.exp")));
    }

    [Fact]
    public void TheNextLevelIsGeneratedWhileABlastsPiecesAreStillInTheGround()
    {
        Game game = NearTheBottom();
        game.Save("balance.thermite", "1");
        game.Save("balance.dynamite", "1");
        // The thermite drops the machine down the shaft; the dynamite goes off on the frame before it reaches row 90.
        game.Run("wait 2.5", "gui MyInventory", "click thermite", "wait 0.02", "gui MyInventory", "click dynamite", "wait 1");
        // -7193 falls between two rows (-7010 and -7090 are rows 87 and 88; -7170 and -7250 are
        // rows 90 and 91). So the machine is still falling when the dynamite goes off.
        Assert.Equal(new[] { 280, -7193 }, Game.Machine(game.Screens[5]));
        Assert.Contains("New land is scanned...", Game.Line(game.Screens[7], "loader"));
    }

    [Fact]
    public void InventoryItemsRefillRepairBlastAndTeleportOnceEach()
    {
        Game game = Game.Saved();
        foreach (string item in new[] { "dynamite", "c4", "thermite", "fast_refill", "fast_repair", "teleporter" })
            game.Save("balance." + item, "1");
        // Half the fuel and hull, so the refill and repair items have something to restore.
        game.Save("nematode_fuel", "50");
        game.Save("nematode_hull", "50");
        // Earth on rows 5 to 8 lies below the thermite's drop, for the dynamite and c4 to blast.
        for (int y = 5; y < 9; y++)
            game.Ground(28, y, 2);
        game.Run("wait 2.5", "gui MyInventory", "click fast_refill", "gui MyInventory", "click fast_repair", "gui MyInventory",
            "click thermite", "wait 1", "gui MyInventory", "click dynamite ; pause", "resume ; wait 1", "gui MyInventory", "click c4",
            "wait 1", "gui MyInventory", "click teleporter ; click teleporter", "wait 3");
        // One item line for each of the six balances saved above.
        Assert.Equal(6, game.Screens[3].Split('\n').Count(l => l.StartsWith("item: ")));
        Assert.Equal("0.45", Game.Line(game.Screens[4], "fuel"));
        Assert.Equal("0.45", Game.Line(game.Screens[6], "hull"));
        // Thermite drops to row 4 (-370), dynamite reaches row 5 (-450) and c4 reaches row 7
        // (-610), by the 80-a-row spacing.
        Assert.Equal(new[] { 280, -370 }, Game.Machine(game.Screens[9]));
        Assert.Equal(new[] { 280, -450 }, Game.Machine(game.Screens[12]));
        Assert.Equal(new[] { 280, -610 }, Game.Machine(game.Screens[15]));
        // The last field is the count held, 1 before the first touch. The second touch then finds
        // none left.
        Assert.Equal("teleporter | Teleporter | Touch to teleport |  | 1", Game.Line(game.Screens[16], "item"));
        Assert.Equal("You don't have this item!", Game.Line(game.Screens[17], "popup"));
        // The teleporter puts the machine on the surface height, y = 30, at x = 580.
        Assert.Equal(new[] { 580, 30 }, Game.Machine(game.Screen));
        string[] ground = File.ReadAllLines(Path.Combine(game.Data, "highlands_valley_0.exp"));
        // Every listed tile is saved with a negative type, dug by the drop or the blasts.
        foreach (string tile in new[] { "28-0", "28-4", "27-4", "29-5", "26-6", "30-6", "29-7" })
            Assert.StartsWith(tile + "=-", ground.Single(l => l.StartsWith(tile + "=")));
    }
}
