/*
 * Keeps a playlist of file paths, each with a UI item created from a prefab under playlistContent.
 * The list is saved in PlayerPrefs as one string joined with '|', reloaded in Start, and saved
 * again after each browse, each delete and on quit. PlayFile chooses by file extension. Video
 * paths are prepared asynchronously and started from the prepareCompleted handler. Any other path
 * is decoded as an image and placed on the floor renderer's material.
 */
using System.Collections.Generic;
using System.IO;
using SFB;
using UnityEngine;
using UnityEngine.Video;

public class MediaPlayer : MonoBehaviour
{
    public Renderer floorRenderer;
    public VideoPlayer videoPlayer;
    public GameObject mediaItemPrefab; // Prefab for UI item (image or button)
    /// <summary>
    /// AddMediaToPlaylist appends to this list and to playlistUIItems together.
    /// </summary>
    private List<string> mediaPaths = new List<string>();
    private List<MediaItemUI> playlistUIItems = new List<MediaItemUI>();
    private bool isPlayingVideo = false;
    private Texture2D imageTexture; // Image shown on the floor
    public GameObject playlistContent; // Container for all playlist items
    
    void Start()
    {
        LoadPlaylist();
        // This handler fires only after Prepare, and only PlayFile calls Prepare.
        videoPlayer.prepareCompleted += OnVideoPrepared;
    }

    public void browseMedia()
    {
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Title", "", "", false);
        if (paths.Length > 0)
        {
            AddMediaToPlaylist(paths[0]);
            SavePlaylist();
        }
    }

    void AddMediaToPlaylist(string filePath)
    {
        mediaPaths.Add(filePath);
        GameObject newItem = Instantiate(mediaItemPrefab, playlistContent.transform);
        MediaItemUI itemUI = newItem.GetComponent<MediaItemUI>();
        itemUI.Initialize(filePath);
        playlistUIItems.Add(itemUI);
    }

    bool IsVideoFile(string path)
    {
        // Lowercased so that ".MP4" also matches. Any other extension, including .mkv, is treated
        // as an image.
        path = path.ToLowerInvariant();
        return path.EndsWith(".mp4") || path.EndsWith(".mov") || path.EndsWith(".avi");
    }

    void OnVideoPrepared(VideoPlayer vp)
    {
        vp.Play();
    }

    void PlayImage(string path)
    {
        isPlayingVideo = false;
        Texture2D tex = LoadImageFromFile(path);
        if (tex != null)
        {
            // The previous texture is destroyed only when the new one decoded, so a failed load
            // keeps the current image.
            if (imageTexture != null) Destroy(imageTexture);
            imageTexture = tex;
            floorRenderer.material.mainTexture = tex;
        }
    }

    Texture2D LoadImageFromFile(string path)
    {
        byte[] data = File.ReadAllBytes(path);
        // LoadImage replaces the 2x2 placeholder with the image's real size.
        Texture2D tex = new Texture2D(2, 2);
        if (tex.LoadImage(data))
            return tex;
        Destroy(tex);
        return null;
    }

    // Call this to play a file immediately
    public void PlayFile(string path)
    {
        videoPlayer.Stop(); // Always stop first
        if (IsVideoFile(path))
        {
            videoPlayer.url = path;
            // Play is called in OnVideoPrepared once preparation finishes.
            videoPlayer.Prepare(); // Prepare async
            isPlayingVideo = true;
        }
        else
        {
            PlayImage(path);
        }
    }

    public void Stop()
    {
        videoPlayer.Stop();
    }
    
    public void DeleteFile(string path)
    {
        mediaPaths.Remove(path);
        SavePlaylist();
    }
    
    void SavePlaylist()
    {
        // Save all paths as a delimited string
        string savedList = string.Join("|", mediaPaths);
        PlayerPrefs.SetString("MediaPlaylist", savedList);
        PlayerPrefs.Save();
    }

    void LoadPlaylist()
    {
        if (PlayerPrefs.HasKey("MediaPlaylist"))
        {
            string savedList = PlayerPrefs.GetString("MediaPlaylist");
            // Splitting an empty stored string gives one empty entry, which the check below skips.
            string[] paths = savedList.Split('|');
            foreach (var path in paths)
            {
                if (string.IsNullOrEmpty(path)) continue;
                AddMediaToPlaylist(path);
            }
        }
    }

    void OnApplicationQuit()
    {
        SavePlaylist();
    }
}
