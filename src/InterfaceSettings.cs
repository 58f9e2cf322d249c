/*
 * Drives the top-down UI camera and the background, floor-bounds and ruler planes. Start caches
 * the room configuration and tab colours, hooks up the three rotation toggles, and starts
 * LateStart. After one second, LateStart records the background texture and the camera pose that
 * RecenterCamera returns to, and scales the planes to the room. While pan/zoom is switched on,
 * Update applies the scroll wheel and right-button drags to the camera. The camera pose can also
 * be computed from the room height, saved to PlayerPrefs, reloaded from them or cleared.
 */
using System.Collections;
using UnityEngine;

public class InterfaceSettings : MonoBehaviour
{
    public GameObject floorBoundsPlane;
    public Renderer bckgPlaneRenderer;
    public GameObject rulerPlane;
    /// <summary>
    /// The background's starting texture, captured in LateStart so that ShowGrid can restore it
    /// after the white, black or welcome backgrounds.
    /// </summary>
    Texture originalTexture;
    Texture2D welcomeTexture;
    /// <summary>
    /// Set after the first successful image load, so later ShowWelcome calls reuse the texture
    /// without opening a file dialog.
    /// </summary>
    bool bWelcomeImgLoaded = false;

    public GameObject uiCameraObj;
    public Camera uiCamera;
    public float zoomSpeed;
    public float panSpeed;
    public float minZoom;
    public float maxZoom;

    /// <summary>
    /// The pose RecenterCamera returns to. It is first captured in LateStart and is replaced in
    /// ClearUICameraDefaults.
    /// </summary>
    Vector3 initialPosition;
    float initialZoom;

    /// <summary>
    /// Starts off. Update ignores scroll and drag input until ToggleCamPanZoom flips this on.
    /// </summary>
    bool bCamPanZoom = false;

    private Vector3 dragOrigin;
    /// <summary>
    /// These gate which axes a drag may move in Update. Both are true here.
    /// </summary>
    bool panXAxis = true;
    bool panYAxis = true;

    [Header("Tabs")]
    public UnityEngine.UI.Button tab1Button;
    public UnityEngine.UI.Button tab2Button;
    public GameObject tab1Content;
    public GameObject tab2Content;
    private Color activeColor;
    private Color inactiveColor;

    [Header("Rotate Interface")]
    public UnityEngine.UI.Toggle rotateInterfaceViewToggle;
    public UnityEngine.UI.Toggle rotate90Toggle;
    public UnityEngine.UI.Toggle rotateMinus90Toggle;

    RoomConfiguration roomConfig;

    // Start is called before the first frame update
    void Start()
    {
        roomConfig = GetComponent<RoomConfiguration>();
        // Room size, camera pose and texture are read only after this one-second delay, not in
        // Start itself.
        StartCoroutine(LateStart(1));

        // Requires a ColorPalette component on the same GameObject.
        activeColor = GetComponent<ColorPalette>().TabActive;
        inactiveColor = GetComponent<ColorPalette>().TabInactive;

        // Each toggle is optional. A toggle left unassigned simply gets no listener.
        if (rotateInterfaceViewToggle != null)
        {
            rotateInterfaceViewToggle.onValueChanged.AddListener(OnRotateInterfaceToggled);
        }
        if (rotate90Toggle != null)
        {
            rotate90Toggle.onValueChanged.AddListener(OnRotate90Toggled);
        }
        if (rotateMinus90Toggle != null)
        {
            rotateMinus90Toggle.onValueChanged.AddListener(OnRotateMinus90Toggled);
        }
    }

    IEnumerator LateStart(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        originalTexture = bckgPlaneRenderer.material.mainTexture;
        initialPosition = uiCameraObj.transform.position;
        initialZoom = uiCamera.orthographicSize;

        // Size floor bounds & ruler plane to match room size
        rulerPlane.transform.localScale = new Vector3(0.1f * roomConfig.config.roomWidthMeters, 1, 0.1f * roomConfig.config.roomHeightMeters);
        // Unity's built-in plane is 10 units wide, so 0.1 per meter matches the room. A 6 m wide
        // room gives a scale of 0.6, which spans 6 units.
        floorBoundsPlane.transform.localScale = new Vector3(0.1f * roomConfig.config.roomWidthMeters, 1, 0.1f * roomConfig.config.roomHeightMeters);
        // The ruler texture repeats once per meter. A 6 x 4 m room tiles it 6 x 4 times.
        rulerPlane.GetComponent<Renderer>().material.mainTextureScale = new Vector2(roomConfig.config.roomWidthMeters, roomConfig.config.roomHeightMeters);
    }

    public void SwitchTab(int tabIndex)
    {
        // Any index other than 1 shows tab 2.
        bool isTab1 = tabIndex == 1;
        tab1Content.SetActive(isTab1);
        tab2Content.SetActive(!isTab1);
        tab1Button.image.color = isTab1 ? activeColor : inactiveColor;
        tab2Button.image.color = isTab1 ? inactiveColor : activeColor;
    }

