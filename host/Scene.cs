// The host, standing in for the Unity player and the scene: builds in code the objects, prefabs and controllers the scripts find.
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

static class Scene
{
    // Finds or makes each object of the path under root.
    static Transform P(Transform root, string path)
    {
        Transform t = root;
        foreach (string name in path.Split('/'))
        {
            Transform child = t.Find(name);
            if (child == null)
            {
                child = new GameObject(name).transform;
                child.SetParent(t, false);
            }
            t = child;
        }
        return t;
    }

    static T C<T>(Transform t) where T : Component, new() { return t.gameObject.AddComponent<T>(); }

    static Transform R(string name) { return new GameObject(name).transform; }

    static Transform Prefab(string path)
    {
        GameObject o = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
        Resources.Register(path, o);
        return o.transform;
    }

    static Transform A(Transform t, bool rect = true, bool graphic = false)
    {
        AnimationExtended a = C<AnimationExtended>(t);
        a.rect = rect;
        a.graphic = graphic;
        return t;
    }

    static Text T(Transform root, string path) { return C<Text>(P(root, path)); }

    static Image I(Transform root, string path) { return C<Image>(P(root, path)); }

    static Transform Radial(Transform root, string path)
    {
        Transform t = P(root, path);
        I(t, "Radial").fillAmount = 0;
        T(t, "Value");
        T(t, "Percent");
        C<RadialProgress>(t);
        return t;
    }

    static AudioClip Clip(string name) { return Resources.Load("Audios/GUI/" + name) as AudioClip; }

