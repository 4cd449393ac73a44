/*
 * Moves and zooms an orthographic camera while a client is connected. Each frame it reads input
 * unless chat is open, then clamps and smooths the zoom, then clamps the position using the
 * resulting view size.
 */
using UnityEngine;
using Mirror;

public class CameraController : MonoBehaviour
{
    public Camera camera;

    /// <summary>
    /// Orthographic size is half the visible height, so size 10 shows 20 world units vertically.
    /// </summary>
    private float cameraHeight { 
        get { return 2f * camera.orthographicSize; } 
    }

    private float cameraWidth { 
        get { return cameraHeight * camera.aspect; } 
    }

    [Header("Zoom")]
    public float ZoomMin = 5;
    public float ZoomMax = 15;
    public float ZoomSmoothSpeed = 5f;
    private float zoomRaw, zoomSmooth;

    [Header("Move")]
    public float MoveSpeed = 5f;
    private Vector2 moveInput;

    void Start()
    {
        transform.position = new Vector3(0, 30, 0);
        zoomRaw = camera.orthographicSize;
        zoomSmooth = zoomRaw;
    }

    void Update()
    {
        if(NetworkClient.active)
        {
            if(!UIChatWidget.instance.active) UpdateInput();

            UpdateZoom();
            UpdatePosition();
        }
    }

    void UpdateInput()
    {
        moveInput = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));

        if(!UIChatWidget.instance.mouseHover) zoomRaw -= (Input.GetAxis("Mouse ScrollWheel") * 10f);

        if(Input.GetKey(KeyCode.LeftControl))
            zoomRaw += Time.deltaTime * 20;

        else if(Input.GetKey(KeyCode.LeftShift))
            zoomRaw -= Time.deltaTime * 20f;
    }

    void UpdateZoom()
    {
        // Lowers the zoom cap when camera.aspect exceeds worldWidth/100. A divisor below 1 is
        // clamped up, so the cap never exceeds ZoomMax.
        float zMax = ZoomMax / Mathf.Clamp(camera.aspect / (World.instance.worldWidth / 100), 1f, 100f);

        zoomRaw = Mathf.Clamp(zoomRaw, ZoomMin, zMax);
        zoomSmooth = Mathf.Lerp(zoomSmooth, zoomRaw, ZoomSmoothSpeed * Time.deltaTime);

        camera.orthographicSize = Mathf.Clamp(zoomSmooth, ZoomMin, zMax);
    }

    void UpdatePosition()
    {
        // move
        transform.Translate(moveInput * MoveSpeed * Time.deltaTime);

        // clamp pos
        float screenExtentsX = World.instance.worldWidth/2 - cameraWidth/2 + 0.5f;
        // The vertical range starts at world row 0. The 0.5 margins allow half a cell past each
        // edge, since cells sit on integer coordinates.
        float screenExtentsY = World.instance.worldHeight - cameraHeight/2 + 0.5f;

        transform.position = new Vector2(
            Mathf.Clamp(transform.position.x, -screenExtentsX, screenExtentsX),
            Mathf.Clamp(transform.position.y, cameraHeight/2 - 0.5f, screenExtentsY)
        );
    }
}
