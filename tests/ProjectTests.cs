// Projects, the demo gallery, settings, room configuration, system monitor and toolbar; Main is
// the program the "-startup" test starts.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Example;
using UglyToad.PdfPig.Writer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using F = System.IO.File;

/// <summary>
/// Covers project save and load, the demo gallery, the app settings, the room configuration, the
/// system monitor and the toolbar of the planning scene. Tests reach the Manager components through
/// M&lt;T&gt;, build commands from the L, S and G path prefixes and answer file dialogs with
/// Answer. Planning() reloads the scene to check what survives a restart through saved files and
/// PlayerPrefs, and Shipped() copies the repository's room config into the test's StreamingAssets.
/// Main prints the console log for the startup test, which reads it from a child process.
/// </summary>
public class ProjectTests : SceneTest
{
    /// <summary>
    /// L plus an index names a layer row, S the app settings panel, G plus an index a demo slot.
    /// </summary>
    const string L = "Canvas/Layers/Layer", S = "Canvas/AppSettings/", G = "Canvas/DemoBox/DemoGrid/Demo";
    static T M<T>() => Find<T>("Manager");
    static LayerData Layer(int i) => M<LayerManager>().layers[i];
    static ProjectManager P => M<ProjectManager>();
    static string Text(string path) => Find<Text>("Canvas/" + path).text;
    static void Do(params string[] lines) { foreach (var l in lines) Host.Execute(l); }

    /// <summary>
    /// Writes UTF-8 text as a test file and returns its path.
    /// </summary>
    string Write(string name, string text) => File(name, System.Text.Encoding.UTF8.GetBytes(text));
    void Planning() => Load(Scenes.Planning);
    /// <summary>
    /// Copies the repository's room config, so the next Planning() starts with it.
    /// </summary>
    void Shipped() => F.Copy(Repo + "/src/StreamingAssets/Exaplan_config.json", StreamingAssets + "/Exaplan_config.json");

    [Fact]
    public void SavedProjectReloadsIntoTheSameLayers()
    {
        var pdf = new PdfDocumentBuilder(); // layer 1: a PDF saved on page 2, of another size than page 1
        pdf.AddPage(1200, 600);
        pdf.AddPage(600, 1200);
        // a, b and project answer the two imports and then the save dialog, in that order.
        string a = Png("a.png", 4, 2), b = File("b.pdf", pdf.Build()), project = Dir + "/plan.json";
        Planning();
        Answer(a, b, project);
        // Import quality 100 caps the longer PDF edge at 100 px.
        Do($"set {S}ImportQuality 100", $"click {L}0/Import", $"click {L}1/Import", $"set {L}0/Opacity 0.5", $"click {L}0/Invert");
        Engine.RunFrames(2);
        // Typing 2 shows page 2 of 600x1200 points, which renders at 50x100.
        Do($"click {L}1/Red", $"set {L}1/Opacity 0.8", "type Canvas/PdfPageUI/PageInput 2");
        var plane = Layer(0).layerPlane.transform;
        plane.position = new Vector3(1, 0, 2);
        plane.eulerAngles = new Vector3(0, 30, 0);
        var scale = plane.localScale;
        // The project title becomes the saved file's name without its extension.
        P.SaveProject();
        Assert.Equal("plan", Text("ProjectTitle"));

        Planning();
        Answer(project);
        // LoadProject without a path takes the next dialog answer.
        P.LoadProject();
        Engine.RunFrames(2);
        var page = Layer(1).layerPlane.GetComponent<Renderer>().material.mainTexture;
        // Layer 1 comes back on page 2 at 50x100, not at page 1's 100x50.
        Assert.Equal((50, 100, "2"), (page.width, page.height, Find<InputField>("Canvas/PdfPageUI/PageInput").text));
        plane = Layer(0).layerPlane.transform;
        var material = plane.GetComponent<Renderer>().material;
        // Layer 0's transform is restored exactly, down to the saved scale.
        Assert.True(plane.position == new Vector3(1, 0, 2) && plane.eulerAngles == new Vector3(0, 30, 0) && plane.localScale == scale);
        Assert.True(material.GetFloat("_Opacity") == 0.5f && material.GetFloat("_InvertOn") == 1 && Layer(0).bColorInverted);
        Assert.True(Layer(1).colorFx == LayerColor.Red && Layer(1).layerPlane.activeSelf);

        // A missing file: layer cleared, reported. Invalid JSON, cancelled dialogs: no change.
        F.Delete(b);
        // Kept to check that the reload destroys it.
        var old = Layer(0).layerPlane.GetComponent<Renderer>().material.mainTexture;
        P.LoadProject(project);
        Engine.RunFrame(); // the replaced texture is destroyed, the empty layer's is kept
        Assert.True(old == null && M<LayerManager>().t_emptyLayer != null);
        Assert.True(Layer(1).fileName.text == "" && !Layer(1).layerPlane.activeSelf);
        // The console names the layer index and the missing path.
        Assert.Equal("(!) Missing source file in layer [1]: " + b, Text("Console"));
        // Neither the invalid JSON nor the two cancels (a load, then a save) change layer 0 or the
        // title.
        P.LoadProject(Write("bad.json", "{ not json"));
        Answer("", "");
        P.LoadProject();
        P.SaveProject();
        Assert.True(Layer(0).filePath == a && Text("ProjectTitle") == "plan");
    }

