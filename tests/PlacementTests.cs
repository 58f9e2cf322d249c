// Placing the plan, auto scaler, interface view, cameras.
using System.IO;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Checks how PlanControl, AutoScaler, InterfaceSettings and CameraSwitch move, scale and view
/// layer planes in the planning scene, mostly through Host commands built from the string prefixes
/// below. Plan() loads the scene and imports a 40x20 PNG into layer 0, so every test starts from
/// the same 2x1x1 plane. Scaler() then opens the auto scaler and sets its two points on that image.
/// Do runs command lines in order and treats "" as a frame, so presses, moves and releases are each
/// followed by a frame. Near compares vectors within 1e-3.
/// </summary>
public class PlacementTests : SceneTest
{
    /// <summary>
    /// Prefixes joined with a control name to form commands: P the plan control panel, B a click in
    /// it, U the auto scaler panel, C, PC, AS and IS calls on Manager components, M typing the
    /// measurement, T and R the rotate toggles in the settings tab.
    /// </summary>
    const string P = "Canvas/PlanControl/", B = "click " + P, U = "Canvas/AutoScaler/", C = "call Manager ", PC = C + "PlanControl ", AS = C + "AutoScaler ", IS = C + "InterfaceSettings ", M = "type " + U + "Measurement ", T = "Canvas/Settings/Tab1Content/Rotate", R = "set " + T;

