// The planning scene's layers (import, PDF pages, select, opacity, visibility,
// colour effects, file watcher, grouping).
using System.Diagnostics;
using System.IO;
using System.Threading;
using Example;
using UglyToad.PdfPig.Writer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drives the planning scene through Host commands and direct LayerManager calls, then checks each
/// layer's plane, material, texture and row widgets. Every test starts with Load. The helpers below
/// look layer i up in Layers.layers on each call, so they always read the current objects. Answer
/// queues what the next file dialogs return, in call order, and Engine.RunFrame(s) lets deferred
/// work such as PDF rendering, texture destruction and file-watcher events take effect before the
/// asserts.
/// </summary>
public class LayerTests : SceneTest
{
    /// <summary>
    /// Looked up again on each access, so every helper below reads whichever Manager the scene
    /// holds at that moment.
    /// </summary>
    LayerManager Layers => Find<LayerManager>("Manager");
    GameObject Plane(int i) => Layers.layers[i].layerPlane;
    /// <summary>
    /// Every shader property the tests check (_Opacity, _InvertOn, _ColorizeOn, _Color) is read
    /// from this material.
    /// </summary>
    Material Mat(int i) => Plane(i).GetComponent<Renderer>().material;
    Texture Tex(int i) => Mat(i).mainTexture;
    /// <summary>
    /// The eye button's normal colour is how the tests read a layer's visibility state from the UI.
    /// </summary>
    Color Eye(int i) => Layers.layers[i].visibilityButton.colors.normalColor;
    /// <summary>
    /// Builds a click on a button inside a layer row: Click("Layer1", "Import") clicks
    /// Canvas/Layers/Layer1/Import.
    /// </summary>
    static void Click(string row, string button) => Host.Execute($"click Canvas/Layers/{row}/{button}");

    [Fact]
    public void ImageBecomesTheLayerPlane()
    {
        Load(Scenes.Planning);
        Answer(Png("plan.png", 40, 20));
        Click("Layer1", "Import");
        // Expected size of a 40x20 image: x wide by 2x long, with x = orthographicSize * 0.2,
        // which keeps the 2:1 aspect; the y scale stays 1.
        float x = Layers.projectionCamera.orthographicSize * 0.2f;
        Assert.Equal(40, Tex(1).width);
        Assert.True(Plane(1).transform.localScale == new Vector3(2 * x, 1, x));
        Assert.True(Plane(1).activeSelf);
        Assert.Equal("plan.png", Layers.layers[1].fileName.text);
        Assert.Equal(LayerType.Image, Layers.layers[1].layerType);
        // Importing into a layer also makes it the active layer.
        Assert.Equal(1, Layers.iActiveLayer);
    }

    [Fact]
    public void CancelledOrUnsupportedImportLeavesTheLayer()
    {
        Load(Scenes.Planning);
        // The first dialog returns an empty path, the second a .txt file; neither import may
        // change layer 0.
        Answer("", File("plan.txt", new byte[1]));
        Click("Layer0", "Import");
        Click("Layer0", "Import");
        Assert.Contains("Unsupported file type: .txt", Log.ToString());
        Assert.False(Plane(0).activeSelf);
        // An empty filePath, a hidden plane and no texture show that the layer is untouched after
        // both attempts.
        Assert.Equal("", Layers.layers[0].filePath);
        Assert.Null(Tex(0));
    }