    [Fact]
    public void DemoGalleryFillsEditsSavesAndLoadsASlot()
    {
        string thumb = Png("t.png", 3, 2), one = Write("one.json", "{}"), two = Write("two.json", "{}"), list = StreamingAssets + "/Exaplan_DemoProjects.json";
        // Cached at type load; each test has its own.
        typeof(ProjectManager).GetField("demoConfigPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, list);
        string E(string p, string t = "") => $"{{\"projectPath\":\"{p}\",\"thumbnailPath\":\"{t}\"}},";
        // Four entries, each with a trailing comma from E: a project with a thumbnail, a missing
        // path, an empty path and the first project again.
        F.WriteAllText(list, $"{{\"projects\":[{E(one, thumb)}{E(Dir + "/gone.json")}{E("")}{E(one)}]}}");
        DemoProjectData Slot(int i) => P.demoProjects[i];
        Planning();
        P.ToggleDemoProjectsUI();
        // A found project shows its file name, a missing one a warning.
        Assert.True(Slot(0).projectName.text == "one" && Slot(1).projectName.text == "(!) Demo project not found" && Slot(3).projectName.text == "");

        // Edit mode relabels the edit button Confirm.
        P.DemoProjectsEdit();
        Assert.Equal("Confirm", P.demoEditButtonText.text);
        Answer(two, thumb);
        // Slot 1's edit buttons take the dialog answers in turn: the new project path, then the
        // thumbnail.
        Do($"click {G}1/EditPath", $"click {G}1/EditThumbnail");
        P.ToggleDemoProjectsUI(); // hiding it while editing leaves edit mode, writes the list
        Assert.Equal("Edit", P.demoEditButtonText.text);

        // Restart: the saved list; a slot loads and closes the gallery, an empty one does nothing.
        Planning();
        P.ToggleDemoProjectsUI();
        // After the restart slot 1 shows the new project and its 3-pixel-wide thumbnail.
        Assert.True(Slot(1).projectName.text == "two" && Slot(1).thumbnailImage.sprite.texture.width == 3);
        Do($"click {G}1/Load");
        // Slot 3 is loaded after slot 1, yet the title stays two.
        P.LoadDemoProject(3);
        Assert.Equal("two", Text("ProjectTitle"));
        Assert.Null(Find("Canvas/DemoBox"));
    }

    [Fact]
    public void SettingsAreSavedAndAppliedAfterARestart()
    {
        Shipped();
        Planning();
        // The quality 2500.9 is stored as 2500, the min zoom 2.5 is kept, and the max zoom, not a
        // number, is never saved.
        Do($"set {S}ImportQuality 2500.9", $"click {S}FileWatcher", $"click {S}TransparentBckg", $"type {S}MinZoom 2.5", $"type {S}MaxZoom lots");
        var ui = M<InterfaceSettings>().uiCamera;
        ui.transform.position = new Vector3(3, 20, 1);
        ui.orthographicSize = 7;
        // Saves the UI camera's position and size as the default for the next start.
        M<ApplicationSettings>().btn_SaveUIcam_Default();

        Planning();
        var layers = M<LayerManager>();
        var button = Find<Button>(S + "FileWatcher");
        ui = M<InterfaceSettings>().uiCamera;
        Assert.True(layers.maxSize == 2500 && Find<Slider>(S + "ImportQuality").value == 2500);
        // The watcher button shows ON on dark green.
        Assert.True(layers.enableFileWatcher && layers.bPdfTransparentBckg && Text("AppSettings/FileWatcher/Text") == "ON" && button.colors.normalColor == M<ColorPalette>().DarkGreen);
        Assert.True(M<InterfaceSettings>().minZoom == 2.5f && Find<InputField>(S + "MinZoom").text == "2.50" && !PlayerPrefs.HasKey("UICam_MaxZoom"));
        Assert.True(ui.transform.position == new Vector3(3, 20, 1) && ui.orthographicSize == 7);

        Do($"click {S}FileWatcher");
        // Clicking again turns the watcher off: OFF on dark red.
        Assert.True(!layers.enableFileWatcher && Text("AppSettings/FileWatcher/Text") == "OFF" && button.colors.normalColor == M<ColorPalette>().DarkRed);
        M<ApplicationSettings>().btn_ClearUIcam_Default(); // re-fitted to the 6 m room, recentred
        Assert.Equal(4.35f, ui.orthographicSize, 3);
        Assert.Equal(0.0647f * 4.35f + 0.053f, ui.transform.position.x, 3);
    }

    [Fact]
    public void RoomConfigurationSetsUpTheProjection()
    {
        Planning(); // no config: nothing changes
        // Display 1 stays inactive.
        Assert.True(M<RoomConfiguration>().projectionCamera.orthographicSize == 5 && !Display.displays[1].active);

        Shipped();
        Planning();
        var room = M<RoomConfiguration>();
        var camera = room.projectionCamera;
        // The shipped config gives size 3, activates display 1 and leaves the file watcher off.
        Assert.True(camera.orthographicSize == 3 && camera.targetDisplay == 1 && Display.displays[1].active && !M<LayerManager>().enableFileWatcher);
        Assert.Equal(4.35f, room.uiCamera.orthographicSize, 3);

        // A config built from the Config type: 4 m high, a 1600x1200 render target, a 1920x1080
        // display, orientation 180, warp blend and the file watcher on.
        Write("StreamingAssets/Exaplan_config.json", JsonUtility.ToJson(new RoomConfiguration.Config { projectionDisplay = 1, projectionOrientation = 180,
            roomHeightMeters = 4, viosoWarpBlend = true, roomWidthPixels = 1600, roomHeightPixels = 1200, displayWidthPixels = 1920, displayHeightPixels = 1080, enableFileWatcher = true }));
        Planning();
        room = M<RoomConfiguration>();
        camera = room.projectionCamera;
        var vioso = camera.GetComponent<VIOSOCamera>();
        // A 4 m room height gives size 2, half the height, and the camera renders into a 1600x1200
        // texture.
        Assert.True(camera.orthographicSize == 2 && camera.targetTexture.width == 1600 && camera.targetTexture.height == 1200);
        // That texture is shown on the warp canvas's RT Screen image, which is sized to the
        // display and shown on display 1.
        Assert.Same(camera.targetTexture, Find<RawImage>("VIOSO Canvas/RT Screen").texture);
        Assert.True(((RectTransform)room.renderTextureUI.transform).sizeDelta == new Vector2(1920, 1080) && room.viosoCanvas.targetDisplay == 1);
        Assert.True(vioso.customIniPath == StreamingAssets + "/VIOSOWarpBlend.ini" && vioso.staticEyepoint);
        // Orientation 180 turns the camera to Euler(90, 180, 90), and the config's watcher flag is
        // applied.
        Assert.True(camera.transform.eulerAngles == Quaternion.Euler(90, 180, 90).eulerAngles && M<LayerManager>().enableFileWatcher);
    }

    [Fact]
    public void MonitorClockVersionLogAndStartupProject()
    {
        Planning();
        Assert.Equal("v1.0.0", Text("Version"));
        // The clock starts with today's date.
        Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd "), Text("Clock"));
        Assert.NotEqual("", Text("Console")); // the admin config is missing
        Do("call Manager SystemMonitor ClearLog");
        // ClearLog empties the console.
        Assert.Equal("", Text("Console"));

        Write("StreamingAssets/Exaplan_AdminControlPanel.json", "{}"); // now the admin panel is quiet
        string project = Write("start.json", "{}");
        // The child process loads the startup project, and the load message must appear exactly
        // once.
        Assert.Single(Regex.Matches(Run(project), "Project loaded from: " + project));
        // A path that does not exist is reported instead.
        Assert.Contains("Startup project: path not found !", Run(Dir + "/none.json"));
        // Starts Tests.exe under mono with -startup and the path, redirects its output and returns
        // everything it printed.
        string Run(string p) => Process.Start(new ProcessStartInfo("mono", $"{AppDomain.CurrentDomain.BaseDirectory}/Tests.exe -startup {p}")
            { UseShellExecute = false, RedirectStandardOutput = true }).StandardOutput.ReadToEnd();
    }

    [Fact]
    public void ToolbarAboutEasterEggRestartAndShutdown()
    {
        Planning();
        var toolbar = M<ToolBarMenu>();
        toolbar.ToggleAboutUI();
        string about = toolbar.aboutInfoText.text, size = "1920x1080"; // each display's own resolution
        Assert.Contains("<b>Version:</b> 1.0.0\n<b>License Status:</b> Not Found", about); // no build date without the exe
        Assert.Contains($"<b>GPU:</b> {SystemInfo.graphicsDeviceName}\n<b>Display:</b> {size} | {size}", about);

        // As in the player: Exaplan.exe beside Exaplan_Data.
        Application.dataPath = Dir + "/Exaplan_Data";
        Directory.CreateDirectory(Application.streamingAssetsPath);
        string exe = Write("Exaplan.exe", ""), key = Write("Exaplan_Data/StreamingAssets/license.key", "k");
        // Closing and reopening the About box rebuilds its text from the files now in place.
        toolbar.ToggleAboutUI();
        toolbar.ToggleAboutUI();
        about = toolbar.aboutInfoText.text;
        // The build date is the exe's write time and the license date the key's.
        Assert.Contains($"<b>Build Date:</b> {F.GetLastWriteTime(exe):yyyy-MM-dd HH:mm}\n\n<b>License Status:</b> Valid\n<b>License Date:</b> {F.GetLastWriteTime(key):yyyy-MM-dd}", about);

        // The documentation link goes through OpenURL, which shows up in the log.
        toolbar.OpenDocumentation();
        Assert.Contains("OpenURL: https://docs.vendor.example", Log.ToString());
        for (int i = 1; i <= 24; i++) // the 12th click shows it for 2 s; counting restarts
        {
            toolbar.OnEasterEggClick();
            // Only clicks 12 and 24 show the text; 2.1 s later it is hidden again before the next
            // click.
            Assert.Equal(i % 12 == 0, toolbar.easterTxt.activeSelf);
            Engine.RunSeconds(i % 12 == 0 ? 2.1f : 0);
        }

        // Restart loads the scene checked by name after one frame.
        toolbar.Restart();
        Engine.RunFrame();
        Assert.Equal("LORRINEX_scene", Engine.ActiveScene);
        M<ToolBarMenu>().Shutdown();
        // Shutdown asks the engine to quit.
        Assert.True(Engine.QuitRequested);
    }

    // The planning scene under this process's command line, a restart, then the console text.
    public static void Main(string[] args)
    {
        // args[1] is the project path that follows -startup, and its folder serves as every Host
        // directory.
        string dir = Path.GetDirectoryName(args[1]);
        Host.Setup(dir, dir, dir);
        // The planning scene and then the scene a restart loads each get one frame.
        foreach (var scene in new[] { Scenes.Planning, "LORRINEX_scene" })
        {
            Engine.LoadScene(scene);
            Engine.RunFrame();
        }
        // Prints the console log for the parent test to read.
        Console.WriteLine(SystemMonitor.consoleLog.text);
    }
}
