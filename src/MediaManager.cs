/*
 * Shows a picture or a video on one plane's material, fades that material's alpha in and out, and
 * keeps the last chosen picture and video paths in a JSON file under the streaming assets folder.
 * Awake caches the material and makes it transparent, Start reads the saved paths back, and the
 * Import methods open a file dialog and rewrite that file. The Play methods activate the plane and
 * start a Fade coroutine, while stopping fades out and then deactivates the plane. Pictures are
 * cropped to the plane's x/z scale ratio unless stretching is turned on.
 */
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using UnityEngine.Networking;
using Ookii.Dialogs;
using ZXing;
using System.Collections.Generic;
using SFB;

public class MediaManager : MonoBehaviour
{
    public Renderer targetRenderer;
    public VideoPlayer videoPlayer;
    public GameObject mediaBox;
    public Text picturePath;
    public Text videoPath;
    private GameObject mediaPlane;
    private Texture2D pictureTexture;
    public Material mat;
    public float fadeDuration = 1.0f;
    /// <summary>
    /// Makes sure Awake subscribes OnVideoEnd to loopPointReached only once.
    /// </summary>
    private bool bLoopPointHooked = false;
    /// <summary>
    /// True keeps the picture's aspect ratio by cropping it, and false stretches it over the plane.
    /// OnToggleStretch sets it.
    /// </summary>
    private bool bFitAspectRatio = true;

    private readonly ExtensionFilter[] videoExtensions =
    {
        new ExtensionFilter("Video", "MP4", "MOV", "AVI", "MKV")
    };

    private VideoClip zalmeliaVideo;

    [System.Serializable]
    private class MediaConfig
    {
        public string defaultPicturePath = "";
        public string defaultVideoPath = "";
    }

    private string mediaConfigPath;
    private MediaConfig config;

