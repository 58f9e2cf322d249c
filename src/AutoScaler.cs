/*
 * Sets a layer's real-world scale from its image. ActivateAutoScaler shows the active layer's
 * texture in a preview fitted to its aspect ratio. Update then places up to two markers by left
 * click, drags them with optional Shift snapping, zooms with the wheel, pans with the right button
 * and draws a measured line between them. Each marker's position is kept both as its anchored
 * position and as a 0..1 ratio in points. ApplyAutoScaler turns the ratios into a texture-pixel
 * distance, divides the typed measurement in meters by it, rescales the layer plane and resets the
 * tool.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoScaler : MonoBehaviour
{
    public GameObject autoScalerUI, blackoutPanel;
    public GameObject[] pointMarkers = new GameObject[3];
    public Image previewImage;
    public InputField measurement;
    public Dropdown unitDropdown;

    LayerManager layerManager;       // for accessing the layers
    Texture2D layerTexture;             // the image from the imported layer image
    /// <summary>
    /// Captured once in Start, so each activation sizes the preview from the designed size rather
    /// than from the previous activation's size.
    /// </summary>
    Vector2 previewSize;                // preview size in the scene, the base of each activation's size
    Vector2[] points = new Vector2[3];  // ratios of each point on the image (0,0) top left (1,1) bottom right
    /// <summary>
    /// Next marker slot to fill; starts at 1 because slot 0 is the origin, so a value of 3 means
    /// both measuring points are placed.
    /// </summary>
    int pointIndex = 1;
    /// <summary>
    /// -1 while no marker is being dragged.
    /// </summary>
    int selectedPointIndex = -1;
    float measurementMeters;            // calculated measurement in meters

    GameObject originMarker;
    public GameObject lineObject;
    public Text lineDistance;
    public bool showLineDistance = false;
    public bool snapToAxis = false;

    // Zoom parameters
    [SerializeField] private float zoomSpeed = 0.8f;
    [SerializeField] private float minZoom = 0.5f;   // 50%
    [SerializeField] private float maxZoom = 20f;    // 2000%
    /// <summary>
    /// Mirrors the container's scale so the line thickness can be divided by it.
    /// </summary>
    float currentZoomScale = 1f;

    // Panning
    float scroll;
    RectTransform imageContainer;
    Vector2 lastMousePosition;


    void Start()
    {
        layerManager = GetComponent<LayerManager>();

        // Zoom and pan move this parent, while cursor positions are converted into the preview's
        // own local space, so marker positions and ratios stay the same at any zoom or pan.
        imageContainer = previewImage.transform.parent as RectTransform;  // needed for panning
        previewSize = previewImage.rectTransform.sizeDelta;

        originMarker = new GameObject("OriginMarker");
        originMarker.transform.SetParent(imageContainer);
        originMarker.SetActive(false);

        // pointMarkers[0] is the origin marker
        pointMarkers[0] = originMarker;
        points[0] = new Vector2(0.5f, 0.5f);  // Default to center
    }

    void Update()
    {
        if (autoScalerUI.activeSelf)
        {

            // A press first tries to grab a placed marker; only when none is hit and fewer than
            // two exist is a new one placed, and only inside the image rect. The null camera
            // argument suits a Screen Space Overlay canvas.
            if (Input.GetMouseButtonDown(0))
            {
                // Get the current mouse position in local coordinates
                Vector2 localCursor;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(previewImage.rectTransform, Input.mousePosition, null, out localCursor);

                // Check if a point is selected for dragging
                selectedPointIndex = GetSelectedPointIndex(localCursor);

                if (selectedPointIndex != -1)
                {
                    StartDraggingPoint(localCursor);
                }
                else if (pointIndex < 3 && IsWithinImageBounds(localCursor, previewImage.rectTransform))
                {
                    // With a centred pivot, a click 50 units right of centre on a 400-unit-wide
                    // preview gives (50 + 200) / 400 = 0.625; y is worked out the same way and
                    // grows upward.
                    float xRatio = ((localCursor.x + (previewImage.rectTransform.rect.width * 0.5f)) / previewImage.rectTransform.rect.width);
                    float yRatio = ((localCursor.y + (previewImage.rectTransform.rect.height * 0.5f)) / previewImage.rectTransform.rect.height);
                    points[pointIndex] = new Vector2(xRatio, yRatio);
                    pointMarkers[pointIndex].GetComponent<RectTransform>().anchoredPosition = localCursor;
                    pointMarkers[pointIndex].SetActive(true);
                    pointIndex++;
                }
            }

            // The button also counts as held on the press frame, so dragging starts in the same
            // frame the marker is grabbed.
            if (Input.GetMouseButton(0) && selectedPointIndex != -1)
            {
                Vector2 localCursor;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(previewImage.rectTransform, Input.mousePosition, null, out localCursor);
                DragPoint(selectedPointIndex, localCursor);
            }

            if (Input.GetMouseButtonUp(0) && selectedPointIndex != -1)
            {
                // Stop dragging
                pointMarkers[selectedPointIndex].GetComponent<Image>().color = Color.red;
                selectedPointIndex = -1;
            }

            scroll = Input.GetAxis("Mouse ScrollWheel");
            if (scroll != 0f)
            {
                // Zoom steps additively: a wheel reading of 0.1 at speed 0.8 takes scale 1.0 to
                // 1.08, clamped to 0.5..20.
                float newScale = Mathf.Clamp(
                    imageContainer.localScale.x + scroll * zoomSpeed,
                    minZoom,
                    maxZoom);

                imageContainer.localScale = new Vector3(newScale, newScale, 1f);

                currentZoomScale = newScale;

                // Markers 1 and 2 get the inverse scale so they keep their on-screen size; at 4x
                // zoom they are scaled to 0.25.
                float invScale = 1f / newScale;
                for (int i = 1; i < 3; ++i)  // 1 and 2 are the visible dots
                {
                    Debug.Log("zoom");
                    pointMarkers[i].GetComponent<RectTransform>().localScale = new Vector3(invScale, invScale, 1f);

                }
            }

            // pan
            if (Input.GetMouseButton(1))
            {
                Vector2 mouseDelta = (Vector2)Input.mousePosition - lastMousePosition;
                imageContainer.anchoredPosition += mouseDelta;
            }

            // Updated every frame, even when not panning, so the first frame of a right-button
            // drag moves only by that frame's mouse delta.
            lastMousePosition = (Vector2)Input.mousePosition;

            // CALCULATE THE LINE DISTANCE
            if (pointMarkers[1].activeSelf && pointMarkers[2].activeSelf)
            {
                Vector2 start = pointMarkers[1].GetComponent<RectTransform>().anchoredPosition;
                Vector2 dir = pointMarkers[2].GetComponent<RectTransform>().anchoredPosition - start;

                RectTransform lineRT = lineObject.GetComponent<RectTransform>();

                lineObject.gameObject.SetActive(true);
                if (showLineDistance) lineDistance.gameObject.SetActive(true);

                lineRT.anchoredPosition = start;
                lineRT.sizeDelta = new Vector2(dir.magnitude, 2f / currentZoomScale); // zoom-invariant thickness. This is an illusion, visually it should be 2fixed but it doesnt work, so im reducing it more the more the zoom is
                float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                lineRT.localRotation = Quaternion.Euler(0, 0, angle);

                lineDistance.text = $"{(int)(dir.magnitude)} px";
                lineDistance.rectTransform.anchoredPosition = start + dir * 0.5f;

            }
            else
            {
                lineObject.SetActive(false);
                lineDistance.text = "";
            }
        }
    }
    // Determine if cursor is on a dot, returns the index 
    int GetSelectedPointIndex(Vector2 localCursor)
    {
        for (int i = 1; i < pointIndex; i++)
        {
            RectTransform markerRT = pointMarkers[i].GetComponent<RectTransform>();
            float distance = Vector2.Distance(localCursor, markerRT.anchoredPosition);

            if (distance < 8f)  // only select within range
            {
                return i;
            }
        }
        return -1;
    }

    // --- DRAG LOGIC ---

    void StartDraggingPoint(Vector2 localCursor)
    {
        pointMarkers[selectedPointIndex].GetComponent<Image>().color = Color.blue; // feedback
    }

    /// <summary>
    /// Moves outside the image rect are dropped, not clamped, so the marker stays at its last
    /// in-bounds spot. With Shift the offset's larger axis is kept: with marker 1 at (0,0),
    /// dragging marker 2 to (50,10) puts it at (50,0).
    /// </summary>
    void DragPoint(int index, Vector2 localCursor)
    {
        if (!IsWithinImageBounds(localCursor, previewImage.rectTransform)) return;

        // Check if SHIFT is pressed
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            int otherIndex = (index == 1) ? 2 : 1;

            if (pointMarkers[otherIndex].activeSelf)
            {
                Vector2 anchor = pointMarkers[otherIndex].GetComponent<RectTransform>().anchoredPosition;
                Vector2 offset = localCursor - anchor;

                if (Mathf.Abs(offset.x) > Mathf.Abs(offset.y))
                {
                    localCursor.y = anchor.y; // snap to horizontal
                }
                else
                {
                    localCursor.x = anchor.x; // snap to vertical
                }
            }
        }

        pointMarkers[index].GetComponent<RectTransform>().anchoredPosition = localCursor;

        float xRatio = ((localCursor.x + (previewImage.rectTransform.rect.width * 0.5f)) / previewImage.rectTransform.rect.width);
        float yRatio = ((localCursor.y + (previewImage.rectTransform.rect.height * 0.5f)) / previewImage.rectTransform.rect.height);

        points[index] = new Vector2(xRatio, yRatio);
    }


    // ---- UTILITY ----

    bool IsWithinImageBounds(Vector2 localCursor, RectTransform imageRect)
    {
        return localCursor.x >= imageRect.rect.xMin && localCursor.x <= imageRect.rect.xMax &&
            localCursor.y >= imageRect.rect.yMin && localCursor.y <= imageRect.rect.yMax;
    }




    // =================== LOGIC FOR ACTIVATING AUTO SCALER ===================

    public void ActivateAutoScaler()
    {
        // Layers with an empty filePath have no image texture to measure, so activation does
        // nothing for them.
        if (layerManager.layers[layerManager.iActiveLayer].filePath == "") // to avoid errors, if the active layer has no file path (no texture, has only 3d object), return
        {
            return;
        }

        // Get texture from active layer
        layerTexture = (Texture2D)layerManager.layers[layerManager.iActiveLayer].layerPlane.GetComponent<Renderer>().material.mainTexture;

        // Preview texture
        RectTransform autoScalerCanvas = previewImage.GetComponent<RectTransform>();
        // Landscape or square keeps previewSize's height and portrait keeps its width. With a
        // 400x300 preview, a 2000x1000 texture gives 600x300 and a 1000x2000 one gives 400x800.
        float aspectRatio = (float)layerTexture.width / layerTexture.height;

        if (aspectRatio >= 1) // Landscape or square
        {
            autoScalerCanvas.sizeDelta = new Vector2(previewSize.y * aspectRatio, previewSize.y);
        }
        else // Portrait
        {
            autoScalerCanvas.sizeDelta = new Vector2(previewSize.x, previewSize.x / aspectRatio);
        }

        // Destroying the previous sprite stops one sprite piling up per activation; the texture
        // stays with the layer's material.
        if (previewImage.sprite != null) Destroy(previewImage.sprite); // the last activation's sprite
        previewImage.sprite = Sprite.Create(layerTexture, new Rect(0, 0, layerTexture.width, layerTexture.height), new Vector2(0.5f, 0.5f));

        // Activate UI
        blackoutPanel.SetActive(true);
        previewImage.gameObject.SetActive(true);
        autoScalerUI.SetActive(true);
    }

    // =================== LOGIC FOR APPLYING AUTO SCALER ===================

    public void ApplyAutoScaler()
    {
        // Both points must be placed (pointIndex 3) and the field must hold a number before any
        // scale is applied.
        if (pointIndex < 3)
        {
            SystemMonitor.consoleLog.text = "(!) Add 2 points first to calculate scale";
            return;
        }
        if (measurement.text == "")
        {
            SystemMonitor.consoleLog.text = "(!) No input measurement. Type the distance first";
            return;
        }

        // 1. Pixel distance between 2 points
        float deltaX = Mathf.Abs((points[2].x - points[1].x) * layerTexture.width);
        float deltaY = Mathf.Abs((points[2].y - points[1].y) * layerTexture.height);
        float pixelDistance = Mathf.Sqrt(deltaX * deltaX + deltaY * deltaY);

        // 2. Real-world distance
        if (!float.TryParse(measurement.text, out measurementMeters)) // receive the string from the inputfield
        {
            SystemMonitor.consoleLog.text = "(!) Measurement is not a number. Type the distance first";
            return;
        }
        switch (unitDropdown.value)  // convert, receive the dropdown value (0=meters, 1=inches, 2=feet)
        {
            case 1: measurementMeters *= 0.0254f; break;
            case 2: measurementMeters *= 0.3048f; break;
        }

        // 3. Scale factor
        float scaleFactor = measurementMeters / pixelDistance; // units per pixel

        // 4. Apply scale to object
        layerManager.layers[layerManager.iActiveLayer].layerPlane.transform.localScale = new Vector3(layerTexture.width * scaleFactor / 10, 1f, layerTexture.height * scaleFactor / 10);

        ResetAutoScalerMarkers();
    }

    // =================== LOGIC FOR CANCELING AUTO SCALER ===================

    public void CancelAutoScaler()
    {
        ResetAutoScalerMarkers();
    }

    // =================== UTILITY ===================

    void ResetAutoScalerMarkers()
    {
        // Back to 1 so the next session places markers afresh; the old ratios stay in points until
        // new clicks overwrite them, and the container's zoom and pan carry over.
        pointIndex = 1;
        foreach (GameObject marker in pointMarkers)
        {
            marker.SetActive(false);
        }
        previewImage.gameObject.SetActive(false);
        autoScalerUI.SetActive(false);
        blackoutPanel.SetActive(false);
    }


}
