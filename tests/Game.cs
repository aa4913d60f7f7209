using System.Diagnostics;

// Runs the start (the host) in a process of its own, on a data folder of its own, with typed commands,
// and reads back the screens it prints. "sleep <ms>" lets real time pass between two commands.
public sealed class Game
{
    /// <summary>
    /// One temp folder serves the whole test run and is removed when the process exits. Each Game
    /// gets its own numbered folder under it.
    /// </summary>
    static readonly string Root = Directory.CreateTempSubdirectory("nematode-").FullName;
    static int count;
    /// <summary>
    /// Interlocked keeps the numbers distinct when tests build games in parallel.
    /// </summary>
    public readonly string Data = Directory.CreateDirectory(Path.Combine(Root, Interlocked.Increment(ref count).ToString())).FullName;

    static Game() => AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(Root, true);
    public string Output = "";
    // The error lines of refused taps that a test expects; any other error fails it.
    public string[] Refused = { };

    // A game started once, its tutorial closed, quit and saved, as a returning player has it.
    public static Game Saved()
    {
        Game game = new Game();
        game.Run("wait 3", "gui TutorialNext", "gui TutorialNext", "gui TutorialNext", "gui TutorialNext", "gui TutorialNext",
            "gui TutorialNext", "gui TutorialNext", "gui TutorialNext", "gui TutorialNext");
        Assert.DoesNotContain("tutorial:", game.Screen);
        return game;
    }

    public string Run(params string[] commands)
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
        start.ArgumentList.Add(Data);
        using Process host = Process.Start(start);
        // Both pipes are drained while commands are written, so the host never blocks on a full
        // output or error pipe.
        Task<string> output = host.StandardOutput.ReadToEndAsync();
        Task<string> errors = host.StandardError.ReadToEndAsync();
        foreach (string command in commands)
            if (command.StartsWith("sleep "))
                Thread.Sleep(int.Parse(command[6..]));
            else
                host.StandardInput.WriteLine(command);
        // Closing input ends the commands. The host must then quit within two minutes.
        host.StandardInput.Close();
        Assert.True(host.WaitForExit(120000), "the game did not quit");
        Output = output.Result;
        // A script's exception is logged, as Unity logs it, and fails the run.
        Assert.Equal("", errors.Result);
        Assert.All(Output.Split('\n').Where(l => l.StartsWith("error:")), l => Assert.Contains(l, Refused));
        return Output;
    }

    /// <summary>
    /// Screens[0] is the text before the first marker and Screens[1] the screen at start, so the
    /// screen after the nth command is Screens[n + 1].
    /// </summary>
    public string[] Screens => Output.Split("--- screen ---");

    public string Screen => Screens[^1];

    /// <summary>
    /// The first line starting with "key: " gives the rest, so "fuel: 0.57" gives "0.57". The
    /// result is null when no line matches.
    /// </summary>
    public static string Line(string screen, string key) =>
        screen.Split('\n').FirstOrDefault(l => l.StartsWith(key + ": "))?[(key.Length + 2)..];

    public string this[string key] => Line(Screen, key);

    // The saved game's value of a key, as the game keeps it, changed before the next start.
    public void Save(string key, string value)
    {
        string file = Path.Combine(Data, "soomla.kv");
        // Earlier lines of the key are dropped first, so the key is held once. The file must
        // already exist, so a first Run comes before this.
        List<string> lines = File.ReadAllLines(file).Where(l => !l.StartsWith(key + "=")).ToList();
        lines.Add(key + "=" + value);
        File.WriteAllLines(file, lines);
    }

    // The machine's position on a screen.
    public static int[] Machine(string screen) => Line(screen, "machine").Split(' ').Select(int.Parse).ToArray();

    // A good bought and equipped, or a balance, as the store keeps them.
    public void Own(string good)
    {
        Save("balance." + good, "1");
        Save("equipped." + good, "true");
    }

    // The saved ground of level 0: the tile at column x, row y becomes that type.
    public void Ground(int x, int y, int type)
    {
        string file = Path.Combine(Data, "highlands_valley_0.exp");
        File.WriteAllLines(file, File.ReadAllLines(file).Select(l => l.StartsWith(x + "-" + y + "=") ? x + "-" + y + "=" + type + ":0" : l));
    }
}
