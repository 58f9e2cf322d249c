// The tracking scene: a camera looking down on tracked markers ("Obj1", "Obj2", selectable with
// ObjectSelect), a floor that deselects, a model of parts (SelectModel), the tracker with its origin
// and position QR code, and the UI of the export, the two data file rows, the comparison and the
// object and model edit panels.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// Builds the whole tracking scene in code in one pass and returns nothing. Every object it
        /// creates is placed in the active scene, and the only links between objects are the fields
        /// and the parents set here.
        /// </summary>
        static void BuildTracking()
        {
            var canvas = Ui.Canvas();
            // The camera sits 10 units up, and Euler(90, 0, 0) turns its forward axis from +z to
            // -y. It looks straight down on the x–z plane, with +z at the top of the screen. The
            // MainCamera tag is what lets Camera.main find it.
            var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            camera.transform.position = new Vector3(0, 10, 0);
            camera.transform.rotation = Quaternion.Euler(90, 0, 0);

            // Creates a primitive, then names it, tags it, parents it and sets its world position.
            // A null parent leaves it at the scene root. Unity throws when a tag is not defined,
            // so "Marker" and "DoNotSelect" must exist in the project's tag list.
            GameObject Part(PrimitiveType type, string name, Vector3 position, string tag = "Untagged", Transform parent = null)
            {
                var g = GameObject.CreatePrimitive(type);
                g.name = name;
                g.tag = tag;
                g.transform.SetParent(parent);
                g.transform.position = position;
                return g;
            }
            // A unit cube centred at y = 0.5 rests on y = 0. The two markers sit 4 units apart at
            // z = +2 and z = -2.
            Part(PrimitiveType.Cube, "Obj1", new Vector3(-4, 0.5f, 2), "Marker").AddComponent<ObjectSelect>();
            Part(PrimitiveType.Cube, "Obj2", new Vector3(-4, 0.5f, -2), "Marker").AddComponent<ObjectSelect>();
            var floor = Part(PrimitiveType.Plane, "Floor", new Vector3(6, 0, 0), "DoNotSelect");
            // Unity's plane primitive is 10 by 10 units, so this scale makes it 4 by 8. Centred at
            // x = 6, it covers x from 4 to 8 and z from -4 to 4.
            floor.transform.localScale = new Vector3(0.4f, 1, 0.8f);
            floor.AddComponent<ObjectSelect>();

            // Object edit panel (ObjectSelect finds it by name)
            var edit = Ui.Panel("ObjEdit", canvas);
            edit.AddComponent<CanvasGroup>();
            foreach (var field in new[] { "Name", "Width", "Length", "Height" }) Ui.Input(field, edit.transform);
            Ui.Button("DeleteObj", edit.transform, "Delete");
            Ui.Dropdown("UnitDropdown", edit.transform, "m", "in");

            // Export and the data files
            var export = new GameObject("Export").AddComponent<Export>();
            export.gameObject.AddComponent<RuntimeExporterMono>();
            export.dataPathInput = Ui.Input("DataPath", canvas);
            export.projectNameInput = Ui.Input("ProjectName", canvas);
            export.WarningBox = Ui.Panel("WarningBox", canvas, false);
            // i takes the values 1 and 2, which gives the rows the names DataFile1 and DataFile2,
            // each with its own DataFileControl.
            for (int i = 1; i <= 2; i++)
            {
                var row = Ui.Panel("DataFile" + i, canvas).AddComponent<DataFileControl>();
                // This needs the panel to carry an Image. Without one, GetComponent gives null and
                // setting the colour throws. The colour is an opaque dark grey.
                row.GetComponent<Image>().color = new Color32(48, 48, 48, 255);
                row.gameObject.AddComponent<InputField>().textComponent = Ui.Text("LoadFileName", row.transform); // the file's name is typed on the row
                row.ShowButton = Ui.Button("Show", row.transform);
                row.DeleteButton = Ui.Button("Delete", row.transform);
                row.ColorButton = Ui.Button("Color", row.transform);
                // The chained assignment disables both Delete and Color on every row, while Show
                // stays interactable.
                row.DeleteButton.interactable = row.ColorButton.interactable = false;
            }
            var compare = new GameObject("Compare").AddComponent<Compare>();
            compare.logText_Obj = Ui.Text("CompareObj", canvas);
            compare.logText_File = Ui.Text("CompareFile", canvas);
            compare.logText_xyr = Ui.Text("CompareXYR", canvas);
            compare.logText_dist = Ui.Text("CompareDist", canvas);

            // The model and its part editor
            var model = new GameObject("Model").transform;
            // With only parent given, the tag falls back to "Untagged". Both parts become children
            // of Model, at z = +2 and z = -2.
            Part(PrimitiveType.Cube, "Wall", new Vector3(0, 0.5f, 2), parent: model);
            Part(PrimitiveType.Cube, "Text", new Vector3(0, 0.5f, -2), parent: model).AddComponent<TextMeshPro>().text = "Exit";
            var select = new GameObject("ModelSelect").AddComponent<SelectModel>();
            select.mainCamera = camera.GetComponent<Camera>();
            // Shader.Find gives null when the Standard shader is not included in a build, so the
            // highlight material relies on that shader being present.
            select.highlightMaterial = new Material(Shader.Find("Standard")) { name = "Highlight", color = Color.yellow };
            select.ModelEditUiBox = Ui.Panel("ModelEdit", canvas);
            var box = select.ModelEditUiBox.transform;
            select.nameObj = Ui.Input("ModelName", box);
            select.inputX = Ui.Input("PosX", box);
            select.inputY = Ui.Input("PosY", box);
            select.inputZ = Ui.Input("PosZ", box);
            select.trackerStatusImage = Ui.Add<Image>("TrackerStatus", box);
            var trackerId = Ui.Input("TrackerID", box);
            // The same text object becomes both the input's text component and the field that
            // SelectModel reads the tracker ID from.
            select.trackerTextID = trackerId.textComponent = Ui.Text("Text", trackerId.transform);
            select.bindButtonText = Ui.Text("Text", Ui.Button("Bind", box).transform, "Bind");

            // The tracker: origin and position QR code
            var tracker = new GameObject("ViveTracker");
            tracker.transform.position = new Vector3(2, 1, -3);
            // A new GameObject starts at the world origin with no parent, so Origin begins at (0,
            // 0, 0). It is not a child of the tracker placed at (2, 1, -3).
            tracker.AddComponent<SetViveOrigin>().origin = new GameObject("Origin");
            var qr = tracker.AddComponent<QRcode>();
            qr.QR = Ui.Add<RawImage>("QR", canvas);
            qr.DebugText = Ui.Text("QRDebug", canvas);
        }
    }
}
