// The host, standing in for the Unity player and the scene: runs the frames, reads typed commands and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the game from the console: it builds the scene, runs one frame and prints the screen,
/// then handles each input line. For each line it runs the ';'-separated commands, then runs as
/// many frames as the longest of them asked for, then prints the screen again. Commands reach the
/// game by reflection on GameGUI and Machine, by invoking a button found in the open menu section,
/// or through the Input, scroll and pause hooks. Commands that act through the screen are refused
/// while an overlay covers it. Errors from commands and frames are printed, and end of input or a
/// quit request ends the process through Quit.
/// </summary>
static class Program
{
    const int Frames = 35;
    const string Help = @"commands (each runs 35 frames = 0.7 s, then prints the screen):
  gui <method> [args]   a public GameGUI method (Settings, Mute, MoreCash, MyInventory, MyCargo, Return, Parts speed,
                        Skills, Inventory, Help artifacts, Pack <id>, NoAds no_ads, FacebookLogin, ButtonUp, Repairfill,
                        TutorialNext, Section 0, Quit...)
  click <item>          the button of the item of that name in the open menu page
  scroll <page>         the help pages' scroll (settings/Section-1/Scroll) moves to that page
  machine <method> [n]  AreaDown, AreaUp, Drill <n> (0 none, 1 left, 2 down, 3 right), MagicFree, MagicPay
  tilt <x>              the device's tilt (Input.acceleration.x)
  back                  the back key (Escape) for one frame
  wait <seconds>        runs seconds/0.02 frames
  pause | resume        the application is paused / resumed
  quit                  quits (as the end of input does)
  a ; b                 commands joined by ';' run in the same frame (quick taps)";

    static GameGUI gui;
    static string last;

