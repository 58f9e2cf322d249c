/*
 * Lets the user click a model part to select and edit it. Update raycasts from the camera on each
 * left click that is not over UI, swaps the hit mesh's material for the highlight and fills the
 * edit panel. UpdateUI then wires the input fields so edits move the part or change its text.
 * Selection state lives in selectedObject, objRenderer and originalMaterial, and DeselectObject
 * must run before a new pick so the old material is restored and stale listeners are dropped.
 * Binding reparents the part under a tracker object and remembers the old parent so it can be
 * unbound.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class SelectModel : MonoBehaviour
{
    public Material highlightMaterial;
    public Camera mainCamera;
    private Material originalMaterial;
    private Transform selectedObject;
    private Renderer objRenderer;
    public Image trackerStatusImage;
    public Text trackerTextID;
    public Text bindButtonText;
    private Dictionary<Transform, Transform> parentBackup = new Dictionary<Transform, Transform>();
    private bool bBinded;

    
    public InputField nameObj;
    public InputField inputX;
    public InputField inputY;
    public InputField inputZ;
    public GameObject ModelEditUiBox;

    void Start()
    {
        ModelEditUiBox.SetActive(false);
    }
   
    void Update()
    {
        if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject())
        {
            RaycastHit hit;
            Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit))
            {
                // Tagged hits return without touching the current selection, so clicking a marker
                // or an excluded object neither selects nor deselects.
                if (hit.transform.CompareTag("DoNotSelect") || hit.transform.CompareTag("Marker"))
                    return;

                // Hits without a mesh are ignored, and the current selection stays.
                if (hit.transform.GetComponent<MeshFilter>() != null)
                {
                    if (selectedObject != null)
                        DeselectObject();

                    objRenderer = hit.transform.GetComponent<Renderer>();
                    if (objRenderer != null)
                    {
                        // The material is stored so DeselectObject can put it back; the highlight
                        // replaces it for as long as the part is selected.
                        originalMaterial = objRenderer.material;
                        objRenderer.material = highlightMaterial;
                        selectedObject = hit.transform;
                        ModelEditUiBox.SetActive(true);
                        UpdateUI();
                    }
                }
            }
            else if (selectedObject != null)
            {
                DeselectObject();
            }
        }
    }

    void UpdateUI()
    {
        if (selectedObject != null)
        {
            nameObj.text = selectedObject.name;
            // Parts named exactly "Text" show and edit their TextMeshPro string instead of their
            // name.
            if (selectedObject.name == "Text")
            {
                TextMeshPro textmp = selectedObject.transform.GetComponent<TextMeshPro>();
                nameObj.text = textmp.text;
                nameObj.onEndEdit.AddListener(UpdateTextFromInput);
            }


            Vector3 modelPos = selectedObject.position;
                inputX.text = modelPos.x.ToString("F2");
                inputY.text = modelPos.y.ToString("F2");
                inputZ.text = modelPos.z.ToString("F2");

           

            // Binding state is read from the hierarchy: a parent tagged Marker means the part
            // already follows a tracker.
            if (selectedObject.transform.parent != null && selectedObject.transform.parent.CompareTag("Marker"))
            {
                trackerStatusImage.color = Color.cyan;
                bindButtonText.text = "Unbind";
                bBinded = true;
            }
            else
            {
                trackerStatusImage.color = Color.gray;
                bindButtonText.text = "Bind";
                bBinded = false;
            }

            // Listeners are added on every selection, and DeselectObject removes all of them,
            // which keeps one set per selection.
            inputX.onEndEdit.AddListener(UpdatePositionFromInput);
            inputY.onEndEdit.AddListener(UpdatePositionFromInput);
            inputZ.onEndEdit.AddListener(UpdatePositionFromInput);

        }
    }

    public void UpdatePositionFromInput(string value)
    {
        
        // All three fields are parsed again whichever one changed, and nothing moves unless every
        // field holds a number; the position is in world space.
        if (selectedObject != null && float.TryParse(inputX.text, out float x) && float.TryParse(inputY.text, out float y) && float.TryParse(inputZ.text, out float z))
        {
            selectedObject.position = new Vector3(x, y, z);
        }
    }
    public void UpdateTextFromInput(string value)
    {
        if (selectedObject != null)
        {
            TextMeshPro textmp = selectedObject.transform.GetComponent<TextMeshPro>();
            textmp.text = nameObj.text;
        }
    }

    void DeselectObject()
    {
        if (selectedObject != null && objRenderer != null)
        {
            objRenderer.material = originalMaterial;
            selectedObject = null;
            objRenderer = null;
            nameObj.text = "";
            inputX.text = "";
            inputY.text = "";
            inputZ.text = "";
            trackerStatusImage.color = Color.gray;
            bindButtonText.text = "Bind";
            ModelEditUiBox.SetActive(false);
            inputX.onEndEdit.RemoveAllListeners();
            inputY.onEndEdit.RemoveAllListeners();
            inputZ.onEndEdit.RemoveAllListeners();
            nameObj.onEndEdit.RemoveAllListeners();


        }
    }

    public void PlusEditModelButton(InputField input)
    {
        // An unparsable field counts as 0, so "abc" becomes "0.01". Example: "1.234" plus 0.01 is
        // 1.244, shown as "1.24" and then applied through UpdatePositionFromInput.
        float.TryParse(input.text, out float value);
        value += 0.01f;
        input.text = value.ToString("F2");
        UpdatePositionFromInput("");
    }
    public void MinusEditModelButton(InputField input)
    {
        float.TryParse(input.text, out float value);
        value -= 0.01f;
        input.text = value.ToString("F2");
        UpdatePositionFromInput("");
    }
    public void BindToTrackerButton()
    {
        if (!bBinded)
        {
            if (int.TryParse(trackerTextID.text, out int id))
            {
                // Trackers are found by name, so ID 3 looks for a scene object called "Obj3". A
                // non-numeric ID or a missing object leaves the binding unchanged.
                GameObject parent = GameObject.Find("Obj" + id);
                if (parent != null)
                {

                    // The previous parent is kept so Unbind can restore it; SetParent keeps the
                    // world position by default, so the part does not jump.
                    parentBackup[selectedObject] = selectedObject.transform.parent;
                    selectedObject.transform.SetParent(parent.transform);

                    trackerStatusImage.color = Color.cyan;
                    bindButtonText.text = "Unbind";
                    bBinded = true;
                }
            }
        }
        else
        {
            parentBackup.TryGetValue(selectedObject, out Transform oldParent);
            selectedObject.transform.SetParent(oldParent);
            bBinded = false;
            trackerStatusImage.color = Color.gray;
            bindButtonText.text = "Bind";
        }
    }

    public void DeleteModelElementButton()
    {
        Destroy(selectedObject.gameObject);
        DeselectObject();
        ModelEditUiBox.SetActive(false);
    }

}
