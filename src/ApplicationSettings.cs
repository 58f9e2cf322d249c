/*
 * Loads saved import, display and camera zoom settings at Start, pushes them into the LayerManager
 * and InterfaceSettings, and wires buttons and fields so each change is applied at once and
 * written back to PlayerPrefs. Each toggle button keeps a bool, flips it on click, saves it as 0
 * or 1 and redraws the button through UpdateIObuttonUI. Start needs a LayerManager in the scene.
 * Without one it stops early, and none of the later setup happens, including the zoom fields.
 */
using UnityEngine;
using UnityEngine.UI;
using CADImport;
public class ApplicationSettings : MonoBehaviour
{
    public Slider importQualitySlider;  // Reference to the UI Slider
    public Button btnFileWatcher;
    public Button btnTransparentBckg;

    public InputField inputMinZoom;
    public InputField inputMaxZoom;

    private LayerManager layerManager;
    private ColorPalette colorPalette;
    private InterfaceSettings interfaceSettings;

 
    private bool fileWatcherEnabled;
    private bool transparentLayerBckg;




    void Start()
    {
       
        // Find the LayerManager in the scene
        layerManager = FindObjectOfType<LayerManager>();
        if (layerManager == null)
        {
            Debug.LogWarning("LayerManager not found in scene!");
            return;
        }
        
        // Taken from this same GameObject, and needed before UpdateIObuttonUI runs, since that
        // method reads its DarkGreen and DarkRed colors.
        colorPalette = GetComponent<ColorPalette>();

        // Set up the slider
        if (importQualitySlider != null)
        {
            // Load saved value or use default
            int savedQuality = PlayerPrefs.GetInt("ImportQuality", layerManager.maxSize);

            // Set initial value
            importQualitySlider.value = savedQuality;
            layerManager.maxSize = savedQuality;
        }

        if (btnTransparentBckg != null)
        {
            transparentLayerBckg = PlayerPrefs.GetInt("transparentLayerBckg", 0) == 1; // Load state
            layerManager.bPdfTransparentBckg = transparentLayerBckg; // Apply loaded state
            btnTransparentBckg.onClick.AddListener(ToggleBckgTransparency);
            UpdateIObuttonUI(btnTransparentBckg, transparentLayerBckg);
        }
        if (btnFileWatcher != null)
        {

            btnFileWatcher.onClick.AddListener(ToggleFileWatcher);
            // Load saved state from PlayerPrefs (0 = Off, 1 = On)
            fileWatcherEnabled = PlayerPrefs.GetInt("FileWatcherEnabled", 0) == 1;
            layerManager.enableFileWatcher = fileWatcherEnabled;

            // The watcher is started only when the first layer already has a file path; an empty
            // path means no file is loaded yet.
            if (layerManager.layers[0].filePath != "")
                layerManager.InitFileWatcher(layerManager.layers[0].filePath);

            // Update button UI
            UpdateIObuttonUI(btnFileWatcher, fileWatcherEnabled);

        }



        interfaceSettings = FindObjectOfType<InterfaceSettings>();
        LoadUICameraZoomPrefs();
        if (inputMinZoom != null)
            inputMinZoom.onEndEdit.AddListener(OnMinZoomChanged);

        if (inputMaxZoom != null)
            inputMaxZoom.onEndEdit.AddListener(OnMaxZoomChanged);


    }


    public void OnImportQualityChanged(float fvalue)
    {
        // The slider value is truncated, so 3.7 is stored and applied as 3.
        int value = (int)fvalue;
        // Save to PlayerPrefs
        PlayerPrefs.SetInt("ImportQuality", value);

        // Update LayerManager if it exists
        if (layerManager != null)
        {
            layerManager.maxSize = value;
        }
    }

    private void ToggleFileWatcher()
    {
        fileWatcherEnabled = !fileWatcherEnabled;

        // Save to PlayerPrefs
        PlayerPrefs.SetInt("FileWatcherEnabled", fileWatcherEnabled ? 1 : 0);


        // Apply directly to LayerManager
        if (layerManager != null)
        {
            // Turning the watcher off disposes it; turning it on starts it only if the first layer
            // has a path, as in Start.
            layerManager.enableFileWatcher = fileWatcherEnabled;
           
            // Initialize or dispose watcher
            if (!fileWatcherEnabled)
                layerManager.DiposeFileWatcher("");
            else if (layerManager.layers[0].filePath != "")
                layerManager.InitFileWatcher(layerManager.layers[0].filePath);

        }

        // Update button UI
        UpdateIObuttonUI(btnFileWatcher, fileWatcherEnabled);
    }

    private void ToggleBckgTransparency()
    {
        transparentLayerBckg = !transparentLayerBckg;
        // The state is saved before it is applied, so it survives a restart even when no
        // LayerManager is present.
        PlayerPrefs.SetInt("transparentLayerBckg", transparentLayerBckg ? 1 : 0);

        if (layerManager != null)
        {
            layerManager.bPdfTransparentBckg = transparentLayerBckg;  // Directly apply in LayerManager
        }

        UpdateIObuttonUI(btnTransparentBckg, transparentLayerBckg);
    }
    private void UpdateIObuttonUI(Button btn, bool bState)
    {
        // Update button text
        Text buttonText = btn.GetComponentInChildren<Text>();
        if (buttonText != null)
        {
            buttonText.text = bState ? "ON" : "OFF";
        }

        // Optionally update button colors
        ColorBlock colors = btn.colors;
        // Green marks on and red marks off. selectedColor gets the same color, so a clicked button
        // that stays selected keeps the same tint.
        colors.normalColor = bState ? colorPalette.DarkGreen : colorPalette.DarkRed;
        colors.selectedColor = colors.normalColor;
        btn.colors = colors;

    }

    private void OnMinZoomChanged(string value)
    {
        // Text that does not parse as a float is ignored, and the zoom and the saved value stay
        // unchanged.
        if (float.TryParse(value, out float minZoom))
        {
            interfaceSettings.SetMinZoom(minZoom);
            PlayerPrefs.SetFloat("UICam_MinZoom", minZoom);
        }
    }

    private void OnMaxZoomChanged(string value)
    {
        if (float.TryParse(value, out float maxZoom))
        {
            interfaceSettings.SetMaxZoom(maxZoom);
            PlayerPrefs.SetFloat("UICam_MaxZoom", maxZoom);
        }
    }

    private void LoadUICameraZoomPrefs()
    {
       
        // Each limit is applied only if it was saved before, so a first run keeps whatever
        // InterfaceSettings already uses and leaves the field text alone.
        if (PlayerPrefs.HasKey("UICam_MinZoom"))
        {

            float min = PlayerPrefs.GetFloat("UICam_MinZoom");
            interfaceSettings.SetMinZoom(min);
            if (inputMinZoom != null) inputMinZoom.text = min.ToString("F2");
        }

        if (PlayerPrefs.HasKey("UICam_MaxZoom"))
        {
            float max = PlayerPrefs.GetFloat("UICam_MaxZoom");
            interfaceSettings.SetMaxZoom(max);
            if (inputMaxZoom != null) inputMaxZoom.text = max.ToString("F2");
        }
    }


    public void btn_SaveUIcam_Default()
    {
        interfaceSettings.SaveUIcameraInPrefs();
    }

    public void btn_ClearUIcam_Default()
    {  
        interfaceSettings.ClearUICameraDefaults();
    }
}