    [Fact]
    public void PdfPageIsRenderedAndPicked()
    {
        Load(Scenes.Planning, 0); // a first run: no saved ImportQuality
        Layers.maxSize = 100; // the inspector value, before the first frame
        // One frame lets the scene start with maxSize 100 in place.
        Engine.RunFrames(1);
        var pdf = new PdfDocumentBuilder();
        // Page 1 is portrait (595x842 points) and page 2 landscape, so the texture's width and
        // height swap when the page changes.
        pdf.AddPage(595, 842);
        pdf.AddPage(842, 595);
        Answer(File("plan.pdf", pdf.Build()));
        Click("Layer2", "Import");
        // Two frames give the PDF rendering time to finish before the texture is read.
        Engine.RunFrames(2);
        // The longer edge is scaled to maxSize: 842 becomes 100, so 595 becomes 595 * 100 / 842 =
        // 70.7, read back as 71.
        Assert.Equal((71, 100), (Tex(2).width, Tex(2).height));
        // The loading box is off again once the page is rendered.
        Assert.False(SystemMonitor.loadingBox.activeSelf);
        // Selecting the PDF layer through its Control button fills the page UI with the page count
        // and current page.
        Click("Layer2", "Control");
        Assert.Equal("/ 2", Find<Text>("Canvas/PdfPageUI/PageCount").text);
        var input = Find<InputField>("Canvas/PdfPageUI/PageInput");
        Assert.Equal("1", input.text);

        // The first page's texture is kept to check that it is destroyed when the page changes.
        var page1 = Tex(2);
        Layers.PdfNextPage(input);
        Engine.RunFrame(); // the replaced page is destroyed, not the shown one
        // A destroyed Unity object compares equal to null, which is how destruction is detected
        // here.
        Assert.True(page1 == null && Tex(2) != null);
        // pdfPageIndex is zero-based while the input shows the one-based page number; page 2 is
        // landscape, so it renders 100 wide and 71 high.
        Assert.Equal(("2", 1, 100, 71), (input.text, Layers.layers[2].pdfPageIndex, Tex(2).width, Tex(2).height));
        Layers.PdfNextPage(input); // already the last page
        Assert.Equal("2", input.text);
        Layers.PdfPrevPage(input); // the longer edge is maxSize, as at import
        Assert.Equal(("1", 0, 71, 100), (input.text, Layers.layers[2].pdfPageIndex, Tex(2).width, Tex(2).height));
        Layers.PdfPrevPage(input); // already the first page
        Assert.Equal("1", input.text);
        // Page 3 of 2 is rejected: the index stays 0 and the portrait texture, 100 high, stays
        // shown.
        Host.Execute("type Canvas/PdfPageUI/PageInput 3"); // out of range: ignored
        Assert.Equal((0, 100), (Layers.layers[2].pdfPageIndex, Tex(2).height));
        var shown = Tex(2); // so is the texture a re-import replaces
        // The same PDF again, this time as a path inside the test directory.
        Answer(Dir + "/plan.pdf");
        Click("Layer2", "Import");
        Engine.RunFrames(2);
        // The re-import destroys the texture it replaces and shows a new one.
        Assert.True(shown == null && Tex(2) != null);

        // An unreadable PDF turns the loading box off and leaves the layer.
        Answer(File("bad.pdf", new byte[] { 1, 2, 3 }));
        Click("Layer3", "Import");
        Engine.RunFrames(2);
        Assert.False(SystemMonitor.loadingBox.activeSelf);
        // After the unreadable PDF, filePath stays empty and the plane stays hidden.
        Assert.Equal("", Layers.layers[3].filePath);
        Assert.False(Plane(3).activeSelf);
    }

    [Fact]
    public void SelectingALayerMarksItAndHandsItToPlanControl()
    {
        Load(Scenes.Planning);
        var palette = Find<ColorPalette>("Manager");
        // Clicking the row background selects layer 3.
        Click("Layer3", "ControlBg");
        Assert.Equal("[3]", Find<Text>("Canvas/PlanControl/CurrentLayer").text);
        // The scale field shows four decimals.
        Assert.Equal("1.0000", Find<InputField>("Canvas/PlanControl/ScaleInput").text);
        // Only the selected row takes the active colours; layer 0 stands for the passive rows.
        Assert.Equal(palette.LayerActive, Find<Image>("Canvas/Layers/Layer3").color);
        Assert.Equal(palette.LayerPassive, Find<Image>("Canvas/Layers/Layer0").color);
        Assert.Equal(palette.ButtonActive, Layers.layers[3].controlButton.colors.normalColor);
        Assert.Equal(palette.ButtonPassive, Layers.layers[0].controlButton.colors.normalColor);
        // Layer 3 holds no PDF, so the page UI stays hidden.
        Assert.False(Layers.PdfPageUI.activeSelf);
        // PlanControl now moves the selected layer's plane.
        Assert.Same(Plane(3), Find<PlanControl>("Manager").planeDXF);
    }

    [Fact]
    public void OpacitySliderSetsOpacityAndVisibility()
    {
        Load(Scenes.Planning);
        var palette = Find<ColorPalette>("Manager");
        // Opacity 0 both sets the shader value and hides the plane, which also turns the eye
        // button off.
        Host.Execute("set Canvas/Layers/Layer0/Opacity 0");
        Assert.Equal((0f, false), (Mat(0).GetFloat("_Opacity"), Plane(0).activeSelf));
        Assert.Equal(palette.EyeButtonOff, Eye(0));
        // Any non-zero opacity, here 0.4, shows the plane again.
        Host.Execute("set Canvas/Layers/Layer0/Opacity 0.4");
        Assert.Equal((0.4f, true), (Mat(0).GetFloat("_Opacity"), Plane(0).activeSelf));
        Assert.Equal(palette.EyeButtonOn, Eye(0));
    }

