// The planning scene (VIOSO_scene; LORRINEX_scene builds the same): the "Manager" object with the
// scene's components, the cameras, the four layer rows with their planes, the PDF page UI and the
// plan controls. The other parts of the scene are built in the Planning*.cs files beside this one.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// Adds every component to "Manager" before the Build* calls at the end, because those
        /// calls fetch the components with GetComponent and fill in their fields.
        /// </summary>
        static void BuildPlanning()
        {
            var canvas = Ui.Canvas();
            var m = new GameObject("Manager");
            // Start order: layers, plan control and projects are ready before SystemMonitor loads a
            // "-startup" project; SystemMonitor's log and loading box are set before the rest report.
            var palette = m.AddComponent<ColorPalette>();
            var layers = m.AddComponent<LayerManager>();
            var plan = m.AddComponent<PlanControl>();
            m.AddComponent<ProjectManager>();
            var monitor = m.AddComponent<SystemMonitor>();
            m.AddComponent<InterfaceSettings>();
            m.AddComponent<ApplicationSettings>();
            m.AddComponent<RoomConfiguration>(); // after the saved settings, so the room's file watcher setting holds
            m.AddComponent<AutoScaler>();
            m.AddComponent<CameraSwitch>();
            m.AddComponent<ToolBarMenu>();
            m.AddComponent<ShaderEffects>();
            m.AddComponent<AdminControlPanel>();

            // Colours are given as RGBA bytes, with alpha always 255.
            palette.LayerPassive = new Color32(40, 40, 40, 255);
            palette.LayerActive = new Color32(60, 90, 120, 255);
            palette.ButtonPassive = new Color32(128, 128, 128, 255);
            palette.ButtonActive = new Color32(0, 180, 255, 255);
            palette.VGreen = new Color32(0, 200, 80, 255);
            palette.DarkGreen = new Color32(0, 100, 40, 255);
            palette.DarkRed = new Color32(120, 20, 20, 255);
            palette.VBlue = new Color32(0, 120, 255, 255);
            palette.VRed = new Color32(230, 40, 40, 255);
            palette.TabActive = new Color32(90, 90, 90, 255);
            palette.TabInactive = new Color32(50, 50, 50, 255);

            // Creates "Main Camera" here; BuildProjects later hands this same camera to
            // RoomConfiguration.
            layers.projectionCamera = ProjectionCamera();
            MonitorUi(monitor, canvas);

            // Layer rows and their planes
            var layerPanel = Ui.Panel("Layers", canvas).transform;
            var planes = new GameObject("LayerPlanes").transform;
            // A 2x2 texture the layer manager holds as its empty layer.
            layers.t_emptyLayer = new Texture2D(2, 2);
            // Builds four rows. Each row's LayerIndex equals its position in layers.layers, and
            // each row's plane is named "LayerPlane" with the same number.
            for (int i = 0; i < 4; i++)
            {
                var row = Ui.Panel("Layer" + i, layerPanel).AddComponent<LayerData>();
                row.LayerIndex = i;
                row.importButton = Ui.Button("Import", row.transform);
                row.fileName = Ui.Text("FileName", row.transform);
                row.opacitySlider = Ui.Slider("Opacity", row.transform, 0, 1);
                // Opacity starts at 1, matching the _Opacity of 1 set on the plane's material
                // below.
                row.opacitySlider.value = 1;
                row.colorInvert = Ui.Button("Invert", row.transform);
                row.colorGreen = Ui.Button("Green", row.transform);
                row.colorBlue = Ui.Button("Blue", row.transform);
                row.colorRed = Ui.Button("Red", row.transform);
                row.colorPink = Ui.Button("Pink", row.transform);
                row.colorWhite = Ui.Button("White", row.transform);
                row.visibilityButton = Ui.Button("Eye", row.transform);
                row.controlButton = Ui.Button("Control", row.transform);
                row.controlButtonExtra_bg = Ui.Button("ControlBg", row.transform);
                var plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
                plane.name = "LayerPlane" + i;
                plane.transform.SetParent(planes, false);
                // Planes stack 0.01 apart, from y 0.01 for layer 0 to 0.04 for layer 3. That puts
                // them all above the background, floor-bounds and ruler planes, which sit at
                // negative y in BuildPlacement.
                plane.transform.localPosition = new Vector3(0, 0.01f * (i + 1), 0);
                // Each plane gets its own material, so one layer's opacity or colour does not
                // change another's.
                var material = new Material(Shader.Find("Custom/Layer"));
                material.SetFloat("_Opacity", 1);
                plane.GetComponent<Renderer>().sharedMaterial = material;
                // Planes start hidden; only the row object is handed over.
                plane.SetActive(false);
                row.layerPlane = plane;
                layers.layers.Add(row);
            }
            layers.fileWatcherIcon = Ui.Panel("FileWatcherIcon", canvas, false);
            // The PDF page panel starts hidden; its page count text and page input are children of
            // it.
            layers.PdfPageUI = Ui.Panel("PdfPageUI", canvas, false);
            layers.pdfPageCountUI = Ui.Text("PageCount", layers.PdfPageUI.transform);
            layers.pdfPageInput = Ui.Input("PageInput", layers.PdfPageUI.transform);
            layers.pdfPageInput.onEndEdit.AddListener(_ => layers.RenderNewPdfPage()); // the scene's persistent listener

            // Plan control
            var controls = Ui.Panel("PlanControl", canvas).transform;
            plan.upButton = Ui.Button("Up", controls);
            plan.downButton = Ui.Button("Down", controls);
            plan.leftButton = Ui.Button("Left", controls);
            plan.rightButton = Ui.Button("Right", controls);
            plan.increaseScaleButton = Ui.Button("ScaleUp", controls);
            plan.decreaseScaleButton = Ui.Button("ScaleDown", controls);
            // The step button's label starts as "10%".
            plan.toggleStepButton = Ui.Button("Step", controls, "10%");
            plan.scaleInput = Ui.Input("ScaleInput", controls);
            plan.currentLayer = Ui.Text("CurrentLayer", controls);
            plan.loadedFilePath = Ui.Text("LoadedFile", controls);
            plan.backgroundButtonText = Ui.Text("FlipText", controls, "Flip");
            plan.controlAllLayersToggle = Ui.Toggle("AllLayers", controls);
            plan.controlAllLayersToggle.onValueChanged.AddListener(plan.SetControlAllLayers); // persistent listener

            // Order matters here. BuildProjects reads the UI camera set in BuildPlacement, and
            // BuildCad reads layer 0's plane from the loop above.
            BuildPlacement(m, canvas);
            BuildProjects(m, canvas);
            BuildAdmin(m, canvas);
            BuildCad(m, canvas);
        }
    }
}
