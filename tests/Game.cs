using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The game's static state lives for the whole process, as in one Unity player: one game at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A game started by the launcher on a fresh data folder; typed lines are applied a frame each, without pacing.
sealed class Game : IDisposable
{
    /// <summary>
    /// A JSON fragment without its outer braces; the constructor wraps it, so a test can append
    /// more settings after a comma.
    /// </summary>
    public const string SmallWorld = "\"terrainGen\":{\"worldWidth\":100,\"worldHeight\":60}";
    public readonly string Data = Directory.CreateTempSubdirectory("blockworld").FullName;
    readonly string[] args;

    public Game(string settings = SmallWorld, string permissions = null, bool server = false)
    {
        Console.SetError(TextWriter.Null);
        // With null settings no file is written, and the game writes its own defaults to this
        // path.
        if (settings != null) File.WriteAllText(Path.Combine(Data, "server_settings.json"), "{" + settings + "}");
        if (permissions != null) File.WriteAllText(Path.Combine(Data, "player_permissions.json"), permissions);
        args = server ? ["--server", "--data", Data] : ["--data", Data];
        Launcher.Start(args);
    }

    public string Play(params string[] lines)
    {
        var output = new StringWriter();
        foreach (string line in lines)
            for (int frames = Launcher.Apply(line, output); frames >= 0; frames--) Engine.Step(Launcher.FrameTime);
        return output.ToString();
    }

    public void Restart()
    {
        // The data folder is kept, so the next start reads the files this run saved.
        Engine.Quit();
        Launcher.Start(args);
    }

    public WorldData World() => WorldData.LoadFromFile(Path.Combine(Data, "world"));

    // The letter of the block under the mouse in the last "show".
    public static char Center(string shown) => shown.Split('\n').SkipWhile(l => !l.StartsWith("blocks around")).ElementAt(3)[2];

    public void Dispose()
    {
        Engine.Quit();
        Directory.Delete(Data, true);
    }
}
