/*
 * Lets a clicked object be selected, tinted, and edited through one shared panel whose fields are
 * found by name in the scene. Every instance attaches its own listeners to the same fields and
 * buttons. The static selectedObjID holds the instance ID of the current selection, and each
 * handler returns unless its own object is the selected one. Each instance's Update restores its
 * own color once another ID is selected. Sizes are shown and entered as local scale multiplied by
 * a unit factor taken from the dropdown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ObjectSelect : MonoBehaviour
{
    private Renderer trackRenderer;
    private Color originalColor;
    /// <summary>
    /// Zero means nothing has been selected yet, and Update never deselects while it is zero.
    /// </summary>
    private static int selectedObjID = 0;
    private bool isSelected = false;

    private GameObject editPanel;
    private InputField nameInput;
    private InputField widthInput;
    private InputField lengthInput;
    private InputField heightInput;
    private Button trackRotation;
    private Button deleteObj;
    private Button buttonCorner;
    private Button buttonCenter;
    private Text trackRotationText;
    private Dropdown unitDropDown;
    private Color selectionColor = new Color32(0, 176, 255, 255);

    private float unit = 1f;

    public Vector3 defaultStockPosition = new Vector3(7, -2, 8);


    void Start()
    {
        trackRenderer = GetComponent<Renderer>();
        editPanel = GameObject.Find("ObjEdit");
        nameInput = GameObject.Find("Name").GetComponent<InputField>();
        widthInput = GameObject.Find("Width").GetComponent<InputField>();
        lengthInput = GameObject.Find("Length").GetComponent<InputField>();
        heightInput = GameObject.Find("Height").GetComponent<InputField>();
        deleteObj = GameObject.Find("DeleteObj").GetComponent<Button>();
        unitDropDown = GameObject.Find("UnitDropdown").GetComponent<Dropdown>();

        nameInput.onEndEdit.AddListener(delegate { SubmitName(nameInput); });
        widthInput.onEndEdit.AddListener(delegate { SubmitWidth(widthInput); });
        lengthInput.onEndEdit.AddListener(delegate { SubmitLength(lengthInput); });
        heightInput.onEndEdit.AddListener(delegate { SubmitHeight(heightInput); });
        deleteObj.onClick.AddListener(() => deleteObjClick(deleteObj));
        unitDropDown.onValueChanged.AddListener(delegate { ToggleUnit(unitDropDown); });

        CanvasGroup cg = editPanel.GetComponent<CanvasGroup>();
        // The panel is hidden only by setting alpha to 0; its object stays active.
        cg.alpha = 0f;

    }

    private void Update()
    {
        // Runs every frame on each instance. The object that was selected restores the color it
        // saved in OnMouseDown.
        if (isSelected && selectedObjID != 0 && selectedObjID != gameObject.GetInstanceID())
        {
            trackRenderer.material.color = originalColor;
            isSelected = false;
        }
    }

    void OnMouseDown()
    {
        // Clicking an already selected object does nothing, so originalColor is never overwritten
        // with the selection color.
        if (isSelected) return;

        // A click on a "DoNotSelect" object that does not go through the UI clears the selection.
        // The fixed nonzero ID makes the selected instance's Update restore its color, and the
        // panel is hidden.
        if (gameObject.tag == "DoNotSelect")
        {
            if (!EventSystem.current.IsPointerOverGameObject())
            {
                selectedObjID = 123457;
                editPanel.GetComponent<CanvasGroup>().alpha = 0f;
            }
            return;
        }

        CanvasGroup cg = editPanel.GetComponent<CanvasGroup>();
        cg.alpha = 1f;

        // The ID must be set first, because ToggleUnit returns unless this object is selected.
        // ToggleUnit then refreshes the unit and the field texts.
        selectedObjID = gameObject.GetInstanceID();
        ToggleUnit(unitDropDown);
        isSelected = true;
        originalColor = trackRenderer.material.color;
        trackRenderer.material.color = selectionColor;

        nameInput.text = gameObject.name;
        widthInput.text = (transform.localScale.x * unit).ToString();
        // Width, length and height show the x, y and z scale, in that order.
        lengthInput.text = (transform.localScale.y * unit).ToString();
        heightInput.text = (transform.localScale.z * unit).ToString();
    }

    void SubmitName(InputField input)
    {
        if (selectedObjID != gameObject.GetInstanceID()) return;
        gameObject.name = input.text;
    }

    void SubmitWidth(InputField input)
    {
        // Invalid text, or an edit while another object is selected, is ignored. The entered value
        // is divided by unit, so 78.74 with unit 39.37 gives a scale of 2.
        if (selectedObjID != gameObject.GetInstanceID() || !float.TryParse(input.text, out float width)) return;
        transform.localScale = new Vector3(width / unit, transform.localScale.y, transform.localScale.z);
    }

    void SubmitLength(InputField input)
    {
        if (selectedObjID != gameObject.GetInstanceID() || !float.TryParse(input.text, out float length)) return;
        transform.localScale = new Vector3(transform.localScale.x, length / unit, transform.localScale.z);
    }

    void SubmitHeight(InputField input)
    {
        if (selectedObjID != gameObject.GetInstanceID() || !float.TryParse(input.text, out float height)) return;
        transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, height / unit);
    }

    void ToggleTrackRotation(Button trackRotation)
    {
        if (selectedObjID != gameObject.GetInstanceID()) return;
    }

    void SetCornerOrigin(Button buttonCorner)
    {
        if (selectedObjID != gameObject.GetInstanceID()) return;
        buttonCorner.GetComponent<Image>().color = Color.white;
        buttonCenter.GetComponent<Image>().color = Color.gray;
    }

    void SetCenterOrigin(Button buttonCenter)
    {
        if (selectedObjID != gameObject.GetInstanceID()) return;
        buttonCenter.GetComponent<Image>().color = Color.white;
        buttonCorner.GetComponent<Image>().color = Color.gray;
    }

    void ToggleUnit(Dropdown unitDropDown)
    {
        if (selectedObjID != gameObject.GetInstanceID()) return;

        switch (unitDropDown.value)
        {
            case 0:
                unit = 1f;
                widthInput.text = (transform.localScale.x * unit).ToString();
                lengthInput.text = (transform.localScale.y * unit).ToString();
                heightInput.text = (transform.localScale.z * unit).ToString();
                break;
            case 1:
                // With this factor, a scale of 2 is shown as 78.74.
                unit = 39.37f;
                widthInput.text = (transform.localScale.x * unit).ToString();
                lengthInput.text = (transform.localScale.y * unit).ToString();
                heightInput.text = (transform.localScale.z * unit).ToString();
                break;
        }
    }

    void deleteObjClick(Button deleteObj)
    {
        if (selectedObjID != gameObject.GetInstanceID()) return;

        // The object is not destroyed. It goes back to defaultStockPosition with no rotation, the
        // panel hides, and the fixed ID lets Update restore its color.
        transform.localPosition = defaultStockPosition;
        transform.localRotation = Quaternion.identity;
        editPanel.GetComponent<CanvasGroup>().alpha = 0f;
        selectedObjID = 123457;
    }
}