    // The planning scene with a 40x20 PNG imported into layer 0; returns its plane.
    Transform Plan()
    {
        Load(Scenes.Planning);
        Answer(Png("plan.png", 40, 20));
        Do("click Canvas/Layers/Layer0/Import");
        return Find("LayerPlanes/LayerPlane0").transform;
    }
    // Runs the input lines; "" runs a frame.
    static void Do(params string[] lines) { foreach (var l in lines) if (l == "") Engine.RunFrame(); else Host.Execute(l); }
    static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);
    /// <summary>
    /// Uses an explicit tolerance and prints both vectors on failure.
    /// </summary>
    static void Near(Vector3 e, Vector3 a) => Assert.True((e - a).magnitude < 1e-3f, e + " != " + a);
    static void Click(int x, int y) => Do($"mouse {x} {y}", "press", "", "release", "");
    static string Text(string path) => Find<Text>(path).text;
    /// <summary>
    /// Reads one of the rotate toggles: On("90") is the toggle
    /// Canvas/Settings/Tab1Content/Rotate90.
    /// </summary>
    static bool On(string path) => Find<Toggle>(T + path).isOn;

    [Fact]
    public void PlanButtonsMoveScaleRotateFlipAndReset()
    {
        var plane = Plan();
        // Up and Right each move 0.1 and ScaleUp scales by 10%, so 2x1x1 becomes 2.2x1.1x1.1.
        Do(B + "Up", B + "Right", B + "ScaleUp");
        Near(V(2.2f, 1.1f, 1.1f), plane.localScale);
        // Step switches to the fine step shown as 1%: Up (-x) and Right (+z) of 0.1 are partly
        // undone by 0.01, (-0.1, 0.1) to (-0.09, 0.09), and 2.2 * 0.99 = 2.178.
        Do(B + "Step", B + "Down", B + "Left", B + "ScaleDown");
        Assert.Equal("1%", Text(P + "Step/Text"));
        Near(V(-0.09f, 0.01f, 0.09f), plane.position);
        Near(V(2.178f, 1.089f, 1.089f), plane.localScale);
        // The scale field holds the x scale: typing 4 gives 4x2x2, keeping the plane's
        // proportions; y and -y cancel out.
        Do("type " + P + "ScaleInput 0", "type " + P + "ScaleInput 4", PC + "RotateModel y", PC + "RotateModel -y", PC + "RotateModel x", PC + "RotateModel z", PC + "FlipBackground");
        Near(V(4, 2, 2), plane.localScale);
        Assert.True(plane.rotation == Quaternion.Euler(90, 0, 0) * Quaternion.Euler(0, 0, 90) * Quaternion.Euler(0, 180, 0));
        // Reset returns the plane to the origin at height 0.01.
        Do(PC + "ResetBckgPositionButton");
        Near(V(0, 0.01f, 0), plane.position);
    }

    [Fact]
    public void ButtonsFollowTheRotatedView()
    {
        var plane = Plan();
        // In the view rotated by 90 the buttons follow the screen: Up moves +z and Left -x, to
        // (-0.1, 0.1).
        Do(R + "View true", B + "Up", B + "Left");
        Assert.True(On("90"));
        Near(V(-0.1f, 0.01f, 0.1f), plane.position);
        Do(PC + "ToggleKeyboardConrtol", "key UpArrow", "", "key UpArrow up", PC + "ToggleKeyboardConrtol"); // the Up key goes with the Up button
        // The held key adds the same step as the button: z goes from 0.1 to 0.2.
        Near(V(-0.1f, 0.01f, 0.2f), plane.position);
        // In the -90 view Up moves -z and Left +x: two Ups and a Left bring (-0.1, 0.2) back to
        // the origin.
        Do(R + "Minus90 true", B + "Up", B + "Up", B + "Left");
        Near(V(0, 0.01f, 0), plane.position);
        Do(R + "Minus90 false", B + "Up", B + "Right", PC + "ToggleKeyboardConrtol", "key UpArrow", "", "");
        Near(V(0, 0.01f, 0), plane.position);
    }

    [Fact]
    public void HeldKeysAndMouseDragMoveThePlane()
    {
        var plane = Plan();
        // Each frame a key is held counts as one step: Up for two frames gives x -0.2 and Right
        // for one gives z +0.1; Keypad6 scales by 1.1 per frame and Keypad4 by 0.9, so 2 * 1.1 *
        // 1.1 * 0.9 = 2.178.
        Do(PC + "ToggleKeyboardConrtol", "key UpArrow", "key Keypad6", "", "", "key UpArrow up", "key Keypad6 up",
           "key RightArrow", "", "key RightArrow up", "key Keypad4", "", "key Keypad4 up", "");
        Near(V(-0.2f, 0.01f, 0.1f), plane.position);
        Near(V(2.178f, 1.089f, 1.089f), plane.localScale);
        // The scale field follows the x scale to four decimals.
        Assert.Equal("2.1780", Find<InputField>(P + "ScaleInput").text);

        // The grabbed point stays under the cursor (192 px right: +z, 96 px down: +x).
        Do(PC + "ToggleMouseControl", "mouse 960 540", "press", "", "mouse 1152 444", "", "release", "");
        // 5/540 world units per pixel (orthographic size 5 over half of 1080 px): 96 px is 0.889
        // and 192 px, written as 0.2 * 5 * 1920 / 1080, is 1.778.
        var placed = V(-0.2f + 5 * 96 / 540f, 0.01f, 0.1f + 0.2f * 5 * 1920 / 1080f);
        Near(placed, plane.position);
        // A press away from the plane grabs nothing, so the plane stays where it was dropped.
        Do("mouse 10 10", "press", "", "mouse 500 500", "");
        Near(placed, plane.position);
    }

    [Fact]
    public void AllLayersModeMovesPlanesTogether()
    {
        var plane = Plan();
        var other = Find<LayerManager>("Manager").layers[1].layerPlane.transform;
        // With AllLayers on, the planes move together under ControlAllLayersParent, and the panel
        // shows [ALL].
        Do("set " + P + "AllLayers true", B + "Right", B + "ScaleUp");
        Assert.Equal("[ALL]", Text(P + "CurrentLayer"));
        Assert.Equal("ControlAllLayersParent", other.parent.name);
        // Leaving the mode puts both planes back under LayerPlanes, which holds all 4 planes
        // again.
        Do("set " + P + "AllLayers false", "");
        Assert.True(plane.parent.name == "LayerPlanes" && other.parent == plane.parent && plane.parent.childCount == 4);
        // The step and the scale reached both planes, and each keeps its own height: 0.011 for
        // layer 0 and 0.022 for layer 1.
        Near(V(0, 0.011f, 0.1f), plane.position);
        Near(V(0, 0.022f, 0.1f), other.position);
        Near(V(2.2f, 1.1f, 1.1f), plane.localScale);
        Assert.Equal("[0]", Text(P + "CurrentLayer"));

        // Selecting a layer unchecks the toggle, which leaves the mode.
        // A drag on a layer plane moves them all.
        Do("set " + P + "AllLayers true", PC + "ToggleMouseControl", "mouse 960 540", "press", "", "mouse 1152 444", "", "release", "", "click Canvas/Layers/Layer1/Control");
        Assert.False(Find<Toggle>(P + "AllLayers").isOn);
        Assert.Equal("[1]", Text(P + "CurrentLayer"));
        Assert.Same(other.gameObject, Find<PlanControl>("Manager").planeDXF);
        // The drag of 96 px and 192 px, at 5/540 units each, moved layer 1 as well.
        Near(V(5 * 96 / 540f, 0.022f, 0.1f + 5 * 192 / 540f), other.position);

        // Planes at the scene root go back to the root, not away with the parent.
        Do(C + "LayerManager UnparentAllLayerPlanes", "set " + P + "AllLayers true", B + "Right", "set " + P + "AllLayers false", "");
        // Both planes still exist, and layer 0 is back at the root after the mode.
        Assert.True(plane && other && plane.parent == null);
        // The group's Right step added 0.1, so z is 0.2 on top of the drag.
        Near(V(5 * 96 / 540f, 0.011f, 0.2f + 5 * 192 / 540f), plane.position);
    }

    // The 40x20 image shows at 1200x600 on the screen centre: x 660, 1260 are its pixels 10, 30.
    AutoScaler Scaler()
    {
        var s = Find<AutoScaler>("Manager");
        Do(AS + "ActivateAutoScaler");
        // The 40x20 preview fills 1200x600, 30 screen pixels per image pixel.
        Assert.True(s.blackoutPanel.activeSelf && s.previewImage.rectTransform.sizeDelta == new Vector2(1200, 600));
        // The two clicks lie 600 screen pixels apart, which is 20 image pixels.
        Click(660, 540);
        Click(1260, 540);
        return s;
    }

    [Fact]
    public void AutoScalerScalesToTheTypedDistance()
    {
        var plane = Plan();
        var scaler = Scaler();
        // The preview shows the very texture of the selected plane.
        Assert.Same(plane.GetComponent<Renderer>().material.mainTexture, scaler.previewImage.sprite.texture);
        Assert.Equal("600 px", scaler.lineDistance.text);
        // 2 m over 20 image pixels is 0.1 m per pixel, so the 40x20 image is 4 x 2 m, which gives
        // a plane scale of 0.4 x 0.2.
        Do(M + "2", AS + "ApplyAutoScaler");
        Near(V(0.4f, 1, 0.2f), plane.localScale);   // 2 m over 20 px
        // Applying closes the scaler UI and hides the markers.
        Assert.False(scaler.autoScalerUI.activeSelf || scaler.pointMarkers[1].activeSelf);
        // A portrait layer then shows at the scene's width, not the last preview's.
        Answer(Png("tall.png", 20, 40));
        Do("click Canvas/Layers/Layer1/Import", AS + "ActivateAutoScaler");
        Assert.Equal(new Vector2(600, 1200), scaler.previewImage.rectTransform.sizeDelta);
    }

    [Fact]
    public void AutoScalerDragSnapZoomPanInches()
    {
        var plane = Plan();
        var scaler = Scaler();
        var marker = (RectTransform)scaler.pointMarkers[2].transform;
        // Shift while dragging snaps the second point level with the first: dropped near (1200,
        // 600), it lands 240 px right of the centre, and the distance falls to 1200 - 660 = 540
        // px.
        Do("mouse 1260 540", "press", "key LeftShift", "", "mouse 1200 600", "", "release", "key LeftShift up", "");
        Near(new Vector2(240, 0), marker.anchoredPosition);
        Assert.Equal("540 px", scaler.lineDistance.text);

        var container = Find<RectTransform>(U + "ImageContainer");
        // A large scroll stops at the zoom limits of 20 and 0.5; the markers scale by the inverse,
        // so their size on screen stays the same.
        foreach (var (scroll, zoom) in new[] { (1f, 1.8f), (100f, 20f), (-100f, 0.5f) })
        {
            Do("scroll " + scroll, "");
            Assert.Equal(zoom, container.localScale.x, 4);
            Assert.Equal(1 / zoom, marker.localScale.x, 4);
        }
        // Dragging with button 1 by +50 and -20 px pans the container by the same amount.
        Do("mouse 100 100", "", "press 1", "mouse 150 80", "", "release 1");
        Near(new Vector2(50, -20), container.anchoredPosition);

        // Unit 1 is inches: 36 in = 0.9144 m over 18 image pixels (540 / 30) is 0.0508 m per
        // pixel, so 40 px is 2.032 m, a scale of 0.2032.
        Do(M + "36", "set " + U + "Unit 1", AS + "ApplyAutoScaler");
        Near(V(0.2032f, 1, 0.1016f), plane.localScale);   // 36 in over 18 px
    }

    [Fact]
    public void AutoScalerMessagesCancelFeet()
    {
        var plane = Plan();
        Do(AS + "ActivateAutoScaler");
        Click(660, 540);
        Do(AS + "ApplyAutoScaler");
        // Each failed apply writes its message to the console and leaves the scale alone.
        Assert.Equal("(!) Add 2 points first to calculate scale", Text("Canvas/Console"));
        Click(1260, 540);
        Do(AS + "ApplyAutoScaler");
        Assert.Equal("(!) No input measurement. Type the distance first", Text("Canvas/Console"));
        Do(M + "two", AS + "ApplyAutoScaler");
        Assert.Equal("(!) Measurement is not a number. Type the distance first", Text("Canvas/Console"));
        // Cancel hides every part of the scaler and leaves the plane at 2x1x1.
        Do(AS + "CancelAutoScaler");
        var s = Find<AutoScaler>("Manager");
        Assert.False(s.autoScalerUI.activeSelf || s.blackoutPanel.activeSelf || s.previewImage.gameObject.activeSelf || s.pointMarkers[2].activeSelf);
        Near(V(2, 1, 1), plane.localScale);
        // Points start again from the first.
        Scaler();
        // Unit 2 is feet: 3 ft = 0.9144 m over 20 px is 0.04572 m per pixel, so 40 px is 1.8288 m,
        // a scale of 0.18288.
        Do(M + "3", "set " + U + "Unit 2", AS + "ApplyAutoScaler");
        Near(V(0.18288f, 1, 0.09144f), plane.localScale);  // 3 ft over 20 px
    }

    [Fact]
    public void InterfaceTabsBackgroundsAndRuler()
    {
        // An 8 x 6 m room.
        System.IO.File.WriteAllText(Path.Combine(StreamingAssets, "Exaplan_config.json"), "{\"roomWidthMeters\":8,\"roomHeightMeters\":6}");
        Load(Scenes.Planning);
        Engine.RunSeconds(1.1f);
        var view = Find<InterfaceSettings>("Manager");
        // Ruler and floor bounds take the room size in plane units (8 m gives 0.8), and the ruler
        // texture repeats 8 by 6 times, once per metre.
        Near(V(0.8f, 1, 0.6f), view.rulerPlane.transform.localScale);
        Near(V(0.8f, 1, 0.6f), view.floorBoundsPlane.transform.localScale);
        Assert.Equal(new Vector2(8, 6), view.rulerPlane.GetComponent<Renderer>().material.mainTextureScale);
        // Called directly with null, it still shows the bounds plane.
        view.ShowFloorBounds(null);
        Assert.True(view.floorBoundsPlane.activeSelf);

        Do(IS + "SwitchTab 2");
        var palette = Find<ColorPalette>("Manager");
        // Tab 2's content shows, tab 1's hides, and tab 2's button takes the active tab colour.
        Assert.True(view.tab2Content.activeSelf && !view.tab1Content.activeSelf && view.tab2Button.image.color == palette.TabActive);

        var m = view.bckgPlaneRenderer.material;
        var grid = m.mainTexture;
        Do(IS + "ShowBlack");
        // Black drops the texture and tints the background black; Grid brings back the same grid
        // texture.
        Assert.True(m.mainTexture == null && m.color == Color.black);
        Do(IS + "ShowGrid");
        Assert.Same(grid, m.mainTexture);
        Answer(Png("plan.png", 40, 20));
        // ShowWelcome takes its picture from the file dialog.
        Do(IS + "ShowWelcome");
        var welcome = m.mainTexture;
        Assert.Equal(40, welcome.width);
        // A cancelled dialog keeps the previous welcome picture.
        Answer("");
        Do(IS + "ShowWhite", IS + "ShowWelcome");
        Assert.Same(welcome, m.mainTexture);
    }

    [Fact]
    public void UiCameraPanZoomRecenterRotate()
    {
        Load(Scenes.Planning);
        Engine.RunSeconds(1.1f);
        var cam = Find<Camera>("UI Camera");
        var t = cam.transform;
        // Dragging with button 1 by 192 px pans the camera the opposite way, z -1.778 at 5/540
        // units per pixel.
        Do(IS + "ToggleCamPanZoom", "mouse 960 540", "press 1", "", "mouse 1152 540", "", "", "release 1");
        Near(V(0, 20, -0.2f * 5 * 1920 / 1080f), t.position);
        // The zoom is clamped: starting from size 5, one step up gives 3, and large scrolls stop
        // at 1 and 20.
        foreach (var (scroll, size) in new[] { (1f, 3f), (10f, 1f), (-100f, 20f) })
        {
            Do("scroll " + scroll, "");
            Assert.Equal(size, cam.orthographicSize, 4);
        }
        // The View toggle turns the camera by 90 around y; Minus90 and 90 exclude each other.
        Do(R + "View true");
        Assert.True(t.rotation == Quaternion.Euler(90, 90, 90));
        Do(R + "Minus90 true");
        Assert.True(t.rotation == Quaternion.Euler(90, -90, 90) && !On("90"));
        Do(R + "90 true");
        Assert.True(t.rotation == Quaternion.Euler(90, 90, 90) && !On("Minus90"));

        // Recentring restores (0, 20, 0), size 5 and Euler(90, 0, 90), and clears the rotate
        // toggles.
        Do(IS + "RecenterCamera");
        Near(V(0, 20, 0), t.position);
        Assert.True(cam.orthographicSize == 5 && t.rotation == Quaternion.Euler(90, 0, 90) && !On("View") && !On("90"));
    }

    [Fact]
    public void CameraToggleAnd3DFlyCamera()
    {
        Load(Scenes.Planning);
        Assert.Null(Find("3D Camera"));
        // CameraToggle swaps the main camera for the 3D camera.
        Do(C + "CameraSwitch CameraToggle");
        var cam = Find("3D Camera").transform;
        Assert.Null(Find("Main Camera"));
        // Horizontal 1 is held for five frames, moving x by 0.3 in all; one frame of mouse look
        // then turns pitch by -5, read back as 355, and yaw by 10.
        Do("axis Horizontal 1", "", "", "", "", "", "axis Horizontal 0", "axis Mouse X 10", "axis Mouse Y 5", "");
        Near(V(0.3f, 2, -8), cam.position);
        Near(V(355, 10, 0), cam.eulerAngles);
        Do(C + "CameraSwitch CameraToggle");
        Assert.Null(Find("3D Camera"));
        // Toggling back restores Main Camera as Camera.main.
        Assert.Equal("Main Camera", Camera.main.name);
    }
}
