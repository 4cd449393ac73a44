// Stand-in for Mirror networking and its SimpleWebTransport, in one process: every client shares the
// server's objects as in Mirror's host mode, so [Command], [ClientRpc] and [TargetRpc] methods run where
// they are called and [SyncVar] fields are plain fields. A client joins the server of this process;
// with none running, it tries the address and reports the failure through NetworkClient.OnErrorEvent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using Mirror.SimpleWeb;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    /// <summary>
    /// These attributes are empty markers here, so [SyncVar] fields stay plain and [Command] and
    /// RPC methods simply run where called; in Mirror the weaver rewrites them into networked code.
    /// </summary>
    public class SyncVarAttribute : Attribute { }
    public class CommandAttribute : Attribute { public bool requiresAuthority = true; }
    public class ClientRpcAttribute : Attribute { }
    public class TargetRpcAttribute : Attribute { }
    public class ServerAttribute : Attribute { }
    public class ClientAttribute : Attribute { }

    public class NetworkConnection
    {
        /// <summary>
        /// Always "localhost" in this stub, where Mirror reports the remote client's address.
        /// </summary>
        public string address = "localhost";
    }

    public class NetworkConnectionToClient : NetworkConnection { }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isLocalPlayer { get; internal set; }
        public NetworkConnectionToClient connectionToClient { get; internal set; }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }
    }

    public class SyncList<T> : IEnumerable<T>
    {
        public enum Operation : byte { OP_ADD, OP_REMOVEAT }

        readonly List<T> items = new();
        public event Action<Operation, int, T, T> Callback;

        public int Count => items.Count;
        public T this[int index] => items[index];

        public void Add(T item)
        {
            items.Add(item);
            Callback?.Invoke(Operation.OP_ADD, items.Count - 1, default, item);
        }

        public bool Remove(T item)
        {
            int index = items.IndexOf(item);
            if (index < 0) return false;
            items.RemoveAt(index);
            Callback?.Invoke(Operation.OP_REMOVEAT, index, item, default);
            return true;
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new();
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }
        public static bool isHostClient { get; internal set; }
        public static NetworkConnection connection { get; internal set; }
        public static event Action<Exception> OnErrorEvent;
        internal static void Error(Exception e) => OnErrorEvent?.Invoke(e);
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public static AsyncOperation loadingSceneAsync;

        public string networkAddress = "localhost";
        public int maxConnections = 100;
        public string onlineScene, offlineScene;
        public GameObject playerPrefab;

        NetworkConnectionToClient joining;
        readonly List<GameObject> players = new();

        void Awake()
        {
            if (singleton && singleton != this)
            {
                Destroy(gameObject);
                return;
            }
            singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        public void StartServer()
        {
            NetworkServer.active = true;
            ChangeScene(onlineScene).completed += _ =>
            {
                foreach (NetworkBehaviour b in FindObjectsOfType<NetworkBehaviour>()) b.OnStartServer();
                if (NetworkClient.isHostClient) Connect();
            };
        }

        public void StartHost()
        {
            NetworkClient.isHostClient = true;
            StartServer();
        }

        public void StartClient()
        {
            Uri uri = new UriBuilder("ws", networkAddress, GetComponent<SimpleWebTransport>().port).Uri;
            if (NetworkServer.active)
            {
                Connect();
                return;
            }

            // With no server in this process the stub never connects: it only tries a TCP
            // connection and reports an error even when something answers, where Mirror would open
            // a connection through the transport.
            Exception error;
            try
            {
                using var tcp = new TcpClient();
                error = tcp.ConnectAsync(uri.Host, uri.Port).Wait(2000)
                    ? new Exception($"No game server answered at {uri}")
                    : new TimeoutException($"Connecting to {uri} timed out");
            }
            catch (Exception e)
            {
                error = e.GetBaseException();
            }
            NetworkClient.Error(error);
        }

        // The client is in: the scene's objects start on it, its player comes after the scene's Start (Update).
        void Connect()
        {
            joining = new NetworkConnectionToClient();
            NetworkServer.connections[NetworkServer.connections.Count] = joining;
            NetworkClient.active = true;
            NetworkClient.connection = joining;
            foreach (NetworkBehaviour b in FindObjectsOfType<NetworkBehaviour>()) b.OnStartClient();
        }

        void Update()
        {
            if (joining == null) return;
            GameObject player = Instantiate(playerPrefab);
            players.Add(player);
            foreach (NetworkBehaviour b in player.GetComponentsInChildren<NetworkBehaviour>())
            {
                b.connectionToClient = joining;
                b.isLocalPlayer = true;
                b.OnStartClient();
                b.OnStartLocalPlayer();
            }
            joining = null;
        }

        public void StopServer()
        {
            NetworkServer.active = false;
            NetworkServer.connections.Clear();
            StopClient();
        }

        public void StopHost() => StopServer();

        public void StopClient()
        {
            players.ForEach(Destroy);
            players.Clear();
            joining = null;
            NetworkClient.active = NetworkClient.isHostClient = false;
            NetworkClient.connection = null;
            if (!NetworkServer.active) ChangeScene(offlineScene);
        }

        AsyncOperation ChangeScene(string scene) => loadingSceneAsync = SceneManager.LoadSceneAsync(scene);

        void OnApplicationQuit()
        {
            NetworkServer.active = NetworkClient.active = NetworkClient.isHostClient = false;
            NetworkServer.connections.Clear();
            NetworkClient.connection = null;
            loadingSceneAsync = null;
        }
    }
}

namespace Mirror.SimpleWeb
{
    public class SimpleWebTransport : MonoBehaviour
    {
        public ushort port = 7778;
    }
}
