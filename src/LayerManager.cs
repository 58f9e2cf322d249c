/*
 * Manages a fixed list of UI-bound layers, each showing an imported drawing as a texture on a
 * plane seen by an orthographic projection camera. Start wires each layer's buttons and slider to
 * handlers keyed by that layer's list index. ImportPlan chooses a loader by file extension: PDF
 * and CAD files are rendered to textures in coroutines, and images load directly. ControlButton
 * makes a layer the active one, recolors the layer rows and hands that layer's plane to
 * PlanControl; the PDF page controls then act on the active layer through the shared activePdfDoc
 * and activePdfRenderer. An optional file watcher on layer 0 raises a flag from its own thread,
 * and Update reimports that file on the main thread, keeping the layer's scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SFB;
using System.IO;
using Paroxe.PdfRenderer;

public class LayerManager : MonoBehaviour
{
    /// <summary>
    /// A layer's index in this list is the id that every handler and Update use; Start binds
    /// handlers only to the entries present when it runs.
    /// </summary>
    public List<LayerData> layers;
    public Camera projectionCamera;
    /// <summary>
    /// Longer edge in pixels of each rendered PDF page; at 10000 a landscape page becomes a texture
    /// 10000 pixels wide.
    /// </summary>
    public int maxSize = 10000;
    /// <summary>
    /// Texture shared by empty layers; DestroyLayerTexture never destroys it.
    /// </summary>
    public Texture t_emptyLayer;
    private ColorPalette LORRINEXColors;
    public GameObject PdfPageUI;
    public Text pdfPageCountUI;
    public InputField pdfPageInput;
    /// <summary>
    /// Document behind the page controls; EnablePdfPageUI replaces it whenever a PDF layer is
    /// selected, and ImportCoroutine_PDF replaces it when importing into the active layer.
    /// </summary>
    private PDFDocument activePdfDoc;
    private PDFRenderer activePdfRenderer;
    /// <summary>
    /// One settings object reused for every render; RenderPdfPage sets its transparency flag from
    /// bPdfTransparentBckg each time.
    /// </summary>
    private PDFRenderer.RenderSettings pdfSettings = new PDFRenderer.RenderSettings();
    //internal variables
    [HideInInspector] public int iActiveLayer;

    void Start()
    {
        LORRINEXColors = GetComponent<ColorPalette>();
        for (int i = 0; i < layers.Count; i++)
        {
            int index = i; // avoid the classic “loop-variable capture” bug

            // The control button and its background button both select the same layer.
            layers[i].controlButton.onClick.AddListener(() => ControlButton(index));
            layers[i].controlButtonExtra_bg.onClick.AddListener(() => ControlButton(index));
            layers[i].importButton.onClick.AddListener(() => ImportPlan(index));
            layers[i].opacitySlider.onValueChanged.AddListener((value) => SetOpacity(index, value));
            layers[i].visibilityButton.onClick.AddListener(() => ToggleVisibility(index));
            layers[i].colorInvert.onClick.AddListener(() => FxColorInvert(index));
            layers[i].colorGreen.onClick.AddListener(() => FxColorGreen(index));
            layers[i].colorBlue.onClick.AddListener(() => FxColorBlue(index));
            layers[i].colorRed.onClick.AddListener(() => FxColorRed(index));
            layers[i].colorPink.onClick.AddListener(() => FxColorPink(index));
            layers[i].colorWhite.onClick.AddListener(() => FxColorWhite(index));
        }
    }

    /// <summary>
    /// Opens a single-file picker filtered to drawing types, imports the chosen file into the layer
    /// at page 0 with a fresh scale, and selects that layer.
    /// </summary>
    public void ImportPlan(int index)
    {
        var extensions = new[] { new ExtensionFilter("Drawings", "pdf", "png", "jpeg", "jpg", "dxf", "dwg") };
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Import File", "", extensions, false);

        // With no file chosen, nothing changes.
        if (paths.Length == 0) return;

        ImportPlan(index, paths[0], 0, false); // Default to page 1
        // PDF and CAD loads are still pending here, because their coroutines wait a frame before
        // doing any work.
        ControlButton(index);
        if (enableFileWatcher)
        {
            // Only layer 0 is watched, matching Update, which always reimports into layer 0.
            if(index == 0) InitFileWatcher(paths[0]);
        }
    }

    /// <summary>
    /// Dispatches on the lower-cased extension, so ".PDF" and ".pdf" load the same way; PDF and CAD
    /// loads run as coroutines behind the loading box, while images load synchronously. Passing
    /// bKeepLayerScale keeps the plane's current scale, as a reimport does.
    /// </summary>
    public void ImportPlan(int iLayer, string path, int pdfPageIndex, bool bKeepLayerScale)
    {
        // A null or empty path returns with nothing changed.
        if (string.IsNullOrEmpty(path)) return;

        string extension = Path.GetExtension(path).ToLowerInvariant();

        if (extension == ".pdf")
        {
            SystemMonitor.loadingBox.SetActive(true);
            StartCoroutine(ImportCoroutine_PDF(iLayer, path, pdfPageIndex, bKeepLayerScale)); // open pdf
        }
        else if (extension == ".png" || extension == ".jpg" || extension == ".jpeg" || extension == ".bmp")
        {
            // Load image file as texture
            byte[] fileData = File.ReadAllBytes(path);
            // The 2x2 size is a placeholder; LoadImage resizes the texture to the image's
            // dimensions.
            Texture2D tex = new Texture2D(2, 2); // dynamic sizing
            tex.LoadImage(fileData);

            layers[iLayer].layerType = LayerType.Image;
            layers[iLayer].filePath = path;
            // Frees the previous texture before replacing it, so repeated imports don't keep old
            // textures in memory.
            DestroyLayerTexture(layers[iLayer].layerPlane);
            layers[iLayer].layerPlane.GetComponent<Renderer>().material.mainTexture = tex;

            // Plane depth is 20% of the camera's orthographic size and width follows the image's
            // aspect ratio: a size of 5 and a 2000x1000 image give a scale of (2, 1, 1).
            float x = projectionCamera.orthographicSize * 0.2f;
            if (!bKeepLayerScale)
            {
                layers[iLayer].layerPlane.transform.localScale = new Vector3(x * tex.width / tex.height, 1, x);
            }
            layers[iLayer].fileName.text = Path.GetFileName(path);

            // ToggleVisibility also selects this layer.
            if (!layers[iLayer].layerPlane.activeSelf) ToggleVisibility(iLayer); // turn on visibility
        }
        else if (extension == ".dxf" || extension == ".dwg")
        {
            // When this layer's plane is named "CAD", the object found by that name is destroyed
            // before the reload.
            if(layers[iLayer].layerPlane.name == "CAD") Destroy( GameObject.Find("CAD"));
            SystemMonitor.loadingBox.SetActive(true);
            // Argument order here is path first and layer second, unlike ImportCoroutine_PDF.
            StartCoroutine(ImportCoroutine_CADasPDF(path, iLayer, bKeepLayerScale));
        }
        else
        {
            Debug.LogWarning("Unsupported file type: " + extension);
        }
    }
    /// <summary>
    /// Loads a CAD file as scene geometry rather than as a texture. It finds the resulting object
    /// named "CAD", shrinks it 1000 times, lays it flat with a 90-degree turn about X, moves it to
    /// the origin and makes it the layer's plane.
    /// </summary>
    public IEnumerator ImportCoroutine_CAD(string path, int iLayer)
    {
        // The one-frame wait lets the loading box, switched on by the caller, appear before the
        // blocking load.
        yield return null;
        CADImporter2D.CADImporter2DLoad.LoadFile(path);
        SystemMonitor.loadingBox.SetActive(false);
        GameObject GO_CAD = GameObject.Find("CAD");
        if(GO_CAD != null)
        {
            GO_CAD.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
            GO_CAD.transform.localRotation = Quaternion.Euler(90.0f, 0, 0);
            GO_CAD.transform.position = new Vector3(0, 0, 0);
        }
        layers[iLayer].layerType = LayerType.CAD;
        layers[iLayer].filePath = path;
        layers[iLayer].layerPlane = GO_CAD;
        layers[iLayer].layerPlane.SetActive(true);
        layers[iLayer].fileName.text = Path.GetFileName(path);
    }

    /// <summary>
    /// Converts the CAD file to a PDF in the temporary cache and renders its first page the way a
    /// PDF import does. The layer is tagged CAD and keeps the CAD path, so ControlButton shows no
    /// page controls for it.
    /// </summary>
    public IEnumerator ImportCoroutine_CADasPDF(string path, int iLayer, bool bKeepLayerScale)
    {
        yield return null;
        // Every conversion writes the same tmp.pdf, overwriting the previous one.
        string tmpCachePath = Path.Combine(Application.temporaryCachePath, "tmp.pdf");
        CADImporter2D.CADImporter2DLoad.SaveToPdf(path, tmpCachePath);
        SystemMonitor.loadingBox.SetActive(false);

        PDFDocument pdfDoc = new PDFDocument(tmpCachePath);
        // An invalid PDF ends the coroutine with the layer unchanged; the loading box was already
        // hidden above.
        if (!pdfDoc.IsValid) yield break;

        PDFRenderer pdfRenderer = new PDFRenderer();
        Texture2D texture = RenderPdfPage(pdfRenderer, pdfDoc, 0);

        pdfDoc.GetPageSize(0);

        layers[iLayer].layerType = LayerType.CAD;
        layers[iLayer].pdfPageIndex = 0;
        layers[iLayer].filePath = path;
        DestroyLayerTexture(layers[iLayer].layerPlane);
        layers[iLayer].layerPlane.GetComponent<Renderer>().material.mainTexture = texture;

        float x = projectionCamera.orthographicSize * 0.2f;
        if (!bKeepLayerScale)
        {
            layers[iLayer].layerPlane.transform.localScale = new Vector3(x * texture.width / texture.height, 1, x);
        }

        layers[iLayer].fileName.text = Path.GetFileName(path);

        if (!layers[iLayer].layerPlane.activeSelf) ToggleVisibility(iLayer); // turn on visibility
    }

    /// <summary>
    /// Waits a frame so the loading box shows, then opens the file and renders the requested
    /// 0-based page. It stores type, page and path so ControlButton and the file watcher can reopen
    /// the same page later.
    /// </summary>
    public IEnumerator ImportCoroutine_PDF(int iLayer, string path, int pdfPageIndex, bool bKeepLayerScale)
    {
        yield return null;
        PDFDocument pdfDoc = new PDFDocument(path);
        // An invalid document hides the loading box and leaves the layer as it was.
        if (!pdfDoc.IsValid)
        {
            SystemMonitor.loadingBox.SetActive(false);
            yield break;
        }

        PDFRenderer pdfRenderer = new PDFRenderer();
        Texture2D texture = RenderPdfPage(pdfRenderer, pdfDoc, pdfPageIndex);

        layers[iLayer].layerType = LayerType.PDF;
        layers[iLayer].pdfPageIndex = pdfPageIndex;
        layers[iLayer].filePath = path;
        DestroyLayerTexture(layers[iLayer].layerPlane);
        layers[iLayer].layerPlane.GetComponent<Renderer>().material.mainTexture = texture;
       
        float x = projectionCamera.orthographicSize * 0.2f;
        if (!bKeepLayerScale)
        {
            layers[iLayer].layerPlane.transform.localScale = new Vector3(x * texture.width / texture.height, 1, x);
        }

        layers[iLayer].fileName.text = Path.GetFileName(path);
        // Only the active layer's document is kept for the page controls, while the renderer is
        // stored in either case.
        if (iLayer == iActiveLayer) activePdfDoc = pdfDoc;
        activePdfRenderer = pdfRenderer;

        if (!layers[iLayer].layerPlane.activeSelf) ToggleVisibility(iLayer); // turn on visibility
        SystemMonitor.loadingBox.SetActive(false);
    }

    /// <summary>Renders a PDF page with its longer edge at maxSize, on a transparent background when that setting is on.</summary>
    private Texture2D RenderPdfPage(PDFRenderer pdfRenderer, PDFDocument pdfDoc, int pageIndex)
    {
        int imageWidth = pdfDoc.GetPageWidth(pageIndex);
        int imageHeight = pdfDoc.GetPageHeight(pageIndex);

        // Keep aspect ratio Uniform-To-Fill with max edge of: maxSize
        float ratio = (float)imageWidth / imageHeight;
        int width, height;
        // Example: with maxSize 10000, a 600x800 page has a ratio of 0.75, so height becomes 10000
        // and width 7500.
        if (imageWidth >= imageHeight)
        {
            width = maxSize;
            height = Mathf.RoundToInt(maxSize / ratio);
        }
        else
        {
            height = maxSize;
            width = Mathf.RoundToInt(maxSize * ratio);
        }

        pdfSettings.transparentBackground = bPdfTransparentBckg;
        return pdfRenderer.RenderPageToTexture(pdfDoc.GetPage(pageIndex), width, height, null, pdfSettings);
    }

    /// <summary>Destroys the texture a layer plane shows, unless it is the shared empty-layer texture.</summary>
    public void DestroyLayerTexture(GameObject layerPlane)
    {
        Texture texture = layerPlane.GetComponent<Renderer>().material.mainTexture;
        // The empty-layer texture is shared, so destroying it would blank every layer that still
        // uses it.
        if (texture != t_emptyLayer) Destroy(texture);
    }

    /// <summary>
    /// Clears PlanControl's per-layer checks and shows the index and the plane's x scale to four
    /// decimals. It colors this layer's row and control button as active and all others as passive,
    /// shows or hides the PDF page controls, and gives PlanControl the plane to move. Nearly every
    /// per-layer handler calls this, so any edit to a layer also selects it.
    /// </summary>
    public void ControlButton(int index)
    {
        PlanControl pc = GetComponent<PlanControl>();
        if(pc != null)
        {
            pc.UncheckControlAllLayers();
        }
        
        iActiveLayer = index;
        pc.currentLayer.text = "[" + index.ToString() + "]";
        pc.scaleInput.text = layers[index].layerPlane.transform.localScale.x.ToString("F4");

        for (int i = 0; i < layers.Count; i++)
        {
            Color iconColor;
            if (i == index)
            {
                iconColor = LORRINEXColors.ButtonActive;
                layers[i].gameObject.GetComponent<Image>().color = LORRINEXColors.LayerActive;
            }
            else
            {
                iconColor = LORRINEXColors.ButtonPassive;
                layers[i].gameObject.GetComponent<Image>().color = LORRINEXColors.LayerPassive;
            }

            ColorBlock buttonColors = layers[i].controlButton.colors;
            buttonColors.normalColor = iconColor;
            layers[i].controlButton.colors = buttonColors;
        }

        // Check for pdfPages
        if (layers[index].layerType == LayerType.PDF) EnablePdfPageUI(layers[index].filePath, layers[index].pdfPageIndex);
        else PdfPageUI.SetActive(false);

        pc.planeDXF = layers[index].layerPlane;
    }

    /// <summary>
    /// Reopens the file from disk each time a PDF layer is selected; an invalid file leaves the
    /// page UI as it was.
    /// </summary>
    private void EnablePdfPageUI(string pdfFile, int pdfPageIndex)
    {
        activePdfDoc = new PDFDocument(pdfFile);
        activePdfRenderer = new PDFRenderer();

        if (activePdfDoc.IsValid) {
            PdfPageUI.SetActive(true);
            pdfPageCountUI.text = "/ "+ activePdfDoc.GetPageCount().ToString();
            // Pages are stored 0-based and shown 1-based, so a stored index of 0 displays as "1".
            pdfPageIndex += 1;
            pdfPageInput.text = pdfPageIndex.ToString();
        }
    }

    /// <summary>
    /// Renders the page typed into the page field onto the active layer, keeping its scale. Only 1
    /// to page count is accepted, so "3" in a 5-page file renders index 2, while text that is not a
    /// number or is out of range leaves the layer unchanged.
    /// </summary>
    public void RenderNewPdfPage()
    {
        if (!activePdfDoc.IsValid) return;

        if (int.TryParse(pdfPageInput.text, out int pageIndex))
        {
            int pageCount = activePdfDoc.GetPageCount();
            if (pageIndex < 1 || pageIndex > pageCount)
                return; // invalid page number
            pageIndex -= 1;

            DestroyLayerTexture(layers[iActiveLayer].layerPlane);
            layers[iActiveLayer].layerPlane.GetComponent<Renderer>().material.mainTexture = RenderPdfPage(activePdfRenderer, activePdfDoc, pageIndex);
            layers[iActiveLayer].pdfPageIndex = pageIndex;
        }
    }

    /// <summary>
    /// Steps the given field forward while it is below the page count, then raises its onEndEdit,
    /// since setting text from code does not raise that event.
    /// </summary>
    public void PdfNextPage(InputField pdfPageInput)
    {
        if (pdfPageInput == null) return;

        if (int.TryParse(pdfPageInput.text, out int pageIndex) && pageIndex < activePdfDoc.GetPageCount())
        {
            pdfPageInput.text = (pageIndex + 1).ToString();
            pdfPageInput.onEndEdit.Invoke(pdfPageInput.text);
        }
    }

    /// <summary>
    /// Steps back, stopping at page 1, and raises onEndEdit the same way.
    /// </summary>
    public void PdfPrevPage(InputField pdfPageInput)
    {
        if (pdfPageInput == null) return;

        if (int.TryParse(pdfPageInput.text, out int pageIndex) && pageIndex > 1)
        {
            pdfPageInput.text = (pageIndex - 1).ToString();
            pdfPageInput.onEndEdit.Invoke(pdfPageInput.text);
        }
    }

    /// <summary>
    /// Selects the layer, flips the plane's active state, and sets the eye button's normal, pressed
    /// and selected colors alike, so the button looks the same after a click.
    /// </summary>
    private void ToggleVisibility(int index)
    {
        ControlButton(index);
        bool isActive = layers[index].layerPlane.activeSelf;
        layers[index].layerPlane.SetActive(!isActive);

        ColorBlock visibilityColors = layers[index].visibilityButton.colors;
        visibilityColors.normalColor = isActive ? LORRINEXColors.EyeButtonOff : LORRINEXColors.EyeButtonOn;
        visibilityColors.pressedColor = visibilityColors.normalColor;
        visibilityColors.selectedColor = visibilityColors.normalColor;
        layers[index].visibilityButton.colors = visibilityColors;
    }

    /// <summary>
    /// Selects the layer and writes the value to the material's _Opacity, when the material has
    /// that property. Visibility follows the value: exactly 0 hides the plane and dims the eye
    /// button, and any positive value shows a hidden plane again.
    /// </summary>
    private void SetOpacity(int index, float opacity)
    {
        ControlButton(index);
        Renderer rend = layers[index].layerPlane.GetComponent<Renderer>();
        if (rend != null && rend.material.HasProperty("_Opacity"))
        {
            rend.material.SetFloat("_Opacity", opacity);
        }

        if(opacity == 0)
        {
            layers[index].layerPlane.SetActive(false);
            ColorBlock visibilityColors = layers[index].visibilityButton.colors;
            visibilityColors.normalColor = LORRINEXColors.EyeButtonOff;
            visibilityColors.pressedColor = visibilityColors.normalColor;
            visibilityColors.selectedColor = visibilityColors.normalColor;
            layers[index].visibilityButton.colors = visibilityColors;
        }

        if (opacity > 0 && layers[index].layerPlane.activeSelf == false)
        {
            layers[index].layerPlane.SetActive(true);
            ColorBlock visibilityColors = layers[index].visibilityButton.colors;
            visibilityColors.normalColor = LORRINEXColors.EyeButtonOn;
            visibilityColors.pressedColor = visibilityColors.normalColor;
            visibilityColors.selectedColor = visibilityColors.normalColor;
            layers[index].visibilityButton.colors = visibilityColors;
        }
    }

    /// <summary>
    /// Flips inversion based on the material's current _InvertOn rather than on bColorInverted, and
    /// always turns colorizing off, so using it on a tinted layer clears both.
    /// </summary>
    public void FxColorInvert(int index)
    {
        Material targetmaterial = layers[index].layerPlane.GetComponent<Renderer>().material;
        float invertVal = targetmaterial.GetFloat("_InvertOn");
        targetmaterial.SetFloat("_ColorizeOn", 0);
        targetmaterial.SetFloat("_InvertOn", invertVal > 0 ? 0 : 1);
        layers[index].bColorInverted = !layers[index].bColorInverted;
        layers[index].colorFx = LayerColor.Default;
        ControlButton(index);
    }
    /// <summary>
    /// Each tint handler turns on both colorize and invert and marks the layer inverted; they
    /// differ only in the color and the enum value.
    /// </summary>
    public void FxColorGreen(int index)
    {
        Material targetmaterial = layers[index].layerPlane.GetComponent<Renderer>().material;
        targetmaterial.SetFloat("_ColorizeOn", 1);
        targetmaterial.SetFloat("_InvertOn", 1);
        targetmaterial.SetColor("_Color", Color.green);
        layers[index].colorFx = LayerColor.Green;
        layers[index].bColorInverted = true;
        ControlButton(index);
    }
    /// <summary>
    /// Blue uses cyan as the tint color.
    /// </summary>
    public void FxColorBlue(int index)
    {
        Material targetmaterial = layers[index].layerPlane.GetComponent<Renderer>().material;
        targetmaterial.SetFloat("_ColorizeOn", 1);
        targetmaterial.SetFloat("_InvertOn", 1);
        targetmaterial.SetColor("_Color", Color.cyan);
        layers[index].colorFx = LayerColor.Blue;
        layers[index].bColorInverted = true;
        ControlButton(index);
    }
    public void FxColorRed(int index)
    {
        Material targetmaterial = layers[index].layerPlane.GetComponent<Renderer>().material;
        targetmaterial.SetFloat("_ColorizeOn", 1);
        targetmaterial.SetFloat("_InvertOn", 1);
        targetmaterial.SetColor("_Color", Color.red);
        layers[index].colorFx = LayerColor.Red;
        layers[index].bColorInverted = true;
        ControlButton(index);
    }
    /// <summary>
    /// Pink uses magenta as the tint color.
    /// </summary>
    public void FxColorPink(int index)
    {
        Material targetmaterial = layers[index].layerPlane.GetComponent<Renderer>().material;
        targetmaterial.SetFloat("_ColorizeOn", 1);
        targetmaterial.SetFloat("_InvertOn", 1);
        targetmaterial.SetColor("_Color", Color.magenta);
        layers[index].colorFx = LayerColor.Magenta;
        layers[index].bColorInverted = true;
        ControlButton(index);
    }
    /// <summary>
    /// White keeps inversion on but colorizing off.
    /// </summary>
    public void FxColorWhite(int index)
    {
        Material targetmaterial = layers[index].layerPlane.GetComponent<Renderer>().material;
        targetmaterial.SetColor("_Color", Color.white);
        targetmaterial.SetFloat("_InvertOn", 1);
        targetmaterial.SetFloat("_ColorizeOn", 0);
        layers[index].colorFx = LayerColor.White;
        layers[index].bColorInverted = true;
        ControlButton(index);
    }
    /// <summary>
    /// Restores the material and the layer flags to defaults; unlike the other effect methods, it
    /// does not select the layer.
    /// </summary>
    public void FxColorReset(int index)
    {
        Material targetmaterial = layers[index].layerPlane.GetComponent<Renderer>().material;
        targetmaterial.SetColor("_Color", Color.white);
        targetmaterial.SetFloat("_InvertOn", 0);
        targetmaterial.SetFloat("_ColorizeOn", 0);
        layers[index].colorFx = LayerColor.Default;
        layers[index].bColorInverted = false;
    }

    public GameObject fileWatcherIcon;
    public bool enableFileWatcher;
    /// <summary>
    /// Set on the watcher's own thread by its Changed handler and read in Update, so the reimport
    /// runs on Unity's main thread.
    /// </summary>
    private bool watchFileChanged;
    private System.IO.FileSystemWatcher watcher;
    public bool bPdfTransparentBckg;
    /// <summary>
    /// Replaces any earlier watcher with one on the file's folder, filtered to its name and
    /// watching write-time and name changes. It then shows the watcher icon; only the Changed event
    /// is handled.
    /// </summary>
    public void InitFileWatcher(string filepath)
    {
        if (watcher != null) watcher.Dispose();
        watcher = new System.IO.FileSystemWatcher(System.IO.Path.GetDirectoryName(filepath));
        watcher.Filter = System.IO.Path.GetFileName(filepath);
        watcher.NotifyFilter = System.IO.NotifyFilters.LastWrite | System.IO.NotifyFilters.FileName;
        watcher.Changed += (s, e) => { watchFileChanged = true; };
        watcher.EnableRaisingEvents = true;
        fileWatcherIcon.SetActive(true);
    }
    /// <summary>
    /// Stops watching and hides the watcher icon.
    /// </summary>
    public void DiposeFileWatcher(string filepath)
    {
        if (watcher != null) watcher.Dispose();
        fileWatcherIcon.SetActive(false);
    }
    /// <summary>
    /// While the flag is set, reimports layer 0 from the watcher's folder and filter at its stored
    /// page with the scale kept, then logs the time. Several change events that arrive within one
    /// frame collapse into a single reload.
    /// </summary>
    private void Update()
    {
        if (watchFileChanged)
        {
            watchFileChanged = false;
            ImportPlan(0, System.IO.Path.Combine(watcher.Path, watcher.Filter), layers[0].pdfPageIndex, true);
            SystemMonitor.consoleLog.text = ("FileWatcher: New file" + System.DateTime.Now.ToString());
        }
    }

    void OnDestroy()
    {
        if (watcher != null) watcher.Dispose();
    }

    /// <summary>
    /// Reparents every non-null plane with worldPositionStays false, so its local values are kept
    /// and it now moves with the parent.
    /// </summary>
    public void ParentAllLayerPlanes(Transform parent)
    {
        foreach (LayerData layer in layers)
        {
            if (layer.layerPlane != null)
            {
                layer.layerPlane.transform.SetParent(parent, false);
            }
        }
    }

    /// <summary>
    /// Moves the planes to the scene root; their local values become world values.
    /// </summary>
    public void UnparentAllLayerPlanes()
    {
        foreach (LayerData layer in layers)
        {
            if (layer.layerPlane != null)
            {
                layer.layerPlane.transform.SetParent(null, false);
            }
        }
    }
}
