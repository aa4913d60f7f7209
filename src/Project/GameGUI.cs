/*
 * Drives the game's on-screen interface: the HUD gauges and balances, a sliding menu with pages
 * and sections, shop, inventory, cargo and reward lists, popups, warnings, the loader and a
 * step-by-step tutorial. Completed loads sprites and audio and lays out the panels from
 * Utilities.WIDTH and HEIGHT. After that, Update crossfades the music, animates the loader,
 * handles Escape and refreshes the HUD each frame. Panels are shown and hidden by sliding them
 * between on-screen and off-screen positions, and the getters Menu, Popup, Warning and Button read
 * those positions back instead of keeping flags. Menu stores the open page name in page and
 * Section stores the column in section; Return and Update read both.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using System.Collections.Generic;

public class GameGUI : MonoBehaviour
{
    public AudioClip audioMenu;
    public AudioClip audioPurchase;
    public AudioClip audioClick;
    public AudioClip audioError;
    public AudioClip audioDing;
    public Transform itemPrefab;
    public Transform infoPrefab;
    public Transform pointPrefab;
    public GameObject button;
    public GameObject bulb;
    public GameObject board;
    /// <summary>
    /// Ordered names of the tutorial overlay's children. TutorialNext shows them one per click and
    /// has special placement for the names it switches on.
    /// </summary>
    public string[] tutorials;
    public Transform menu;
    public Transform loader;
    public Transform popup;
    public Transform warning;
    public Transform balances;
    public Transform interaction;
    public Image screenFuel;
    public Image screenHull;
    public Image screenCargo;
    public Text screenVouchers;
    public Text screenMoney;
    public Text screenScore;
    public Text screenAltitude;
    public Text menuMoney;
    public Text menuVouchers;
    /// <summary>
    /// Maps a currency id to its icon, filled in Completed from the Screen sprite sheet. Price rows
    /// look up their icon here, so every currency they use must have been added.
    /// </summary>
    public Dictionary<string, Sprite> currencies = new Dictionary<string, Sprite>();
    /// <summary>
    /// Praise picks one at random for a successful purchase.
    /// </summary>
    public string[] phrases;
    /// <summary>
    /// Loader status lines that Update cycles through every 4 seconds.
    /// </summary>
    public string[] statuses;
    /// <summary>
    /// Sprites from Graphics/GUI/Screen, indexed by a currency's icon number.
    /// </summary>
    Sprite[] screen;
    /// <summary>
    /// Sprites from Graphics/GUI/Inventory. The shop list uses index icon*2 at 32 px, while My
    /// Inventory and help pages use icon*2+1 at 70 px.
    /// </summary>
    Sprite[] inventory;
    /// <summary>
    /// Name of the page that Menu last opened, such as "shop" or "settings". Return, Section and
    /// Update use it.
    /// </summary>
    string page;
    /// <summary>
    /// Column of the open page: 0 is the main list and 1 is the detail column that Section slides
    /// in.
    /// </summary>
    int section;
    /// <summary>
    /// Tutorial state: -2 means no tutorial is running, -1 means the overlay is fading in, and 0 or
    /// more indexes tutorials.
    /// </summary>
    int step = -2;
    /// <summary>
    /// Seconds the popup still stays on screen. Update counts it down and slides the popup away
    /// once it drops below zero.
    /// </summary>
    float pause;
    /// <summary>
    /// Target fill of the loader ring, from 0 to 1. Update eases the ring toward it.
    /// </summary>
    float loaded;
    /// <summary>
    /// Timer for cycling loader statuses. A negative value freezes the current status text.
    /// </summary>
    float pretext;
    /// <summary>
    /// Velocity state that Mathf.SmoothDamp keeps between frames for the loader ring.
    /// </summary>
    float damp;

    //
    // Backstage!
    //

    void ResizeRect(Transform child, float x, float y = -1)
    {
        // A negative y means "same as x", so one argument makes a square.
        if (y < 0)
            y = x;

        child.GetComponent<RectTransform>().sizeDelta = new Vector2(x, y);
    }

    void Area(Transform child, float y)
    {
        // Content is never shorter than the scroll viewport. For example, 2 rows give 180, which
        // is raised to Utilities.SCROLL if that value is larger.
        float size = Mathf.Max(y, Utilities.SCROLL);

        ResizeRect(child, 390f, size);
        ResizeRect(child.Find("Area"), 390f, size);
    }

    void Position(Transform child, float x, float y)
    {
        child.localPosition = new Vector3(x, y, 0);
    }

    string Text(Transform child)
    {
        return child.GetComponent<Text>().text;
    }

    void Text(Transform child, string text)
    {
        child.GetComponent<Text>().text = text;
    }

    /// <summary>
    /// Called with animate false once from Completed to snap the gauges, then each frame from
    /// Update so they ease at 0.4 fill per second.
    /// </summary>
    void OnScreen(bool animate = true)
    {
        // Each ratio is the current value divided by the upgraded maximum, so a full tank gives 1.
        float fuel = Machine.Fuel(Machine.ID) / Machine.UPGRADES["fuel_capacity"];
        float hull = Machine.Hull(Machine.ID) / Machine.UPGRADES["hull_resistance"];
        float cargo = Machine.CargoCount(Machine.ID) / Machine.UPGRADES["cargo_capacity"];

        if (animate)
        {
            // Fuel and hull images fill to at most 0.565 of the sprite, while cargo uses the full
            // range.
            screenFuel.fillAmount = Mathf.MoveTowards(screenFuel.fillAmount, fuel * 0.565f, 0.4f * Time.deltaTime);
            screenHull.fillAmount = Mathf.MoveTowards(screenHull.fillAmount, hull * 0.565f, 0.4f * Time.deltaTime);
            screenCargo.fillAmount = Mathf.MoveTowards(screenCargo.fillAmount, cargo, 0.4f * Time.deltaTime);
        }
        else
        {
            screenFuel.fillAmount = fuel * 0.565f;
            screenHull.fillAmount = hull * 0.565f;
            screenCargo.fillAmount = cargo;
        }

        int money = Utilities.Balance("money");
        int vouchers = Utilities.Balance("voucher");
        screenMoney.text = money.ToString();
        screenVouchers.text = vouchers.ToString();

        // The menu shows its own copy of the balances, which is only written while the menu is
        // open.
        if (Menu())
        {
            menuMoney.text = money.ToString();
            menuVouchers.text = vouchers.ToString();
        }

        int score = Player.Score();
        screenScore.text = score.ToString();

        // FloorToInt gives an int, so /6 is integer division. A y of 90.7 gives 90/6 - 5 = 10ft,
        // and a y of -7 gives -1 - 5 = -6ft, because division truncates toward zero.
        int height = Mathf.FloorToInt(Utilities.MACHINE.position.y) / 6 - 5;
        screenAltitude.text = height + "ft";
    }

    /// <summary>
    /// Reports a purchase result string. "Market" counts as success with no sound or popup. An
    /// empty string praises and plays the purchase sound. Any other text is shown as an error and
    /// returns false, so the caller does not redraw the row.
    /// </summary>
    bool Buy(string error)
    {
        if (error == "Market")
            return true;
        if (error != string.Empty)
        {
            Popup(error);
            Error();

            return false;
        }

        Praise();
        Purchased();

        return true;
    }

    /// <summary>
    /// Same as Buy but silent on success. The inventory uses it for the dry-run check before really
    /// using an item.
    /// </summary>
    bool Use(string error)
    {
        if (error != string.Empty)
        {
            Popup(error);
            Error();

            return false;
        }

        return true;
    }

    /// <summary>
    /// SFX[10] is the shared UI effects channel. Ding and Drop interrupt whatever it is playing,
    /// while Clicked, Purchased and Error only play when it is idle.
    /// </summary>
    public void Ding()
    {
        Utilities.SFX[10].clip = audioDing;
        Utilities.SFX[10].Play();
    }

    public void Clicked()
    {
        if (!Utilities.SFX[10].isPlaying)
        {
            Utilities.SFX[10].clip = audioClick;
            Utilities.SFX[10].Play();
        }
    }

    public void Purchased()
    {
        if (!Utilities.SFX[10].isPlaying)
        {
            Utilities.SFX[10].clip = audioPurchase;
            Utilities.SFX[10].Play();
        }
    }

    public void Drop()
    {
        Utilities.SFX[10].clip = Machine.AUDIOS["cargo_drop"];
        Utilities.SFX[10].Play();
    }

    public void Error()
    {
        if (!Utilities.SFX[10].isPlaying)
        {
            Utilities.SFX[10].clip = audioError;
            Utilities.SFX[10].Play();
        }
    }

    /// <summary>
    /// Clears the board tint and plays the one-shot refill sound on its own channel, 6. Repair uses
    /// channel 7, so both can sound together.
    /// </summary>
    public void Refill()
    {
        Board(false);
        Utilities.SFX[6].clip = Machine.AUDIOS["refill"];
        Utilities.SFX[6].loop = false;
        Utilities.SFX[6].Play();
    }

    public void Repair()
    {
        Board(false);
        Utilities.SFX[7].clip = Machine.AUDIOS["repair"];
        Utilities.SFX[7].loop = false;
        Utilities.SFX[7].Play();
    }

    //
    // Buttons!
    //

    public void ButtonUp()
    {
        // A non-empty Broken result blocks the main button entirely.
        if (!string.IsNullOrEmpty(Machine.Broken(Machine.ID)))
            return;

        // Dispatches on the button's visible label, so the labels passed to Button(bool, string)
        // must match these cases exactly.
        switch (Text(button.transform))
        {
            case "Recharge":
                Repairfill();
                break;

            case "Enter Shop":
                Title("Shop");
                Menu(true, "shop");
                Clicked();
                break;

            case "Sell All":
                // Sells all cargo. The cargo_doubler feature value is passed along to the sale.
                Buy(Machine.CargoSell(Machine.ID, Machine.FEATURES["cargo_doubler"]));
                break;
        }
    }

    /// <summary>
    /// Buys fuel, then hull, up to their upgraded maximums, paying price per whole unit in the
    /// resource's currency. Both only run while the gas-station bulb is lit.
    /// </summary>
    public void Repairfill()
    {
        if (!string.IsNullOrEmpty(Machine.Broken(Machine.ID)))
            return;

        if (Bulb())
        {
            float life = Machine.Fuel(Machine.ID);
            if (life < Machine.UPGRADES["fuel_capacity"])
            {
                JSONItem resource = Machine.Life(Machine.ID, "Fuel");
                // Only whole units are bought. With capacity 100, fuel 60.4 and price 2: amount is
                // floor(39.6) = 39 and pays is 78.
                int amount = Mathf.FloorToInt(Machine.UPGRADES["fuel_capacity"] - life);
                int pays = amount * (int)resource.price;

                // A price that truncates to 0 makes pays 0, and nothing is bought or charged.
                if (pays > 0)
                {
                    int cash = Utilities.Balance(resource.currency);
                    if (cash > 0)
                    {
                        // Partial purchase when cash is short. With cash 50 at price 2, amount is
                        // 25, fuel rises from 60.4 to 85.4 and only 50 is charged.
                        if (cash < pays)
                        {
                            amount = cash / (int)resource.price;
                            life += amount;
                            pays = amount * (int)resource.price;
                        }
                        else
                            life = Machine.UPGRADES["fuel_capacity"];

                        Machine.Fuel(Machine.ID, life, false);
                        Utilities.Steal(resource.currency, pays);

                        Refill();
                    }
                    else
                    {
                        Error();
                        Popup("Not enough cash");
                    }
                }
            }

            // Hull repair repeats the fuel steps with hull_resistance as the maximum. It runs even
            // when the fuel step failed for lack of cash, so both errors can show.
            life = Machine.Hull(Machine.ID);
            if (life < Machine.UPGRADES["hull_resistance"])
            {
                JSONItem resource = Machine.Life(Machine.ID, "Hull");
                int amount = Mathf.FloorToInt(Machine.UPGRADES["hull_resistance"] - life);
                int pays = amount * (int)resource.price;

                if (pays > 0)
                {
                    int cash = Utilities.Balance(resource.currency);
                    if (cash > 0)
                    {
                        if (cash < pays)
                        {
                            amount = cash / (int)resource.price;
                            life += amount;
                            pays = amount * (int)resource.price;
                        }
                        else
                            life = Machine.UPGRADES["hull_resistance"];

                        Machine.Hull(Machine.ID, life, false);
                        Utilities.Steal(resource.currency, pays);

                        Repair();
                    }
                    else
                    {
                        Error();
                        Popup("Not enough cash");
                    }
                }
            }
        }
        else
        {
            Error();
            Popup("Go to the Gas station");
        }
    }

    public void Return()
    {
        // The Return button's label, set by Section, decides the action: "Exit to game" closes the
        // menu and "Back" returns to column 0.
        string title = Text(menu.Find("Return/Label"));

        if (title == "Exit to game")
        {
            // Leaving the shop saves the machine, so purchases made in the menu are persisted at
            // that point.
            if (page == "shop")
                Machine.Save(Machine.ID, true);

            // Passing the current page keeps that page in place while the menu slides out.
            Menu(false, page);
        }
        else
        {
            // Leaving the help pager in settings clears its generated pages and dots.
            if ((page == "settings") && (section == 1))
                Help(0);

            // The page's main title is restored from this table. A page without an entry here
            // would throw on lookup.
            Dictionary<string, string> returns = new Dictionary<string, string>();
            returns.Add("settings", "Settings");
            returns.Add("more_cash", "More cash...");
            returns.Add("shop", "Shop");
            returns.Add("inventory", "My Inventory");

            Title(returns[page]);
            Section(0);
        }

        Clicked();
    }

    public void Settings()
    {
        Title("Settings");
        Menu(true, "settings");
        // The mute radial reads 1 when sound is on and 0 when muted.
        Page("settings/Section-0/Scroll/Content/Mute/Progress").GetComponent<RadialProgress>().value = Player.Mute() ? 0 : 1;

        Clicked();
    }

    public void Mute()
    {
        bool isMute = Player.Mute();
        // Flips the stored flag, then applies the new state (!isMute) to every audio channel.
        Player.Mute(!isMute);

        for (int i = 0; i < Utilities.SFX.Length; i++)
            Utilities.SFX[i].mute = !isMute;

        Page("settings/Section-0/Scroll/Content/Mute/Progress").GetComponent<RadialProgress>().value = Player.Mute() ? 0 : 1;
    }

    /// <summary>
    /// With length &gt; 0, sizes the horizontal pager for that many pages and centers the dot row.
    /// For example, length 3 moves Points to x = 2.5 - 15 = -12.5 while dots sit at 0, 10 and 20.
    /// With length 0, it destroys all pages and dots after 0.3 s.
    /// </summary>
    void Help(int length = 0)
    {
        Transform section = Page("settings/Section-1");

        if (length > 0)
        {
            section.Find("Scroll")
                .GetComponent<HorizontalScroll>()
                .MoveTo(0, false);

            ResizeRect(section.Find("Scroll/Content"), Utilities.WIDTH * length, Utilities.SCROLL);
            Position(section.Find("Points"), 2.5f - 5 * length, 52.5f - Utilities.SCROLL / 2);
        }
        else
        {
            foreach (Transform child in section.Find("Scroll/Content"))
                Destroy(child.gameObject, 0.3f);
            foreach (Transform child in section.Find("Points"))
                Destroy(child.gameObject, 0.3f);
        }
    }

    /// <summary>
    /// Builds help page i at x = WIDTH*(i + 0.5) inside the pager, with its icon, title and
    /// description placed relative to the scroll height. It also adds a matching dot.
    /// </summary>
    void Help(int i, Sprite sprite, string title, string description)
    {
        Transform help = Instantiate(infoPrefab) as Transform;
        help.parent = Page("settings/Section-1/Scroll/Content");
        help.name = "Info-" + i;
        help.localPosition = new Vector3(Utilities.WIDTH * (i + 0.5f), 0, 0);

        Image icon = help.Find("Icon").GetComponent<Image>();
        icon.sprite = sprite;
        icon.SetNativeSize();
        Position(icon.transform, 0, Utilities.SCROLL / 2 - 40f);

        Text(help.Find("Title"), title);
        Position(help.Find("Title"), 0, Utilities.SCROLL / 2 - 115f);

        Text(help.Find("Description"), description);
        ResizeRect(help.Find("Description"), 390f, Utilities.SCROLL - 205f);
        Position(help.Find("Description"), 0, 55f - Utilities.SCROLL / 2);

        Transform point = Instantiate(pointPrefab) as Transform;
        point.SetParent(Page("settings/Section-1/Points"), false);
        point.name = "Point-" + i;
        point.localPosition = new Vector3(10 * i, 0, 0);

        // Only the first dot starts white, marking the current page.
        if (i < 1)
            point.GetComponent<Image>().color = Color.white;
    }

    /// <summary>
    /// Opens a help topic at its first page with animation.
    /// </summary>
    public void Help(string field)
    {
        Help(field, 0, true);
    }

    /// <summary>
    /// Shows a help topic in settings column 1, one page per item, and scrolls to the given page.
    /// field must be one of the four keys below or the title lookup throws.
    /// </summary>
    public void Help(string field, int position, bool animate)
    {
        Dictionary<string, string> helps = new Dictionary<string, string>();
        helps.Add("inventory", "Inventory");
        helps.Add("deep_resources", "Deep Resources");
        helps.Add("artifacts", "Artifacts");
        helps.Add("dangers", "Dangers");

        Title(helps[field]);
        Section(1);

        Clicked();
        // Old pages are cleared before the new ones are built so their names and dots don't pile
        // up.
        Help(0);
        List<JSONItem> infos = new List<JSONItem>();
        switch (field)
        {
            case "inventory":
                infos = Player.Inventory();
                break;

            case "deep_resources":
                infos = Tile.DeepResources(Slot.TILE);
                break;

            case "artifacts":
                infos = Tile.Artifacts(Slot.TILE);
                break;

            case "dangers":
                infos = Tile.Dangers(Slot.TILE);
                break;
        }

        int j = 0;
        foreach (JSONItem item in infos)
        {
            Sprite sprite = null;
            int tile = -1;
            // Ids that parse as integers are tile indexes into Slot.SPRITES. Any other id uses the
            // large inventory sprite.
            if (int.TryParse(item.id, out tile))
                sprite = Slot.SPRITES[tile];
            else
                sprite = inventory[(item.icon * 2) + 1];

            Help(j, sprite, item.name, item.description);
            j++;
        }

        // j now equals the page count, which sizes the pager.
        Help(j);
        Page("settings/Section-1/Scroll").GetComponent<HorizontalScroll>().MoveTo(position, animate);
    }

    public void NoAds(string id)
    {
        // The id argument is not used; the purchase is always "no_ads".
        Utilities.Shop("no_ads");
    }

    public void FacebookLogin()
    {
        if (Utilities.IsFacebookLoggedIn())
            Utilities.FacebookLogout();
        else
            Utilities.FacebookLogin();
    }

    /// <summary>
    /// Rebuilds the reward list on the more_cash page. Each row's button runs its reward type when
    /// clicked.
    /// </summary>
    public void MoreCash()
    {
        Title("More cash...");
        Menu(true, "more_cash");
        Clicked();

        foreach (Transform child in Page("more_cash/Section-0/Scroll/Content/Items"))
            Destroy(child.gameObject);

        int i = 0;
        foreach (JSONItem item in Utilities.Rewards())
        {
            string id = item.id;
            Transform child = Item(i, id, item.name, item.description, "more_cash/Section-0/Scroll/Content/Items");
            // Reward rows have no price, so the price block is parked far off screen rather than
            // destroyed.
            Position(child.Find("Price"), -9999, -9999);

            string type = item.custom["Type"].ToString();
            // The closure captures id, type and child per row, so each button acts on its own
            // reward.
            child.GetComponent<Button>().onClick.AddListener(
                () =>
                {
                    switch (type)
                    {
                        case "facebook_login":
                            Utilities.FacebookLogin();
                            break;

                        case "ad_reward":
                            // The false argument first checks whether the reward may be granted.
                            // Only an empty result lets the ad play.
                            string error = Utilities.RewardIt(id, false);
                            if (error != string.Empty)
                            {
                                Popup(error);
                                Error();
                            }
                            else
                            {
                                // If the zone isn't ready, the click does nothing, with no error
                                // shown.
                                if (Advertisement.IsReady("rewardedVideoZone"))
                                    Advertisement.Show("rewardedVideoZone", new ShowOptions
                                    {
                                        resultCallback = result =>
                                        {
                                            // The reward is granted only when the ad was watched
                                            // to the end. The row's progress is refreshed for any
                                            // result.
                                            if (result == ShowResult.Finished)
                                                Utilities.RewardIt(id);
                                            RewardProgress(child, id);
                                        }
                                    });
                            }
                            break;
                    }
                }
            );

            i++;
        }

        RefreshRewards();
        // The list is 90 units per row plus 455 for the fixed content below the items.
        Area(Page("more_cash/Section-0/Scroll/Content"), i * 90f + 455f);
    }

    public void RefreshRewards()
    {
        // Row names equal reward ids (set by Item), so the name doubles as the lookup key. Update
        // calls this every frame while the page is shown.
        foreach (Transform child in Page("more_cash/Section-0/Scroll/Content/Items"))
            RewardProgress(child, child.name);
    }

    void RewardProgress(Transform item, string id)
    {
        RadialProgress progress = item.Find("Progress").GetComponent<RadialProgress>();
        progress.value = Utilities.Rewarded(id);
    }

    public void Pack(string id)
    {
        Buy(Utilities.PackPurchase(id));
    }

    /// <summary>
    /// Instantiates one list row under the given page path, named id, and placed 90 units below the
    /// previous one. Row i sits at y = -90*i.
    /// </summary>
    Transform Item(int i, string id, string name, string description, string path)
    {
        Transform item = Instantiate(itemPrefab) as Transform;
        item.parent = Page(path);
        item.name = id;

        Position(item, 0, -i * 90f);
        Text(item.Find("Title"), name);
        Text(item.Find("Description"), description);

        return item;
    }

    /// <summary>
    /// Fills shop column 1 with the machine's upgrades and then its features whose ids start with
    /// field. field must be a key of uppers.
    /// </summary>
    public void Parts(string field)
    {
        Dictionary<string,string> uppers = new Dictionary<string,string>();
        uppers.Add("speed", "Speed");
        uppers.Add("drill", "Drilling");
        uppers.Add("fuel", "Fuel");
        uppers.Add("hull", "Hull");
        uppers.Add("cargo", "Cargo");

        Title(uppers[field]);
        Section(1);

        Clicked();
        // The "Area" child is the sizing background resized by Area, so it survives the clear.
        foreach (Transform child in Page("shop/Section-1/Scroll/Content"))
            if (child.name != "Area")
                Destroy(child.gameObject);

        string machine = Machine.ID;
        int i = 0;
        foreach (JSONItem item in Machine.Upgrades(machine))
        {
            string id = item.id;
            // Keeps only ids that begin with field, for example "fuel_capacity" for "fuel".
            if (id.IndexOf(field) != 0)
                continue;

            Transform child = Item(i, machine + "_" + id, item.name, item.description, "shop/Section-1/Scroll/Content");
            UpgradeProgress(child, machine, id);
            child.GetComponent<Button>().onClick.AddListener(
                () =>
                {
                    // The row is redrawn only on a successful purchase, which shows the new level
                    // and price.
                    if (Buy(Machine.UpgradeIt(machine, id)))
                        UpgradeProgress(child, machine, id);
                }
            );
                    
            i++;
        }

        // i continues from the upgrades, so features are listed right below them.
        foreach (JSONItem item in Machine.Features(machine))
        {
            string id = item.id;
            if (id.IndexOf(field) != 0)
                continue;

            Transform child = Item(i, machine + "_" + id, item.name, item.description, "shop/Section-1/Scroll/Content");
            FeatureEquipped(child, machine, id);
            child.GetComponent<Button>().onClick.AddListener(
                () =>
                {
                    if (Buy(Machine.FeatureEquip(machine, id)))
                        FeatureEquipped(child, machine, id);
                }
            );

            i++;
        }

        Area(Page("shop/Section-1/Scroll/Content"), i * 90f);
    }

    void UpgradeProgress(Transform item, string machine, string id)
    {
        JSONItem upgrade = Machine.Upgrade(machine, id);
        int level = Machine.UpgradeLevel(machine, id);

        RadialProgress progress = item.Find("Progress").GetComponent<RadialProgress>();
        progress.percent = true;
        // Fraction of levels owned. Level 2 of 5 gives 0.4, and percent mode shows it as a
        // percentage.
        progress.value = (float)level / (int)upgrade.custom["Levels"];

        if (progress.value < 1)
        {
            // The next price comes from the current level. At the last level the price block is
            // removed instead.
            item.Find("Price/Icon").GetComponent<Image>().sprite = currencies[upgrade.currency];
            Text(item.Find("Price/Value"), "Price: " + Machine.UpgradePrice(level));
        }
        else
            Destroy(item.Find("Price").gameObject);
    }

    void FeatureEquipped(Transform item, string machine, string id)
    {
        JSONItem feature = Machine.Feature(machine, id);

        RadialProgress progress = item.Find("Progress").GetComponent<RadialProgress>();
        // Only an equipped feature sets the ring to 1. Otherwise the ring keeps its prefab value
        // and the price stays visible.
        if (Machine.FeatureEquipped(machine, id))
            progress.value = 1;

        if (progress.value < 1)
        {
            item.Find("Price/Icon").GetComponent<Image>().sprite = currencies[feature.currency];
            Text(item.Find("Price/Value"), "Price: " + feature.price);
        }
        else
            Destroy(item.Find("Price").gameObject);
    }

    /// <summary>
    /// Fills shop column 1 with player skills, using the same level-and-price scheme as upgrades.
    /// </summary>
    public void Skills()
    {
        Section(1);
        Title("Skills");

        Clicked();
        foreach (Transform child in Page("shop/Section-1/Scroll/Content"))
            if (child.name != "Area")
                Destroy(child.gameObject);

        int i = 0;
        foreach (JSONItem item in Player.Skills())
        {
            string id = item.id;
            Transform child = Item(i, id, item.name, item.description, "shop/Section-1/Scroll/Content");

            SkillProgress(child, id);
            child.GetComponent<Button>().onClick.AddListener(
                () =>
                {
                    if (Buy(Player.SkillIt(id)))
                        SkillProgress(child, id);
                }
            );

            i++;
        }

        Area(Page("shop/Section-1/Scroll/Content"), i * 90f);
    }

    void SkillProgress(Transform item, string id)
    {
        JSONItem upgrade = Player.Skill(id);
        int level = Player.SkillLevel(id);

        RadialProgress progress = item.Find("Progress").GetComponent<RadialProgress>();
        progress.percent = true;
        progress.value = (float)level / (int)upgrade.custom["Levels"];

        if (progress.value < 1)
        {
            item.Find("Price/Icon").GetComponent<Image>().sprite = currencies[upgrade.currency];
            Text(item.Find("Price/Value"), "Price: " + Player.SkillPrice(level));
        }
        else
            Destroy(item.Find("Price").gameObject);
    }

    /// <summary>
    /// Fills shop column 1 with purchasable inventory items, showing the small icon, hint text,
    /// price and owned count.
    /// </summary>
    public void Inventory()
    {
        Section(1);
        Title("Inventory");

        Clicked();
        foreach (Transform child in Page("shop/Section-1/Scroll/Content"))
            if (child.name != "Area")
                Destroy(child.gameObject);

        int i = 0;
        foreach (JSONItem item in Player.Inventory())
        {
            string id = item.id;
            Transform child = Item(i, id, item.name, item.custom["Hint"].ToString(), "shop/Section-1/Scroll/Content");

            Transform icon = child.Find("Icon");
            icon.GetComponent<Image>().sprite = inventory[item.icon * 2];
            ResizeRect(icon, 32f, 32f);
            // The icon's x offset comes from each item's Icon-Offset field.
            Position(icon, (float)item.custom["Icon-Offset"], 24f);

            child.Find("Price/Icon").GetComponent<Image>().sprite = currencies[item.currency];
            Text(child.Find("Price/Value"), "Price: " + item.price);
            InventoryCount(child, id);
            child.GetComponent<Button>().onClick.AddListener(
                () =>
                {
                    if (Buy(Player.InventoryAdd(id)))
                        InventoryCount(child, id, 1);
                }
            );
            
            i++;
        }

        Area(Page("shop/Section-1/Scroll/Content"), i * 90f);
    }

    /// <summary>
    /// With increment 0, the ring shows the stored count. Otherwise the displayed value is adjusted
    /// by increment without querying Player.
    /// </summary>
    void InventoryCount(Transform item, string id, int increment = 0)
    {
        RadialProgress progress = item.Find("Progress").GetComponent<RadialProgress>();
        if (increment != 0)
            progress.value += increment;
        else
        {
            int count = Player.InventoryCount(id);
            progress.value = count;
        }
    }

    /// <summary>
    /// Lists only owned items (count above zero). Clicking one uses it and closes the menu.
    /// </summary>
    public void MyInventory()
    {
        Title("My Inventory");
        Menu(true, "inventory");
        Clicked();

        foreach (Transform child in Page("inventory/Section-0/Scroll/Content/Items"))
            Destroy(child.gameObject);

        int i = 0;
        foreach (JSONItem item in Player.Inventory())
        {
            string id = item.id;
            int count = Player.InventoryCount(id);
            if (count > 0)
            {
                Transform child = Item(i, id, item.name, item.custom["Action"].ToString(), "inventory/Section-0/Scroll/Content/Items");

                Transform icon = child.Find("Icon");
                icon.GetComponent<Image>().sprite = inventory[item.icon * 2 + 1];
                ResizeRect(icon, 70f, 70f);
                Position(icon, 150f, 0);

                InventoryCount(child, id);
                Position(child.Find("Price"), -9999, -9999);
                child.GetComponent<Button>().onClick.AddListener(
                    () =>
                    {
                        if (!string.IsNullOrEmpty(Machine.Broken(Machine.ID)))
                            return;

                        // Passing true only checks whether the item can be used. After the menu
                        // starts closing, the call with false actually consumes it, and the row's
                        // count drops by one.
                        if (Use(Player.InventoryUse(id, true)))
                        {
                            Menu(false, "inventory");
                            Player.InventoryUse(id, false);
                            InventoryCount(child, id, -1);
                        }
                    }
                );

                i++;
            }
        }

        Area(Page("inventory/Section-0/Scroll/Content"), i * 90f + 95f);
    }

    /// <summary>
    /// Lists the distinct cargo stacks with their unit price and count. Clicking a row drops one
    /// piece.
    /// </summary>
    public void MyCargo()
    {
        Section(1);
        Title("My Cargo");

        Clicked();
        foreach (Transform child in Page("inventory/Section-1/Scroll/Content"))
            if (child.name != "Area")
                Destroy(child.gameObject);

        int i = 0;
        foreach (string item in Machine.Cargo(Machine.ID, true))
        {
            string tile = string.Empty;
            string id = string.Empty;
            // Each cargo entry encodes a tile and a resource id, split here. The id must parse as
            // an int because it indexes the tile's sprites.
            Machine.CargoItem(item, out tile, out id);

            JSONItem resource = Tile.DeepResource(tile, id);

            Transform child = Item(i, tile + "_" + id, resource.name, "Touch to drop", "inventory/Section-1/Scroll/Content");

            Transform icon = child.Find("Icon");
            Sprite[] sprites = Tile.Sprites(tile);
            icon.GetComponent<Image>().sprite = sprites[int.Parse(id)];
            ResizeRect(icon, 70f, 70f);
            Position(icon, 150f, 0);

            // The key tile_id is used for both the count lookup and removal.
            CargoItems(child, Machine.ID, tile + "_" + id);
            Position(child.Find("Price"), 33f, 23f);
            child.Find("Price/Icon").GetComponent<Image>().sprite = currencies[resource.currency];
            Text(child.Find("Price/Value"), "x " + resource.price);
            child.GetComponent<Button>().onClick.AddListener(
                () =>
                {
                    string error = Machine.CargoRemove(Machine.ID, tile + "_" + id);
                    if (error != string.Empty)
                    {
                        Popup(error);
                        Error();
                    }
                    else
                    {
                        CargoItems(child, Machine.ID, tile + "_" + id);
                        Drop();
                    }
                }
            );

            i++;
        }

        Area(Page("inventory/Section-1/Scroll/Content"), i * 90f);
    }

    void CargoItems(Transform item, string machine, string id)
    {
        int count = Machine.CargoItems(machine, id);
        RadialProgress progress = item.Find("Progress").GetComponent<RadialProgress>();
        progress.value = count;
    }

    public void Quit()
    {
        Application.Quit();
    }

    void Praise()
    {
        // Random.Range with ints excludes the upper bound, so any phrase can be picked.
        Popup(phrases[Random.Range(0, phrases.Length)]);
    }

    public void SetSocial(string text)
    {
        Text(Page("settings/Section-0/Scroll/Content/Facebook/Text"), text);
    }

    /// <summary>
    /// Counts as visible while the popup's x is within a quarter of the screen width from center.
    /// </summary>
    public bool Popup()
    {
        return Mathf.Abs(popup.localPosition.x) < Utilities.WIDTH / 4;
    }

    /// <summary>
    /// Shows text with "!" appended for time seconds at height y. It keeps the current x before
    /// sliding to center, so the popup enters from wherever it was parked.
    /// </summary>
    public void Popup(string text, float time = 1, float y = 0)
    {
        Text(popup.Find("Text"), text + "!");
        pause = time;
        Position(popup, popup.localPosition.x, y);

        Vector3 target = Vector3.zero;
        target.y = y;
        popup.GetComponent<AnimationExtended>().AnimatePosition(target, 0.6f, true, true);
    }

    public bool Warning()
    {
        // The warning rests at +WIDTH when hidden, so anything nearer center counts as shown.
        return Mathf.Abs(warning.localPosition.x) < Utilities.WIDTH;
    }

    /// <summary>
    /// Updates only the countdown text of a warning that is already shown.
    /// </summary>
    public void Warning(string timer)
    {
        Text(warning.Find("Timer"), timer);
    }

    public void Warning(string title, string content, string offert, float iconX, float y = 0)
    {
        // A warning already on screen is left unchanged. A new one starts at -WIDTH so it slides
        // in from the left.
        if (!Warning())
        {
            Position(warning, -Utilities.WIDTH, y);
            Text(warning.Find("Title"), title);
            Text(warning.Find("Content"), content);
            Text(warning.Find("Offert/Pay/Value"), offert);
            Position(warning.Find("Offert/Pay/Icon"), iconX, 0);

            Warning(true);
        }
    }

    public void Warning(bool visible)
    {
        Vector3 target = Vector3.zero;

        // Hiding slides the warning out to +WIDTH, which is the position Warning() treats as
        // hidden.
        if (!visible)
            target.x = Utilities.WIDTH;

        warning.GetComponent<AnimationExtended>().AnimatePosition(target, 0.6f, true, true);
    }

    public bool Bulb()
    {
        // The gas-station bulb counts as lit whenever its alpha is above zero, including mid-fade.
        // Repairfill requires it.
        return bulb.GetComponent<Image>().color.a > 0;
    }

    public void Bulb(bool light)
    {
        // Lighting fades to opaque white and dings. Turning off fades the alpha to 0.
        Color color = Color.white;
        if (light)
            Ding();
        else
            color.a = 0;

        bulb.GetComponent<AnimationExtended>().AnimateColor(color, 0.4f, true, true);
    }

    public bool Board()
    {
        Color color = board.GetComponent<Image>().color;

        // Any color other than white counts as tinted.
        return color != Color.white;
    }

    public void Board(bool tint)
    {
        Color color = Color.white;
        if (tint)
        {
            // The tint is a reddish color, cleared again by Refill and Repair.
            color.r = 0.705f;
            color.g = 0.392f;
            color.b = 0.392f;
        }

        board.GetComponent<AnimationExtended>().AnimateColor(color, 1f, true, true);
    }

    public bool Button()
    {
        // Raised when above its lowered rest position of -50 - HEIGHT/2.
        return button.transform.localPosition.y > -50f - Utilities.HEIGHT / 2;
    }

    public void Button(bool up, string text)
    {
        // Sets the label before moving, since ButtonUp dispatches on this text.
        Text(button.transform, text);
        Vector3 target = Vector3.zero;
        target.y = -50f;
        if (up)
            target.y = 260f;

        // Offsets are measured from the bottom edge: 260 above it when up and 50 below it when
        // down.
        target.y -= Utilities.HEIGHT / 2;
        button.GetComponent<AnimationExtended>().AnimatePosition(target, 0.4f, true, true);
    }

    void Title(string title)
    {
        Text(menu.Find("Title"), title);
    }

    /// <summary>
    /// An empty path returns the Pages container itself. Otherwise the path is joined as
    /// Pages/path.
    /// </summary>
    Transform Page(string path = "")
    {
        if (path != string.Empty)
            path = "/" + path;

        return menu.Find("Pages" + path);
    }

    public bool Menu()
    {
        // The menu is hidden at -WIDTH, so it counts as open once it passes -WIDTH/4.
        return menu.localPosition.x > -Utilities.WIDTH / 4;
    }

    /// <summary>
    /// Opens or closes the menu, freezes the machine while open, slides the HUD out of the way, and
    /// shows only the page named name. It then opens column index.
    /// </summary>
    void Menu(bool visible, string name = "", int index = 0)
    {
        Utilities.MACHINE.GetComponent<Machine>().Jam(visible, true);

        Vector3 target = Vector3.zero;
        Vector3 exits = Vector3.zero;
        if (visible)
        {
            // The device may sleep while the menu is open. In play it is kept awake.
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            if (Warning())
                Warning(false);

            // Balances move above the top edge and the interaction bar below the bottom. The hide
            // branch returns them to the positions set in Completed.
            exits.y = Utilities.HEIGHT / 2 + 110f;
            balances.GetComponent<AnimationExtended>().AnimatePosition(exits, 0.4f, false, true);
            exits.y = -226f - Utilities.HEIGHT / 2;
            interaction.GetComponent<AnimationExtended>().AnimatePosition(exits, 0.4f, false, true);
        }
        else
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            target.x = -Utilities.WIDTH;
            exits.y = Utilities.HEIGHT / 2 - 20f;
            balances.GetComponent<AnimationExtended>().AnimatePosition(exits, 0.4f, false, true);
            exits.y = 80f - Utilities.HEIGHT / 2;
            interaction.GetComponent<AnimationExtended>().AnimatePosition(exits, 0.4f, false, true);
        }

        menu.GetComponent<AnimationExtended>().AnimatePosition(target, 0.4f, false, true);

        foreach (Transform child in Page(string.Empty))
        {
            float y = -9999;
            // Non-matching pages are parked at y -9999. page changes only when a child matches, so
            // closing with an empty name keeps the previous page.
            if (child.name == name)
            {
                page = name;
                y = 0;
            }

            Position(child, 0, y);
        }

        if (visible)
            Section(index, false);
    }

    /// <summary>
    /// Sections sit side by side WIDTH apart (laid out in Completed), so shifting the page by
    /// -WIDTH*index brings column index into view. Index 0 labels Return "Exit to game" and higher
    /// columns label it "Back".
    /// </summary>
    public void Section(int index, bool animate = true)
    {
        string label = "Exit to game";
        if (index > 0)
            label = "Back";

        Text(menu.Find("Return/Label"), label);
        Vector3 target = Vector3.zero;
        target.x = -Utilities.WIDTH * index;

        if (animate)
            Page(page).GetComponent<AnimationExtended>().AnimatePosition(target, 0.6f, false, true);
        else
            Page(page).localPosition = target;

        section = index;
    }

    public bool Loader()
    {
        // The loader's active state is its visibility flag, unlike the position-based panels.
        return loader.gameObject.activeSelf;
    }

    public void Loader(bool visible, float progress = 0)
    {
        if (visible)
        {
            // Progress 0 marks a fresh load: the machine is frozen and the ring and number reset.
            // Later calls only move the target value.
            if (progress == 0)
            {
                Utilities.MACHINE.GetComponent<Machine>().Jam(true, true);
                loader.Find("Progress/Radial").GetComponent<Image>().fillAmount = 0;
                loader.Find("Progress/Value").GetComponent<Text>().text = "0";
            }
            loaded = progress;
        }
        else
            Utilities.MACHINE.GetComponent<Machine>().Jam(false, true);

        loader.gameObject.SetActive(visible);
    }

    public void Loader(string status)
    {
        // An empty status sets the timer to 4, so the next Update immediately picks a random
        // status and then cycles every 4 seconds. Any other text is shown fixed, and the -1 stops
        // cycling.
        pretext = 4f;

        if (status != string.Empty)
        {
            pretext = -1;
            loader.Find("Status").GetComponent<Text>().text = status + "...";
        }
    }

    public void Market(bool visible)
    {
        if (visible)
        {
            // Loads the Market prefab and covers the whole screen with it under this object.
            Transform notice = Resources.Load("Prefabs/Market", typeof(Transform)) as Transform;
            Transform market = Instantiate(notice) as Transform;
            market.SetParent(this.transform);
            market.name = "Market";
            market.localPosition = Vector3.zero;
            ResizeRect(market, Utilities.WIDTH, Utilities.HEIGHT);
        }
        else
            Destroy(this.transform.Find("Market").gameObject, 1f);
    }

    public void Market(string status = "")
    {
        // Needs the Market overlay to exist, because it looks up Market/Status.
        this.transform.Find("Market/Status").GetComponent<Text>().text = status;
    }

    public void Loaded()
    {
        if (Player.Tutorial())
            Tutorial();
    }

    /// <summary>
    /// Runs the one-time setup: it loads sprites and audio, starts the theme, lays out the HUD,
    /// menu and loader from the screen size, and places each page's sections side by side. Calling
    /// it twice would throw, because currencies.Add rejects duplicate keys.
    /// </summary>
    public void Completed()
    {
        //
        // Load
        //

        screen = Resources.LoadAll<Sprite>("Graphics/GUI/Screen");
        inventory = Resources.LoadAll<Sprite>("Graphics/GUI/Inventory");

        foreach (JSONItem item in Utilities.Currencies())
            currencies.Add(item.id, screen[item.icon]);

        // The camera's AudioSources become the channels: 0 for music, 6 for refill, 7 for repair
        // and 10 for UI effects.
        Utilities.SFX = Camera.main.transform.GetComponents<AudioSource>();
        bool mute = Player.Mute();
        for (int i = 0; i < Utilities.SFX.Length; i++)
            Utilities.SFX[i].mute = mute;

        Utilities.SFX[0].clip = Environment.THEME;
        Utilities.SFX[0].Play();

        //
        // Size
        //

        ResizeRect(this.transform, Utilities.WIDTH, Utilities.HEIGHT);
        ResizeRect(this.transform.Find("Area"), Utilities.WIDTH, Utilities.HEIGHT);
        Position(bulb.transform, 0, Utilities.HEIGHT / 2 - 127f);
        Position(balances, 0, Utilities.HEIGHT / 2 - 20f);
        Position(interaction, 0, 80f - Utilities.HEIGHT / 2);

        // The cash and records counters sit 65 units in from each side.
        float margin = Utilities.WIDTH / 2 - 65f;
        Position(balances.Find("Player-Cash"), -margin, -55f);
        Position(balances.Find("Player-Records"), margin, -55f);

        float width = Utilities.WIDTH / 3;
        Position(interaction.Find("Settings"), -width, 0);
        Position(interaction.Find("My-Inventory"), width, 0);
        Position(interaction.Find("Radial-Cargo"), width, 0);
        Position(interaction.Find("Drill-Left"), -width - 20f, 180f);
        Position(interaction.Find("Drill-Right"), width + 20f, 180f);

        // The popup parks at -WIDTH and the warning at +WIDTH, matching the positions their show
        // and visibility checks expect.
        Position(popup, -Utilities.WIDTH, 0);
        Position(warning, Utilities.WIDTH, 0);

        ResizeRect(menu, Utilities.WIDTH, Utilities.HEIGHT);
        Position(menu, -Utilities.WIDTH, 0);
        Position(menu.Find("Title"), 0, Utilities.HEIGHT / 2 - 40f);
        Position(menu.Find("Separator"), 0, Utilities.HEIGHT / 2 - 81f);
        Position(menu.Find("Balance"), 0, Utilities.HEIGHT / 2 - 107f);

        ResizeRect(Page(), Utilities.WIDTH, Utilities.SCROLL);
        Position(menu.Find("Return"), 0, 70f - Utilities.HEIGHT / 2);

        ResizeRect(loader, Utilities.WIDTH, Utilities.HEIGHT);
        // Loader sizes scale with height. At HEIGHT 640 the title font is 39 at y 220, the ring is
        // 200 with a 170 fill, the value font is 50, and the status font is 23 at y -220.
        loader.Find("Title").GetComponent<Text>().fontSize = Mathf.RoundToInt(Utilities.HEIGHT * 39 / 640);
        Position(loader.Find("Title"), 0, Utilities.HEIGHT * 11 / 32);
        ResizeRect(loader.Find("Progress"), Utilities.HEIGHT * 5 / 16);
        ResizeRect(loader.Find("Progress/Circle"), Utilities.HEIGHT * 5 / 16);
        ResizeRect(loader.Find("Progress/Radial"), Utilities.HEIGHT * 17 / 64);
        loader.Find("Progress/Value").GetComponent<Text>().fontSize = Mathf.RoundToInt(Utilities.HEIGHT * 5 / 64);
        Position(loader.Find("Progress/Value"), Utilities.WIDTH / 24, 0);
        loader.Find("Progress/Percent").GetComponent<Text>().fontSize = Mathf.RoundToInt(Utilities.HEIGHT * 29 / 640);
        Position(loader.Find("Progress/Percent"), Utilities.HEIGHT * 37 / 640, Utilities.HEIGHT * 37 / 1280);
        loader.Find("Status").GetComponent<Text>().fontSize = Mathf.RoundToInt(Utilities.HEIGHT * 23 / 640);
        Position(loader.Find("Status"), 0, -Utilities.HEIGHT * 11 / 32);

        OnScreen(false);

        //
        // Resize
        // 

        foreach (Transform panel in Page(string.Empty))
        {
            // Each section of a page is placed i*WIDTH to the right of the previous one, which
            // Section relies on.
            int i = 0;
            foreach (Transform section in panel)
            {
                foreach (Transform child in section)
                    if (child.name == "Scroll")
                        ResizeRect(child, Utilities.WIDTH, Utilities.SCROLL);

                Position(section, Utilities.WIDTH * i, 0);
                i++;
            }
        }

        if (Utilities.IsFacebookLoggedIn())
            SetSocial("Logout from Facebook");
    }

    /// <summary>
    /// Starts the tutorial: closes the menu, freezes the machine and adds the overlay. The
    /// overlay's fade-in calls TutorialNext on completion, which shows the first step, and each
    /// click after that advances.
    /// </summary>
    public void Tutorial()
    {
        // -1 lets TutorialNext run while the tutorial is still fading in.
        step = -1;

        if (Menu())
            Menu(false);

        Utilities.MACHINE.GetComponent<Machine>().Jam(true, true);

        //
        // Load
        //

        Transform notice = Resources.Load("Prefabs/Tutorial", typeof(Transform)) as Transform;
        Transform tutorial = Instantiate(notice) as Transform;
        tutorial.SetParent(this.transform);
        tutorial.name = "Tutorial";
        tutorial.localPosition = Vector3.zero;
        ResizeRect(tutorial, Utilities.WIDTH, Utilities.HEIGHT);
        tutorial.GetComponent<Button>().onClick.AddListener(TutorialNext);

        Color color = Color.black;
        color.a = 0.4f;
        tutorial.GetComponent<AnimationExtended>().AnimateColor(color, 0.4f, false, false, TutorialNext);
        tutorial.Find("Next").GetComponent<AnimationExtended>().AnimateColor(Color.white, 0.4f, false, true);
    }

    public void TutorialNext()
    {
        // Ignores clicks and callbacks when no tutorial is running.
        if (step < -1)
            return;

        Transform tutorial = this.transform.Find("Tutorial");
        if (step >= 0)
        {
            // Cash and records were moved into the overlay to draw above the dimming. They are put
            // back into balances at the x where their holder sat before that step hides.
            switch (tutorials[step])
            {
                case "cash":
                    Position(tutorial.Find("cash/Player-Cash"), tutorial.Find("cash").localPosition.x, -55f);
                    tutorial.Find("cash/Player-Cash").SetParent(balances, false);
                    break;

                case "records":
                    Position(tutorial.Find("records/Player-Records"), tutorial.Find("records").localPosition.x, -55f);
                    tutorial.Find("records/Player-Records").SetParent(balances, false);
                    break;
            }
            tutorial.Find(tutorials[step]).gameObject.SetActive(false);
        }

        step++;
        if (step < tutorials.Length)
        {
            // Each step's holder is placed over the HUD element it explains, read from the live
            // HUD positions.
            tutorial.Find(tutorials[step]).gameObject.SetActive(true);
            switch (tutorials[step])
            {
                case "drill":
                    Position(tutorial.Find("drill"), 0, interaction.localPosition.y + 180f);
                    Position(tutorial.Find("drill/Image-Right"), interaction.Find("Drill-Right").localPosition.x, 0);
                    Position(tutorial.Find("drill/Image-Left"), interaction.Find("Drill-Left").localPosition.x, 0);
                    break;

                case "fuel":
                    Position(tutorial.Find("fuel"), 55f, balances.localPosition.y - 45f);
                    break;

                case "hull":
                    Position(tutorial.Find("hull"), -55f, balances.localPosition.y - 45f);
                    break;

                case "cargo":
                    Position(tutorial.Find("cargo"), interaction.Find("My-Inventory").localPosition.x, interaction.localPosition.y);
                    break;

                case "cash":
                    // The real counter is moved into the holder, the holder takes the counter's x,
                    // and the counter is recentered inside it. The result looks unmoved but is now
                    // highlighted.
                    balances.Find("Player-Cash").SetParent(tutorial.Find("cash"), false);
                    Position(tutorial.Find("cash"), tutorial.Find("cash/Player-Cash").localPosition.x, balances.localPosition.y);
                    Position(tutorial.Find("cash/Player-Cash"), 0, -55f);
                    break;

                case "records":
                    balances.Find("Player-Records").SetParent(tutorial.Find("records"), false);
                    Position(tutorial.Find("records"), tutorial.Find("records/Player-Records").localPosition.x, balances.localPosition.y);
                    Position(tutorial.Find("records/Player-Records"), 0, -55f);
                    break;

                case "gas_station":
                    Position(tutorial.Find("gas_station"), 0, balances.localPosition.y - 107f);
                    break;

                case "inventory":
                    Position(tutorial.Find("inventory"), interaction.Find("My-Inventory").localPosition.x, interaction.localPosition.y);
                    break;

                case "settings":
                    Position(tutorial.Find("settings"), interaction.Find("Settings").localPosition.x, interaction.localPosition.y);
                    break;
            }
        }
        else
        {
            // Last step: unfreeze, fade both overlay and Next button to transparent, destroy it
            // when the fade ends, and store that the tutorial is done.
            Utilities.MACHINE.GetComponent<Machine>().Jam(false, true);

            Color color = Color.black;
            color.a = 0;
            tutorial.GetComponent<AnimationExtended>().AnimateColor(color, 0.4f, false, false);
            color = Color.white;
            color.a = 0;
            tutorial.Find("Next").GetComponent<AnimationExtended>().AnimateColor(color, 0.4f, false, true);

            Destroy(tutorial.gameObject, 0.4f);

            step = -2;
            Player.Tutorial(false);
        }
    }

    void Start()
    {
        Utilities.Initialize();

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    void Update()
    {
        // The menu has its own music track, and the game plays the environment theme.
        AudioClip clip = Menu() ? audioMenu : Environment.THEME;

        if (Utilities.SFX[0].clip != clip)
        {
            // Crossfade: the old track fades at 2 volume per second, the clip is swapped only at
            // 0, and the new track then fades back up to 0.6. From 0.6 the fade out takes 0.3
            // seconds.
            if (Utilities.SFX[0].volume > 0)
                Utilities.SFX[0].volume = Mathf.MoveTowards(Utilities.SFX[0].volume, 0, 2f * Time.deltaTime);
            else
            {
                Utilities.SFX[0].clip = clip;
                Utilities.SFX[0].Play();
            }
        }
        else if (Utilities.SFX[0].volume < 0.6f)
            Utilities.SFX[0].volume = Mathf.MoveTowards(Utilities.SFX[0].volume, 0.6f, 2f * Time.deltaTime);

        if (Loader())
        {
            Image fill = loader.Find("Progress/Radial").GetComponent<Image>();
            // The ring eases toward loaded over about 0.1 seconds, and the number shows it as a
            // whole percent.
            fill.fillAmount = Mathf.SmoothDamp(fill.fillAmount, loaded, ref damp, 0.1f);
            loader.Find("Progress/Value").GetComponent<Text>().text = Mathf.RoundToInt(fill.fillAmount * 100) + string.Empty;

            if (pretext >= 0)
            {
                Text status = loader.Find("Status").GetComponent<Text>();

                pretext += Time.deltaTime;
                if (pretext > 4f)
                {
                    status.text = statuses[Random.Range(0, statuses.Length)] + "...";
                    pretext = 0;
                }
            }

            // While loading, input, the popup timer and the HUD refresh are skipped.
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // With the menu open, Escape acts like the Return button. Otherwise it opens the quit
            // page.
            if (Menu())
                Return();
            else
            {
                Title("Quit game!");
                Menu(true, "quit");
            }
        }

        // Reward progress is polled every frame while the reward list is visible, so progress from
        // ads or login appears without a click.
        if (Menu() && (page == "more_cash") && (section == 0))
            RefreshRewards();

        OnScreen();
        if (pause > 0)
        {
            pause -= Time.deltaTime;

            // Once time runs out, the popup slides right to +WIDTH. On completion it jumps to
            // -WIDTH (target.x negated), ready to enter from the left next time.
            if (pause < 0)
            {
                Vector3 target = popup.localPosition;
                target.x = Utilities.WIDTH;
                popup.GetComponent<AnimationExtended>().AnimatePosition(
                    target,
                    0.6f,
                    true,
                    true,
                    new UnityEngine.Events.UnityAction(
                        () =>
                        {
                            target.x = -target.x;
                            popup.localPosition = target;
                        }
                    )
                );
            }
        }
    }
}
