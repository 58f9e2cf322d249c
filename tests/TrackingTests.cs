// The tracking scene's export, shown data, comparison, object and model part
// selection, tracker origin and position QR code.
using System;
using System.Linq;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using F = System.IO.File;

/// <summary>
/// Each test starts from the fresh engine, the temporary folder and the captured console that the
/// base class sets up, and loads the tracking scene itself, so no state carries over between tests
/// except what a test saves and reloads itself.
/// </summary>
public class TrackingTests : SceneTest
{
    [Fact]
    public void ExportWritesScreenshotModelAndOneLinePerMarker()
    {
        Load(Scenes.Tracking);
        Find("Obj1").transform.rotation = Quaternion.Euler(0, 90, 0);
        Save("Run1");
        // The first Save typed the folder with a trailing "/", and the export keeps the path
        // exactly as typed.
        Assert.Equal(Dir + "/", Export.dataPath);
        var png = F.ReadAllBytes(Dir + "/Run1.png");
        // A PNG stores its width big-endian in bytes 16 to 19. Bytes 18 and 19 hold the low 16
        // bits, so this checks that the screenshot is twice the screen width.
        Assert.Equal(Screen.width * 2, png[18] * 256 + png[19]);
        // The model goes to the persistent folder given to Host.Setup, not to the typed data
        // folder.
        Assert.Contains("o Obj2", F.ReadAllText(Dir + "/persistent/Run1.obj"));
        var lines = F.ReadAllLines(Dir + "/Run1.json");
        // One JSON line is written per marker. The scene starts with two markers, Obj1 and Obj2.
        Assert.Equal(2, lines.Length);
        var o = JsonUtility.FromJson<Export.objData>(lines[0]);
        Assert.Equal(("Obj1", -4f, 0.5f, 2f, 1f), (o.name, o.posx, o.posy, o.posz, o.scx));
        // The rotation is compared to 3 decimals because 90° read back from a quaternion is not
        // exact in float.
        Assert.Equal(90, o.roty, 3);
        Save("Run2", ""); // the folder typed without a trailing separator
        Save("Run2", "");
        Assert.True(F.Exists(Dir + "/Run2.json") && F.Exists(Dir + "/Run2.png") && Find("Canvas/WarningBox"));
        Show(1, "Run2.json");
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("ShownData").Single().transform.childCount);
    }

    [Fact]
    public void EmptyNameSavesDefaultAndAnExistingNameShowsTheWarning()
    {
        Load(Scenes.Tracking);
        Save("");
        Assert.True(F.Exists(Dir + "/DefaultAirspace.json"));
        Assert.Null(Find("Canvas/WarningBox"));
        // With only the PNG deleted, the existing JSON alone is enough to raise the warning. The
        // save is then withheld, so the PNG stays absent.
        F.Delete(Dir + "/DefaultAirspace.png");
        Save("DefaultAirspace");
        Assert.NotNull(Find("Canvas/WarningBox"));
        Assert.False(F.Exists(Dir + "/DefaultAirspace.png"));
    }

    [Fact]
    public void ShowDataPlacesSpheresThenColoursAndDeletesThem()
    {
        Load(Scenes.Tracking);
        // Obj2 is rotated and scaled so that the shown sphere must take both from the saved line,
        // not only the position.
        Find("Obj2").transform.rotation = Quaternion.Euler(0, 30, 0);
        Find("Obj2").transform.localScale = new Vector3(2, 1, 1);
        Save("Run1");
        Show(1, "Run1.json");
        var shown = GameObject.FindGameObjectsWithTag("ShownData").Single();
        var dot = shown.transform.Find("Obj2");
        Assert.Equal(("Run1.json", 2), (shown.name, shown.transform.childCount)); // one sphere per saved line
        Assert.Equal("(-4.00, 0.50, -2.00) (2.00, 1.00, 1.00)", dot.position + " " + dot.localScale);
        Assert.Equal(30, dot.eulerAngles.y, 3);
        var row = Find<DataFileControl>("Canvas/DataFile1");
        // Once a row shows data, its Show button is disabled and its Delete and Colour buttons are
        // enabled.
        Assert.Equal((false, true, true), (row.ShowButton.interactable, row.DeleteButton.interactable, row.ColorButton.interactable));
        var material = dot.GetComponent<Renderer>().sharedMaterial;
        var before = material.color;
        // colorChange recolours the spheres' shared material, so reading the same material object
        // sees the change.
        Host.Execute("call Canvas/DataFile1 DataFileControl colorChange");
        Assert.NotEqual(before, material.color);
        Host.Execute("call Canvas/DataFile1 DataFileControl deleteData");
        // Destroying the shown data only takes effect at the end of a frame, so a frame must run
        // before the tag search.
        Engine.RunFrame();
        Assert.Empty(GameObject.FindGameObjectsWithTag("ShownData"));
        Assert.True(row.ShowButton.interactable);
        // Adds fifteen untagged-by-scene markers, Obj3 to Obj17, giving 17 markers and 17 lines in
        // Run2.json.
        for (int i = 3; i <= 17; i++) new GameObject("Obj" + i) { tag = "Marker" };
        Save("Run2");
        Show(2, "Run2.json"); // more lines than the 16 slots
        Assert.Equal(17, GameObject.FindGameObjectsWithTag("ShownData").Single().transform.childCount);
    }

    [Fact]
    public void CompareListsMovedObjectsOnceTwoSetsAreShown()
    {
        Load(Scenes.Tracking);
        Save("A");
        Find("Obj2").transform.position = new Vector3(-1, 0.5f, -2);
        Save("B");
        Show(1, "A.json");
        // With only one data set shown, the comparison writes nothing.
        Host.Execute("call Compare Compare CompareButton");
        Assert.Equal("", Find<Text>("Canvas/CompareObj").text);
        Show(2, "B.json");
        Host.Execute("call Compare Compare CompareButton");
        Assert.Equal("Obj2\n", Find<Text>("Canvas/CompareObj").text);
        Assert.Equal("A.json\nB.json\n", Find<Text>("Canvas/CompareFile").text);
        // Each entry reads as (z , x ; rotation). In A, Obj2 sits at x -4 and z -2. In B it sits
        // at x -1 and z -2.
        Assert.Equal("(-2.000 , -4.000 ; 0.000°) \n(-2.000 , -1.000 ; 0.000°)\n", Find<Text>("Canvas/CompareXYR").text);
        Assert.Equal("3.000\n", Find<Text>("Canvas/CompareDist").text);
    }

    [Fact]
    public void ClickSelectsAnObjectAndEditsApplyToItOnly()
    {
        Load(Scenes.Tracking);
        var obj1 = Find("Obj1");
        Click(obj1);
        Assert.Equal(1f, Find<CanvasGroup>("Canvas/ObjEdit").alpha);
        // The selected object is tinted (0, 176, 255).
        Assert.Equal((Color)new Color32(0, 176, 255, 255), obj1.GetComponent<Renderer>().material.color);
        Assert.Equal("Obj1 1 1 1", string.Join(" ", new[] { "Name", "Width", "Length", "Height" }.Select(n => Field("ObjEdit/" + n))));
        Host.Execute("type Canvas/ObjEdit/Name Chair");
        Host.Execute("type Canvas/ObjEdit/Width 2");
        // Unit index 1 shows lengths multiplied by 39.37, so a width of 2 is shown as 78.74.
        Host.Execute("set Canvas/ObjEdit/UnitDropdown 1");
        Assert.Equal("78.74", Field("ObjEdit/Width"));
        Host.Execute("type Canvas/ObjEdit/Height 19.685");
        Assert.Equal("Chair (2.00, 1.00, 0.50)", obj1.name + " " + obj1.transform.localScale);
        Assert.Equal("Obj2 (1.00, 1.00, 1.00)", Find("Obj2").name + " " + Find("Obj2").transform.localScale);
        Click(Find("Obj2"));
        // The chosen unit persists across selections, so Obj2's width of 1 shows as 39.37.
        Assert.Equal("39.37", Field("ObjEdit/Width"));
    }

    [Fact]
    public void AnotherSelectionRestoresColourFloorAndDeleteHideThePanel()
    {
        Load(Scenes.Tracking);
        GameObject obj1 = Find("Obj1"), obj2 = Find("Obj2");
        Click(obj1);
        Click(obj2);
        Assert.Equal(Color.white, obj1.GetComponent<Renderer>().material.color);
        // Clicking the floor deselects: it hides the panel and restores the last selection's white
        // colour.
        Click(Find("Floor"));
        Assert.Equal((0f, Color.white), (Find<CanvasGroup>("Canvas/ObjEdit").alpha, obj2.GetComponent<Renderer>().material.color));
        Click(obj2);
        // DeleteObj moves the object to (7, -2, 8) instead of destroying it, and hides the panel.
        Host.Execute("click Canvas/ObjEdit/DeleteObj");
        Assert.Equal("(7.00, -2.00, 8.00)", obj2.transform.position.ToString());
        Assert.Equal(0f, Find<CanvasGroup>("Canvas/ObjEdit").alpha);
    }

    [Fact]
    public void ClickOnAModelPartHighlightsItAndFieldsMoveIt()
    {
        Load(Scenes.Tracking);
        var wall = Find("Model/Wall");
        Click(wall);
        Assert.Equal("Highlight", wall.GetComponent<Renderer>().sharedMaterial.name);
        Assert.Equal("Wall 0.00 0.50 2.00", string.Join(" ", new[] { "Name", "X", "Y", "Z" }.Select(n => Field("ModelEdit/" + (n == "Name" ? "Model" : "Pos") + n))));
        Host.Execute("type Canvas/ModelEdit/PosX 1.5");
        // The plus and minus buttons step the named field's axis by 0.01: y goes from 0.50 to 0.51
        // and z from 2.00 to 1.99.
        Host.Execute("call ModelSelect SelectModel PlusEditModelButton Canvas/ModelEdit/PosY");
        Host.Execute("call ModelSelect SelectModel MinusEditModelButton Canvas/ModelEdit/PosZ");
        Assert.Equal("(1.50, 0.51, 1.99)", wall.transform.position.ToString());
        // A primitive with no parent checks that parts outside Model can be selected and moved.
        // Its bind button reads "Bind".
        var root = GameObject.CreatePrimitive(PrimitiveType.Cube); // a part at the scene root
        root.transform.position = new Vector3(2, 0.5f, 0);
        Click(root);
        Host.Execute("type Canvas/ModelEdit/PosX 3");
        Assert.Equal("(3.00, 0.50, 0.00) Bind", root.transform.position + " " + Find<Text>("Canvas/ModelEdit/Bind/Text").text);
    }

    [Fact]
    public void TextPartBindingIgnoredHitsDeselectAndDelete()
    {
        Load(Scenes.Tracking);
        var text = Find("Model/Text");
        Click(text);
        // For a text part, the name field shows the TextMeshPro text rather than the object's
        // name.
        Assert.Equal("Exit", Field("ModelEdit/ModelName"));
        Host.Execute("type Canvas/ModelEdit/ModelName Way out");
        Assert.Equal("Way out", text.GetComponent<TextMeshPro>().text);
        // Binding to tracker ID 1 reparents the text under Obj1 at (0, 0.5, -2) and flips the
        // button label to "Unbind". Pressing it again returns the text to Model.
        Host.Execute("type Canvas/ModelEdit/TrackerID 1");
        Host.Execute("call ModelSelect SelectModel BindToTrackerButton");
        Assert.Equal("Obj1 (0.00, 0.50, -2.00) Unbind", text.transform.parent.name + " " + text.transform.position + " " + Find<Text>("Canvas/ModelEdit/Bind/Text").text);
        Host.Execute("call ModelSelect SelectModel BindToTrackerButton");
        Assert.Equal("Model", text.transform.parent.name);
        // Clicking a marker or the floor leaves the selected model part highlighted.
        Click(Find("Obj2"));
        Click(Find("Floor"));
        Assert.Equal("Highlight", text.GetComponent<Renderer>().sharedMaterial.name);
        // A click at world point (2, 0, 0) removes the edit panel and gives the part back a white
        // material.
        Click(new Vector3(2, 0, 0));
        Assert.Null(Find("Canvas/ModelEdit"));
        Assert.Equal(Color.white, text.GetComponent<Renderer>().sharedMaterial.color);
        Click(text);
        Host.Execute("call ModelSelect SelectModel DeleteModelElementButton");
        // The deletion finishes only after a frame runs.
        Engine.RunFrame();
        Assert.Null(Find("Model/Text"));
        Assert.Null(Find("Canvas/ModelEdit"));
        Click(Find("Model/Wall"));
        Host.Execute("type Canvas/ModelEdit/ModelName Door");
        // Editing after a deleted selection must not log an input failure.
        Assert.DoesNotContain("input failed", Log.ToString());
    }

    [Fact]
    public void OriginIsSetNegatedResetAndRestoredAtStart()
    {
        Load(Scenes.Tracking);
        // With the tracker at (2, 1, -3), setting the origin places Origin at the negated position
        // (-2, -1, 3).
        Host.Execute("call ViveTracker SetViveOrigin SetOriginButton");
        Assert.Equal("(-2.00, -1.00, 3.00)", Find("Origin").transform.position.ToString());
        Host.Execute("call ViveTracker SetViveOrigin ResetOriginButton");
        Assert.Equal(Vector3.zero, Find("Origin").transform.position);
        // Loading the scene again inside the same test restores the set origin. This shows it is
        // stored outside the scene.
        Load(Scenes.Tracking);
        Assert.Equal("(-2.00, -1.00, 3.00)", Find("Origin").transform.position.ToString());
    }

    [Fact]
    public void QrCodeShowsThePositionEveryHundredFrames()
    {
        Load(Scenes.Tracking);
        Assert.Equal("position (x,y,z) = (2.00, 1.00, -3.00)", Find<Text>("Canvas/QRDebug").text);
        // The QR code still encodes zeros, since no refresh has happened after load.
        Assert.Equal("0.00, 0.00, 0.00", Qr());
        Find("ViveTracker").transform.position = new Vector3(1, 2, 3);
        // Load ran 1 frame. After 98 more, the total is 99 and the QR code is still the old one.
        // The next frame, the 100th, redraws it.
        Engine.RunFrames(98);
        Assert.Equal("0.00, 0.00, 0.00", Qr());
        var old = Find<RawImage>("Canvas/QR").texture;
        Engine.RunFrame();
        Assert.Equal("(1.00, 2.00, 3.00)", Qr());
        // A destroyed Unity object converts to false.
        Assert.False(old); // the replaced texture is destroyed
    }

    /// <summary>
    /// Types the folder and calls DataPathChanged before typing the name and pressing Save, so the
    /// export uses the typed folder. The separator parameter lets a test omit the trailing "/".
    /// </summary>
    void Save(string name, string separator = "/")
    {
        Host.Execute("type Canvas/DataPath " + Dir + separator);
        Host.Execute("call Export Export DataPathChanged");
        Host.Execute("type Canvas/ProjectName " + name);
        Host.Execute("call Export Export SaveButton");
    }

    /// <summary>
    /// Fills data row N's file field and shows that file. The name is relative to the data folder
    /// set by Save.
    /// </summary>
    void Show(int row, string file)
    {
        Host.Execute($"type Canvas/DataFile{row} {file}");
        Host.Execute($"call Canvas/DataFile{row} DataFileControl showData");
    }

    static string Field(string path) => Find<InputField>("Canvas/" + path).text;

    static void Click(GameObject g) => Click(g.transform.position);
    /// <summary>
    /// Projects the world point to screen coordinates, formatted invariantly so decimals use dots.
    /// It then presses and releases mouse button 0 in separate frames, so the scene sees both
    /// edges.
    /// </summary>
    static void Click(Vector3 world)
    {
        var s = Camera.main.WorldToScreenPoint(world);
        Host.Execute(FormattableString.Invariant($"mouse {s.x} {s.y}"));
        Host.Execute("press 0");
        Engine.RunFrame();
        Host.Execute("release 0");
        Engine.RunFrame();
    }

    static string Qr()
    {
        // The QR texture must be 256 × 256. Its pixels are flattened to RGBA bytes for ZXing, and
        // the result is null when no code decodes.
        var tex = (Texture2D)Find<RawImage>("Canvas/QR").texture;
        Assert.Equal((256, 256), (tex.width, tex.height));
        var rgba = tex.GetPixels32().SelectMany(c => new[] { c.r, c.g, c.b, c.a }).ToArray();
        return new ZXing.BarcodeReaderGeneric().Decode(rgba, 256, 256, ZXing.RGBLuminanceSource.BitmapFormat.RGBA32)?.Text;
    }
}
