// My cargo, settings, more cash.
public class MenuTests
{
    [Fact]
    public void MyCargoListsTheCargoByKindAndATouchDropsOne()
    {
        Game game = Game.Saved();
        // Two coals and one iron, so the cargo reads 0.30.
        game.Save("nematode_cargo", "earth_10,earth_11,earth_10");
        game.Run("wait 2.5", "gui MyInventory", "gui MyCargo", "click earth_10", "click earth_10", "click earth_10");
        Assert.Equal("My Cargo [Back]", Game.Line(game.Screens[4], "menu"));
        // Items are grouped by kind, with the price after "x " and the count held as the last
        // field.
        Assert.Equal(new[] { "item: earth_10 | Coal | Touch to drop | x 8 | 2", "item: earth_11 | Iron | Touch to drop | x 20 | 1" },
            game.Screens[4].Split('\n').Where(l => l.StartsWith("item: ")));
        // Each drop takes 0.10 off the cargo. The third coal click finds none, so the cargo stays
        // at 0.10.
        Assert.Equal(new[] { "0.30", "0.20", "0.10", "0.10" }, game.Screens.Skip(4).Select(s => Game.Line(s, "cargo")));
        // The coal line stays listed down to a count of 0 and is still the first item line.
        Assert.Equal(new[] { "2", "1", "0", "0" }, game.Screens.Skip(4).Select(s => Game.Line(s, "item").Split(" | ")[4]));
        Assert.Equal("You don't have this!", game["popup"]);
        Assert.Contains("item: earth_11 | Iron | Touch to drop | x 20 | 1", game.Screen);
    }

    [Fact]
    public void SettingsMuteIsKeptAndTheHelpPagesScrollAndGoBack()
    {
        Game game = Game.Saved();
        // Scroll 2 moves the inventory help from page 0/6 to 2/6. Each Return goes back to
        // Settings, and the last one closes the menu, leaving an empty entry.
        game.Run("wait 2.5", "gui Settings", "gui Mute", "gui Help inventory", "scroll 2", "gui Return", "gui Help deep_resources",
            "gui Return", "gui Help artifacts", "gui Return", "gui Help dangers", "gui Return", "gui Return");
        Assert.Equal(new[] { "off", "on" }, game.Screens.Skip(3).Take(2).Select(s => Game.Line(s, "mute")));
        string[] pages = game.Screens.Skip(5).Select(s => (Game.Line(s, "menu") + " " + Game.Line(s, "help")).Trim()).ToArray();
        Assert.Equal(new[] { "Inventory [Back] 0/6 Dynamite", "Inventory [Back] 2/6 Thermite", "Settings [Exit to game]",
            "Deep Resources [Back] 0/4 Coal", "Settings [Exit to game]", "Artifacts [Back] 0/2 Old coins", "Settings [Exit to game]",
            "Dangers [Back] 0/2 Gas pocket", "Settings [Exit to game]", "" }, pages);

        // The next start shows mute still on from the saved setting, and tapping it turns mute
        // off.
        game.Run("wait 2.5", "gui Settings", "gui Mute");
        Assert.Equal("on", Game.Line(game.Screens[3], "mute"));
        Assert.Equal("off", game["mute"]);
    }

    [Fact]
    public void MoreCashRewardsFacebookOnceAdsThenWaitPacksConvertAndTheMarketCancels()
    {
        Game game = Game.Saved();
        // No vouchers at the start, so only the login can supply them.
        game.Save("balance.voucher", "0");
        game.Run("wait 2.5", "gui MoreCash", "click facebook_login", "click watch_ad", "click watch_ad", "gui Pack money_pack",
            "gui Pack money_pack", "gui Pack voucher_pack", "wait 1", "gui NoAds no_ads", "wait 1", "gui Return", "gui Settings",
            "gui FacebookLogin", "gui FacebookLogin");
        // The last field is 0 before the login and 1 after it, with 5 vouchers given.
        Assert.Equal("facebook_login | Facebook login | Log in once to get 5 vouchers |  | 0", Game.Line(game.Screens[3], "item"));
        Assert.Contains("item: watch_ad | Watch a video | 50 money for a video, every 10 minutes |  | 0", game.Screens[3]);
        Assert.Equal("5", Game.Line(game.Screens[4], "vouchers"));
        Assert.EndsWith("| 1", Game.Line(game.Screens[4], "item"));
        // The video adds 50 to the 100 gift. A second video within 10 minutes is refused with a
        // wait popup.
        Assert.Equal("150", Game.Line(game.Screens[5], "money"));
        Assert.Contains("item: watch_ad | Watch a video | 50 money for a video, every 10 minutes |  | 1", game.Screens[5]);
        Assert.Equal("Please wait some time!", Game.Line(game.Screens[6], "popup"));
        // The money is 500 above the 150 from the video, and the vouchers are back to 0.
        Assert.Equal(new[] { "650", "0" }, new[] { "money", "vouchers" }.Select(k => Game.Line(game.Screens[7], k)));
        Assert.Equal("Not enough cash!", Game.Line(game.Screens[8], "popup"));
        // Both market purchases are canceled, and the end checks that no_ads was never saved as
        // bought.
        Assert.Equal("Oh no... Canceled!", Game.Line(game.Screens[9], "market"));
        Assert.Equal("Oh no... Canceled!", Game.Line(game.Screens[11], "market"));
        // Each FacebookLogin tap toggles the label between logging in and out.
        Assert.Equal(new[] { "Logout from Facebook", "Login to Facebook", "Logout from Facebook" },
            game.Screens.Skip(14).Select(s => Game.Line(s, "social")));
        Assert.Equal(new[] { "650", "0" }, new[] { game["money"], game["vouchers"] });
        Assert.DoesNotContain("balance.no_ads=1", File.ReadAllLines(Path.Combine(game.Data, "soomla.kv")));
    }
}
