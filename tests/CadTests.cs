// DXF plans as PDF pages, CAD drawings as line objects, shader effects,
// the CAD importer's calls and example scene, a PNG opened into a RawImage. The DXF is made here.
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using CADImporter2D;
using Example;
using TMPro;
using UglyToad.PdfPig;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CadTests : SceneTest
{
    // Two CAD layers: a red line, a circle and a text on Walls; an arc, a closed polyline and an INSERT of block Door on Doors.
    const string Drawing = "0 SECTION 2 BLOCKS 0 BLOCK 8 0 2 Door 70 0 10 0 20 0 0 LINE 8 Doors 10 0 20 0 11 10 21 0 0 ENDBLK 0 ENDSEC " +
        "0 SECTION 2 ENTITIES 0 LINE 8 Walls 62 1 10 0 20 0 11 200 21 0 0 CIRCLE 8 Walls 10 50 20 50 40 25 " +
        "0 ARC 8 Doors 10 150 20 50 40 20 50 0 51 90 0 LWPOLYLINE 8 Doors 90 4 70 1 10 0 20 0 10 200 20 0 10 200 20 100 10 0 20 100 " +
        "0 TEXT 8 Walls 10 10 20 80 40 5 1 Room 0 INSERT 8 Doors 2 Door 10 150 20 20 0 ENDSEC 0 EOF";
    /// <summary>
    /// Every object under the import root as parent/name, sorted ordinally. This covers the layer
    /// groups under CAD, the Door block with its own line, and a Texts group that holds the TEXT
    /// entity from layer Walls.
    /// </summary>
    const string Objects = "CAD/Door,CAD/Doors,CAD/Texts,CAD/Walls,Door/Line,Doors/Arc,Doors/LWPolyline,Texts/Text,Walls/Circle,Walls/Line";

    /// <summary>
    /// DXF has one group code or value per line. No value in Drawing contains a space, so splitting
    /// on spaces gives exactly those lines.
    /// </summary>
    string Dxf(string name) => File(name, Encoding.ASCII.GetBytes(string.Join("\n", Drawing.Split(' '))));

    /// <summary>
    /// Skip(1) drops the root itself. Ordinal sorting makes the string independent of creation
    /// order and culture.
    /// </summary>
    static string Names(GameObject root) => string.Join(",", root.GetComponentsInChildren<Transform>().Skip(1)
        .Select(t => t.parent.name + "/" + t.name).OrderBy(s => s, System.StringComparer.Ordinal));

    /// <summary>
    /// Fails if the callback fires synchronously. It then pumps up to 500 frames, 5 ms apart, and
    /// returns null if nothing loaded in that time.
    /// </summary>
    static GameObject TaskLoad(string path)
    {
        GameObject root = null;
        CADImporter2DLoad.TaskLoadFile(path, (g, e) => root = g);
        Assert.Null(root);
        for (int i = 0; root == null && i < 500; i++) { Thread.Sleep(5); Engine.RunFrame(); }
        return root;
    }

    static (double, double) PageSize(string pdf)
    {
        // Page 1's width and height, in PDF points.
        using (var doc = PdfDocument.Open(pdf)) return (doc.GetPage(1).Width, doc.GetPage(1).Height);
    }

    [Fact]
    public void DxfPlanIsShownAsItsPdfPage()
    {
        Load(Scenes.Planning);
        // Caps the texture's longer side at 400 px. The drawing spans 200 by 100 (line and
        // polyline from x 0 to 200, polyline from y 0 to 100). That gives a 200 by 100 page, a 400
        // by 200 texture and a 2:1 plane.
        Find<LayerManager>("Manager").maxSize = 400;
        Answer(Dxf("plan.dxf"));
        Host.Execute("click Canvas/Layers/Layer1/Import");
        Engine.RunFrames(2);
        Assert.Equal((200.0, 100.0), PageSize(Path.Combine(Dir, "cache", "tmp.pdf")));
        var plane = Find("LayerPlanes/LayerPlane1");
        var texture = plane.GetComponent<Renderer>().material.mainTexture;
        Assert.Equal((400, 200), (texture.width, texture.height));
        Assert.Equal(2f, plane.transform.localScale.x / plane.transform.localScale.z, 3);
        Assert.Equal("plan.dxf", Find<Text>("Canvas/Layers/Layer1/FileName").text);
        Assert.Equal(LayerType.CAD, Find<LayerData>("Canvas/Layers/Layer1").layerType);
        Assert.False(SystemMonitor.loadingBox.activeSelf);
    }

    [Fact]
    public void DwgPlanIsRefusedAndACancelledDialogChangesNothing()
    {
        Load(Scenes.Planning);
        // Two dialog answers for the two imports below. The empty one is a cancelled dialog for
        // Layer2, and the DWG path goes to Layer3.
        Answer("", Path.Combine(Dir, "plan.dwg"));
        Host.Execute("click Canvas/Layers/Layer2/Import");
        Host.Execute("click Canvas/Layers/Layer3/Import");
        Engine.RunFrames(2);
        Assert.Contains("DWG files are not supported", Log.ToString());
        Assert.Null(Find("LayerPlanes/LayerPlane2") ?? Find("LayerPlanes/LayerPlane3"));
        Assert.Equal("", Find<Text>("Canvas/Layers/Layer2/FileName").text + Find<Text>("Canvas/Layers/Layer3/FileName").text);
    }

    [Fact]
    public void CadDrawingBecomesLineObjectsOfTheLayer()
    {
        Load(Scenes.Planning);
        var layers = Find<LayerManager>("Manager");
        // Runs the CAD import for layer index 2 directly, with no file dialog.
        layers.StartCoroutine(layers.ImportCoroutine_CAD(Dxf("plan.dxf"), 2));
        Engine.RunFrames(2);
        var cad = layers.layers[2].layerPlane;
        Assert.Equal("CAD", cad.name);
        Assert.True(cad.activeSelf);
        Assert.Equal(Vector3.one * 0.001f, cad.transform.localScale);
        Assert.Equal(90, cad.transform.eulerAngles.x, 1);
        Assert.Equal(Objects, Names(cad));
        Assert.Equal("Block", Find("CAD/Door").tag);
        // The polyline lists 4 vertices and has the closed flag (70 1), and its mesh has 5
        // vertices.
        Assert.Equal(5, Find<MeshFilter>("CAD/Doors/LWPolyline").mesh.vertices.Length);
        // Code 62 value 1 is red in the AutoCAD Color Index.
        Assert.Equal(Color.red, Find<Renderer>("CAD/Walls/Line").material.color);
        Assert.Equal("Room", Find<TextMeshPro>("CAD/Texts/Text").text);
        Assert.Equal(100f, Camera.main.orthographicSize);
        Assert.Equal("plan.dxf", layers.layers[2].fileName.text);
    }

    [Fact]
    public void ShaderEffectsSetTheGlobalsAndTurnTheCadTexts()
    {
        Load(Scenes.Planning);
        Assert.Equal(Color.white, Shader.GetGlobalColor("_Color"));
        var layers = Find<LayerManager>("Manager");
        layers.StartCoroutine(layers.ImportCoroutine_CAD(Dxf("plan.dxf"), 0));
        Engine.RunFrames(2);
        var fx = Find<ShaderEffects>("Manager");
        var text = Find<TextMeshPro>("CAD/Texts/Text");
        fx.ToggleColorize("blue");
        // Colorize "blue" gives a cyan _Color. Inverting then resets _Color to white with both
        // flags at 1, and leaves the CAD text white.
        Assert.Equal((Color.cyan, 1f, 0f), (Shader.GetGlobalColor("_Color"), Shader.GetGlobalFloat("_ColorizeOn"), Shader.GetGlobalFloat("_InvertOn")));
        fx.ToggleInvert();
        Assert.Equal((Color.white, 1f, 1f), (Shader.GetGlobalColor("_Color"), Shader.GetGlobalFloat("_ColorizeOn"), Shader.GetGlobalFloat("_InvertOn")));
        Assert.Equal(Color.white, text.color);
        fx.ToggleInvert();
        // Inverting again clears both flags, colorize included, and turns the CAD text black.
        Assert.Equal((0f, 0f), (Shader.GetGlobalFloat("_ColorizeOn"), Shader.GetGlobalFloat("_InvertOn")));
        Assert.Equal(Color.black, text.color);
        fx.ToggleCADTextDirection();
        // The text's up axis now points down.
        Assert.True(text.transform.localRotation * Vector3.up == Vector3.down);
    }

    [Fact]
    public void ImporterLoadsInALaterFrameAndItsDxfLoadsAgainTheSame()
    {
        Load(Scenes.CadExample);
        string dxf = Dxf("plan.dxf"), copy = Path.Combine(Dir, "copy.dxf");
        var root = TaskLoad(dxf);
        Assert.Equal(Objects, Names(root));
        // A drawing saved with SaveAsDXF loads back into the same object tree.
        CADImporter2DLoad.SaveAsDXF(dxf, copy);
        Object.DestroyImmediate(root);
        Assert.Equal(Objects, Names(TaskLoad(copy)));
        ExceptionDispatchInfo error = null;
        // A file that is not a drawing reaches the callback as an error, not a root.
        CADImporter2DLoad.TaskLoadFile(File("bad.dxf", Encoding.ASCII.GetBytes("not a drawing\n")), (g, e) => error = e);
        for (int i = 0; error == null && i < 500; i++) { Thread.Sleep(5); Engine.RunFrame(); }
        Assert.IsType<InvalidDataException>(error?.SourceException);
    }

    [Fact]
    public void ExampleSceneRefusesItsDwgAndTheSameCallsWritePdfAndBmpForADxf()
    {
        Load(Scenes.CadExample);
        // The scene loads its DWG files by itself. After the first refusal, two more seconds let
        // the rest finish, and exactly three refusals are counted (pieces from the split minus
        // one).
        for (int i = 0; !Log.ToString().Contains("DWG files") && i < 500; i++) { Thread.Sleep(5); Engine.RunFrame(); }
        Engine.RunSeconds(2);
        Assert.Equal(3, Log.ToString().Split(new[] { "DWG files are not supported" }, 0).Length - 1);
        Directory.CreateDirectory(Path.Combine(StreamingAssets, "CADFiles"));
        // The PDF replaces the extension and the bitmap appends ".bmp".
        string dxf = Dxf("StreamingAssets/CADFiles/Machinist Jack.dxf"), pdf = Path.ChangeExtension(dxf, "pdf"), bmp = dxf + ".bmp";
        Assert.Equal(Objects, Names(TaskLoad(dxf)));
        CADImporter2DLoad.SaveToPdf(dxf, pdf);
        CADImporter2DLoad.SaveToBmp(dxf, bmp, 2048);
        Assert.Equal((200.0, 100.0), PageSize(pdf));
        using (var doc = PdfDocument.Open(pdf)) Assert.Contains("Room", doc.GetPage(1).Text);
        var header = System.IO.File.ReadAllBytes(bmp);
        // A BMP header holds width and height as int32 at offsets 18 and 22. Size 2048 on the 200
        // by 100 drawing gives 2048 by 1024.
        Assert.Equal((2048, 1024), (System.BitConverter.ToInt32(header, 18), System.BitConverter.ToInt32(header, 22)));
    }

    [Fact]
    public void OpenImageButtonPutsThePngIntoTheRawImage()
    {
        Load(Scenes.CadExample);
        // The first click gets the empty answer, a cancel that leaves the image empty. The second
        // click opens the 3 by 2 PNG.
        Answer("", Png("a.png", 3, 2));
        Host.Execute("click Canvas/OpenImage");
        Engine.RunFrames(2);
        Assert.Null(Find<RawImage>("Canvas/Output").texture);
        Host.Execute("click Canvas/OpenImage");
        Engine.RunFrames(2);
        var texture = Find<RawImage>("Canvas/Output").texture;
        Assert.Equal((3, 2), (texture.width, texture.height));
    }
}
