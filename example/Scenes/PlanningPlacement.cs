// The planning scene's Placement part (see Planning.cs): the auto scaler's UI, the interface view
// (background, floor bounds and ruler planes, the UI camera, tabs, rotation toggles) and the
// perspective "3D Camera" that CameraSwitch swaps with "Main Camera".
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        static void BuildPlacement(GameObject manager, Transform canvas)
        {
            // Auto scaler: the preview image sits in a container that zooms and pans; the point
            // markers, the line and its text are placed in the image's own coordinates.
            var scaler = manager.GetComponent<AutoScaler>();
            scaler.blackoutPanel = Ui.Panel("Blackout", canvas, false);
            scaler.autoScalerUI = Ui.Panel("AutoScaler", canvas, false);
            var ui = scaler.autoScalerUI.transform;
            var container = Ui.Add<RectTransform>("ImageContainer", ui);
            container.sizeDelta = new Vector2(Screen.width, Screen.height);
            scaler.previewImage = Ui.Add<Image>("Preview", container);
            scaler.previewImage.rectTransform.sizeDelta = new Vector2(600, 600);
            scaler.previewImage.gameObject.SetActive(false);
            var image = scaler.previewImage.transform;
            for (int i = 0; i < 3; i++)
            {
                scaler.pointMarkers[i] = Ui.Panel("Point" + i, image, false);
                ((RectTransform)scaler.pointMarkers[i].transform).sizeDelta = new Vector2(10, 10);
            }
            scaler.lineObject = Ui.Panel("Line", image, false);
            scaler.lineDistance = Ui.Text("Distance", image);
            scaler.measurement = Ui.Input("Measurement", ui);
            scaler.unitDropdown = Ui.Dropdown("Unit", ui, "m", "in", "ft");

            // Interface view: background, floor bounds and ruler below the layer planes (a press on a
            // plan hits the plan), the UI camera looking down, tabs and the rotation toggles
            var view = manager.GetComponent<InterfaceSettings>();
            var background = ViewPlane("Background", -0.03f);
            var grid = new Material(Shader.Find("Standard")) { mainTexture = new Texture2D(2, 2) { name = "grid (blank placeholder)" } };
            background.GetComponent<Renderer>().sharedMaterial = grid;
            view.bckgPlaneRenderer = background.GetComponent<Renderer>();
            view.floorBoundsPlane = ViewPlane("FloorBounds", -0.02f);
            view.floorBoundsPlane.SetActive(false);
            view.rulerPlane = ViewPlane("Ruler", -0.01f);
            view.uiCameraObj = new GameObject("UI Camera");
            view.uiCameraObj.transform.position = new Vector3(0, 20, 0);
            view.uiCameraObj.transform.rotation = Quaternion.Euler(90, 0, 90);
            view.uiCamera = view.uiCameraObj.AddComponent<Camera>();
            view.zoomSpeed = 2;
            view.panSpeed = 1;
            view.minZoom = 1;
            view.maxZoom = 20;
            var tabs = Ui.Panel("Settings", canvas).transform;
            view.tab1Button = Ui.Button("Tab1", tabs, "View");
            view.tab2Button = Ui.Button("Tab2", tabs, "Settings");
            view.tab1Content = Ui.Panel("Tab1Content", tabs);
            view.tab2Content = Ui.Panel("Tab2Content", tabs, false);
            view.rotateInterfaceViewToggle = Ui.Toggle("RotateView", view.tab1Content.transform);
            view.rotate90Toggle = Ui.Toggle("Rotate90", view.tab1Content.transform);
            view.rotateMinus90Toggle = Ui.Toggle("RotateMinus90", view.tab1Content.transform);

            // The 3D view: a perspective camera flown by CameraController
            var cam3D = new GameObject("3D Camera", typeof(Camera), typeof(CameraController));
            cam3D.GetComponent<Camera>().orthographic = false;
            cam3D.transform.position = new Vector3(0, 2, -8);
        }

        static GameObject ViewPlane(string name, float y)
        {
            var plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
            plane.name = name;
            plane.transform.position = new Vector3(0, y, 0);
            return plane;
        }
    }
}
