/*
 * Reads the room settings from a JSON file in StreamingAssets at start and sets up the projection
 * output from them. With warp-and-blend on, the projection camera renders into an offscreen
 * texture, a canvas shows that texture on the projector display, and a VIOSO camera component
 * applies the correction. Otherwise the camera draws straight to that display. It also sizes the
 * projection camera to the room height, can rotate the projection view, sizes the media plane and
 * its video texture, and turns on the startup animation and file watching in sibling components.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class RoomConfiguration : MonoBehaviour
{
    /*  CONFIG
     *  interfaceDisplay       - index of the operator's PC monitor in extended mode
     *  projectionDisplay      - index of the HDMI (secondary) monitor
     *  projectionOrientation  - background image rotation around z axis (should be either 0 or 180)
     *  roomWidthMeters        - projection area width
     *  roomHeightMeters       - projection area height
     *  viosoWarpBlend         - use dome projection correction script or just use the projection camera
     *  roomWidthPixels        - resolution of the projection area
     *  roomHeightPixels       - resolution of the projection area
     *  displayWidthPixels     - projector resolution
     *  displayHeightPixels    - projector resolution
     *  enableFileWatcher      - PDF/IMG/PDF background images auto-reload on file change
     *  enableStartupAnimation - play animation.mp4 video on startup
     */

    [System.Serializable]
    public class Config
    {
        public int interfaceDisplay;
        public int projectionDisplay;
        public int projectionOrientation;
        public float roomWidthMeters;
        public float roomHeightMeters;
        public bool viosoWarpBlend;
        public int roomWidthPixels;
        public int roomHeightPixels;
        public int displayWidthPixels;
        public int displayHeightPixels;
        public bool enableFileWatcher;
        public bool enableStartupAnimation;
    }

    public Camera projectionCamera;
    public Camera uiCamera;
    public Canvas viosoCanvas;
    public GameObject renderTextureUI;          // RT screen

    /// <summary>
    /// Keeps its inspector values until the file is read. If the file is missing, none of the setup
    /// runs and these values go unused.
    /// </summary>
    public Config config;                       // Runtime config values

    [HeaderAttribute("Media Scene Only")]
    public GameObject mediaScenePlane;
    private string configPath;

    void Start()
    {
        // Load Config JSON
        configPath = Path.Combine(Application.streamingAssetsPath, "Exaplan_config.json");
        LoadConfig();
    }

    private void LoadConfig()
    {
        // Without the file, cameras and displays keep their scene settings.
        if (!File.Exists(configPath))
            return;
        string json = File.ReadAllText(configPath);
        config = JsonUtility.FromJson<Config>(json);

        if (config.viosoWarpBlend)
        {
            // Create Render Target based on config
            RectTransform canvasRect = renderTextureUI.GetComponent<RectTransform>();
            // The on-screen image is sized to the projector resolution, while the camera renders
            // at the room resolution into the texture shown on it.
            canvasRect.sizeDelta = new Vector2(config.displayWidthPixels, config.displayHeightPixels); // Set to Config dimensions
            // Has a 24-bit depth buffer for the camera's scene render.
            RenderTexture renderTexture = new RenderTexture(config.roomWidthPixels, config.roomHeightPixels, 24);
            projectionCamera.targetTexture = renderTexture;
            Debug.Log("RT created");

            // Activate and Set offscreen Canvas
            viosoCanvas.gameObject.SetActive(true);
            viosoCanvas.GetComponentInChildren<RawImage>().texture = renderTexture;

            // Activate target display
            if (!Application.isEditor)
                Display.displays[config.projectionDisplay].Activate();
            // Display activation is skipped in the Editor, but the canvas is still pointed at the
            // display index.
            viosoCanvas.targetDisplay = config.projectionDisplay;

            // Set Camera size
            projectionCamera.orthographicSize = (config.roomHeightMeters / 2);

            // Add VIOSO camera script (also works in Editor)
            projectionCamera.gameObject.AddComponent<VIOSOCamera>();
            // Each setting is fetched again with GetComponent, so it goes to the first VIOSOCamera
            // on the camera object.
            projectionCamera.GetComponent<VIOSOCamera>().staticEyepoint = true;
            projectionCamera.GetComponent<VIOSOCamera>().customIniPath = Path.Combine(Application.streamingAssetsPath, "VIOSOWarpBlend.ini");
            Debug.Log("VIOSO Camera script added!");
        } else
        {
            // orthographicSize is half the vertical view, so a room 6 m high gives 3.
            projectionCamera.orthographicSize = (config.roomHeightMeters / 2);
            // Activate and Set Projector
            if (!Application.isEditor)
                Display.displays[config.projectionDisplay].Activate();
            // Without warp-and-blend, the camera itself renders to the projector display.
            projectionCamera.targetDisplay = config.projectionDisplay;
        }

        // Rotate background render if needed
        if (config.projectionOrientation != 0)
            projectionCamera.transform.rotation = Quaternion.Euler(90, config.projectionOrientation, 90);

        // UI camera orthoSize
        InterfaceSettings interfaceSettings = GetComponent<InterfaceSettings>();
        if (interfaceSettings != null)
        {
            interfaceSettings.SetupUICameraFromRoom(config.roomHeightMeters, true);
        }

        // Check ScaleMode for MediaScene
        if (mediaScenePlane)
        {
            // Standard plane scales to 10% in 3D XYZ, pass actual size in meters here
            mediaScenePlane.transform.localScale = new Vector3(0.1f * config.roomWidthMeters, 1f, 0.1f * config.roomHeightMeters);
            // Create new RenderTexture based on config
            RenderTexture renderTexture = new RenderTexture(config.roomWidthPixels, config.roomHeightPixels, 16);
            // The video player and the plane's material share one new render texture, with a
            // 16-bit depth buffer, so decoded frames appear on the plane.
            mediaScenePlane.GetComponent<VideoPlayer>().targetTexture = renderTexture;
            mediaScenePlane.GetComponent<Renderer>().material.mainTexture = renderTexture;

            // The startup animation is only tried when a media plane is assigned.
            if (config.enableStartupAnimation)
            {
                gameObject.GetComponent<MediaManager>().PlayStartupAnimation(true);
            }
        }

        // Enable FileWatcher on media scene
        if (config.enableFileWatcher)
        {
            // This only ever turns watching on; a false value leaves LayerManager's own setting
            // unchanged.
            gameObject.GetComponent<LayerManager>().enableFileWatcher = true;
        }
    }
}
