/*
 * Join menu that prefills the address from the NetworkManager and starts a client with the typed
 * address. It shows errors from NetworkClient.OnErrorEvent and from exceptions thrown while
 * starting.
 */
using Mirror;
using Mirror.SimpleWeb;
using TMPro;
using UnityEngine;

public class UIJoinServer : MonoBehaviour
{
    public TMP_InputField AddressField;
    public TMP_Text ErrorText;

    private NetworkManager netManager;

    private void Start()
    {
        netManager = FindObjectOfType<NetworkManager>();
        AddressField.text = netManager.networkAddress;
        ErrorText.text = "";

        NetworkClient.OnErrorEvent += (error) =>
        {
            ErrorText.text = error.Message;
        };
    }

    public void JoinServer()
    {
        try
        {
            netManager.networkAddress = AddressField.text;
            // The address is assigned before StartClient so the client connects to the typed
            // value.
            netManager.StartClient();
        }
        catch (System.Exception e)
        {
            string message = e.Message;

            switch (message)
            {
                // Only this exact message is shortened; any other exception text is shown as is.
                case "Invalid URI: The hostname could not be parsed.":
                    message = "Invalid hostname";
                    break;
            }

            ErrorText.text = message;
        }
    }
}
