// The media manager, the playlist and the floor text of the Media scene.
using System.IO;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

/// <summary>
/// Exercises the Media scene: the picture and video plane of MediaManager, the playlist rows that
/// play on the Floor object, and the floor text. Call sends a method call by component and method
/// name to the Manager object, while Host.Execute also clicks, sets and types. Answer feeds the
/// file dialogs in order, and Engine.RunFrames or RunSeconds advance the fades and video
/// preparation before the asserts. Engine.Reset followed by Load stands for a new start that reads
/// the saved media config and PlayerPrefs.
/// </summary>
public class MediaTests : SceneTest
{
    /// <summary>
    /// Call("MediaManager PlayVideo") runs the command call Manager MediaManager PlayVideo.
    /// </summary>
    static void Call(string call) => Host.Execute("call Manager " + call);

    [Fact]
    public void MediaManagerImportsPlaysStopsAndReloadsPictureAndVideo()
    {
        Load(Scenes.Media);
        var media = Find<MediaManager>("Manager");
        var plane = Find("MediaPlane");
        var video = plane.GetComponent<VideoPlayer>();
        // The media material starts fully transparent.
        Assert.Equal(0, media.mat.color.a);
        Answer(Png("wide.png", 4, 1));
        Call("MediaManager ImportPicture");
        // 25 frames in, the picture is midway through its fade-in, so alpha lies around 0.5.
        Engine.RunFrames(25);
        Assert.InRange(media.mat.color.a, 0.4f, 0.6f);
        // One more second finishes the fade at full alpha.
        Engine.RunSeconds(1);
        Assert.Equal(1, media.mat.color.a);
        Assert.Equal(4, media.mat.mainTexture.width);
        // Fitted to the 2:1 plane: a 4:1 picture is cropped to its middle half.
        Assert.True(new Vector2(0.5f, 1) == media.mat.mainTextureScale);
        // The offset centres the kept half: (1 - 0.5) / 2 = 0.25 on x, none on y.
        Assert.True(new Vector2(0.25f, 0) == media.mat.mainTextureOffset);
        // Stretch drops the crop and switches the video player to stretch as well.
        Call("MediaManager OnToggleStretch true");
        Assert.Equal(Vector2.one, media.mat.mainTextureScale);
        Assert.Equal(VideoAspectRatio.Stretch, video.aspectRatio);
        Assert.Equal("wide.png", Find<Text>("Canvas/MediaBox/PicturePath").text);

        // The path is stored as the player's URL; no file is created for it.
        Answer("/videos/clip.mp4");
        Call("MediaManager ImportVideo");
        // Importing a video clears the picture texture.
        Assert.Null(media.mat.mainTexture);
        Assert.Equal("clip.mp4", Find<Text>("Canvas/MediaBox/VideoPath").text);
        Call("MediaManager ToggleVideoLoop true");
        Call("MediaManager PlayVideo");
        Engine.RunSeconds(1);
        // Looping was switched on before PlayVideo, and after a second the video plays.
        Assert.True(video.isPlaying && video.isLooping);
        Assert.Equal(VideoSource.Url, video.source);
        // StopMedia fades out: after 1.1 s the plane is off, the video stopped and alpha back to
        // 0.
        Call("MediaManager StopMedia");
        Engine.RunSeconds(1.1f);
        Assert.False(plane.activeSelf || video.isPlaying);
        Assert.Equal(0, media.mat.color.a);
        // After the toggle the media box is no longer found.
        Call("MediaManager ToggleMediaBox");
        Assert.Null(Find("Canvas/MediaBox"));

        // The next start loads both from the media config.
        Engine.Reset();
        Load(Scenes.Media);
        media = Find<MediaManager>("Manager");
        Assert.Equal("wide.png", Find<Text>("Canvas/MediaBox/PicturePath").text);
        // The video path comes back in full, while the UI shows only the file name.
        Assert.Equal("/videos/clip.mp4", media.videoPlayer.url);
        // PlayPicture reloads the saved picture from its path.
        Call("MediaManager PlayPicture");
        Assert.Equal(4, media.mat.mainTexture.width);
    }

    [Fact]
    public void RoomConfigSizesThePlaneAndPlaysTheStartupAnimation()
    {
        // A room of 8x4 m and 800x400 px, with the startup animation on.
        System.IO.File.WriteAllText(Path.Combine(StreamingAssets, "Exaplan_config.json"),
            "{\"projectionDisplay\":1,\"viosoWarpBlend\":true,\"roomWidthMeters\":8,\"roomHeightMeters\":4,\"roomWidthPixels\":800,\"roomHeightPixels\":400,\"enableStartupAnimation\":true}");
        Load(Scenes.Media);
        // The warp-blend flag adds a camera script, as the log line shows.
        Assert.Contains("VIOSO Camera script added!", Log.ToString());
        var media = Find<MediaManager>("Manager");
        // The plane scale is the room size divided by 10: 8 m gives 0.8, 4 m gives 0.4.
        Assert.True(new Vector3(0.8f, 1, 0.4f) == media.targetRenderer.transform.localScale);
        Assert.True(new Vector2(8, 4) == Find<RectTransform>("FloorText").sizeDelta);
        // The video renders into a texture of the room's pixel width, and that same texture is the
        // material's main texture.
        Assert.Equal(800, media.videoPlayer.targetTexture.width);
        Assert.Same(media.videoPlayer.targetTexture, media.mat.mainTexture);
        // The loading box is off for about the first second, then comes on, and the video starts
        // about a second after that.
        Engine.RunSeconds(0.9f);
        Assert.False(SystemMonitor.loadingBox.activeSelf);
        Engine.RunSeconds(0.2f);
        Assert.True(SystemMonitor.loadingBox.activeSelf);
        Assert.False(media.videoPlayer.isPlaying);
        Engine.RunSeconds(1);
        Assert.True(media.videoPlayer.isPlaying);
        // The startup clip comes from Resources as a VideoClip, not from a URL.
        Assert.Same(Resources.Load("logo_ZALMELIA_render_2160"), media.videoPlayer.clip);
        Assert.Equal(VideoSource.VideoClip, media.videoPlayer.source);
    }