    [Fact]
    public void EyeButtonTogglesThePlane()
    {
        Load(Scenes.Planning);
        var palette = Find<ColorPalette>("Manager");
        // Layer 2 starts hidden, so the first click shows it and the second hides it again.
        Click("Layer2", "Eye");
        Assert.Equal((true, palette.EyeButtonOn), (Plane(2).activeSelf, Eye(2)));
        Click("Layer2", "Eye");
        Assert.Equal((false, palette.EyeButtonOff), (Plane(2).activeSelf, Eye(2)));
    }

    [Fact]
    public void ColourEffectsSetTheShaderAndTheLayer()
    {
        Load(Scenes.Planning);
        var row = Layers.layers[1];
        // Clicks the button (none when null), then checks both shader flags, the layer's stored
        // effect and inversion flag, and the tint colour.
        void Check(string button, float invert, float colorize, LayerColor fx, bool inverted, Color color)
        {
            if (button != null) Click("Layer1", button);
            Assert.Equal((invert, colorize, fx, inverted), (Mat(1).GetFloat("_InvertOn"), Mat(1).GetFloat("_ColorizeOn"), row.colorFx, row.bColorInverted));
            Assert.Equal(color, Mat(1).GetColor("_Color"));
        }
        // Invert toggles on its own: the first click turns it on, the second off.
        Check("Invert", 1, 0, LayerColor.Default, true, Color.white);
        Check("Invert", 0, 0, LayerColor.Default, false, Color.white);
        // A colour button turns on colorize and invert together; Blue tints with cyan, Pink with
        // magenta.
        Check("Green", 1, 1, LayerColor.Green, true, Color.green);
        Check("Blue", 1, 1, LayerColor.Blue, true, Color.cyan);
        Check("Red", 1, 1, LayerColor.Red, true, Color.red);
        Check("Pink", 1, 1, LayerColor.Magenta, true, Color.magenta);
        // White keeps inversion but turns colorize off and leaves the tint white.
        Check("White", 1, 0, LayerColor.White, true, Color.white);
        Check("Red", 1, 1, LayerColor.Red, true, Color.red);
        // FxColorReset clears every effect of layer 1 without a click, back to the default state.
        Layers.FxColorReset(1);
        Check(null, 0, 0, LayerColor.Default, false, Color.white);
    }

    [Fact]
    public void FileWatcherReimportsTheSavedFile()
    {
        Load(Scenes.Planning);
        // Set directly on the manager rather than through the settings button.
        Layers.enableFileWatcher = true;
        var path = Png("watched.png", 40, 20);
        Answer(path);
        Click("Layer0", "Import");
        // The watcher icon shows while an imported file is watched.
        Assert.True(Layers.fileWatcherIcon.activeSelf);
        var old = Tex(0);
        // A custom scale that the watcher's re-import must keep.
        Plane(0).transform.localScale = new Vector3(3, 1, 3);
        Thread.Sleep(100);
        // Rewriting the file as a 30x30 PNG is the change the watcher has to see.
        Png("watched.png", 30, 30);
        var clock = Stopwatch.StartNew();
        // Polls frame by frame, for at most 5 s, until the re-imported 30-pixel texture appears.
        while (Tex(0).width != 30 && clock.ElapsedMilliseconds < 5000) { Engine.RunFrame(); Thread.Sleep(20); }
        Assert.Equal(30, Tex(0).height);
        Assert.True(old == null && Tex(0) != null); // the replaced texture is destroyed
        Assert.True(Plane(0).transform.localScale == new Vector3(3, 1, 3));
        Assert.StartsWith("FileWatcher: New file", SystemMonitor.consoleLog.text);

        Thread.Sleep(200);
        Engine.RunFrame(); // a late second event of the same save
        // Disposing the watcher hides its icon and stops further re-imports.
        Layers.DiposeFileWatcher("");
        Assert.False(Layers.fileWatcherIcon.activeSelf);
        // A 10x10 rewrite after disposal must not be picked up: the width stays 30.
        Png("watched.png", 10, 10);
        Thread.Sleep(300);
        Engine.RunFrames(2);
        Assert.Equal(30, Tex(0).width);
    }

    [Fact]
    public void AllLayerPlanesAreParentedAndUnparented()
    {
        Load(Scenes.Planning);
        var group = new GameObject("Group").transform;
        // The call command passes the name Group, and every layer plane ends up under that
        // transform.
        Host.Execute("call Manager LayerManager ParentAllLayerPlanes Group");
        Assert.All(Layers.layers, l => Assert.Same(group, l.layerPlane.transform.parent));
        // Unparenting leaves each plane at the scene root.
        Layers.UnparentAllLayerPlanes();
        Assert.All(Layers.layers, l => Assert.Null(l.layerPlane.transform.parent));
    }
}
