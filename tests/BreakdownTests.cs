// The machine breaks down and is repaired.
public class BreakdownTests
{
    /// <summary>
    /// The broken warning starts with this text, then the seconds left; the checks add one more
    /// character ("5" or "0") to read the countdown's first digit.
    /// </summary>
    const string Broken = "Broken machine | Wait to repair your machine | 00:";

    [Fact]
    public void FuelRunOutOrHullDestroyedBreaksTheMachineTillTheTimeIsUpOrTheMagicRepairsIt()
    {
        Game game = Game.Saved();
        // Half a unit of fuel runs out within the first waits, so screen 3 shows the machine
        // broken. MagicPay then spends the single voucher, leaving 0, and the fuel reads 0.56,
        // just under the full 0.57.
        game.Save("nematode_fuel", "0.5");
        game.Save("balance.voucher", "1");
        game.Run("wait 2.5", "wait 1.5", "machine MagicPay", "wait 1");
        Assert.StartsWith(Broken + "5", Game.Line(game.Screens[3], "warning"));
        Assert.Null(game["warning"]);
        Assert.Equal("0", game["vouchers"]);
        Assert.Equal("0.56", game["fuel"]); // full, less what it burnt since

        game.Save("nematode_hull", "10");
        game.Save("history", "earth_30");
        // Tile 28,1 becomes type 30, already in the history. Drilling into it lowers the hull, as
        // screen 4 reads below screen 2, and breaks the machine.
        game.Ground(28, 1, 30);
        // After the hull breaks, MagicPay and MagicFree are both tapped. The warning is still on
        // screen 6, gone at the end, and the hull is back to the full 0.57.
        game.Run("wait 2.5", "machine Drill 2", "wait 2.5", "machine Drill 0", "machine MagicPay", "machine MagicFree", "wait 1");
        Assert.StartsWith(Broken + "5", Game.Line(game.Screens[4], "warning"));
        Assert.True(double.Parse(Game.Line(game.Screens[4], "hull")) < double.Parse(Game.Line(game.Screens[2], "hull")));
        Assert.NotNull(Game.Line(game.Screens[6], "warning"));
        Assert.Null(game["warning"]);
        Assert.Equal("0", game["vouchers"]);
        Assert.Equal("0.57", game["hull"]);

        game.Save("nematode_fuel", "0");
        game.Save("nematode_hull", "0");
        // The repair time is written 6 seconds ahead, in the saved game's invariant date format,
        // so the countdown starts at "00:0". The real 6000 ms sleep then lets it run out,
        // restoring fuel and hull with no voucher spent.
        game.Save("nematode_broken", DateTime.UtcNow.AddSeconds(6).ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
        game.Run("wait 2.5", "wait 0.5", "sleep 6000", "wait 1");
        Assert.StartsWith(Broken + "0", Game.Line(game.Screens[2], "warning"));
        Assert.True(double.Parse(Game.Line(game.Screens[3], "fuel")) > double.Parse(Game.Line(game.Screens[2], "fuel")));
        Assert.True(double.Parse(Game.Line(game.Screens[3], "hull")) > double.Parse(Game.Line(game.Screens[2], "hull")));
        Assert.Null(game["warning"]);
        Assert.Equal("0.57", game["hull"]);
        Assert.Equal("0.56", game["fuel"]);
    }
}