    void Update()
    {
        // Pan & Zoom UI Camera
        if (bCamPanZoom)
        {
            float scrollDelta = Input.GetAxis("Mouse ScrollWheel");
            if (scrollDelta != 0f)
            {
                // Scrolling up gives a positive delta, and subtracting it shrinks the orthographic
                // size, which zooms in. With zoomSpeed 10 and a delta of 0.1, the size drops by 1
                // and is then clamped to the range minZoom to maxZoom.
                uiCamera.orthographicSize -= scrollDelta * zoomSpeed;
                uiCamera.orthographicSize = Mathf.Clamp(uiCamera.orthographicSize, minZoom, maxZoom);
            }

            if (Input.GetMouseButtonDown(1))
            {
                // Records the world point under the cursor when the right button is pressed. While
                // it is held, the camera moves each frame by the gap between that point and the
                // current one, which keeps the grabbed point under the cursor.
                dragOrigin = uiCamera.ScreenToWorldPoint(Input.mousePosition);
            }

            if (Input.GetMouseButton(1))
            {
                Vector3 dragDelta = dragOrigin - uiCamera.ScreenToWorldPoint(Input.mousePosition);
                float x = panXAxis ? dragDelta.x : 0f;
                // The camera looks straight down, so the drag's world Z drives vertical panning.
                // The camera's height never changes.
                float y = panYAxis ? dragDelta.z : 0f;
                uiCameraObj.transform.position += new Vector3(x, 0f, y);
            }
        }
    }

    public void ShowFloorBounds(GameObject mediaPlane)
    {
        // Each call flips the visibility, whatever plane is passed in.
        floorBoundsPlane.SetActive(!floorBoundsPlane.activeSelf);
    }

    public void ShowGrid()
    {
        bckgPlaneRenderer.material.color = Color.white;
        bckgPlaneRenderer.material.mainTexture = originalTexture;
    }

    public void ShowWhite()
    {
        // Clearing the texture leaves the flat material colour as the background.
        bckgPlaneRenderer.material.mainTexture = null;
        bckgPlaneRenderer.material.color = Color.white;
    }

    public void ShowBlack()
    {
        bckgPlaneRenderer.material.mainTexture = null;
        bckgPlaneRenderer.material.color = Color.black;
    }

    public void ShowWelcome()
    {
        bckgPlaneRenderer.material.color = Color.white;
        // The tint is set to white first, so an image shows in its own colours, and it stays white
        // even if no file is picked.
        if (bWelcomeImgLoaded && welcomeTexture != null)
        {
            bckgPlaneRenderer.material.mainTexture = welcomeTexture;
            return;
        }

        SFB.ExtensionFilter[] extensions = new[] {
        new SFB.ExtensionFilter("Image", "PNG", "JPG", "JPEG", "BMP" ),
        };
        // Opens a single-selection dialog filtered to PNG, JPG, JPEG and BMP.
        string[] paths = SFB.StandaloneFileBrowser.OpenFilePanel("Title", "", extensions, false);
        if (paths.Length > 0)
        {
            byte[] mediaBytes = System.IO.File.ReadAllBytes(paths[0]);
            // The 2x2 size is a placeholder. LoadImage resizes the texture to the image's own
            // dimensions.
            welcomeTexture = new Texture2D(2, 2);
            welcomeTexture.LoadImage(mediaBytes);
            bckgPlaneRenderer.material.mainTexture = welcomeTexture;
            bWelcomeImgLoaded = true;
        }
    }

    public void RecenterCamera()
    {
        uiCameraObj.transform.position = initialPosition;
        uiCamera.orthographicSize = initialZoom;
        // Euler(90, 0, 90) is the unrotated top-down view. The rotate toggles change only the
        // middle angle, to +90 or -90.
        uiCameraObj.transform.rotation = Quaternion.Euler(90, 0, 90);
        // If the toggle was on, this fires OnRotateInterfaceToggled, which also clears both
        // direction toggles.
        rotateInterfaceViewToggle.isOn = false;
    }

    public void ToggleCamPanZoom()
    {
        bCamPanZoom = !bCamPanZoom;
    }

    private void OnRotateInterfaceToggled(bool isOn)
    {
        // Turning the master toggle off clears both directions. Turning it on keeps whichever
        // direction is already chosen, or defaults to +90.
        if (!isOn)
        {
            rotate90Toggle.isOn = false;
            rotateMinus90Toggle.isOn = false;
            uiCameraObj.transform.rotation = Quaternion.Euler(90, 0, 90);
        }
        else
        {
            if (rotate90Toggle.isOn)
            {
                uiCameraObj.transform.rotation = Quaternion.Euler(90, 90, 90);
            }
            else if (rotateMinus90Toggle.isOn)
            {
                uiCameraObj.transform.rotation = Quaternion.Euler(90, -90, 90);
            }
            else
            {
                // Setting this fires OnRotate90Toggled, which applies the same rotation and
                // switches off the -90 toggle.
                rotate90Toggle.isOn = true;
                uiCameraObj.transform.rotation = Quaternion.Euler(90, 90, 90);
            }
        }
    }