    public static GameGUI Build()
    {
        Transform g = new GameObject("GUI").transform;
        GameGUI gui = C<GameGUI>(g);
        JSONNode help = JSON.Parse((Resources.Load("Texts/Help") as TextAsset).text);

        // Prefabs and controllers
        Transform item = Prefab("Prefabs/Item");
        C<Button>(item);
        T(item, "Title");
        T(item, "Description");
        I(item, "Icon");
        I(item, "Price/Icon");
        T(item, "Price/Value");
        Radial(item, "Progress");
        gui.itemPrefab = item;

        Transform info = Prefab("Prefabs/Info");
        I(info, "Icon");
        T(info, "Title");
        T(info, "Description");
        gui.infoPrefab = info;

        gui.pointPrefab = Prefab("Prefabs/Point");
        C<Image>(gui.pointPrefab);

        gui.tutorials = new[] { "drill", "fuel", "hull", "cargo", "cash", "records", "gas_station", "inventory", "settings" };
        Transform tutorial = Prefab("Prefabs/Tutorial");
        C<Image>(tutorial);
        C<Button>(tutorial);
        A(tutorial, true, true);
        A(I(tutorial, "Next").transform, true, true);
        foreach (string step in gui.tutorials)
            P(tutorial, step).gameObject.SetActive(false);
        I(tutorial, "drill/Image-Left");
        I(tutorial, "drill/Image-Right");

        T(Prefab("Prefabs/Market"), "Status");

        Transform tile = Prefab("Prefabs/Tile");
        C<Tile>(tile);
        C<SpriteRenderer>(tile);
        C<BoxCollider2D>(tile).size = new Vector2(80, 80);

        foreach (string type in help["Tiles"].Keys)
        {
            Transform particle = Prefab("Prefabs/Tiles/" + type + "-Particle");
            C<ParticleSystem>(particle);
            C<ParticleSystemRenderer>(particle);
            Resources.Register("Controllers/Tiles/" + type, new AnimatorController().AddState("Explode", null, "Explode"));
        }
        foreach (string machine in help["Machines"].Keys)
            Resources.Register("Controllers/Machines/" + machine, new AnimatorController()
                .AddState("Teleport", "Teleporting", "Teleport", "FinishTeleport")
                .AddState("Rotate", "Rotate", "Flip")
                .AddState("Drilling-Down", "Drill-Down")
                .AddState("Fly", "Fly").AddLoop("Fly", "FlyLoop"));

        // GUI
        P(g, "Area");
        Transform button = A(T(g, "Button").transform);
        button.localPosition = new Vector3(0, -9999, 0);
        gui.button = button.gameObject;
        Image bulb = I(g, "Bulb");
        bulb.color = new Color(1, 1, 1, 0);
        gui.bulb = A(bulb.transform, true, true).gameObject;

        gui.balances = A(P(g, "Balances"));
        gui.board = A(I(gui.balances, "Board").transform, true, true).gameObject;
        gui.screenFuel = I(gui.balances, "Fuel");
        gui.screenHull = I(gui.balances, "Hull");
        gui.screenMoney = T(gui.balances, "Player-Cash/Money");
        gui.screenVouchers = T(gui.balances, "Player-Cash/Vouchers");
        gui.screenScore = T(gui.balances, "Player-Records/Score");
        gui.screenAltitude = T(gui.balances, "Player-Records/Altitude");

        gui.interaction = A(P(g, "Interaction"));
        foreach (string name in new[] { "Settings", "My-Inventory", "Drill-Left", "Drill-Right" })
            P(gui.interaction, name);
        gui.screenCargo = I(gui.interaction, "Radial-Cargo");

        gui.popup = A(P(g, "Popup"));
        T(gui.popup, "Text");

        gui.warning = A(P(g, "Warning"));
        foreach (string name in new[] { "Title", "Content", "Timer", "Offert/Pay/Value" })
            T(gui.warning, name);
        I(gui.warning, "Offert/Pay/Icon");

        gui.loader = P(g, "Loader");
        T(gui.loader, "Title").text = "Nematode";
        I(gui.loader, "Progress/Circle");
        I(gui.loader, "Progress/Radial");
        T(gui.loader, "Progress/Value");
        T(gui.loader, "Progress/Percent").text = "%";
        T(gui.loader, "Status");

        Transform menu = gui.menu = A(P(g, "Menu"));
        T(menu, "Title");
        I(menu, "Separator");
        gui.menuMoney = T(menu, "Balance/Money");
        gui.menuVouchers = T(menu, "Balance/Vouchers");
        T(menu, "Return/Label");
        Transform pages = P(menu, "Pages");
        foreach (string name in new[] { "settings", "more_cash", "shop", "inventory", "quit" })
            A(P(pages, name));
        T(pages, "settings/Section-0/Scroll/Content/Facebook/Text").text = "Login to Facebook";
        Radial(pages, "settings/Section-0/Scroll/Content/Mute/Progress");
        HorizontalScroll scroll = C<HorizontalScroll>(P(pages, "settings/Section-1/Scroll"));
        scroll.content = A(P(scroll.transform, "Content")).GetComponent<RectTransform>();
        scroll.points = P(pages, "settings/Section-1/Points");
        foreach (string path in new[] { "more_cash/Section-0/Scroll/Content/Items", "inventory/Section-0/Scroll/Content/Items",
            "more_cash/Section-0/Scroll/Content/Area", "inventory/Section-0/Scroll/Content/Area", "shop/Section-0/Scroll/Content",
            "shop/Section-1/Scroll/Content/Area", "inventory/Section-1/Scroll/Content/Area" })
            P(pages, path);

        gui.phrases = new[] { "Great", "Well done", "Good choice", "Nice purchase", "Awesome" };
        gui.statuses = new[] { "Calibrating the drill", "Measuring the rocks", "Warming up the engine", "Counting the minerals" };
        gui.audioMenu = Clip("menu");
        gui.audioPurchase = Clip("purchase");
        gui.audioClick = Clip("click");
        gui.audioError = Clip("error");
        gui.audioDing = Clip("ding");

        // World
        R("Environment");
        C<SpriteRenderer>(R("Sky"));
        C<SpriteRenderer>(R("Shell"));

        Transform m = R("Machine");
        C<Rigidbody2D>(m);
        C<BoxCollider2D>(m).size = new Vector2(60, 60);
        A(m, false);
        Transform graphic = P(m, "Graphic");
        C<Animator>(graphic);
        C<SpriteRenderer>(graphic);
        A(graphic, false).localPosition = new Vector3(-13, 0, 0);
        C<MachineGraphic>(graphic).smoke = C<ParticleSystem>(P(graphic, "Smoke"));
        C<Machine>(m).exhaust = C<ParticleSystem>(P(m, "Exhaust"));

        C<Slot>(R("Slot"));
        Transform gap = R("Gap");
        for (int i = 0; i < 4; i++)
            C<SpriteRenderer>(P(gap, "Level-" + i)).gameObject.SetActive(false);

        Transform player = R("Player");
        C<Camera>(player);
        C<Player>(player);
        C<Environment>(player).step = 1000;
        for (int i = 0; i < 11; i++)
            C<AudioSource>(player);
        P(player, "Terrains");
        return gui;
    }
}
