/*
 * Button handlers that start a server or host through the scene's NetworkManager; in WebGL builds
 * the button hides itself.
 */
using Mirror;
using UnityEngine;

public class StartServerButton : MonoBehaviour
{
    private void Start()
    {
        if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            gameObject.SetActive(false);
        }
    }
    public void StartServer()
    {
        FindObjectOfType<NetworkManager>().StartServer();
    }

    public void StartHost()
    {
        FindObjectOfType<NetworkManager>().StartHost();
    }
}
