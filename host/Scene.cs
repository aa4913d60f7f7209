// The host, standing in for the Unity player and the scene: builds in code the objects, prefabs and controllers the scripts find.
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

static class Scene
{
    // Finds or makes each object of the path under root.
    static Transform Child(Transform root, string path)
    {
        Transform t = root;
        foreach (string name in path.Split('/'))
        {
            Transform child = t.Find(name);
            if (child == null)
            {
                // A missing name is created with SetParent(t, false), so it sits at local position
                // zero under t. An existing name is reused, so 'Price/Icon' then 'Price/Value'
                // share one Price.
                child = new GameObject(name).transform;
                child.SetParent(t, false);
            }
            t = child;
        }
        return t;
    }

    static T Add<T>(Transform t) where T : Component, new() { return t.gameObject.AddComponent<T>(); }

    static Transform Root(string name) { return new GameObject(name).transform; }

    /// <summary>
    /// Registering with Resources makes Resources.Load(path) return this object. It also marks the
    /// object and later children as an asset and takes it out of the scene roots. As a result
    /// GameObject.Find misses it, and a MonoBehaviour added afterwards gets no Awake. The name is
    /// the last path part, as 'Item' for 'Prefabs/Item'.
    /// </summary>
    static Transform Prefab(string path)
    {
        GameObject o = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
        Resources.Register(path, o);
        return o.transform;
    }

    /// <summary>
    /// The same transform is handed back, so calls nest, as in Animated(Child(g, "Balances")).
    /// </summary>
    static Transform Animated(Transform t, bool rect = true, bool graphic = false)
    {
        AnimationExtended a = Add<AnimationExtended>(t);
        a.rect = rect;
        a.graphic = graphic;
        return t;
    }

    static Text AddText(Transform root, string path) { return Add<Text>(Child(root, path)); }

    static Image AddImage(Transform root, string path) { return Add<Image>(Child(root, path)); }

    static Transform Radial(Transform root, string path)
    {
        // The radial image starts empty, and RadialProgress is added only after its child objects
        // exist. On a live, non-asset object, AddComponent runs a MonoBehaviour's Awake straight
        // away.
        Transform t = Child(root, path);
        AddImage(t, "Radial").fillAmount = 0;
        AddText(t, "Value");
        AddText(t, "Percent");
        Add<RadialProgress>(t);
        return t;
    }

    /// <summary>
    /// For a path under Audios/ with no file, Resources.Load makes a blank AudioClip and caches it
    /// under that path.
    /// </summary>
    static AudioClip Clip(string name) { return Resources.Load("Audios/GUI/" + name) as AudioClip; }

