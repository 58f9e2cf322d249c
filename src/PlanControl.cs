/*
 * Moves, scales, rotates and flips the plan plane held in planeDXF, driven by UI buttons, held
 * arrow and keypad keys, mouse drags on the plane, and a typed scale value. Every action works on
 * whatever planeDXF points at. All-layers mode reparents every layer plane under one shared parent
 * and points planeDXF at that parent, and leaving the mode restores each plane's world transform
 * under its old parent. Each frame, Update copies the plane's x scale into the scale field. One
 * step size is shared by the move and scale buttons and keys.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PlanControl : MonoBehaviour
{
    public Text backgroundButtonText;                           // "Flip" text button on UI
    public GameObject planeDXF; // Reference to the plane object for DXF/PDF/Image plan
    /// <summary>
    /// Scale seen on the previous frame. Update rewrites the scale field only when the plane's
    /// scale differs from this value, so text being typed into the field is not overwritten every
    /// frame.
    /// </summary>
    private Vector3 lastScale;

    private float coarseStep = 0.1f; // 10% step
    private float fineStep = 0.01f;  // 1% step
    /// <summary>
    /// Used both as the world-unit distance of one move and as the relative change of one scale
    /// step. It is only ever assigned one of the two fields above, so the exact float comparison in
    /// ToggleStepSize is reliable.
    /// </summary>
    private float currentStep;

    public Button upButton;
    public Button downButton;
    public Button leftButton;
    public Button rightButton;
    public Button increaseScaleButton; // Button for increasing the scale
    public Button decreaseScaleButton; // Button for decreasing the scale
    public Button toggleStepButton;    // Button to toggle between coarse and fine steps
    public InputField scaleInput;      // Input field to manually set the scale

    public bool bKeyboardcontrol;                              // switch keyboard move in Editor
    public bool bMouseControl;                                  // control layer position with mouse

    /// <summary>
    /// Offset from the mouse's world point to the plane's position at grab time, so the plane keeps
    /// its grab point under the cursor instead of jumping to centre on it.
    /// </summary>
    private Vector3 dragOffset;
    /// <summary>
    /// Screen-space depth of the plane at grab time, reused on every drag frame so that the cursor
    /// is projected onto the same depth.
    /// </summary>
    private float dragZ;
    /// <summary>
    /// Set only when a press lands on the plane itself; a press elsewhere or releasing the button
    /// clears it.
    /// </summary>
    private bool isDragging;

    public Text currentLayer;                                   // current layer name UI text
    public Text loadedFilePath;                                 // last loaded file path UI text

    private InterfaceSettings interfaceSettings;                // InterfaceSettings script
    private GameObject controlParent;                           //  Parent object controlling move/rotate/skew for all layers
    private LayerManager layerManager;                          //  LayerManager script
    public Toggle controlAllLayersToggle;                       //  Toggle for controlling all layers
    /// <summary>
    /// Set when all-layers mode is entered with a plane on the first layer. Null stands for the
    /// scene root, so leaving that mode then puts the layer planes back at the root.
    /// </summary>
    private Transform originalParent;                           //  Original parent of layer planes
    private ColorPalette VIOSOColors;                           //  ColorPalette

    private void Start()
    {
        //Get ColorPalette component
        VIOSOColors = GetComponent<ColorPalette>();

        // Initialize the step size
        currentStep = coarseStep;

        interfaceSettings = GetComponent<InterfaceSettings>();

        layerManager = GetComponent<LayerManager>();

        // Assign button actions with coordinate adjustments
        upButton.onClick.AddListener(() => MovePlaneWithInterfaceDirection(Vector3.left, Vector3.forward, Vector3.back));
        // Each button passes its direction for the unrotated view, then for the 90° view, then for
        // the -90° view. For example, Up moves along -X normally, +Z at 90° and -Z at -90°.
        downButton.onClick.AddListener(() => MovePlaneWithInterfaceDirection(Vector3.right, Vector3.back, Vector3.forward));
        leftButton.onClick.AddListener(() => MovePlaneWithInterfaceDirection(Vector3.back, Vector3.left, Vector3.right));
        rightButton.onClick.AddListener(() => MovePlaneWithInterfaceDirection(Vector3.forward, Vector3.right, Vector3.left));

        increaseScaleButton.onClick.AddListener(IncreaseScale);
        decreaseScaleButton.onClick.AddListener(DecreaseScale);
        toggleStepButton.onClick.AddListener(ToggleStepSize);

        // Add listener to the input field's onEndEdit event
        scaleInput.onEndEdit.AddListener(OnScaleInputEndEdit);

        // Initialize lastScale with the current scale of the plane
        if (planeDXF != null)
        {
            // Seeded here so the first Update does not see the starting scale as a change. If
            // planeDXF is null here, lastScale stays zero and the field is filled on the first
            // frame the plane exists.
            lastScale = planeDXF.transform.localScale;
        }
    }

    private void Update()
    {
        if (planeDXF != null)
        {
            // Check if the scale of the plane has changed
            if (lastScale != planeDXF.transform.localScale)
            {
                // Update the input field text with the new scale value
                scaleInput.text = planeDXF.transform.localScale.x.ToString("F4");

                // Update lastScale to the current scale
                lastScale = planeDXF.transform.localScale;
            }

            // GetKey reports keys that are held down, so every frame a key is held moves or scales
            // the plane by a full step, and the speed of motion follows the frame rate.
            if (bKeyboardcontrol)
            {
                // A missing InterfaceSettings counts as an unrotated view. When the view is
                // rotated but neither 90° toggle is on, no arrow key moves the plane.
                bool isInterfaceRotated = interfaceSettings != null && interfaceSettings.rotateInterfaceViewToggle.isOn;
                bool isRotate90 = interfaceSettings != null && interfaceSettings.rotate90Toggle.isOn;
                bool isRotateMinus90 = interfaceSettings != null && interfaceSettings.rotateMinus90Toggle.isOn;

                if (isInterfaceRotated)
                {
                    if (isRotate90)
                    {
                        // Arrow keys mapped for 90° rotation
                        if (Input.GetKey(KeyCode.UpArrow)) MovePlane(Vector3.forward);   // Up
                        if (Input.GetKey(KeyCode.DownArrow)) MovePlane(Vector3.back);    // Down
                        if (Input.GetKey(KeyCode.LeftArrow)) MovePlane(Vector3.left);    // Left
                        if (Input.GetKey(KeyCode.RightArrow)) MovePlane(Vector3.right);  // Right
                    }
                    else if (isRotateMinus90)
                    {
                        // Arrow keys mapped for -90° rotation
                        if (Input.GetKey(KeyCode.UpArrow)) MovePlane(Vector3.back);      // Up
                        if (Input.GetKey(KeyCode.DownArrow)) MovePlane(Vector3.forward); // Down
                        if (Input.GetKey(KeyCode.LeftArrow)) MovePlane(Vector3.right);   // Left
                        if (Input.GetKey(KeyCode.RightArrow)) MovePlane(Vector3.left);   // Right
                    }
                }
                else
                {
                    // Default arrow key mapping
                    if (Input.GetKey(KeyCode.UpArrow)) MovePlane(Vector3.left);    // Up
                    if (Input.GetKey(KeyCode.DownArrow)) MovePlane(Vector3.right); // Down
                    if (Input.GetKey(KeyCode.LeftArrow)) MovePlane(Vector3.back);  // Left
                    if (Input.GetKey(KeyCode.RightArrow)) MovePlane(Vector3.forward); // Right
                }

                // Scale adjustments
                if (Input.GetKey(KeyCode.Keypad6)) IncreaseScale();
                // Keypad 6 grows and keypad 4 shrinks by the current step on every held frame, and
                // the changes compound: at 10%, three frames take a scale of 1 to 1.331.
                if (Input.GetKey(KeyCode.Keypad4)) DecreaseScale();
            }

            if (bMouseControl)
            {
                // Check for mouse press, ignoring presses over a UI element
                if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject())
                {
                    // Perform a raycast to detect if the planeDXF is under the mouse
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit) && hit.transform.IsChildOf(planeDXF.transform))
                    {
                        // Record the initial offset and depth
                        dragZ = Camera.main.WorldToScreenPoint(planeDXF.transform.position).z;
                        // The cursor is given the plane's own depth so ScreenToWorldPoint returns
                        // a point level with the plane; the difference from the plane's position
                        // becomes dragOffset.
                        Vector3 mouseWorldPos = Input.mousePosition;
                        mouseWorldPos.z = dragZ;
                        dragOffset = planeDXF.transform.position - Camera.main.ScreenToWorldPoint(mouseWorldPos);

                        // Dragging starts only if the ray hits planeDXF or one of its children (the
                        // layer planes in all-layers mode), so a press elsewhere never moves it.
                        isDragging = true;
                    }
                    else
                    {
                        isDragging = false;
                    }
                }

                // Handle dragging
                if (Input.GetMouseButton(0) && isDragging)
                {
                    // Each frame re-projects the cursor at the stored depth and adds the grab
                    // offset, which keeps the grabbed point under the cursor.
                    Vector3 mouseWorldPos = Input.mousePosition;
                    mouseWorldPos.z = dragZ;
                    // Move the plane only in X and Y while keeping Z constant
                    planeDXF.transform.position = Camera.main.ScreenToWorldPoint(mouseWorldPos) + dragOffset;

                }
            }

            // Reset dragging when the mouse button is released
            if (Input.GetMouseButtonUp(0))
            {
                // Checked outside the mouse-control block, so turning mouse control off mid-drag
                // still clears the drag on release.
                isDragging = false;
            }

        }
    }

    private void MovePlane(Vector3 direction)
    {
        // Moves along world axes rather than the plane's own axes, so a rotated or flipped plane
        // still moves the same way on screen. The distance is currentStep units, either 0.1 or
        // 0.01.
        planeDXF.transform.Translate(direction * currentStep, Space.World);
    }

    // **Wrapper function to adjust movement based on rotation state**
    private void MovePlaneWithInterfaceDirection(Vector3 normalDirection, Vector3 rotated90Direction, Vector3 rotatedMinus90Direction)
    {
        // No InterfaceSettings, or an unrotated view, uses the first direction. If the view is
        // rotated but neither 90° toggle is on, the click does nothing.
        if (!interfaceSettings || !interfaceSettings.rotateInterfaceViewToggle.isOn)
        {
            MovePlane(normalDirection); // Normal movement
        }
        else if (interfaceSettings.rotate90Toggle.isOn)
        {
            MovePlane(rotated90Direction); // 90-degree rotation movement
        }
        else if (interfaceSettings.rotateMinus90Toggle.isOn) // Correct for -90° rotation
        {
            MovePlane(rotatedMinus90Direction); // -90-degree rotation movement
        }
    }

    private void IncreaseScale()
    {
        // Multiplies all three axes by the same factor, so the aspect ratio is kept; at 10%, a
        // scale of 2 becomes 2.2.
        planeDXF.transform.localScale *= (1f + currentStep);
    }

    private void DecreaseScale()
    {
        // Scaling is multiplicative, so a decrease does not exactly undo an increase: 1 × 1.1 ×
        // 0.9 = 0.99.
        planeDXF.transform.localScale *= (1f - currentStep);
    }

    /// <summary>
    /// Switches between the two steps, and the button label then shows the step now in use.
    /// </summary>
    private void ToggleStepSize()
    {
        // Toggle between coarse and fine step sizes
        currentStep = (currentStep == coarseStep) ? fineStep : coarseStep;

        // Update the button text
        toggleStepButton.GetComponentInChildren<Text>().text = (currentStep == coarseStep) ? "10%" : "1%";

    }

    public void ResetBckgPositionButton()
    {
        // Puts the plane at its parent's x/z origin while keeping its y height.
        planeDXF.transform.localPosition = new Vector3(0, planeDXF.transform.localPosition.y, 0);
    }

    /// <summary>
    /// Text that does not parse, or zero, is ignored, and the field keeps that text until the
    /// plane's scale next changes.
    /// </summary>
    private void OnScaleInputEndEdit(string value)
    {
        // Try to parse the input value as a float
        if (float.TryParse(value, out float newScale) && newScale != 0)
        {
            // Maintain aspect ratio: set uniform scale
            Vector3 currentScale = planeDXF.transform.localScale;
            // The typed value becomes the new x scale, and the same ratio is applied to every
            // axis: a plane at (2, 1, 2) given 3 gets a factor of 1.5 and becomes (3, 1.5, 3).
            float scaleFactor = newScale / currentScale.x;

            // Apply the same scale factor to all axes
            planeDXF.transform.localScale = new Vector3(
                currentScale.x * scaleFactor,
                currentScale.y * scaleFactor,
                currentScale.z * scaleFactor
            );
        }
    }

    public void FlipBackground()
    {
        // Half turn about the plane's own y axis, so a second call restores the original facing.
        planeDXF.transform.Rotate(0, 180, 0);
    }

    public void RotateModel(string axis)
    {
        // Each case adds a quarter turn about the plane's local axis; any other string is ignored.
        switch (axis)
        {
            case "x": planeDXF.transform.Rotate(90, 0, 0); break;
            case "y": planeDXF.transform.Rotate(0, 90, 0); break;
            case "-y": planeDXF.transform.Rotate(0, -90, 0); break;
            case "z": planeDXF.transform.Rotate(0, 0, 90); break;
        }
    }

    public void ToggleKeyboardConrtol()
    {
        bKeyboardcontrol = !bKeyboardcontrol;
    }

    public void ToggleMouseControl()
    {
        bMouseControl = !bMouseControl;
    }

    /// <summary>
    /// Entering the mode can be repeated: the parent is created once, and later calls only reparent
    /// the layers again.
    /// </summary>
    public void SetControlAllLayers(bool enabled)
    {
        if (enabled)
        {
            if (controlParent == null)
            {
                // Create the control parent object
                controlParent = new GameObject("ControlAllLayersParent");
                // Set the original parent to the container of the first layer plane
                GameObject firstLayerPlane = layerManager.layers.Count > 0 ? layerManager.layers[0].layerPlane : null;
                // With no layers, the control parent stays at the scene root and originalParent
                // stays unset.
                if (firstLayerPlane != null)
                {
                    originalParent = firstLayerPlane.transform.parent;
                    // Set controlParent's parent to the original parent (preserve its transform)
                    controlParent.transform.SetParent(originalParent, false);
                }
            }
            // Now, get every layer's plane (all children of the parent for each layer)
            foreach (var layer in layerManager.layers)
            {
                // Reparenting with worldPositionStays false keeps each plane's local values. World
                // placement is unchanged because the new parent starts with an identity transform
                // under the same parent.
                if (layer.layerPlane != null)   // Each layerPlane is already parented to its respective parent
                    layer.layerPlane.transform.SetParent(controlParent.transform, false); // Reparent the layer plane under controlParent
            }
            // Set the controlled object to the parent
            planeDXF = controlParent;
            // Update UI text to indicate control mode
            currentLayer.text = "[ALL]";

            // --- Set All ControlButton colors to ButtonActive ---
            for (int i=0; i<layerManager.layers.Count; i++) {
                // Every layer row and control button is shown as active, since all layers now
                // follow the moves.
                layerManager.layers[i].gameObject.GetComponent<Image>().color = VIOSOColors.LayerActive;
                ColorBlock cb = layerManager.layers[i].controlButton.colors;
                cb.normalColor = VIOSOColors.ButtonActive;
                layerManager.layers[i].controlButton.colors = cb;
            }
        }
        else
        {
            // When switching back, restore each layer to its original parent while preserving its transform
            foreach (var layer in layerManager.layers)
            {
                // World position, rotation and scale are captured before reparenting and written
                // back afterwards, so moves made on the group stay with each plane; lossyScale,
                // the world scale, is written as the local scale.
                if (layer.layerPlane != null)
                {
                    Transform planeTransform = layer.layerPlane.transform;
                    Vector3 worldPos = planeTransform.position;
                    Quaternion worldRot = planeTransform.rotation;
                    Vector3 worldScale = planeTransform.lossyScale;
                    // Reparent back to the original parent
                    planeTransform.SetParent(originalParent, false);
                    planeTransform.position = worldPos;
                    planeTransform.rotation = worldRot;
                    planeTransform.localScale = worldScale;
                }
            }
            // Destroy the control parent object if it exists
            if (controlParent != null)
            {
                // Destroy takes effect at the end of the frame, and the reference is cleared at
                // once so that the next entry builds a new parent.
                Destroy(controlParent);
            }
            controlParent = null;
            // Reactivate controlled layer index
            layerManager.ControlButton(layerManager.iActiveLayer);
        }
    }

    public void UncheckControlAllLayers()
    {
        // Acts only when the toggle is on, so a call outside all-layers mode changes nothing.
        if (controlAllLayersToggle != null && controlAllLayersToggle.isOn)
        {
            controlAllLayersToggle.isOn = false;
        }
    }
}
