/*
 * Keeps a server-owned chat history in a synced list that every client mirrors into a local log
 * and announces through OnReceiveMessage. Server calls append to the list, and its add callback
 * delivers each new line on clients. Targeted RPCs deliver private lines that never enter the
 * shared history.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ChatService : NetworkBehaviour
{
    readonly SyncList<string> GlobalChatLogs = new SyncList<string>();

    static List<string> chatLogs = new List<string>();

    public static ChatService instance;

    public static string[] ChatLogs {
        get => chatLogs.ToArray();
    }

    public static UnityEvent<string, bool> OnReceiveMessage = new UnityEvent<string, bool>();

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        GlobalChatLogs.Callback += ChatLogUpdate;
    }

    public override void OnStartClient()
    {
        // Replays the history already present on join with fx false, setting it apart from live
        // messages.
        foreach(string message in GlobalChatLogs) ReceiveMessage(message, false);
    }

    void ChatLogUpdate(SyncList<string>.Operation op, int index, string oldItem, string newItem)
    {
        if(op == SyncList<string>.Operation.OP_ADD) ReceiveMessage(newItem);
    }

    void ReceiveMessage(string message, bool fx = true)
    {
        chatLogs.Add(message);

        OnReceiveMessage.Invoke(message, fx);
    }








    // Methods





    [Server]
    public void SendPlayerMessage(Player player, string content)
    {
        if(player.permissions.sendChatMessage)
        {
            // Wraps the text in a rich-text tag with the player's hex color, e.g.
            // <color=#FF0000><name> hi</color>.
            SendMessage($"<color=#{ColorUtility.ToHtmlStringRGB(player.PlayerColor)}><{player.Username}> {content}</color>");
            Debug.Log($"{player.Username} says: {content}");
        }
    }

    [Server]
    public void SendMessage(string content)
    {
        GlobalChatLogs.Add(content);
    }

    [TargetRpc]
    public void Target_SendMessageToClient(NetworkConnection conn, string content)
    {
        // send message
        ReceiveMessage(content);
    }

    public void SendToEveryoneExcept(NetworkConnection excluded, string content)
    {
        foreach(NetworkConnection connection in NetworkServer.connections.Values)
        {
            // send message to every connection
            if(connection != excluded) Target_SendMessageToClient(connection, content);
        }
    }
}