    public static GameGUI Build()
    {
        Transform g = new GameObject("GUI").transform;
        GameGUI gui = Add<GameGUI>(g);
        // Help is parsed before any prefab because each key of its Tiles and Machines objects gets
        // its own prefab or controller below. Build fails at .text when Texts/Help cannot be
        // loaded.
        JSONNode help = JSON.Parse((Resources.Load("Texts/Help") as TextAsset).text);

        // Prefabs and controllers
        Transform item = Prefab("Prefabs/Item");
        Add<Button>(item);
        AddText(item, "Title");
        AddText(item, "Description");
        AddImage(item, "Icon");
        AddImage(item, "Price/Icon");
        AddText(item, "Price/Value");
        Radial(item, "Progress");
        gui.itemPrefab = item;

        Transform info = Prefab("Prefabs/Info");
        AddImage(info, "Icon");
        AddText(info, "Title");
        AddText(info, "Description");
        gui.infoPrefab = info;

        gui.pointPrefab = Prefab("Prefabs/Point");
        Add<Image>(gui.pointPrefab);

        // Each step name is a child of the tutorial prefab, and all start inactive; the screen
        // print reports the first active one in this order.
        gui.tutorials = new[] { "drill", "fuel", "hull", "cargo", "cash", "records", "gas_station", "inventory", "settings" };
        Transform tutorial = Prefab("Prefabs/Tutorial");
        Add<Image>(tutorial);
        Add<Button>(tutorial);
        Animated(tutorial, true, true);
        Animated(AddImage(tutorial, "Next").transform, true, true);
        foreach (string step in gui.tutorials)
            Child(tutorial, step).gameObject.SetActive(false);
        AddImage(tutorial, "drill/Image-Left");
        AddImage(tutorial, "drill/Image-Right");

        AddText(Prefab("Prefabs/Market"), "Status");

        Transform tile = Prefab("Prefabs/Tile");
        Add<Tile>(tile);
        Add<SpriteRenderer>(tile);
        Add<BoxCollider2D>(tile).size = new Vector2(80, 80);

        foreach (string type in help["Tiles"].Keys)
        {
            // Each tile type gets a '<type>-Particle' prefab with particle system and renderer,
            // and a controller registered at Controllers/Tiles/<type> with an Explode state.
            Transform particle = Prefab("Prefabs/Tiles/" + type + "-Particle");
            Add<ParticleSystem>(particle);
            Add<ParticleSystemRenderer>(particle);
            Resources.Register("Controllers/Tiles/" + type, new AnimatorController().AddState("Explode", null, "Explode"));
        }
        foreach (string machine in help["Machines"].Keys)
            Resources.Register("Controllers/Machines/" + machine, new AnimatorController()
                .AddState("Teleport", "Teleporting", "Teleport", "FinishTeleport")
                .AddState("Rotate", "Rotate", "Flip")
                .AddState("Drilling-Down", "Drill-Down")
                .AddState("Fly", "Fly").AddLoop("Fly", "FlyLoop"));

        // GUI
        Child(g, "Area");
        Transform button = Animated(AddText(g, "Button").transform);
        // The building button starts at y -9999, off the screen; 'gui ButtonUp' is refused while
        // gui.Button() reports it hidden.
        button.localPosition = new Vector3(0, -9999, 0);
        gui.button = button.gameObject;
        Image bulb = AddImage(g, "Bulb");
        // Alpha 0 keeps the bulb invisible until its colour changes.
        bulb.color = new Color(1, 1, 1, 0);
        gui.bulb = Animated(bulb.transform, true, true).gameObject;

        gui.balances = Animated(Child(g, "Balances"));
        gui.board = Animated(AddImage(gui.balances, "Board").transform, true, true).gameObject;
        gui.screenFuel = AddImage(gui.balances, "Fuel");
        gui.screenHull = AddImage(gui.balances, "Hull");
        gui.screenMoney = AddText(gui.balances, "Player-Cash/Money");
        gui.screenVouchers = AddText(gui.balances, "Player-Cash/Vouchers");
        gui.screenScore = AddText(gui.balances, "Player-Records/Score");
        gui.screenAltitude = AddText(gui.balances, "Player-Records/Altitude");

        gui.interaction = Animated(Child(g, "Interaction"));
        foreach (string name in new[] { "Settings", "My-Inventory", "Drill-Left", "Drill-Right" })
            Child(gui.interaction, name);
        gui.screenCargo = AddImage(gui.interaction, "Radial-Cargo");

        gui.popup = Animated(Child(g, "Popup"));
        AddText(gui.popup, "Text");

        gui.warning = Animated(Child(g, "Warning"));
        foreach (string name in new[] { "Title", "Content", "Timer", "Offert/Pay/Value" })
            AddText(gui.warning, name);
        AddImage(gui.warning, "Offert/Pay/Icon");

        gui.loader = Child(g, "Loader");
        AddText(gui.loader, "Title").text = "Nematode";
        AddImage(gui.loader, "Progress/Circle");
        AddImage(gui.loader, "Progress/Radial");
        AddText(gui.loader, "Progress/Value");
        AddText(gui.loader, "Progress/Percent").text = "%";
        AddText(gui.loader, "Status");

        Transform menu = gui.menu = Animated(Child(g, "Menu"));
        AddText(menu, "Title");
        AddImage(menu, "Separator");
        gui.menuMoney = AddText(menu, "Balance/Money");
        gui.menuVouchers = AddText(menu, "Balance/Vouchers");
        AddText(menu, "Return/Label");
        Transform pages = Child(menu, "Pages");
        // Each of the five pages gets its own AnimationExtended; the page at local y 0 is the one
        // treated as shown.
        foreach (string name in new[] { "settings", "more_cash", "shop", "inventory", "quit" })
            Animated(Child(pages, name));
        // The Facebook text starts as 'Login to Facebook', and Mute is a radial progress whose
        // value the screen print turns into on or off.
        AddText(pages, "settings/Section-0/Scroll/Content/Facebook/Text").text = "Login to Facebook";
        Radial(pages, "settings/Section-0/Scroll/Content/Mute/Progress");
        // The help scroll's Content is itself animated, and its Points holder sits beside the
        // scroll, not inside it.
        HorizontalScroll scroll = Add<HorizontalScroll>(Child(pages, "settings/Section-1/Scroll"));
        scroll.content = Animated(Child(scroll.transform, "Content")).GetComponent<RectTransform>();
        scroll.points = Child(pages, "settings/Section-1/Points");
        // Items holders have their children listed as items and Area holders are skipped. Shop
        // Section-0 has Content but no Items holder, so entries placed there are listed directly.
        foreach (string path in new[] { "more_cash/Section-0/Scroll/Content/Items", "inventory/Section-0/Scroll/Content/Items",
            "more_cash/Section-0/Scroll/Content/Area", "inventory/Section-0/Scroll/Content/Area", "shop/Section-0/Scroll/Content",
            "shop/Section-1/Scroll/Content/Area", "inventory/Section-1/Scroll/Content/Area" })
            Child(pages, path);

        gui.phrases = new[] { "Great", "Well done", "Good choice", "Nice purchase", "Awesome" };
        gui.statuses = new[] { "Calibrating the drill", "Measuring the rocks", "Warming up the engine", "Counting the minerals" };
        gui.audioMenu = Clip("menu");
        gui.audioPurchase = Clip("purchase");
        gui.audioClick = Clip("click");
        gui.audioError = Clip("error");
        gui.audioDing = Clip("ding");

        // World
        Root("Environment");
        Add<SpriteRenderer>(Root("Sky"));
        Add<SpriteRenderer>(Root("Shell"));

        // The machine root gets its body and 60×60 collider, with AnimationExtended's rect flag
        // off. Its Graphic child sits 13 units to the left and carries the Animator, the sprite
        // and MachineGraphic, whose smoke is a ParticleSystem on a Smoke child.
        Transform m = Root("Machine");
        Add<Rigidbody2D>(m);
        Add<BoxCollider2D>(m).size = new Vector2(60, 60);
        Animated(m, false);
        Transform graphic = Child(m, "Graphic");
        Add<Animator>(graphic);
        Add<SpriteRenderer>(graphic);
        Animated(graphic, false).localPosition = new Vector3(-13, 0, 0);
        Add<MachineGraphic>(graphic).smoke = Add<ParticleSystem>(Child(graphic, "Smoke"));
        // Machine is added last, once Graphic and its components exist, and its exhaust is a
        // ParticleSystem on an Exhaust child.
        Add<Machine>(m).exhaust = Add<ParticleSystem>(Child(m, "Exhaust"));

        Add<Slot>(Root("Slot"));
        Transform gap = Root("Gap");
        for (int i = 0; i < 4; i++)
            Add<SpriteRenderer>(Child(gap, "Level-" + i)).gameObject.SetActive(false);

        Transform player = Root("Player");
        Add<Camera>(player);
        Add<Player>(player);
        // Environment's step is set to 1000 right after it is added, and the player carries eleven
        // AudioSources.
        Add<Environment>(player).step = 1000;
        for (int i = 0; i < 11; i++)
            Add<AudioSource>(player);
        Child(player, "Terrains");
        return gui;
    }
}
