// The gas station, the storage and the shop.
public class BuildingTests
{
    [Fact]
    public void GasStationRefillsAndRepairsForMoneyPartlyWhenShortAndOnlyAtTheStation()
    {
        Game game = Game.Saved();
        // At x = -330 the machine starts at the gas station, so screen 2 offers Recharge with the
        // bulb on.
        game.Save("nematode_x", "-330");
        game.Save("nematode_fuel", "50");
        game.Save("nematode_hull", "50");
        // The 100 money from the first start does not cover both: money goes to 0 and fuel refills
        // to 0.56, but the hull only reaches 0.42. The second Repairfill is refused. After tilting
        // away, the button is gone and the popup points back to the station.
        game.Run("wait 2.5", "gui ButtonUp", "wait 1", "gui Repairfill", "tilt 0.6", "wait 3", "tilt 0", "wait 1", "gui Repairfill");
        Assert.Equal("Recharge", Game.Line(game.Screens[2], "button"));
        Assert.Equal("on", Game.Line(game.Screens[2], "bulb"));
        Assert.Equal("0", Game.Line(game.Screens[3], "money"));
        Assert.Equal("0.56", Game.Line(game.Screens[3], "fuel"));
        Assert.Equal("0.42", Game.Line(game.Screens[3], "hull"));
        Assert.Equal("Not enough cash!", Game.Line(game.Screens[5], "popup"));
        Assert.Null(game["button"]);
        Assert.Equal("Go to the Gas station!", game["popup"]);
    }

    [Fact]
    public void StorageSellsTheCargoDoubledWithTheDoublerAndDearerWithBarter()
    {
        Game game = Game.Saved();
        game.Save("nematode_x", "440");
        // Two ores worth 8 and 20 (as My Cargo prices them) fill 0.20 of the cargo.
        game.Save("nematode_cargo", "earth_10,earth_11");
        // Driving off the storage hides Sell All, so the last ButtonUp fails with exactly this
        // error line. Run accepts only error lines listed here.
        game.Refused = new[] { "error: the button is not shown (InvalidOperationException)" };
        game.Run("wait 2.5", "tilt -0.6", "wait 1", "tilt 0", "wait 2", "gui ButtonUp");
        Assert.Equal("Sell All", Game.Line(game.Screens[2], "button"));
        Assert.Null(game["button"]);
        Assert.Contains(game.Refused[0], game.Output);
        // Nothing was sold: the money is still the 100 gift and the cargo still 0.20.
        Assert.Equal("100", game["money"]);
        Assert.Equal("0.20", game["cargo"]);

        game.Save("nematode_x", "440");
        // Starting again at the storage sells both ores: 100 + 8 + 20 = 128, cargo 0.00. The
        // second tap finds nothing left to sell.
        game.Run("wait 2.5", "gui ButtonUp", "gui ButtonUp");
        Assert.Equal("128", Game.Line(game.Screens[3], "money"));
        Assert.Equal("0.00", Game.Line(game.Screens[3], "cargo"));
        Assert.Equal("Cargo is empty!", game["popup"]);

        game.Save("nematode_cargo", "earth_10,earth_11");
        game.Own("nematode_cargo_doubler");
        game.Save("upgrade.barter_skill", "barter_skill_1");
        game.Run("wait 2.5", "gui ButtonUp");
        // The same cargo with the doubler and barter level 1 brings 194 - 128 = 66, against 28
        // without them.
        Assert.Equal("194", game["money"]);
    }

    [Fact]
    public void ShopSellsPartsFeaturesSkillsAndItemsWithinCashAndLimitsAndLeavingAppliesThem()
    {
        Game game = Game.Saved();
        game.Save("nematode_x", "40");
        // Holding 100 c4 already puts c4 at its carry limit, so buying one more gives "You cannot
        // carry more!".
        game.Save("balance.c4", "100");
        // Four capacity purchases; a fifth click is added in the run below and hits the top level.
        string[] fuel = { "click nematode_fuel_capacity", "click nematode_fuel_capacity", "click nematode_fuel_capacity", "click nematode_fuel_capacity" };
        game.Run(new[] { "wait 2.5", "gui ButtonUp", "gui Parts drill", "click nematode_drill_titan", "gui Pack money_pack",
            "gui Pack money_pack", "gui Parts fuel" }.Concat(fuel).Concat(new[] { "click nematode_fuel_capacity",
            "click nematode_fuel_bio", "click nematode_fuel_bio", "gui Return", "gui Skills", "click barter_skill", "gui Return",
            "gui Inventory", "click dynamite", "click c4", "gui Return", "gui Return", "wait 1" }).ToArray());
        // Reads the popup line of one screen.
        string Says(int screen) => Game.Line(game.Screens[screen], "popup");
        Assert.Equal("Enter Shop", Game.Line(game.Screens[2], "button"));
        Assert.Equal("Shop [Exit to game]", Game.Line(game.Screens[3], "menu"));
        // The titan drill costs more than the 100 money, so the first purchase is refused. The two
        // money packs then raise the money to 1100.
        Assert.Equal("Not enough cash!", Says(5));
        Assert.Equal("1100", Game.Line(game.Screens[7], "money"));
        Assert.Contains("item: nematode_fuel_capacity | Fuel tank | +25 fuel capacity | Price: 50 | 0", game.Screens[8]);
        Assert.Equal("350", Game.Line(game.Screens[12], "money"));
        Assert.Equal("Maximum level reached!", Says(13));
        // The last field reads 1 once bio fuel is bought, so the second click says the feature is
        // already owned.
        Assert.Contains("item: nematode_fuel_bio | Bio fuel | Plain earth refuels |  | 1", game.Screens[14]);
        Assert.Equal("You own this feature!", Says(15));
        Assert.Contains("item: barter_skill | Barter | Sells for 20% more a level | Price: 200 |", game.Screens[18]);
        Assert.Equal("170", Game.Line(game.Screens[21], "money"));
        Assert.Equal("You cannot carry more!", Says(22));
        Assert.Null(game["menu"]);
        // The menu has closed, and the fuel reading after leaving the shop is 0.28.
        Assert.Equal("0.28", game["fuel"]);
    }
}