    void Awake()
    {
        mediaPlane = targetRenderer.gameObject;

        if (targetRenderer != null)
        {
            // Renderer.material returns this renderer's own material instance, so fading it
            // changes only this plane.
            mat = targetRenderer.material;
        }

        // Starts fully transparent, so the first Fade(0, 1) really begins from invisible.
        Color color = mat.color;
        color.a = 0;
        mat.color = color;

        if (!bLoopPointHooked)
        {
            videoPlayer.loopPointReached += OnVideoEnd;
            bLoopPointHooked = true;
        }
    }
    void Start()
    {
        zalmeliaVideo = Resources.Load<VideoClip>("logo_ZALMELIA_render_2160");
        // The fresh config is kept when the file is missing or parses to null, so the Import
        // methods always have an object to fill and save.
        config = new MediaConfig();
        mediaConfigPath = Path.Combine(Application.streamingAssetsPath, "media_config.zalmelia");

        if (!File.Exists(mediaConfigPath))
        {
            return; // Nothing to load
        }

        string json = File.ReadAllText(mediaConfigPath);
        MediaConfig loaded = JsonUtility.FromJson<MediaConfig>(json);
        if (loaded != null)
        {
            config = loaded;
        }

        // Load picture if valid
        if (!string.IsNullOrEmpty(config.defaultPicturePath))
        {
            try
            {
                byte[] data = File.ReadAllBytes(config.defaultPicturePath);
                // Start only decodes the picture into pictureTexture and does not put it on the
                // material. PlayPicture does that later.
                if (pictureTexture != null) Destroy(pictureTexture);
                Texture2D loadedTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (loadedTexture.LoadImage(data))
                {
                    pictureTexture = loadedTexture;
                    picturePath.text = Path.GetFileName(config.defaultPicturePath);
                }
                else
                {
                    Destroy(loadedTexture);
                    Debug.LogError("LoadImage returned false for: " + config.defaultPicturePath);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("Failed to load image: " + e.Message);
            }
        }

        // Load video if valid
        if (!string.IsNullOrEmpty(config.defaultVideoPath))
        {
            if (videoPlayer != null)
            {
                // Only the URL is set here, and nothing plays until PlayVideo.
                videoPlayer.url = config.defaultVideoPath;
            }
            videoPath.text = Path.GetFileName(config.defaultVideoPath);
        }

    }

    public void ImportVideo()
    {
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Select Video", "", videoExtensions, false);

        // The dialog returns an empty array when it is cancelled, and then nothing changes.
        if (paths.Length > 0)
        {
            string path = paths[0];

            if (videoPlayer != null)
            {
                videoPlayer.url = path;
                // Clears any picture from the material so the video output takes its place.
                if (mat.mainTexture != null) mat.mainTexture = null;
            }

            videoPath.text = Path.GetFileName(path);
            config.defaultVideoPath = path;
            string json = JsonUtility.ToJson(config, true);
            // Rewrites the whole file, so the saved picture path is kept alongside the new video
            // path.
            File.WriteAllText(mediaConfigPath, json);
        }
    }
    public void ImportPicture()
    {
        var extensions = new[] {
            new ExtensionFilter("Image", "PNG", "JPG", "JPEG")
        };

        string[] paths = StandaloneFileBrowser.OpenFilePanel("Select Image", "", extensions, false);

        if (paths.Length > 0)
        {
            string path = paths[0];
            try
            {
                byte[] data = File.ReadAllBytes(path);
                Texture2D loadedTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (loadedTexture.LoadImage(data))
                {
                    // The old texture is destroyed only after the new one decodes, so a failed
                    // load leaves the previous picture in place.
                    if (pictureTexture != null) Destroy(pictureTexture);
                    pictureTexture = loadedTexture;
                    if (targetRenderer != null)
                    {
                        targetRenderer.material.mainTexture = pictureTexture;
                    }
                    else if (mat != null)
                    {
                        mat.mainTexture = pictureTexture;
                    }

                    picturePath.text = Path.GetFileName(path);
                    config.defaultPicturePath = path;

                    // Save config
                    string json = JsonUtility.ToJson(config, true);
                    File.WriteAllText(mediaConfigPath, json);
                    ApplyFitAspectRatio();
                    mediaPlane.SetActive(true);
                    // Ends any fade that is still running before fading in, including a fade-out
                    // that would otherwise deactivate the plane when it finishes.
                    StopAllCoroutines();
                    StartCoroutine(Fade(0f, 1f));
                }
                else
                {
                    Destroy(loadedTexture);
                    Debug.LogError("LoadImage returned false for: " + path);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("Failed to load image: " + e.Message);
            }
        }
    }

    public void PlayPicture()
    {

        if (pictureTexture != null)
        {
            mat.mainTexture = pictureTexture;
            mediaPlane.SetActive(true);
            ApplyFitAspectRatio();
            StopAllCoroutines();
            StartCoroutine(Fade(0f, 1f));
        }
    }

    public void PlayVideo()
    {
        if (videoPlayer == null) return;

        // Set plane to show video
        mediaPlane.SetActive(true);
        // The material shows the render texture of the VideoPlayer component on the plane object
        // itself.
        mediaPlane.GetComponent<Renderer>().material.mainTexture = mediaPlane.GetComponent<VideoPlayer>().targetTexture;
        videoPlayer.source = UnityEngine.Video.VideoSource.Url;

        // Configure video playback
        videoPlayer.url = config.defaultVideoPath;
        videoPlayer.Play();

        // Undoes any crop left over from a picture so the video fills the plane.
        mat.mainTextureScale = Vector2.one;
        mat.mainTextureOffset = Vector2.zero;
        StopAllCoroutines();
        StartCoroutine(Fade(0f, 1f));
    }
    
    public void PlayStartupAnimation(bool bEnableLoadingBox)
    {
        mediaPlane.SetActive(true);
        mat.mainTextureScale = Vector2.one;
        mat.mainTextureOffset = Vector2.zero;
        mediaPlane.GetComponent<Renderer>().material.mainTexture = mediaPlane.GetComponent<VideoPlayer>().targetTexture;
        StartCoroutine(PlayStartupAnimationCoroutine(bEnableLoadingBox));
    }

    public IEnumerator PlayStartupAnimationCoroutine(bool bEnableLoadingBox)
    {
        // Waits one second, shows or hides the loading box, waits one more second, and only then
        // plays the clip and fades in.
        yield return new WaitForSeconds(1);
        SystemMonitor.loadingBox.SetActive(bEnableLoadingBox);
        yield return new WaitForSeconds(1);
        videoPlayer.source = VideoSource.VideoClip;
        videoPlayer.clip = zalmeliaVideo;
        videoPlayer.Play();
        // Yielding the nested enumerator runs Fade to completion inside this coroutine.
        yield return Fade(0f, 1f);
    }

    public void StopMedia()
    {
        if (mediaPlane.activeSelf)
        {
            StartCoroutine(FadeOutAndDisable());
        }
    }

    public void ToggleVideoLoop(bool isLooping)
    {
        if (videoPlayer != null)
        {
            videoPlayer.isLooping = isLooping;
        }
    }

    /// <summary>
    /// loopPointReached fires at the end of each pass. A looping video keeps playing, and any other
    /// video fades out.
    /// </summary>
    void OnVideoEnd(VideoPlayer vp)
    {
        if (!videoPlayer.isLooping)
            StopMedia();
    }

    /// <summary>
    /// Changes alpha linearly from 'from' to 'to' over fadeDuration seconds, one step per frame.
    /// For example, with fadeDuration 1 at 60 fps each frame adds about 1/60. On the last frame
    /// progress can pass 1; Mathf.Lerp clamps it, and the assignment after the loop sets alpha
    /// exactly to 'to'. If fadeDuration is 0 or less, the loop is skipped and alpha jumps straight
    /// to the end value.
    /// </summary>
    IEnumerator Fade(float from, float to)
    {
        // Abort if material or shader property is missing
        if (mat == null || !mat.HasProperty("_Color"))
            yield break;

        float t = 0f;
        // Keeps the material's RGB and changes only its alpha.
        Color c = mat.color;

        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            float progress = t / fadeDuration;
            float alpha = Mathf.Lerp(from, to, progress);

            c.a = alpha;
            mat.color = c;
            yield return null;
        }

        // Final alpha set to ensure full value
        c.a = to;
        mat.color = c;
    }

    IEnumerator FadeOutAndDisable()
    {
        // The fade finishes before the video stops and the plane is deactivated, so the content
        // stays visible while it fades.
        yield return Fade(1f, 0f);
        if (videoPlayer != null && videoPlayer.isPlaying)
        {
            videoPlayer.Stop();
        }
        if (SystemMonitor.loadingBox.activeSelf)
        {
            SystemMonitor.loadingBox.SetActive(false);
        }
        mediaPlane.SetActive(false);
    }

    public void ToggleMediaBox()
    {
        mediaBox.SetActive(!mediaBox.activeSelf);
    }

    public void OnToggleStretch(bool isEnabled)
    {
        // The toggle means stretch is on, so its value is inverted.
        bFitAspectRatio = !isEnabled; // isEnabled = stretch ON
        ApplyFitAspectRatio();
    }

    private void ApplyFitAspectRatio()
    {
        // Does nothing until a picture has been loaded. After that it also sets the video player's
        // aspect mode.
        if (mat == null || pictureTexture == null)
            return;

        if (bFitAspectRatio)
        {
            videoPlayer.aspectRatio = VideoAspectRatio.FitOutside;
                        // KEEP ASPECT — fit and crop intelligently
            float imageAspect = pictureTexture.width / (float)pictureTexture.height;
            // The plane's aspect comes from its local x scale divided by its z scale.
            float planeAspect = mediaPlane.transform.localScale.x / mediaPlane.transform.localScale.z;

            Vector2 scale = Vector2.one;
            Vector2 offset = Vector2.zero;

            // For example, a 1920x1080 image (aspect 1.778) on a square plane gives scale.x =
            // 0.5625 and offset.x = 0.21875. That shows only the middle of the image's width.
            if (imageAspect > planeAspect)
            {
                // Image is wider than plane — crop horizontally
                scale.x = planeAspect / imageAspect;
                offset.x = (1f - scale.x) / 2f;
            }
            else
            {
                // Image is taller than plane — crop vertically
                scale.y = imageAspect / planeAspect;
                offset.y = (1f - scale.y) / 2f;
            }

            mat.mainTextureScale = scale;
            mat.mainTextureOffset = offset;
        }
        else
        {
            videoPlayer.aspectRatio = VideoAspectRatio.Stretch;
            // STRETCH — fill plane completely (distort aspect if needed)
            mat.mainTextureScale = Vector2.one;
            mat.mainTextureOffset = Vector2.zero;
        }
    }

}