    static int Main(string[] args)
    {
        // Invariant culture makes float.Parse, double.Parse, Convert.ChangeType and the printed
        // numbers use '.' on any locale, so 'tilt 0.5' parses the same everywhere.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Saved state goes under the first argument, or a .nematode folder in the user's home;
        // CreateDirectory makes it if it is missing and returns its full path.
        string data = args.Length > 0 ? args[0] : Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".nematode");
        Application.persistentDataPath = Directory.CreateDirectory(data).FullName;
        // The screen size and density are fixed before the scene is built.
        Screen.width = 480;
        Screen.height = 800;
        Screen.dpi = 160;
        gui = Scene.Build();
        // The first screen shows the scene after one frame.
        Run(1);
        Print();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // -1 marks a line on which no command asked for frames, such as an empty, help-only or
            // unknown-only line: such a line runs nothing and prints no screen.
            int frames = -1;
            // Clearing the last error lets a message already printed on the previous line print
            // again on this one.
            last = null;
            // Commands joined by ';' run in the same frame, as quick taps do.
            foreach (string command in line.Split(';'))
            {
                // RemoveEmptyEntries tolerates extra spaces, and a blank part between two ';' is
                // skipped.
                string[] w = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0)
                    continue;
                int run = Frames;
                try
                {
                    // Only commands that act through the screen check for a covering overlay;
                    // tilt, back, wait, pause and resume go through regardless.
                    if (w[0] is "gui" or "click" or "scroll" or "machine")
                        Covered(w);
                    switch (w[0])
                    {
                        case "help": Console.WriteLine(Help); continue;
                        case "gui":
                            // The building button is slid off the screen away from a building, the Return button closes with its menu.
                            if (w[1] == "ButtonUp" && !gui.Button() || w[1] == "Return" && !gui.Menu())
                                throw new InvalidOperationException(w[1] == "Return" ? "no menu is open" : "the button is not shown");
                            // For example 'gui Section 0' calls GameGUI.Section with the text '0'
                            // converted to its parameter's type.
                            Call(gui, w);
                            break;
                        // Machine methods are called the same way on the Machine component of
                        // Utilities.MACHINE; 'machine Drill 2' passes 2.
                        case "machine": Call(Utilities.MACHINE.GetComponent<Machine>(), w); break;
                        case "click":
                            // Only the section now shown in the visible page is searched, and the
                            // first item whose object name matches is taken.
                            Transform item = Items(Section()).FirstOrDefault(t => t.name == w[1]);
                            if (item == null)
                                throw new ArgumentException("no item " + w[1] + " in the open menu");
                            // Invoking onClick runs the button's listeners directly.
                            item.GetComponent<Button>().onClick.Invoke();
                            break;
                        // A missing or unparsable page number throws and is printed as an error,
                        // and the line still runs its frames.
                        case "scroll": Scroll().MoveTo(int.Parse(w[1])); break;
                        // Only x is set, and the tilt stays until another tilt command changes it.
                        case "tilt": Input.acceleration = new Vector3(float.Parse(w[1]), 0, 0); break;
                        // PressKey only queues the key; GetKeyDown reports it once Input.Begin
                        // swaps the queue in, until Input.End clears it.
                        case "back": Input.PressKey(KeyCode.Escape); break;
                        // At 0.02 s a frame, 'wait 1' gives 50 frames, while 'wait 0.01' gives
                        // 0.5, which Math.Round takes to even, 0. A count of 0 still prints the
                        // screen.
                        case "wait": run = (int)Math.Round(double.Parse(w[1]) / 0.02); break;
                        case "pause": PlayerLoop.Pause(true); break;
                        case "resume": PlayerLoop.Pause(false); break;
                        // quit ends at once: later commands on the line and the line's frames are
                        // skipped.
                        case "quit": return Quit();
                        // An unknown word is reported rather than thrown, and, like help, it adds
                        // no frames.
                        default: Console.WriteLine("error: unknown command " + w[0] + " (try help)"); continue;
                    }
                }
                catch (Exception e)
                {
                    // A failed command still counts its frames below, so the screen is printed
                    // after it.
                    Error(e);
                }
                // The line runs the longest of its commands' frames.
                frames = Math.Max(frames, run);
            }
            if (frames < 0)
                continue;
            Run(frames);
            Print();
        }
        return Quit();
    }

    /// <summary>
    /// Each frame runs in its own try, so an exception is printed and later frames still run. A
    /// quit requested during a frame ends the process right after that frame, with Quit's exit
    /// code.
    /// </summary>
    static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            try
            {
                PlayerLoop.Frame();
            }
            catch (Exception e)
            {
                Error(e);
            }
            if (PlayerLoop.QuitRequested)
                System.Environment.Exit(Quit());
        }
    }

    /// <summary>
    /// Errors from the player loop's shutdown are printed, not thrown, and 0 is always returned,
    /// the exit code of both quit paths.
    /// </summary>
    static int Quit()
    {
        try
        {
            PlayerLoop.Quit();
        }
        catch (Exception e)
        {
            Error(e);
        }
        return 0;
    }

    /// <summary>
    /// Reflection wraps an invoked method's exception in TargetInvocationException, and unwrapping
    /// shows the real type and message. A message equal to the last one printed is dropped, so an
    /// error thrown every frame prints once per input line.
    /// </summary>
    static void Error(Exception e)
    {
        while (e is TargetInvocationException && e.InnerException != null)
            e = e.InnerException;
        string text = "error: " + e.Message + " (" + e.GetType().Name + ")";
        if (text != last)
            Console.WriteLine(text);
        last = text;
    }

    // The loader, the market notice and the tutorial cover the whole screen: taps reach only them.
    static void Covered(string[] w)
    {
        // The loader is checked first, then the market notice, then the tutorial, and the first
        // cover found is named. Under the tutorial only 'gui TutorialNext' passes. The market
        // notice or tutorial counts as up while a GUI child of that name exists, whether or not it
        // is active.
        string cover = gui.Loader() ? "the loader" : gui.transform.Find("Market") != null ? "the market notice"
            : gui.transform.Find("Tutorial") != null && w[0] + w[1] != "guiTutorialNext" ? "the tutorial" : null;
        if (cover != null)
            throw new InvalidOperationException(cover + " covers the screen");
    }

    // Calls the public method of that name whose parameter count fits, each argument converted to its parameter's type.
    static void Call(object target, string[] w)
    {
        string[] a = w.Skip(2).ToArray();
        // DeclaredOnly leaves out inherited members. A method qualifies when it has at least as
        // many parameters as arguments and no more required ones than that. The one with the
        // fewest parameters wins, so with no arguments a parameterless overload beats one with
        // optional parameters.
        MethodInfo method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            .Where(m => m.Name == w[1] && m.GetParameters().Length >= a.Length && m.GetParameters().Count(p => !p.IsOptional) <= a.Length)
            .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
        if (method == null)
            throw new MissingMethodException(target.GetType().Name, w[1]);
        // Each given argument goes through Convert.ChangeType, and every later parameter takes its
        // declared default. Text that does not convert throws before the method runs.
        object result = method.Invoke(target, method.GetParameters()
            .Select((p, i) => i < a.Length ? Convert.ChangeType(a[i], p.ParameterType) : p.DefaultValue).ToArray());
        if (method.ReturnType != typeof(void))
            Console.WriteLine("= " + result);
    }

    /// <summary>
    /// The page whose local y is exactly 0 counts as the shown one; if no page is at 0, null is
    /// returned.
    /// </summary>
    static Transform Page()
    {
        if (!gui.Menu())
            throw new InvalidOperationException("no menu is open");
        foreach (Transform page in gui.menu.Find("Pages"))
            if (page.localPosition.y == 0)
                return page;
        return null;
    }

    /// <summary>
    /// When the menu's Return label reads 'Back', the page is taken to show its Section-1;
    /// otherwise Section-0.
    /// </summary>
    static Transform Section()
    {
        Transform page = Page();
        return page.Find(Text(gui.menu, "Return/Label") == "Back" ? "Section-1" : "Section-0");
    }

    /// <summary>
    /// The help scroll is found by its fixed path under the settings page, whether or not that page
    /// is shown.
    /// </summary>
    static HorizontalScroll Scroll()
    {
        return gui.menu.Find("Pages/settings/Section-1/Scroll").GetComponent<HorizontalScroll>();
    }

    /// <summary>
    /// A child named 'Items' is a holder whose own children are listed one by one, 'Area' is
    /// skipped, and any other child is an item itself. A null section, or one without
    /// Scroll/Content, yields nothing.
    /// </summary>
    static IEnumerable<Transform> Items(Transform section)
    {
        Transform content = section == null ? null : section.Find("Scroll/Content");
        if (content == null)
            yield break;
        foreach (Transform child in content)
            if (child.name == "Items")
                foreach (Transform item in child)
                    yield return item;
            else if (child.name != "Area")
                yield return child;
    }

    /// <summary>
    /// A missing object or Text component throws, which stops Print at that point.
    /// </summary>
    static string Text(Transform root, string path)
    {
        return root.Find(path).GetComponent<Text>().text;
    }

    /// <summary>
    /// Returns '-' when GameObject.Find gives nothing, otherwise the world x and y rounded, as
    /// '12,-340'.
    /// </summary>
    static string Position(string path)
    {
        GameObject o = GameObject.Find(path);
        return o == null ? "-" : Mathf.RoundToInt(o.transform.position.x) + "," + Mathf.RoundToInt(o.transform.position.y);
    }

    /// <summary>
    /// Each channel is scaled to 0–255, rounded and written as two hex digits: (1, 0, 0) gives
    /// FF0000.
    /// </summary>
    static string Hex(Transform t)
    {
        Color c = t.renderer.material.color;
        return Mathf.RoundToInt(c.r * 255).ToString("X2") + Mathf.RoundToInt(c.g * 255).ToString("X2") + Mathf.RoundToInt(c.b * 255).ToString("X2");
    }

    /// <summary>
    /// The screen text is gathered first and written at the end. If an exception interrupts it, the
    /// error line is printed first, then the lines gathered before it.
    /// </summary>
    static void Print()
    {
        StringBuilder o = new StringBuilder("--- screen ---\n");
        void Line(string key, object value) => o.Append(key + ": " + value + "\n");
        // Texts under an inactive parent are left out, while the fuel, hull and cargo fill amounts
        // are always printed.
        void Shown(string key, Text text) { if (text.gameObject.activeInHierarchy) Line(key, text.text); }
        try
        {
            Shown("money", gui.screenMoney);
            Shown("vouchers", gui.screenVouchers);
            Shown("score", gui.screenScore);
            Shown("altitude", gui.screenAltitude);
            Line("fuel", gui.screenFuel.fillAmount.ToString("0.00"));
            Line("hull", gui.screenHull.fillAmount.ToString("0.00"));
            Line("cargo", gui.screenCargo.fillAmount.ToString("0.00"));
            Vector3 position = Utilities.MACHINE.position;
            Line("machine", Mathf.RoundToInt(position.x) + " " + Mathf.RoundToInt(position.y));
            Line("scenery", "clouds " + Position("Environment/Cloud-0") + " " + Position("Environment/Cloud-1")
                + " | terrains " + Position("Player/Terrains/Terrain-0") + " " + Position("Player/Terrains/Terrain-1")
                + " | sky " + Hex(Utilities.SKY) + " | shell " + Hex(Utilities.SHELL));
            // The progress value is printed followed by '%' and the status text.
            if (gui.Loader())
                Line("loader", Text(gui.loader, "Progress/Value") + "% " + Text(gui.loader, "Status"));
            if (gui.Button())
                Line("button", gui.button.GetComponent<Text>().text);
            if (gui.Bulb())
                Line("bulb", "on");
            if (gui.Popup())
                Line("popup", Text(gui.popup, "Text"));
            if (gui.Warning())
                Line("warning", Text(gui.warning, "Title") + " | " + Text(gui.warning, "Content") + " | " + Text(gui.warning, "Timer"));
            // The market notice and tutorial are found by name as GUI children, the same test
            // Covered uses.
            Transform market = gui.transform.Find("Market");
            if (market != null)
                Line("market", Text(market, "Status"));
            Transform tutorial = gui.transform.Find("Tutorial");
            // Names the first step in gui.tutorials whose own object is active, or '-' when none
            // is.
            if (tutorial != null)
                Line("tutorial", gui.tutorials.FirstOrDefault(s => tutorial.Find(s).gameObject.activeSelf) ?? "-");
            if (gui.Menu())
            {
                Line("menu", Text(gui.menu, "Title") + " [" + Text(gui.menu, "Return/Label") + "]");
                Transform section = Section();
                // The settings page is printed from its fixed controls instead of an item list:
                // Section-0 holds mute and social, and Section-1 holds the help pages.
                if (section != null && section.parent.name == "settings")
                {
                    if (section.name == "Section-0")
                    {
                        // A RadialProgress value above 0 prints mute as off; 0 or less prints it
                        // as on.
                        Line("mute", section.Find("Scroll/Content/Mute/Progress").GetComponent<RadialProgress>().value > 0 ? "off" : "on");
                        Line("social", Text(section, "Scroll/Content/Facebook/Text"));
                    }
                    else
                    {
                        HorizontalScroll scroll = Scroll();
                        Transform info = scroll.content.Find("Info-" + scroll.index);
                        // Prints scroll.index, then the number of content children, then the title
                        // of Info-<index>, or '-' when no child has that name.
                        Line("help", scroll.index + "/" + scroll.content.childCount + " " + (info == null ? "-" : Text(info, "Title")));
                    }
                }
                else
                    foreach (Transform item in Items(section))
                    {
                        Transform price = item.Find("Price");
                        // A price at x -9999 or below counts as hidden and prints empty, as does
                        // an item without a Price.
                        Line("item", item.name + " | " + Text(item, "Title") + " | " + Text(item, "Description") + " | "
                            + (price != null && price.localPosition.x > -9999 ? Text(price, "Value") : "") + " | " + Text(item, "Progress/Value"));
                    }
            }
        }
        catch (Exception e)
        {
            Error(e);
        }
        Console.Write(o + "---\n");
    }
}
