/*
 * On Start, finds the scene's NetworkManager and its SimpleWebTransport. Unless the build is WebGL
 * or launchType forbids it, it copies the player limit and port from ServerSettings into them and
 * starts a dedicated server.
 */
using Mirror;
using Mirror.SimpleWeb;
using UnityEngine;

public class ServerStarter : MonoBehaviour
{
    #region Parameters
    public enum LaunchType { LaunchAlways, DontLaunchInEditor, DontLaunch }
    [Header("Debug")]
    public LaunchType launchType;
    #endregion

    #region Internal Refs
    private NetworkManager manager;
    private SimpleWebTransport transport;
    #endregion

    #region Internal Data
    bool launchServer
    {
        get
        {
            // DontLaunchInEditor allows a launch only in built players, DontLaunch never allows
            // one, and LaunchAlways falls through to true.
            return launchType switch
            {
                LaunchType.DontLaunchInEditor => !Application.isEditor,
                LaunchType.DontLaunch => false,
                _ => true,
            };
        }
    }
    #endregion

    private void Start()
    {
        manager = FindObjectOfType<NetworkManager>();
        transport = manager.GetComponent<SimpleWebTransport>();

        // WebGL players never start a server here, whatever launchType says.
        if (Application.platform != RuntimePlatform.WebGLPlayer && launchServer)
        {
            print("Starting server...");
            // The limit and port are set before StartServer so the server starts with the
            // configured values.
            manager.maxConnections = ServerSettings.settings.playerLimit;
            transport.port = ServerSettings.settings.serverPort;
            manager.StartServer();
        }
    }
}
