/*
 * Networked list of player usernames that drives one cursor object per player on each client.
 * Names are added to the synced list through AddPlayer and removed through Cmd_RemovePlayer. Each
 * client reacts to list changes by cloning the hidden cursor template for added names and
 * destroying the cursor for removed ones.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class UICursorManager : NetworkBehaviour
{
    public PlayerCursor CursorTemplate;
    Dictionary<Player, PlayerCursor> cursors = new();

    public readonly SyncList<string> players = new();

    public static UICursorManager instance;

    private void Awake()
    {
        instance = this;
    }

    public override void OnStartClient()
    {
        CursorTemplate.gameObject.SetActive(false);
        print(NetworkClient.connection.address);

        players.Callback += OnPlayerListUpdate;

        for (int i = 0; i < players.Count; i++)
        {
            // Names already in the list are replayed as adds, so their cursors exist even though
            // they arrived before the callback was attached.
            OnPlayerListUpdate(SyncList<string>.Operation.OP_ADD, i, "", players[i]);
        }
    }

    void OnPlayerListUpdate(SyncList<string>.Operation op, int index, string oldItem, string newItem)
    {
        // Only add and remove-at operations are handled; all others are ignored.
        if (op == SyncList<string>.Operation.OP_ADD) Client_AddPlayer(newItem);
        else if (op == SyncList<string>.Operation.OP_REMOVEAT) Client_RemovePlayer(oldItem);
    }

    public void AddPlayer(Player p)
    {
        players.Add(p.Username);
    }

    /// <summary>
    /// requiresAuthority = false lets a client without authority over this object invoke the
    /// removal on the server.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void Cmd_RemovePlayer(string playerName)
    {
        players.Remove(playerName);
    }

    [Client]
    void Client_AddPlayer(string playerName)
    {
        Player player = Player.Find(playerName);

        PlayerCursor newCursor = Instantiate(CursorTemplate.gameObject, transform).GetComponent<PlayerCursor>();
        newCursor.gameObject.SetActive(true);
        newCursor.Init(player);

        // Cursors are keyed by the Player returned from Player.Find; Dictionary.Add throws if that
        // key is already present.
        cursors.Add(player, newCursor);
    }

    [Client]
    void Client_RemovePlayer(string playerName)
    {
        Player player = Player.Find(playerName);

        // A name with no matching player or cursor is ignored.
        if (player != null && cursors.ContainsKey(player))
        {
            Destroy(cursors[player].gameObject);
            cursors.Remove(player);
        }
    }
}
