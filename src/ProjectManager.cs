/*
 * Saves each layer's source file, page, opacity, colour effect and transform to a JSON project
 * file chosen in a file dialog. Loading clears all layers and then re-imports each saved file
 * through LayerManager. At start, a gallery of demo slots is filled from a JSON list in
 * StreamingAssets, with each slot holding a project path and a thumbnail. In edit mode those paths
 * and thumbnails can be replaced, and leaving edit mode writes the list back. Loading a demo slot
 * runs the same load as a picked file and then hides the gallery.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class ProjectManager : MonoBehaviour
{
    private LayerManager layerManager;     // LayerManager script
    public Text projectTitle;              // UI text to display project title

    // -------- JSON handling for Demo Projects ---------
    public GameObject demoProjectsGrid;
    public Text demoEditButtonText;
    /// <summary>
    /// Gallery slots in display order; entries from the JSON list are assigned to them by position.
    /// </summary>
    public List<DemoProjectData> demoProjects;
    /// <summary>
    /// Parent of the grid, shown and hidden as a whole by ToggleDemoProjectsUI.
    /// </summary>
    private GameObject demoBox;

    // -------- Demo projects edit mode ---------
    private bool bEditMode = false;

    // -------- Configs path ---------
    private static string demoConfigPath = Path.Combine(Application.streamingAssetsPath, "Exaplan_DemoProjects.json");

    // Serializable structure for saving/loading a single layer
    [System.Serializable]
    public class SerializableLayer
    {
        /// <summary>
        /// Written back to the layer on load, but layers are matched by their position in the list,
        /// not by this value.
        /// </summary>
        public int LayerIndex;
        /// <summary>
        /// Path as picked when the layer was imported; loading skips a layer whose file no longer
        /// exists at this path.
        /// </summary>
        public string filePath;
        public LayerType layerType;
        public int pdfPageIndex;
        public float opacity;
        public bool bColorInverted;
        public LayerColor colorfx;
        /// <summary>
        /// Position and rotation are world values, while scale is local; load writes them back the
        /// same way.
        /// </summary>
        public Vector3 layerPosition;
        public Vector3 layerRotation;
        public Vector3 layerScale;
    }

    // Serializable wrapper for the list of layers
    [System.Serializable]
    public class LayerProjectData
    {
        /// <summary>
        /// Initialized so an empty layer list still serializes as an empty array.
        /// </summary>
        public List<SerializableLayer> layers = new List<SerializableLayer>();
    }

    // Structure for demo project json (Application.streamingAssets folder)
    [System.Serializable]
    public class DemoProjectJson
    {
        public string projectPath = "";
        public string thumbnailPath = "";
    }
    [System.Serializable]
    public class DemoProjectJsonCollection
    {
        /// <summary>
        /// Top-level list of the demo config file; its entries map in order onto the demoProjects
        /// slots.
        /// </summary>
        public List<DemoProjectJson> projects;
    }

    //***** Layer management **********************************************************************************************

    void Start()
    {
        layerManager = GetComponent<LayerManager>();
        demoBox = demoProjectsGrid.transform.parent.gameObject;
        // JSON handling for Demo Projects
        for (int i = 0; i < demoProjects.Count; i++)
        {
            // Copied on each iteration so every lambda keeps its own slot index; capturing the
            // loop variable would give every button the final value of i.
            int index = i;
            demoProjects[i].editProjectPathButton.onClick.AddListener(() => EditDemoProjectPath(index));
            demoProjects[i].editThumbnailButton.onClick.AddListener(() => EditDemoProjectThumbnail(index));
            demoProjects[i].loadButton.onClick.AddListener(() => LoadDemoProject(index));
        }
        // Runs after the listeners are wired and only fills in slot paths, names and thumbnails.
        LoadDemoProjectsList();
    }

    public void SaveProject()
    {
        // An empty path, as from a cancelled dialog, ends the save without writing anything.
        string path = SFB.StandaloneFileBrowser.SaveFilePanel("Save Preset", "", "preset", "json");
        if (string.IsNullOrEmpty(path)) return;

        LayerProjectData data = new LayerProjectData();
        // A layer with an empty filePath is still written, and load leaves such a layer cleared.
        foreach (LayerData layer in layerManager.layers)
        {
            SerializableLayer item = new SerializableLayer
            {
                LayerIndex = layer.LayerIndex,
                filePath = layer.filePath,
                layerType = layer.layerType,
                pdfPageIndex = layer.pdfPageIndex,
                opacity = layer.opacitySlider.value,
                bColorInverted = layer.bColorInverted,
                colorfx = layer.colorFx,
                layerPosition = layer.layerPlane.transform.position,
                layerRotation = layer.layerPlane.transform.eulerAngles,
                layerScale = layer.layerPlane.transform.localScale
            };
            data.layers.Add(item);
        }
        // Pretty-printed, and any existing file at the path is overwritten.
        string json = JsonUtility.ToJson(data, true);
        File.WriteAllText(path, json);
        projectTitle.text = System.IO.Path.GetFileNameWithoutExtension(path);
        Debug.Log("Project saved to: " + path);
    }

    public void LoadProject()
    {
        var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Load Preset", "", "json", false);

        // An empty array means the dialog was closed without a choice.
        if (paths.Length == 0)
            return;

        var path = paths[0];
        if (string.IsNullOrEmpty(path))
            return;
        LoadProject(path);
    }

    public void LoadProject(string path)
    {
        string json = File.ReadAllText(path);
        LayerProjectData data = null;
        // Parsing comes before clearing, so invalid JSON ends the load before any layer is
        // touched.
        try
        {
            data = JsonUtility.FromJson<LayerProjectData>(json);
        }
        catch (System.ArgumentException ex)
        {
            Debug.Log("Failed to parse JSON: " + ex.Message);
            return;
        }

        // Clear each layer’s data and material.
        foreach (LayerData layer in layerManager.layers)
        {
            // Every layer is reset first, so layers beyond the saved count, or whose file is
            // missing, end up empty and hidden instead of keeping the previous project's content.
            layer.filePath = "";
            layer.fileName.text = "";
            layerManager.DestroyLayerTexture(layer.layerPlane);
            layer.layerPlane.GetComponent<Renderer>().material.mainTexture = layerManager.t_emptyLayer;
            layer.layerPlane.SetActive(false);
            layer.layerPlane.transform.localScale = new Vector3(1, 1, 1);
            layerManager.FxColorReset(layer.LayerIndex);
            layer.colorFx = LayerColor.Default;
            layer.bColorInverted = false;
        }

        // Overwrite each layer with the saved data.
        for (int i = 0; i < data.layers.Count && i < layerManager.layers.Count; i++)
        {
            // Saved entries map onto layers by position, and entries beyond the available layers
            // are dropped: five saved entries loaded into four layers fill only those four.
            var item = data.layers[i];
            LayerData layer = layerManager.layers[i];
            layer.LayerIndex = item.LayerIndex;
            layer.filePath = item.filePath;
            layer.layerType = item.layerType;
            layer.pdfPageIndex = item.pdfPageIndex;
            // Reload the file; pass true for doJson to update properties.
            if (layer.filePath != "")
            {
                if (!File.Exists(layer.filePath))
                {
                    // A missing source leaves the layer cleared; each message replaces the console
                    // text, so only the last missing layer stays reported.
                    SystemMonitor.consoleLog.text = "(!) Missing source file in layer [" + i + "]: " + layer.filePath;
                    continue;
                }
                else
                {
                    // The import runs first, and the saved transform, opacity and colour are then
                    // applied on top, so they take precedence over whatever the import sets.
                    layerManager.ImportPlan(i, layer.filePath, item.pdfPageIndex, true);
                    layer.layerPlane.transform.position = item.layerPosition;
                    layer.layerPlane.transform.eulerAngles = item.layerRotation;
                    layer.layerPlane.transform.localScale = item.layerScale;
                    layer.opacitySlider.value = item.opacity;
                    // Inversion is applied before the colour tint. A Default colour matches no
                    // case and keeps the colour from the reset pass.
                    if (item.bColorInverted) layerManager.FxColorInvert(i);
                    switch (item.colorfx)
                    {
                        case LayerColor.White:
                            layerManager.FxColorWhite(i);
                            break;
                        case LayerColor.Green:
                            layerManager.FxColorGreen(i);
                            break;
                        case LayerColor.Blue:
                            layerManager.FxColorBlue(i);
                            break;
                        case LayerColor.Red:
                            layerManager.FxColorRed(i);
                            break;
                        case LayerColor.Magenta:
                            layerManager.FxColorPink(i);
                            break;
                    }
                }
            }
        }
        projectTitle.text = System.IO.Path.GetFileNameWithoutExtension(path);        
        Debug.Log("Project loaded from: " + path);      
    }

    //***** Demo Projects **********************************************************************************************

    public void DemoProjectsEdit()
    {
        // Passing the opposite of the current flag shows or hides the edit buttons and flips the
        // flag.
        ToggleEditModeButtons(!bEditMode);
    }

    private void ToggleEditModeButtons(bool state)
    {
        // Includes inactive objects, because the edit buttons are hidden while not editing and
        // would otherwise be missed.
        var allDescendants = demoProjectsGrid.GetComponentsInChildren<Transform>(true);
        foreach (var t in allDescendants)
        {
            if (t == demoProjectsGrid.transform)
                continue;
            if (t.CompareTag("EditDemoMode"))
                t.gameObject.SetActive(state);
        }
        demoEditButtonText.text = state ? "Confirm" : "Edit";
        // The list is saved on every exit from edit mode, including when the gallery is hidden
        // while editing.
        if (!state)
        {
            // We are finished editing, save the demo projects list.
            SaveDemoProjectsList();
        }
        // Flips whatever state was passed in, so callers must pass the opposite of bEditMode to
        // keep the flag and the buttons in step.
        bEditMode = !bEditMode;
    }

    public void ToggleDemoProjectsUI()
    {
        // Hiding the gallery always leaves edit mode first, which also saves the list.
        if (demoBox.activeSelf)
        {
            //leave edit mode when hiding the UI
            if (bEditMode)
                ToggleEditModeButtons(false);
            demoBox.SetActive(false);
        }
        else
        {
            demoBox.SetActive(true);
        }
    }

    private void LoadDemoProjectsList()
    {
        if (File.Exists(demoConfigPath))
        {
            string json = File.ReadAllText(demoConfigPath);
            // There's no way to read the JSON file as root list without wrapping...
            DemoProjectJsonCollection collection = JsonUtility.FromJson<DemoProjectJsonCollection>(json);

            if (collection != null && collection.projects != null)
            {
                int i = 0;
                foreach (var item in collection.projects)
                {
                    // The first entry with an empty project path ends loading, leaving that slot
                    // and all later slots as they were set in the scene; entries past the last slot
                    // are ignored.
                    if (item.projectPath == "" || i == demoProjects.Count)
                        return;
                    if (File.Exists(item.thumbnailPath))
                    {
                        // Load the image and create Sprite
                        byte[] fileData = File.ReadAllBytes(item.thumbnailPath);
                        Texture2D tex = new Texture2D(2, 2); // size will be overwritten by LoadImage
                        tex.LoadImage(fileData);
                        // The sprite covers the whole loaded image, with its pivot at the centre.
                        Sprite sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));

                        // Thumbnail and project path are applied independently, so a slot can show
                        // a thumbnail for a project that is not found.
                        demoProjects[i].thumbnailPath = item.thumbnailPath;
                        demoProjects[i].thumbnailImage.sprite = sprite;
                    }
                    if (File.Exists(item.projectPath))
                    {
                        demoProjects[i].projectPath = item.projectPath;
                        demoProjects[i].projectName.text = Path.GetFileNameWithoutExtension(item.projectPath);
                    }
                    else
                    {
                        // The slot's projectPath is left as it was; only the label changes.
                        demoProjects[i].projectName.text = "(!) Demo project not found";
                    }
                    // Advances for every processed entry, which keeps slots and entries aligned by
                    // position.
                    i++;
                }
            }
        }
        else
        {
            Debug.LogWarning("Demo config file not found at: " + demoConfigPath);
        }
    }

    private void SaveDemoProjectsList()
    {
        DemoProjectJsonCollection collection = new DemoProjectJsonCollection();
        collection.projects = new List<DemoProjectJson>();
        foreach (DemoProjectData demoProject in demoProjects)
        {
            collection.projects.Add(new DemoProjectJson
            {
                projectPath = demoProject.projectPath,
                thumbnailPath = demoProject.thumbnailPath
            });
        }
        string json = JsonUtility.ToJson(collection, true);
        // Overwrites the config in StreamingAssets with every slot, including slots never given a
        // path.
        File.WriteAllText(demoConfigPath, json);
    }

    public void EditDemoProjectPath(int i)
    {
        var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Load Project", "", "json", false);

        if (paths.Length == 0)
            return;

        var path = paths[0];
        if (string.IsNullOrEmpty(path))
            return;
        // Only the slot in memory and its label change here; the file is written when edit mode is
        // left.
        demoProjects[i].projectPath = path;
        demoProjects[i].projectName.text = System.IO.Path.GetFileNameWithoutExtension(path);
    }

    public void EditDemoProjectThumbnail(int i)
    {
        // The dialog is filtered to png files.
        var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Load Thumbnail Image", "", "png", false);

        if (paths.Length == 0)
            return;

        var path = paths[0];
        if (string.IsNullOrEmpty(path))
            return;

        // Load the image and create Sprite
        byte[] fileData = File.ReadAllBytes(path);
        Texture2D tex = new Texture2D(2, 2); // size will be overwritten by LoadImage
        tex.LoadImage(fileData);
        Sprite sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));

        // The chosen path is kept for the next save of the list, and the sprite shows at once.
        demoProjects[i].thumbnailPath = path;
        demoProjects[i].thumbnailImage.sprite = sprite;
    }
    
    public void LoadDemoProject(int i)
    {
        // A slot without a path, or whose project file is missing, does nothing, so empty gallery
        // buttons do nothing.
        if (demoProjects[i] == null)
            return;
        if (demoProjects[i].projectPath == null || demoProjects[i].projectPath == "" || !File.Exists(demoProjects[i].projectPath))
            return;
        LoadProject(demoProjects[i].projectPath);
        // Called after loading, which closes the gallery when it is open.
        ToggleDemoProjectsUI();
    }
}
