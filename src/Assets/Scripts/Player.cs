/*
 * A networked player that owns a cursor, a block toolbar and permissions. The local instance reads
 * the mouse and keys and sends its position and build requests to the server as commands. The
 * server applies them through World and ChatService. On joining, the local player sends its name
 * and color, and the server fills in the synced username, color and permissions and announces the
 * join. Remote instances follow the synced Position.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Player : NetworkBehaviour
{
    [Header("Network")]
    [HideInInspector][SyncVar] public Vector2 Position;
    /// <summary>
    /// Assigned on the server in Cmd_InitPlayer. The client reads it only to decide whether to send
    /// a break or place command or to log a refusal.
    /// </summary>
    [SyncVar] public PlayerPermissions permissions;
    [SyncVar] public string Username;
    [SyncVar] public Color PlayerColor;

    [Header("Toolbar")]
    public Block[] Toolbar;
    int selectedItem = 0;

    [Header("Controller")]
    public CursorController controller;
    public string LocalCursorLayer = "MyCursor";
    public string NetworkCursorLayer = "OtherCursors";
    
    [Header("UI")]
    public Canvas canvas;
    public Text UsernameText;

    [RuntimeInitializeOnLoadMethod]
    static void MouseEventInit()
    {
        // Registered once at startup. Makes the system cursor visible again after every scene
        // load, since CursorController hides it while enabled.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, loadMode) => 
        {
            Cursor.visible = true;
        };
    }

    /// <summary>
    /// Returns the first player whose synced username matches, or null. Duplicate names resolve to
    /// whichever FindObjectsOfType lists first.
    /// </summary>
    public static Player Find(string name)
    {
        Player[] players = GameObject.FindObjectsOfType<Player>();

        foreach(Player p in players)
            if(p.Username == name) return p;

        return null;
    }

    public static Player GetLocal()
    {
        Player[] players = GameObject.FindObjectsOfType<Player>();

        foreach(Player p in players)
            if(p.isLocalPlayer) return p;

        return null;
    }

    public override void OnStartLocalPlayer()
    {
        // Init player
        Cmd_InitPlayer(User.data.name, User.data.color);

        // Select first item (refresh UI)
        SelectItem(0);
    }

    /// <summary>
    /// Any index past the end wraps to 0 and any negative index to the last slot, which lets Q and
    /// E cycle. With 4 slots, 4 becomes 0 and -1 becomes 3.
    /// </summary>
    public void SelectItem(int item)
    {
        if(item > Toolbar.Length-1) item = 0;
        if(item < 0) item = Toolbar.Length-1;

        selectedItem = item;

        PlayerUI.instance.UpdateToolbar(Toolbar, selectedItem);
    }

    void Update()
    {
        if(NetworkClient.active)
        {
            // is the local player?
            // enable controller
            controller.Enabled = isLocalPlayer;

            // Update position
            if(isLocalPlayer)
            {
                // Update position
                Client_LocalUpdatePosition();

                // Handle inputs
                Client_LocalCheckInput();
            }

            else transform.position = Position;

            // Update visual
            Client_UpdateVisual();
        }
    }








    // Commands





    [Command]
    void Cmd_InitPlayer(string username, Color color)
    {
        Username = username;
        PlayerColor = color;
        permissions = PermissionManager.GetPlayerPermissions(username);
        UICursorManager.instance.AddPlayer(this);

        // The joining client gets a private welcome and every other connection gets a join notice,
        // so no client receives both lines.
        ChatService.instance.Target_SendMessageToClient(connectionToClient, $"Welcome to the server, {username}!");
        ChatService.instance.SendToEveryoneExcept(connectionToClient, $"{username} joined the server");
    }

    [Command]
    void Cmd_UpdatePosition(Vector2 pos)
    {
        // The owning client sends this every frame, and the SyncVar carries it to the other
        // clients.
        Position = pos;
    }

    [Command]
    void Cmd_PlaceBlock(string blockName, BlockCoords coords) => World.instance.PlaceBlock(this, blockName, coords);

    [Command]
    void Cmd_DestroyBlock(BlockCoords coords) => World.instance.DestroyBlock(this, coords);

    [Command]
    public void Cmd_SendChatMessage(string content) => ChatService.instance.SendPlayerMessage(this, content);







    // Client methods




    [Client]
    void Client_UpdateVisual()
    {
        // Change sorting layer for instances.
        // This way we can make sure that the local player's cursor is always on top.
        canvas.sortingLayerName = isLocalPlayer ? LocalCursorLayer : NetworkCursorLayer;

        // Copy player's color to cursor controller's sprite
        controller.CursorSprite.color = this.PlayerColor;

        // Update username text.
        // (to prevent realtime overlaping, the local player's username text is hidden)
        UsernameText.text = isLocalPlayer ? "" : Username;
        UsernameText.color = PlayerColor;
    }

    [Client]
    void Client_LocalCheckInput()
    {
        if(Input.anyKey)
        {
            if(!EventSystem.current.IsPointerOverGameObject() && Application.isFocused)
            {
                Vector3 point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                // A zero-length ray acts as a point query that returns the collider under the
                // mouse.
                RaycastHit2D hit = Physics2D.Raycast(new Vector2(point.x, point.y), Vector2.zero);

                // Exactly one button must be held; holding both does neither.
                bool _break = Input.GetMouseButton(0) && !Input.GetMouseButton(1);
                bool _place = (Input.GetMouseButton(1) && !Input.GetMouseButton(0));

                if(_break && hit)
                {
                    Debug.Log(hit.transform.gameObject.name);
                    Block block = hit.transform.GetComponent<Block>();

                    if(block)
                    {
                       // We can only break the block when "break blocks" permission is true
                       if(permissions.breakBlocks) Cmd_DestroyBlock(block.coordinates);
                       else UIActivityLog.AddLog("You don't have permission to break blocks.", Color.red);
                    };
                }

                else if(_place)
                {
                    Block block = Toolbar[selectedItem];
                    // Placement uses the player's own position rounded to the nearest cell, e.g.
                    // (2.6, -1.4) gives (3, -1). CursorController keeps that position at the
                    // mouse.
                    BlockCoords coords = new BlockCoords( Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y) );

                    // We can only place the block when "place blocks" permission is true.
                    if(permissions.placeBlocks)
                    {
                        // yep we cant place when theres already one there so don't even bother too
                        if(!World.instance.GetBlock(coords)) Cmd_PlaceBlock(block.name, coords);
                    }

                    else UIActivityLog.AddLog("You don't have permission to place blocks.", Color.red);
                }
            }
            
            if(!UIChatWidget.instance.active)
            {
                if(Input.GetKeyDown(KeyCode.Q)) SelectItem(selectedItem-1);
                if(Input.GetKeyDown(KeyCode.E)) SelectItem(selectedItem+1);

                // Number keys 1 to 9 and then 0 select slots 0 to 9. The size limit ignores keys
                // past the toolbar length.
                KeyCode[] inputNums = { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9, KeyCode.Alpha0 };
                int size = (Toolbar.Length < inputNums.Length ? Toolbar.Length : inputNums.Length);

                for(int i = 0; i < size; i++)
                    if(Input.GetKeyDown(inputNums[i])) SelectItem(i);
            }
        }
    }

    [Client]
    void Client_LocalUpdatePosition()
    {
        Cmd_UpdatePosition(new Vector2(transform.position.x, transform.position.y));
    }
}
