// The host's part of the player: paths, resources, the scene registry, a frame loop paced in real
// time, and standard input as the window (one input line per event; see README).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Example
{
    public static class Host
    {
        /// <summary>
        /// Walks up from the given directory, starting with the directory itself, to the first one
        /// that holds a "stubs" subdirectory. For example, from /r/bin/Debug with /r/stubs present
        /// it returns /r.
        /// </summary>
        public static string FindRepo(string from)
        {
            var dir = new DirectoryInfo(from);
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
            // dir is null only when the walk went past the root without a match; the starting path
            // is then returned unchanged.
            return dir?.FullName ?? from;
        }

        /// <summary>Paths, displays, resources and scenes, as the player has them before the first scene.</summary>
        public static void Setup(string dataPath, string persistentDataPath, string temporaryCachePath)
        {
            // These paths, the screen size, the shaders and the resources must all be set before a
            // scene is built, because the scene builders read them, for example Ui.Canvas reads
            // Screen.width and Screen.height.
            Application.dataPath = dataPath;
            Application.persistentDataPath = persistentDataPath;
            Application.temporaryCachePath = temporaryCachePath;
            // CreateDirectory does nothing when the directory already exists, so repeated runs are
            // fine.
            Directory.CreateDirectory(persistentDataPath);
            Directory.CreateDirectory(temporaryCachePath);
            Application.version = "1.0.0";
            Display.displays = new[] { new Display(), new Display() }; // operator and projector
            Screen.SetResolution(1920, 1080, false); // the player's window at start
            // Registers the layer shader by name with its property names; each layer plane in the
            // planning scene gets its material through Shader.Find("Custom/Layer").
            Shader.Create("Custom/Layer", "_MainTex", "_Opacity", "_InvertOn", "_ColorizeOn", "_Color");
            Resources.Add("Prefabs/Text", Engine.Asset(() =>
            {
                var text = new GameObject("Text", typeof(RectTransform), typeof(MeshRenderer), typeof(TextMeshPro));
                text.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Create("TextMeshPro/Distance Field", "_FaceColor", "_MainTex")) { name = "LiberationSans SDF Material" };
                return text;
            }));
            Resources.Add("Materials/LineMat", new Material(Shader.Find("Standard")) { name = "LineMat" });
            Resources.Add("logo_ZALMELIA_render_2160", new VideoClip { name = "startup clip (blank placeholder)" });
            // Registered last, after the resources the scenes use are in place.
            Scenes.Register();
        }

        /// <summary>Runs frames in real time until the program quits or the input ends.</summary>
        public static void Run(TextReader input)
        {
            // A background thread fills a blocking queue, so the frame loop never blocks on input;
            // CompleteAdding at end of input lets IsCompleted turn true once the queue is drained.
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            // Code that reads Console.In now takes its line from the same queue, blocking until
            // one arrives.
            Console.SetIn(new QueueReader(lines)); // a file dialog takes the next line
            bool started = false; // input waits until the loaded scene has run a frame (its Start)
            // Wraps each registered builder so that loading a scene clears started. ToList copies
            // the entries first because the dictionary is written while it is enumerated.
            foreach (var scene in Engine.Scenes.ToList()) Engine.Scenes[scene.Key] = () => { scene.Value(); started = false; };
            var clock = Stopwatch.StartNew();
            double waitUntil = 0;
            long frame = 0;
            while (!Engine.QuitRequested)
            {
                // Lines are taken only after a frame has run since the last scene load, and only
                // once any pending wait has passed in game time.
                while (started && Time.timeAsDouble >= waitUntil && lines.TryTake(out var line))
                {
                    float wait = Execute(line);
                    // Only a positive wait moves the deadline; every other command returns 0.
                    if (wait > 0) waitUntil = Time.timeAsDouble + wait;
                }
                // Quits once input is exhausted and the last wait has elapsed.
                if (lines.IsCompleted && Time.timeAsDouble >= waitUntil) Application.Quit();
                // If a line loaded a scene inside Execute, the inner loop has already stopped and
                // this frame runs before any more input. If the load happens inside RunFrame, the
                // next pass skips input and runs one more frame first.
                started = true;
                Engine.RunFrame();
                // ahead is the target time of frame n minus the real time elapsed. With a
                // FrameTime of 0.02 s, frame 50 targets 1000 ms; at 960 ms it sleeps 40 ms. When
                // the loop is behind, it does not sleep, so frames catch up.
                int ahead = (int)(++frame * Engine.FrameTime * 1000 - clock.ElapsedMilliseconds);
                if (ahead > 0) Thread.Sleep(ahead);
            }
        }

        /// <summary>
        /// ReadLine blocks until a line is queued. Once adding is complete and the queue is empty,
        /// Take throws InvalidOperationException, which is reported as null, like the end of a
        /// stream.
        /// </summary>
        sealed class QueueReader : TextReader
        {
            readonly BlockingCollection<string> lines;
            public QueueReader(BlockingCollection<string> lines) { this.lines = lines; }
            public override string ReadLine()
            {
                try { return lines.Take(); }
                catch (InvalidOperationException) { return null; }
            }
        }

        /// <summary>
        /// The exception carries the path, so Execute's catch prints which object was missing.
        /// </summary>
        static GameObject Find(string path) => GameObject.Find(path) ?? throw new ArgumentException("no active object " + path);

        /// <summary>Carries out one input line; returns the seconds to wait before the next one.</summary>
        public static float Execute(string line)
        {
            // Splits into at most three words: the command, the first argument, and the rest of
            // the line kept whole. "type Form/Name hello world" gives "type", "Form/Name" and
            // "hello world".
            var w = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with "#" do nothing.
            if (w.Length == 0 || w[0].StartsWith("#")) return 0;
            // A missing word reads as "".
            string Rest(int i) => w.Length > i ? w[i] : "";
            string ObjectPath() => string.Join(" ", w.Skip(1)); // an object's path may hold spaces
            // Numbers are read with the invariant culture, so "0.5" parses the same under any
            // locale.
            float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
            // Any failure, such as a missing object, a missing word or a bad number, is printed
            // and the line counts as done with no wait.
            try
            {
                switch (w[0])
                {
                    case "click":
                        var button = Find(ObjectPath()).GetComponent<Button>();
                        // A non-interactable button ignores the click, as it would for a user.
                        if (button.interactable) button.onClick.Invoke();
                        break;
                    case "type":
                        var field = Find(Rest(1)).GetComponent<InputField>();
                        field.text = Rest(2);
                        // Fires onEndEdit as if the user had finished editing, so the field's
                        // listeners run.
                        field.onEndEdit.Invoke(field.text);
                        break;
                    case "set":
                        var target = Find(Rest(1));
                        // Tries Slider, then Dropdown, then Toggle. If the object has none of
                        // these, the Toggle branch fails and the catch reports it.
                        if (target.GetComponent<Slider>() is Slider slider) slider.value = F(Rest(2));
                        else if (target.GetComponent<Dropdown>() is Dropdown dropdown) dropdown.value = int.Parse(Rest(2));
                        else target.GetComponent<Toggle>().isOn = bool.Parse(Rest(2));
                        break;
                    case "call":
                        Call(Find(Rest(1)), Rest(2));
                        break;
                    case "key":
                        // Any second word other than "up" presses the key: "key Space" presses it
                        // and "key Space up" releases it.
                        Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), Rest(1)), Rest(2) != "up");
                        break;
                    case "mouse":
                        Input.mousePosition = new Vector3(F(w[1]), F(Rest(2)), 0);
                        break;
                    case "press":
                    case "release":
                        // With no button number, button 0 is used.
                        Input.SetMouseButton(w.Length > 1 ? int.Parse(w[1]) : 0, w[0] == "press");
                        break;
                    case "scroll":
                        Input.SetAxis("Mouse ScrollWheel", F(w[1]));
                        break;
                    case "axis": // "Mouse X" holds a space: the value is the last word
                        var axis = line.Trim();
                        // Example: "axis Mouse X 0.5" has index 5 just past "axis ", so the name
                        // runs up to the last space as "Mouse X", and the value is "0.5".
                        Input.SetAxis(axis.Substring(5, axis.LastIndexOf(' ') - 5).Trim(), F(axis.Substring(axis.LastIndexOf(' ') + 1)));
                        break;
                    case "overui":
                        EventSystem.current.pointerOverUI = bool.Parse(w[1]);
                        break;
                    case "wait":
                        // Run holds back later lines for this many seconds of game time.
                        return F(w[1]);
                    case "show":
                        Console.WriteLine(Describe(Find(ObjectPath())));
                        break;
                    case "quit":
                        Application.Quit();
                        break;
                    default:
                        Console.WriteLine("unknown input: " + line);
                        break;
                }
            }
            catch (Exception e) { Console.WriteLine("input failed: " + line + " -> " + e.Message); }
            return 0;
        }

        // "call <object> <Component> <Method> [args]": a button's persistent call.
        static void Call(GameObject target, string rest)
        {
            // The rest is split on single spaces, so an argument cannot contain a space.
            var parts = rest.Split(' ');
            // First throws when no component has that type name; the throw reaches Execute's
            // catch.
            var component = target.GetComponents<Component>().First(c => c.GetType().Name == parts[0]);
            var args = parts.Skip(2).ToArray();
            var method = component.GetType().GetMethods().First(m => m.Name == parts[1] && m.GetParameters().Length == args.Length);
            var values = method.GetParameters().Select((p, i) =>
                typeof(Component).IsAssignableFrom(p.ParameterType) ? Find(args[i]).GetComponent(p.ParameterType) :
                p.ParameterType == typeof(GameObject) ? (object)Find(args[i]) :
                Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            method.Invoke(component, values);
        }

        /// <summary>
        /// One line holds the object's activeSelf, world position, Euler rotation and local scale.
        /// It is followed by an indented line for each Text and InputField that
        /// GetComponentsInChildren returns.
        /// </summary>
        public static string Describe(GameObject g)
        {
            var t = g.transform;
            var s = $"{g.name}: active={g.activeSelf} position={t.position} rotation={t.eulerAngles} scale={t.localScale}";
            foreach (var text in g.GetComponentsInChildren<Text>()) s += $"\n  {text.name}: \"{text.text}\"";
            foreach (var field in g.GetComponentsInChildren<InputField>()) s += $"\n  {field.name}: [{field.text}]";
            return s;
        }
    }
}
