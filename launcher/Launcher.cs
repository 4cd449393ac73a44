// The Unity player's part for this game: builds the scenes and prefabs that the Unity editor holds,
// runs the frames, and turns typed lines into what a player does (see README.md for the lines).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mirror;
using Mirror.SimpleWeb;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Launcher
{
    /// <summary>
    /// One frame is 1/60 s of game time; the loop below also paces real time by it, and "wait"
    /// turns seconds into frames with it.
    /// </summary>
    public const float FrameTime = 1 / 60f;

    /// <summary>
    /// Input is read on a background task into a queue so the frame loop never blocks on the
    /// console; each pass of the loop applies at most one line and steps exactly one frame.
    /// </summary>
    public static void Main(string[] args)
    {
        Start(args);
        // The reader task only adds and the loop only takes without blocking, so a frame with no
        // line waiting still runs.
        var lines = new BlockingCollection<string>();
        Task.Run(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) lines.Add(line);
            // Marking the queue complete at end of input lets the loop stop once every queued line
            // has been taken.
            lines.CompleteAdding();
        });

        // Frames still to run before the next line is taken; Apply sets it for "wait", and frames
        // keep stepping while it counts down.
        int wait = 0;
        var clock = Stopwatch.StartNew();
        // frame counts passes from 1, so pass n is due n / 60 s after the clock started: pass 3 is
        // due at 50 ms.
        for (long frame = 1; ; frame++)
        {
            if (wait > 0) wait--;
            else if (lines.TryTake(out string line))
            {
                // quit leaves before that frame is stepped, and Engine.Quit below still runs.
                if (line.Trim() == "quit") break;
                wait = Apply(line, Console.Out);
            }
            else if (lines.IsCompleted) break;

            Engine.Step(FrameTime);
            // Milliseconds the loop is ahead of real time, truncated: pass 3, due at 50 ms with
            // the clock at 42 ms, sleeps 8 ms; when behind, the next frame runs at once, so slow
            // frames are caught up rather than skipped.
            int ahead = (int)(frame * FrameTime * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0) Thread.Sleep(ahead);
        }
        Engine.Quit();
    }

    public static void Start(string[] args)
    {
        // "--data <dir>" picks the folder for Application.dataPath; without it the working
        // directory is used, and the folder is created if absent.
        int data = Array.IndexOf(args, "--data");
        Application.dataPath = Path.GetFullPath(data >= 0 ? args[data + 1] : ".");
        Directory.CreateDirectory(Application.dataPath);
        // "--server" sets the menu's ServerStarter to launch always; otherwise it is told not to
        // launch.
        var launch = args.Contains("--server") ? ServerStarter.LaunchType.LaunchAlways : ServerStarter.LaunchType.DontLaunch;

        // Filled in by the asset callback and read later by the scene builders, which run on scene
        // loads after it.
        Player player = null;
        UIToolbarSlot slot = null;
        // Engine.Start runs this callback with building set, so no Awake is sent while the trees
        // are assembled; each Engine.Prefab call then takes its tree out of the scene, so these
        // templates are never updated or returned by FindObjectsOfType.
        Engine.Start(typeof(Player).Assembly, () =>
        {
            // The blocks become the player's toolbar in this order; the first letters of their
            // names, g, d and s, are what Show prints for them.
            Block[] blocks = new[] { "grass", "dirt", "stone" }.Select(BlockPrefab).ToArray();

            LoadingScreen loading = Add<LoadingScreen>("LoadingScreen");
            loading.Canvas = New("Canvas", loading.transform);
            loading.LoadingText = Add<TMP_Text>("LoadingText", loading.Canvas.transform);
            // Registered under a path so Resources.Load can reach it; the player and slot prefabs
            // get no path and are handed on through the variables above.
            Engine.Prefab(loading, "UI/LoadingScreen");

            player = Add<Player>("Player");
            player.controller = player.gameObject.AddComponent<CursorController>();
            player.controller.CursorSprite = player.gameObject.AddComponent<Image>();
            player.canvas = Add<Canvas>("Canvas", player.transform);
            player.canvas.gameObject.AddComponent<UICursorScaler>();
            player.UsernameText = Add<Text>("UsernameText", player.canvas.transform);
            player.Toolbar = blocks;
            Engine.Prefab(player);

            slot = Add<UIToolbarSlot>("ToolbarSlot");
            slot.BackgroundImage = slot.gameObject.AddComponent<Image>();
            slot.ItemSprite = Add<Image>("Item", slot.transform);
            Engine.Prefab(slot);

            // Each load of a scene runs its builder again, so menu and game objects are built anew
            // every time while these prefabs are reused.
            Engine.Scene("Menu", () => BuildMenu(player.gameObject, launch));
            Engine.Scene("Game", () => BuildGame(slot));
        }, "Menu");
        Engine.Step(FrameTime); // the first frame is on the screen before any input
    }

    static Block BlockPrefab(string name)
    {
        // The block's sprite and sounds are named after it, and the prefab is registered under
        // Block.BLOCKS_RESOURCE_PATH followed by the name.
        Block block = Add<Block>(name);
        block.Name = name;
        block.sprite = new Sprite { name = name };
        block.PlaceSound = new AudioClip { name = name + " place" };
        block.BreakSound = new AudioClip { name = name + " break" };
        block.collider = block.gameObject.AddComponent<Collider2D>();
        return Engine.Prefab(block, Block.BLOCKS_RESOURCE_PATH + name);
    }

    static void BuildMenu(GameObject playerPrefab, ServerStarter.LaunchType launch)
    {
        // Starting a server loads Game and stopping the client loads Menu; when the menu is
        // rebuilt, the NetworkManager kept by DontDestroyOnLoad makes this new one destroy itself
        // in Awake.
        NetworkManager manager = Add<NetworkManager>("NetworkManager");
        manager.onlineScene = "Game";
        manager.offlineScene = "Menu";
        manager.playerPrefab = playerPrefab;
        manager.gameObject.AddComponent<SimpleWebTransport>();
        // The transport sits on the manager's object because StartClient reads its port from
        // there.
        manager.gameObject.AddComponent<ServerStarter>().launchType = launch;

        Add<Camera>("Main Camera").orthographicSize = 10;
        CursorController cursor = Add<CursorController>("MenuCursor");
        cursor.CursorSprite = cursor.gameObject.AddComponent<Image>();
        Add<EventSystem>("EventSystem");
        Add<StartServerButton>("StartServerButton");

        UIJoinServer join = Add<UIJoinServer>("JoinServer");
        join.AddressField = Add<TMP_InputField>("AddressField", join.transform);
        join.ErrorText = Add<TMP_Text>("ErrorText", join.transform);

        UIPlayerCustomization custom = Add<UIPlayerCustomization>("PlayerCustomization");
        custom.UsernameField = Add<TMP_InputField>("UsernameField", custom.transform);
        custom.ColorPreview = Add<Image>("ColorPreview", custom.transform);
        custom.RedColor = Add<Slider>("RedSlider", custom.transform);
        custom.GreenColor = Add<Slider>("GreenSlider", custom.transform);
        custom.BlueColor = Add<Slider>("BlueSlider", custom.transform);
    }

    static void BuildGame(UIToolbarSlot slotPrefab)
    {
        Camera camera = Add<Camera>("Main Camera");
        camera.orthographicSize = 10;
        // The controller is handed this camera directly.
        camera.gameObject.AddComponent<CameraController>().camera = camera;

        World world = Add<World>("World");
        world.terrainGenerator = world.gameObject.AddComponent<TerrainGenerator>();
        Add<ChatService>("ChatService");

        UICursorManager cursors = Add<UICursorManager>("CursorManager");
        // The cursor template is a live child in the scene, not a prefab, so it is awakened and
        // updated with the rest of the scene.
        cursors.CursorTemplate = Add<PlayerCursor>("PlayerCursor", cursors.transform);
        cursors.CursorTemplate.CursorSprite = cursors.CursorTemplate.gameObject.AddComponent<Image>();
        cursors.CursorTemplate.UsernameText = Add<Text>("Name", cursors.CursorTemplate.transform);
        Add<EventSystem>("EventSystem");

        PlayerUI ui = Add<PlayerUI>("PlayerUI");
        ui.GeneralUI = New("GeneralUI", ui.transform);
        ui.ImporantUI = New("ImportantUI", ui.transform);
        ui.toolbar = Add<UIToolbar>("Toolbar", ui.GeneralUI.transform);
        // The toolbar gets the slot prefab built once in Start, which lies outside the scene.
        ui.toolbar.slotTemplate = slotPrefab;
        Add<DisconnectButton>("DisconnectButton", ui.GeneralUI.transform);

        UIChatWidget chat = Add<UIChatWidget>("Chat", ui.ImporantUI.transform);
        chat.canvasGroup = chat.gameObject.AddComponent<CanvasGroup>();
        chat.MessageField = Add<TMP_InputField>("MessageField", chat.transform);
        chat.MessageField.placeholder = Add<TMP_Text>("Placeholder", chat.MessageField.transform);
        chat.scrollView = Add<ScrollRect>("ScrollView", chat.transform);
        // Created with a RectTransform so the cast to the scroll view's content below succeeds; a
        // plain GameObject would get a Transform and the cast would throw.
        var messages = new GameObject("Messages", typeof(RectTransform));
        messages.transform.parent = chat.scrollView.transform;
        chat.scrollView.content = (RectTransform)messages.transform;
        chat.MessageText = messages.AddComponent<TMP_Text>();
        chat.layouts = new LayoutGroup[] { messages.AddComponent<LayoutGroup>() };

        UIActivityLog log = Add<UIActivityLog>("ActivityLog", ui.ImporantUI.transform);
        log.UIText = log.gameObject.AddComponent<TMP_Text>();
    }

    /// <summary>
    /// With no parent the object is a scene root, which is what LoadScene wakes once the builder
    /// finishes.
    /// </summary>
    static GameObject New(string name, Transform parent = null)
    {
        var g = new GameObject(name);
        // Setting parent keeps the world position, so the new object stays at the world origin
        // rather than at its parent's position.
        g.transform.parent = parent;
        return g;
    }

    static T Add<T>(string name, Transform parent = null) where T : Component => New(name, parent).AddComponent<T>();

    /// <summary>
    /// Throws InvalidOperationException when nothing active matches; Apply reports it as an output
    /// line and goes on.
    /// </summary>
    static T Find<T>() where T : Object
        => Object.FindObjectOfType<T>() ?? throw new InvalidOperationException($"no {typeof(T).Name} on the screen");

    // Applies one typed line as this frame's input; returns how many frames to let pass before the next line.
    public static int Apply(string line, TextWriter output)
    {
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        // Numbers are the space-separated words of the rest, parsed with invariant culture: for
        // "color 1 0.5 0", Number(1) is 0.5; a missing one throws IndexOutOfRangeException and a
        // non-number FormatException, both reported below.
        float Number(int i) => float.Parse(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)[i], System.Globalization.CultureInfo.InvariantCulture);
        try
        {
            switch (words[0])
            {
                case "": break;
                case "host": Find<StartServerButton>().StartHost(); break;
                case "server": Find<StartServerButton>().StartServer(); break;
                case "join":
                    UIJoinServer join = Find<UIJoinServer>();
                    // With no address given, the field keeps whatever text it already holds.
                    if (rest != "") join.AddressField.text = rest;
                    join.JoinServer();
                    break;
                case "disconnect": Find<DisconnectButton>().Disconnect(); break;
                case "name": Find<UIPlayerCustomization>().UsernameField.text = rest; break;
                case "color":
                    UIPlayerCustomization custom = Find<UIPlayerCustomization>();
                    custom.RedColor.value = Number(0);
                    custom.GreenColor.value = Number(1);
                    custom.BlueColor.value = Number(2);
                    break;
                // Coordinates are world units, turned into a screen position through the first
                // active camera found.
                case "mouse": Input.mousePosition = Find<Camera>().WorldToScreenPoint(new Vector3(Number(0), Number(1))); break;
                // Key names match KeyCode members ignoring case; an unknown name throws
                // ArgumentException, reported below.
                case "press": Input.Press(Enum.Parse<KeyCode>(rest, true)); break;
                case "hold": Input.Hold(Enum.Parse<KeyCode>(rest, true)); break;
                case "release": Input.Release(Enum.Parse<KeyCode>(rest, true)); break;
                case "scroll": Input.Scroll(Number(0)); break;
                // The slot number is 1-based and truncated: "slot 2.7" picks index 1 in the order
                // FindObjectsOfType returns the slots, and "slot 0" throws
                // IndexOutOfRangeException.
                case "slot": Object.FindObjectsOfType<UIToolbarSlot>()[(int)Number(0) - 1].SelectMe(); break;
                case "chat":
                    TMP_InputField field = Find<UIChatWidget>().MessageField;
                    // The text goes in only while the field accepts input, but Return is pressed
                    // either way, so with the field closed "chat" only presses Return.
                    if (field.interactable)
                    {
                        EventSystem.current.SetSelectedGameObject(field.gameObject);
                        field.text = rest;
                    }
                    Input.Press(KeyCode.Return);
                    break;
                // Seconds become frames, rounded: "wait 1" holds 60 frames, "wait 0.01" one, and
                // zero or less none; every other line returns 0 below, so the next line can come
                // on the next frame.
                case "wait": return (int)Math.Round(Number(0) / FrameTime);
                case "show": Show(output); break;
                default: output.WriteLine($"unknown line: {line}"); break;
            }
        }
        catch (Exception e) when (e is InvalidOperationException or FormatException or ArgumentException or IndexOutOfRangeException)
        {
            output.WriteLine($"{line}: {e.Message}");
        }
        return 0;
    }

    // What the screen shows: texts, fields and images, the camera, and the blocks around the mouse.
    static void Show(TextWriter output)
    {
        // Every live component is checked: an Image prints its colour, sprite name and world
        // position to one decimal, other text-bearing components their text, and null or empty
        // texts are skipped.
        foreach (Component c in Object.FindObjectsOfType<Component>())
        {
            string text = c switch
            {
                Text t => t.text,
                TMP_Text t => t.text,
                TMP_InputField f => $"[{f.text}]",
                _ => null,
            };
            if (c is Image image) output.WriteLine($"image {c.name} {Hex(image.color)}{(image.sprite ? " " + image.sprite.name : "")} at {c.transform.position.x:0.#},{c.transform.position.y:0.#}");
            else if (!string.IsNullOrEmpty(text)) output.WriteLine($"text {c.name}{(c is Graphic g ? " " + Hex(g.color) : "")}: {text.Replace("\n", " / ")}");
        }

        Camera camera = Camera.main;
        output.WriteLine($"camera {camera.transform.position.x:0.##},{camera.transform.position.y:0.##} size {camera.orthographicSize:0.##}");
        // The block grid is printed only while a World exists, that is in the game scene.
        if (!World.instance) return;
        Vector3 mouse = camera.ScreenToWorldPoint(Input.mousePosition);
        // The mouse point is rounded to the nearest block: 3.4,-0.6 gives 3,-1.
        int x = Mathf.RoundToInt(mouse.x), y = Mathf.RoundToInt(mouse.y);
        output.WriteLine($"blocks around {x},{y}:");
        // Five rows of five, top row first (y+2 down to y-2), each cell the first letter of the
        // block's name, or '.' where GetBlock gives no Block.
        for (int dy = 2; dy >= -2; dy--)
            output.WriteLine(string.Concat(Enumerable.Range(-2, 5).Select(dx => World.instance.GetBlock(new BlockCoords(x + dx, y + dy)) is Block b ? b.Name[0] : '.')));
    }

    /// <summary>
    /// RGB in hex followed by alpha as a byte: alpha 1 gives FF, and alpha 0.5 gives 80 because
    /// 127.5 rounds to the even 128.
    /// </summary>
    static string Hex(Color c) => $"#{ColorUtility.ToHtmlStringRGB(c)}{(int)Math.Round(c.a * 255):X2}";
}