    [Fact]
    public void PlaylistAddsPlaysDeletesAndIsRestoredAfterQuit()
    {
        Load(Scenes.Media);
        string png = Png("floor.png", 3, 2);
        // Two dialog answers, a picture and then a video path; each browseMedia call adds one
        // playlist row.
        Answer(png, "/videos/show.mp4");
        Call("MediaPlayer browseMedia");
        Call("MediaPlayer browseMedia");
        // A frame for the new rows to be built.
        Engine.RunFrame();
        var content = Find("Canvas/Playlist/Content").transform;
        // Rows are read from the content transform by index, in the order they were added.
        MediaItemUI Row(int i) => content.GetChild(i).GetComponent<MediaItemUI>();
        Assert.Equal("floor.png", Row(0).fileNameText.text);
        // Invoking the play button directly shows the 3-pixel-wide picture on the Floor material.
        Row(0).playButton.onClick.Invoke();
        Assert.Equal(3, Find<Renderer>("Floor").material.mainTexture.width);
        var video = Find<VideoPlayer>("Floor");
        Row(1).playButton.onClick.Invoke();
        Assert.Equal("/videos/show.mp4", video.url);
        // The video does not play until it has been prepared, which takes one frame.
        Assert.False(video.isPlaying);
        Engine.RunFrame(); // prepared
        Assert.True(video.isPlaying);
        Row(1).stopButton.onClick.Invoke();
        Assert.False(video.isPlaying);
        // Deleting row 0 removes the picture; one frame later only the video row is left.
        Row(0).deleteButton.onClick.Invoke();
        Engine.RunFrame();
        Assert.Equal(1, content.childCount);
        // Another scene and back (as the mode dropdown loads them): the list is as it was left.
        Load(Scenes.Planning);
        Load(Scenes.Media);
        content = Find("Canvas/Playlist/Content").transform;
        Assert.Equal(1, content.childCount);
        Assert.Equal("show.mp4", Row(0).fileNameText.text);

        // Quitting writes the playlist to PlayerPrefs; with one item left the stored value is that
        // one path.
        Application.Quit();
        Engine.RunFrame();
        Assert.Equal("/videos/show.mp4", PlayerPrefs.GetString("MediaPlaylist"));
        // After a reset the playlist is rebuilt from PlayerPrefs.
        Engine.Reset();
        Load(Scenes.Media);
        content = Find("Canvas/Playlist/Content").transform;
        Assert.Equal(1, content.childCount);
        Assert.Equal("show.mp4", Row(0).fileNameText.text);
    }

    [Fact]
    public void CancelledDialogsAndFilesThatAreNoImagesChangeNothing()
    {
        Load(Scenes.Media);
        var media = Find<MediaManager>("Manager");
        // A .png name whose three bytes are no image.
        string notImage = File("notes.png", new byte[] { 1, 2, 3 });
        // The answers go to the dialogs in order: cancel and the bad file for the two picture
        // imports, cancel for the video import, then the bad file for the playlist.
        Answer("", notImage, "", notImage);
        Call("MediaManager ImportPicture");
        Call("MediaManager ImportPicture");
        Assert.Contains("LoadImage returned false for: " + notImage, Log.ToString());
        Call("MediaManager ImportVideo");
        // Neither a cancel nor the bad file changes the material or writes the media config file.
        Assert.Null(media.mat.mainTexture);
        Assert.Equal(0, media.mat.color.a);
        Assert.False(System.IO.File.Exists(Path.Combine(StreamingAssets, "media_config.zalmelia")));

        Call("MediaPlayer browseMedia");
        Call("MediaPlayer browseMedia");
        Engine.RunFrame();
        var content = Find("Canvas/Playlist/Content").transform;
        // Only one row is added, and playing it leaves the Floor material without a texture.
        Assert.Equal(1, content.childCount);
        content.GetChild(0).GetComponent<MediaItemUI>().playButton.onClick.Invoke();
        Assert.Null(Find<Renderer>("Floor").material.mainTexture);
    }

    [Fact]
    public void FloorTextTakesTheFieldSizeAndColour()
    {
        Load(Scenes.Media);
        // The text box starts as a 12 x 6 field.
        var text = Find<TextMeshPro>("FloorText");
        Assert.True(new Vector2(12, 6) == text.GetComponent<RectTransform>().sizeDelta);
        // Typing into the input field sets the floor text.
        Host.Execute("type Canvas/FloorTextInput Welcome home");
        Call("MediaText UpdateTextSize 5");
        Call("MediaText UpdateColorR 0.2");
        Call("MediaText UpdateColorB 0");
        Assert.Equal("Welcome home", text.text);
        // A text size of 5 becomes font size 50.
        Assert.Equal(50, text.fontSize);
        // Only R and B were changed, so G keeps its starting value of 1: (0.2, 1, 0).
        Assert.Equal(new Color(0.2f, 1, 0), text.color);
        // The colour label takes the same colour as the text.
        Assert.Equal(text.color, Find<Text>("Canvas/ColorLabel").color);
    }
}
