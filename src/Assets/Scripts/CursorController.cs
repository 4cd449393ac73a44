/*
 * Moves this object to the mouse's world position each frame and, while the app has focus, hides
 * the system cursor and confines it to the window.
 */
using UnityEngine;
using Mirror;
using UnityEngine.UI;

public class CursorController : MonoBehaviour
{
    [Header("Visual")]
    public Image CursorSprite;
    public bool Enabled = true;

    private void Update()
    {
        if(Enabled)
        {
            Vector3 point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            
            // Update position
            point.z = 0;
            transform.position = point;

            // Confine cursor if app is focused
            if ( Application.isFocused) {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Confined;
            }
        }
    }
}
