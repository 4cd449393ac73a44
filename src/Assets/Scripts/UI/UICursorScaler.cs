/*
 * Rescales this object every frame so its on-screen size stays steady as the orthographic camera
 * zoom and screen size change.
 */
using UnityEngine;

public class UICursorScaler : MonoBehaviour
{
    public float ReferenceCanvasSize = 0.02f;
    public float ReferenceCameraSize = 22;

    private void Update()
    {
        float aspect = ((float)Screen.width / Screen.height);

        // E.g. 1920x1080 (aspect 1.778) with camera size 22 gives 1.778 / 1920 * 22 * (0.02 / 22),
        // about 0.0000185.
        float newScale = ((aspect / Screen.width) * (Camera.main.orthographicSize * (ReferenceCanvasSize / ReferenceCameraSize)));

        transform.localScale = new Vector3(newScale, newScale, 1);
    }
}
