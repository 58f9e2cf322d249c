// The scene registry and the two small scenes of the start: the launcher (mode selection and the
// licence check) and the license generator tool. Builders are public so tests can load a scene.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// Scene names as the registry keys them; Program and tests load scenes by these names.
        /// </summary>
        public const string Launcher = "Launcher";
        public const string LicenseGenerator = "LicenseGenerator";
        public const string Planning = "VIOSO_scene";
        public const string Media = "Media_scene";
        public const string Tracking = "Tracking_scene";
        public const string CadExample = "TaskSimpleRuningImport_03";

        /// <summary>
        /// Must run before Host.Run, which wraps every entry registered at that point; Setup calls
        /// it.
        /// </summary>
        public static void Register()
        {
            Engine.Scenes[Launcher] = BuildLauncher;
            Engine.Scenes[LicenseGenerator] = BuildLicenseGenerator;
            Engine.Scenes[Planning] = BuildPlanning;
            // A second name for the planning scene, built by the same builder.
            Engine.Scenes["LORRINEX_scene"] = BuildPlanning;
            Engine.Scenes[Media] = BuildMedia;
            Engine.Scenes[Tracking] = BuildTracking;
            Engine.Scenes[CadExample] = BuildCadExample;
        }

        /// <summary>The room's projection camera: "Main Camera", looking down on the floor.</summary>
        static Camera ProjectionCamera()
        {
            // Tagged "MainCamera", so the camera can be found by that tag.
            var projection = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            projection.transform.position = new Vector3(0, 10, 0);
            // Points straight down from 10 m above the floor, turned 90 degrees about its view
            // axis.
            projection.transform.rotation = Quaternion.Euler(90, 0, 90);
            return projection.GetComponent<Camera>();
        }

        /// <summary>RoomConfiguration's warp-and-blend canvas ("VIOSO Canvas", off) and its "RT Screen".</summary>
        static void WarpBlendCanvas(RoomConfiguration room)
        {
            // The canvas is made active so the RawImage can be added under it, then switched off.
            var vioso = Ui.Canvas("VIOSO Canvas");
            room.viosoCanvas = vioso.GetComponent<Canvas>();
            room.renderTextureUI = Ui.Add<RawImage>("RT Screen", vioso).gameObject;
            vioso.gameObject.SetActive(false);
        }

        /// <summary>SystemMonitor's clock, console, version and loading box.</summary>
        static void MonitorUi(SystemMonitor monitor, Transform canvas)
        {
            monitor.timeText = Ui.Text("Clock", canvas);
            monitor.consoleLogUI = Ui.Text("Console", canvas);
            monitor.appVersionText = Ui.Text("Version", canvas);
            monitor.loadingBoxRef = Ui.Panel("LoadingBox", canvas, false);
        }

        static void BuildLauncher()
        {
            var canvas = Ui.Canvas();
            var launcher = new GameObject("Launcher");
            // Options keep their order, so index 2 is "Choose a mode".
            var dropdown = Ui.Dropdown("ModeDropdown", canvas, "Planning", "Media", "Choose a mode");
            dropdown.value = 2; // no mode: choosing either one is a change
            launcher.AddComponent<ModeSelection>().modeDropdown = dropdown;
            launcher.AddComponent<LicenseManager>();
        }

        static void BuildLicenseGenerator()
        {
            var canvas = Ui.Canvas();
            var generator = new GameObject("Generator").AddComponent<LicenseGenerator>();
            generator.hardwareIDfield = Ui.Input("HardwareID", canvas);
            generator.encryptKeyfield = Ui.Input("Key", canvas);
            generator.log = Ui.Text("Log", canvas);
            // Listeners are added in code, so the buttons work when clicked from input.
            Ui.Button("GenerateID", canvas).onClick.AddListener(generator.GenerateHWID);
            Ui.Button("Save", canvas).onClick.AddListener(generator.GenerateLicene);
        }
    }

    /// <summary>Makes the UI objects a scene holds (legacy UI on an overlay canvas).</summary>
    public static class Ui
    {
        /// <summary>
        /// Centred on the screen and sized to it at build time. At the start-up 1920x1080 it sits
        /// at (960, 540).
        /// </summary>
        public static Transform Canvas(string name = "Canvas")
        {
            var canvas = new GameObject(name, typeof(RectTransform), typeof(Canvas));
            canvas.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            return canvas.transform;
        }
        public static GameObject Panel(string name, Transform parent, bool active = true)
        {
            var panel = new GameObject(name, typeof(RectTransform), typeof(Image));
            // With worldPositionStays false, the child keeps its local values under the new
            // parent.
            panel.transform.SetParent(parent, false);
            panel.SetActive(active);
            return panel;
        }
        public static T Add<T>(string name, Transform parent) where T : Component
        {
            var g = new GameObject(name, typeof(RectTransform));
            g.transform.SetParent(parent, false);
            return g.AddComponent<T>();
        }
        public static Text Text(string name, Transform parent, string text = "")
        {
            var t = Add<Text>(name, parent);
            t.text = text;
            return t;
        }
        public static Button Button(string name, Transform parent, string label = null)
        {
            // The button sits on an object with an Image; a child "Text" label is added only when
            // a label is given.
            var b = Add<Image>(name, parent).gameObject.AddComponent<Button>();
            if (label != null) Text("Text", b.transform, label);
            return b;
        }
        public static InputField Input(string name, Transform parent) => Add<InputField>(name, parent);
        public static Slider Slider(string name, Transform parent, float min, float max)
        {
            var s = Add<Slider>(name, parent);
            s.minValue = min;
            s.maxValue = max;
            return s;
        }
        public static Toggle Toggle(string name, Transform parent) => Add<Toggle>(name, parent);
        public static Dropdown Dropdown(string name, Transform parent, params string[] options)
        {
            var d = Add<Dropdown>(name, parent);
            // Options are appended in order, so each option's index equals its position in the
            // arguments.
            foreach (var o in options) d.options.Add(new Dropdown.OptionData(o));
            return d;
        }
    }
}
