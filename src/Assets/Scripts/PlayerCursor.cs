/*
 * Draws a UI cursor for one player by converting that player's world position to screen space each
 * frame. Once the player object is gone, it removes itself through UICursorManager and destroys
 * its own object.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerCursor : MonoBehaviour
{
    public Image CursorSprite;
    public Text UsernameText;

    private bool init = false;
    private Player player;
    /// <summary>
    /// Cached at Init because the name must still be available for removal after the player object
    /// is destroyed.
    /// </summary>
    private string playerName;

    public void Init(Player p)
    {
        player = p;
        playerName = p.Username;
        init = true;
    }

    void Update()
    {
        if(init)
        {
            if(player == null)
            {
                UICursorManager.instance.Cmd_RemovePlayer(playerName);
                Destroy(gameObject);
                return;
            }

            UpdatePosition(player.transform.position);
            UpdateVisual( (player.isLocalPlayer ? "" : player.Username), player.PlayerColor);
        }
    }

    public void UpdatePosition(Vector3 worldPoint)
    {
        Vector3 screenPoint = Camera.main.WorldToScreenPoint(worldPoint);

        // parent is the canvas, so we can just copy the x and y
        transform.position = new Vector3(screenPoint.x, screenPoint.y, 0);
    }

    public void UpdateVisual(string username, Color color)
    {
        UsernameText.text = username;
        UsernameText.color = color;

        CursorSprite.color = color;
    }
}
