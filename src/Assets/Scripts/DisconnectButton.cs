/*
 * Stops whichever network role is running: a dedicated server, a host (server plus local client)
 * or a plain client, checked in that order.
 */
using Mirror;
using UnityEngine;

public class DisconnectButton : MonoBehaviour
{
    public void Disconnect()
    {
        if(NetworkServer.active && !NetworkClient.isHostClient)
        {
            FindObjectOfType<NetworkManager>().StopServer();
        }

        else if(NetworkClient.isHostClient)
        {
            FindObjectOfType<NetworkManager>().StopHost();
        }

        else if(NetworkClient.active)
        {
            FindObjectOfType<NetworkManager>().StopClient();
        }
    }
}