    private void OnRotate90Toggled(bool isOn)
    {
        // Direction toggles act only while the master toggle is on. Switching one on switches the
        // other off, and switching one off does nothing by itself.
        if (isOn && rotateInterfaceViewToggle.isOn)
        {
            uiCameraObj.transform.rotation = Quaternion.Euler(90, 90, 90);
            rotateMinus90Toggle.isOn = false;
        }
    }

    private void OnRotateMinus90Toggled(bool isOn)
    {
        if (isOn && rotateInterfaceViewToggle.isOn)
        {
            uiCameraObj.transform.rotation = Quaternion.Euler(90, -90, 90);
            rotate90Toggle.isOn = false;
        }
    }

    /// <summary>
    /// Positions the UI camera over the room and sizes it to fit the room height.
    /// Camera is placed at Y=20 (ortho top-down).
    /// </summary>
    public void SetupUICameraFromRoom(float roomHeightMeters, bool bOverwriteByPlayerPrefs)
    {        
        // A 4 m tall room gives 4 / 2 × 1.45 = 2.9 for the orthographic size. desiredX is then
        // 0.0647 × 2.9 + 0.053 ≈ 0.241, and the camera sits at (0.241, 20, 0).
        float camSize = (roomHeightMeters / 2f) * 1.45f;
        uiCamera.orthographicSize = camSize;
        float desiredX = (0.0647f * camSize) + 0.053f;
        
        Vector3 camPos = new Vector3(0f, 20f, 0f);
        camPos.x += desiredX;
        uiCameraObj.transform.position = camPos;

        // Stored PlayerPrefs, where present, override the pose computed above.
        if (bOverwriteByPlayerPrefs)
        {
            LoadUICameraDefaults();
        }        
    } 

    /// <summary>
    /// These set the bounds that Update clamps scroll zoom to.
    /// </summary>
    public void SetMinZoom(float value) {minZoom = value;}
    public void SetMaxZoom(float value) {maxZoom = value;}

    // --- UICam PlayerPrefs (per-project camera starting position/zoom) ---

    public void SaveUIcameraInPrefs()
    {
        // Stores position, orthographic size and Euler rotation under fixed keys, which
        // LoadUICameraDefaults reads back.
        PlayerPrefs.SetFloat("UICam_PosX", uiCameraObj.transform.position.x);
        PlayerPrefs.SetFloat("UICam_PosY", uiCameraObj.transform.position.y);
        PlayerPrefs.SetFloat("UICam_PosZ", uiCameraObj.transform.position.z);
        PlayerPrefs.SetFloat("UICam_Zoom", uiCamera.orthographicSize);
        Vector3 uiCamRot = uiCameraObj.transform.rotation.eulerAngles;
        PlayerPrefs.SetFloat("UICam_RotX", uiCamRot.x);
        PlayerPrefs.SetFloat("UICam_RotY", uiCamRot.y);
        PlayerPrefs.SetFloat("UICam_RotZ", uiCamRot.z);
        PlayerPrefs.Save();
    }

    public void LoadUICameraDefaults()
    {
        // Position and zoom are applied only if the PosX key exists, and rotation only if RotX
        // exists. Any group with no saved values leaves the camera as it is.
        if (PlayerPrefs.HasKey("UICam_PosX"))
        {
            float x = PlayerPrefs.GetFloat("UICam_PosX");
            float y = PlayerPrefs.GetFloat("UICam_PosY");
            float z = PlayerPrefs.GetFloat("UICam_PosZ");
            float zoom = PlayerPrefs.GetFloat("UICam_Zoom");
            uiCameraObj.transform.position = new Vector3(x, y, z);
            uiCamera.orthographicSize = zoom;
        }

        if (PlayerPrefs.HasKey("UICam_RotX"))
        {
            float Rotx = PlayerPrefs.GetFloat("UICam_RotX");
            float Roty = PlayerPrefs.GetFloat("UICam_RotY");
            float Rotz = PlayerPrefs.GetFloat("UICam_RotZ");
            uiCameraObj.transform.rotation = Quaternion.Euler(Rotx,Roty,Rotz);
        }
    }

    public void ClearUICameraDefaults()
    {
        PlayerPrefs.DeleteKey("UICam_PosX");
        PlayerPrefs.DeleteKey("UICam_PosY");
        PlayerPrefs.DeleteKey("UICam_PosZ");
        PlayerPrefs.DeleteKey("UICam_Zoom");
        PlayerPrefs.DeleteKey("UICam_RotX");
        PlayerPrefs.DeleteKey("UICam_RotY");
        PlayerPrefs.DeleteKey("UICam_RotZ");
        PlayerPrefs.Save();
        
        // Re-apply room sizing if available, then centre
        float h = GetComponent<RoomConfiguration>().config.roomHeightMeters;
        if (h > 0f) {  SetupUICameraFromRoom(h,false);  }
        // Updating the recentre target before calling RecenterCamera makes it go to the newly
        // computed pose rather than the one from LateStart. It also resets the rotation and the
        // rotate toggle.
        initialPosition = uiCameraObj.transform.position;
        initialZoom     = uiCamera.orthographicSize;
        RecenterCamera();
    }
}
