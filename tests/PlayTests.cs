/*
 * Each test builds a Game on its own temporary data folder, types lines into it through Play, and
 * checks either the text from a "show" line or the Mirror and Unity objects directly. Game.Center
 * reads the letter under the mouse, so block checks first move the mouse to a cell, and '.' marks
 * an empty cell. "wait" lines let the network and UI settle between steps. Restart reuses the same
 * data folder, which is how persistence is checked.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Mirror;
using Mirror.SimpleWeb;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// One test for each thing a player does in the game, played through the launcher's scenes and typed lines.
public class PlayTests
{
    const string Ann = "name Ann";

    [Fact]
    public void DedicatedServerStartsWithSettingsMadeWithDefaults()
    {
        // No settings file is written here, so the file checked below must have been created by
        // the game from its defaults.
        using var game = new Game(settings: null, server: true);
        game.Play("wait 0.1");

        Assert.True(NetworkServer.active);
        Assert.False(NetworkClient.active);
        Assert.Equal(10, Object.FindObjectOfType<NetworkManager>().maxConnections);
        Assert.Equal(7778, Object.FindObjectOfType<SimpleWebTransport>().port);
        Assert.Contains("\"playerLimit\":10", File.ReadAllText(Path.Combine(game.Data, "server_settings.json")));
        Assert.NotEmpty(game.World().blocks);
    }

    [Fact]
    public void HostShowsLoadingProgressThenTheGame()
    {
        using var game = new Game();
        Assert.Contains("LoadingText #FFFFFFFF: Loading... (25%)", game.Play(Ann, "host", "show"));
        string shown = game.Play("wait 0.2", "show");
        Assert.DoesNotContain("Loading", shown);
        Assert.Contains("Welcome to the server, Ann!", shown);
        Assert.True(NetworkServer.active && NetworkClient.isHostClient);
    }

    [Fact]
    public void JoinReportsABadHostnameAndAFailedConnection()
    {
        using var game = new Game();
        Assert.Contains("ErrorText #FFFFFFFF: Invalid hostname", game.Play("join bad host", "show"));

        // Binding to port 0 lets the system pick a free port. The transport is pointed at that
        // port and the listener is stopped, so nothing answers there and the join is refused.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Object.FindObjectOfType<SimpleWebTransport>().port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Assert.Contains("ErrorText #FFFFFFFF: Connection refused", game.Play("join localhost", "show"));
        Assert.False(NetworkClient.active);
    }

    [Fact]
    public void DisconnectGoesBackToTheMenu()
    {
        using var game = new Game();
        // Play steps one frame more than the count Apply returns, so "wait 0" still advances a
        // frame after the disconnect.
        game.Play("host", "wait 0.5", "disconnect", "wait 0");
        Assert.DoesNotContain("PlayerCursor(Clone)", game.Play("show"));  // a cursor goes with its player
        game.Play("wait 0.2");
        string shown = game.Play("show");

        Assert.Contains("AddressField: [localhost]", shown);
        Assert.DoesNotContain("(Clone)", shown);
        Assert.False(NetworkServer.active || NetworkClient.active);
    }

    [Fact]
    public void NameAndColourFollowInTheMenuAndAreKeptAcrossRestarts()
    {
        using var game = new Game();
        // Colour parts run from 0 to 1, so "1 0 0" shows as opaque red, #FF0000FF.
        string shown = game.Play(Ann, "color 1 0 0", "show");
        Assert.Contains("image MenuCursor #FF0000FF", shown);
        Assert.Contains("image ColorPreview #FF0000FF", shown);

        // Restart relaunches with the same arguments and data folder, so only what the game saved
        // there survives.
        game.Restart();
        shown = game.Play("show");
        Assert.Contains("UsernameField: [Ann]", shown);
        Assert.Contains("image ColorPreview #FF0000FF", shown);
    }

    [Fact]
    public void WorldIsSentToTheClientAutosavedAndLoadedOnTheNextStart()
    {
        // An autosave interval of 1 with the 1.2 second wait below lets a save happen before the
        // world file is read.
        using var game = new Game(Game.SmallWorld + ",\"autoSaveInterval\":1");
        game.Play("host", "wait 0.2");
        WorldData first = game.World();
        Assert.Equal(first.blocks.Length, Object.FindObjectsOfType<Block>().Length);

        // Grass is the selected slot at start, so right-clicking here places grass.
        game.Play("mouse 0 36", "press Mouse1", "wait 1.2");
        Assert.Contains(game.World().blocks, b => b.coords.x == 0 && b.coords.y == 36 && b.blockName == "grass");

        game.Restart();
        // The same seed plus the saved grass show the world was loaded, not generated again.
        Assert.Equal('g', Game.Center(game.Play("host", "wait 0.2", "mouse 0 36", "show")));
        Assert.Equal(first.terrainSeed, game.World().terrainSeed);
    }

    [Fact]
    public void PlaceTheSelectedBlockThenBreakIt()
    {
        using var game = new Game();
        // Slot 3 holds stone. Mouse1 places at the cursor cell and Mouse0 breaks there.
        game.Play("host", "wait 0.2", "mouse 3 35", "press Alpha3");
        Assert.Equal('s', Game.Center(game.Play("press Mouse1", "show")));
        Assert.Equal('.', Game.Center(game.Play("press Mouse0", "show")));
    }

    [Fact]
    public void RefusedPlaceSaysSoInTheActivityLog()
    {
        using var game = new Game(permissions: "{\"defaultPermissions\":{\"placeBlocks\":false}}");
        string shown = game.Play("host", "wait 0.2", "mouse 3 35", "press Mouse1", "wait 0", "show");
        Assert.Equal('.', Game.Center(shown));
        Assert.Contains("You don't have permission to place blocks.", shown);
    }

    [Fact]
    public void ToolbarWrapsAroundAndHighlightsTheSelectedSlot()
    {
        using var game = new Game();
        // The highlighted slot is drawn as #FFFFFF80, and the block name is the fourth word of the
        // line after it.
        string Selected(string line) => game.Play(line, "show").Split('\n')
            .SkipWhile(l => !l.Contains("ToolbarSlot(Clone) #FFFFFF80")).ElementAt(1).Split(' ')[3];

        game.Play("host", "wait 0.2");
        Assert.Equal("grass", Selected("wait 0"));
        // The slots run grass, dirt, stone, so Q from the first slot wraps to the last, and E
        // wraps back.
        Assert.Equal("stone", Selected("press Q"));
        Assert.Equal("grass", Selected("press E"));
        Assert.Equal("dirt", Selected("press Alpha2"));
        Assert.Equal("stone", Selected("slot 3"));
    }

    [Fact]
    public void ChatWelcomesAndShowsMessagesInTheSendersColour()
    {
        using var game = new Game();
        // The chat's history is static: it lives as long as the process, so it may hold earlier games.
        string messages = game.Play(Ann, "color 1 0 0", "host", "wait 0.2", "chat hi there", "show").Split('\n').Single(l => l.StartsWith("text Messages"));
        // The sender's line is wrapped in a colour tag made from Ann's red.
        Assert.EndsWith("Welcome to the server, Ann! / <color=#FF0000><Ann> hi there</color>", messages);
    }

    [Fact]
    public void CameraMovesZoomsAndStaysInsideTheWorld()
    {
        using var game = new Game();
        game.Play("host", "wait 0.5");
        Camera camera = Camera.main;
        float size = camera.orthographicSize;

        game.Play("hold D", "wait 1", "release D");
        Assert.InRange(camera.transform.position.x, 4.9f, 5.3f);
        game.Play("scroll 2", "wait 1");
        Assert.InRange(camera.orthographicSize, size - 2.1f, size - 1.9f);
        // After two seconds of LeftShift the size is exactly 5, so zooming stops there.
        game.Play("hold LeftShift", "wait 2");
        Assert.Equal(5, camera.orthographicSize, 0.01f);

        game.Play("hold A", "wait 20");
        // The left view edge is held at -50.5. For example, with size 5 and aspect 2 the half
        // width is 10, so x ends at -(50 - 10 + 0.5) = -40.5.
        Assert.Equal(-(50 - camera.orthographicSize * camera.aspect + 0.5f), camera.transform.position.x, 0.01f);
    }

    [Fact]
    public void CursorsFollowTheMouseInThePlayersColour()
    {
        using var game = new Game();
        string shown = game.Play("color 0 0 1", "host", "wait 1", "mouse 2 33", "wait 1", "show");
        // The cursor is listed in screen pixels, so its expected place comes from projecting the
        // world cell through the main camera.
        Vector3 screen = Camera.main.WorldToScreenPoint(new Vector3(2, 33));

        Assert.Contains("image Player(Clone) #0000FFFF at 2,33", shown);
        Assert.Contains($"image PlayerCursor(Clone) #0000FFFF at {screen.x:0.#},{screen.y:0.#}", shown);
        Assert.DoesNotContain("image PlayerCursor #", shown);
    }

    [Fact]
    public void ActivityLogKeepsLogLimitLinesNoneTwiceInARowAndLetsThemGo()
    {
        using var game = new Game(permissions: "{\"defaultPermissions\":{\"placeBlocks\":false,\"breakBlocks\":false}}");
        game.Play("host", "wait 0.2");
        // Each round gives place, place, break refusals, and the repeated place is dropped. Three
        // rounds give six lines in turn, of which five are kept.
        for (int i = 0; i < 3; i++) game.Play("mouse 3 35", "press Mouse1", "press Mouse1", "mouse 0 15", "press Mouse0");
        string[] lines = game.Play("wait 0", "show").Split('\n').Single(l => l.StartsWith("text ActivityLog")).Trim().Split(" / ")[1..];

        Assert.Equal(5, lines.Length);
        Assert.All(lines.Zip(lines[1..]), pair => Assert.NotEqual(pair.First, pair.Second));
        Assert.EndsWith("break blocks.</color>", lines[^1]);
        // After 5.1 seconds every line has expired and the log element is no longer listed.
        Assert.DoesNotContain("text ActivityLog", game.Play("wait 5.1", "show"));
    }

    [Fact]
    public void F1CyclesAllThenImportantThenNoUi()
    {
        using var game = new Game();
        game.Play("host", "wait 0.2");

        // PlayerUI applies a mode in the frame after the key.
        string shown = game.Play("press F1", "wait 0", "show");
        Assert.DoesNotContain("ToolbarSlot", shown);
        Assert.Contains("Welcome", shown);
        Assert.DoesNotContain("Welcome", game.Play("press F1", "wait 0", "show"));
        Assert.Contains("ToolbarSlot", game.Play("press F1", "wait 0", "show"));
    }
}
