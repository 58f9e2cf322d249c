// The planning scene's Projects part (see Planning.cs): projects and the demo gallery, application
// settings, the room configuration with the warp-and-blend canvas, and the toolbar's about panel.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// Expects the manager to hold ProjectManager, ApplicationSettings, RoomConfiguration,
        /// ToolBarMenu, LayerManager and InterfaceSettings, with the projection camera and UI
        /// camera already set.
        /// </summary>
        static void BuildProjects(GameObject manager, Transform canvas)
        {
            var projects = manager.GetComponent<ProjectManager>();
            projects.projectTitle = Ui.Text("ProjectTitle", canvas);
            var box = Ui.Panel("DemoBox", canvas, false).transform;
            projects.demoProjectsGrid = Ui.Panel("DemoGrid", box);
            // Passing true lets GetComponentInChildren find the "Edit" label even though DemoBox
            // is inactive.
            projects.demoEditButtonText = Ui.Button("DemoEdit", box, "Edit").GetComponentInChildren<Text>(true);
            // Builds four demo slots; each slot's demoIndex equals its position in demoProjects.
            for (int i = 0; i < 4; i++)
            {
                var slot = Ui.Panel("Demo" + i, projects.demoProjectsGrid.transform).AddComponent<DemoProjectData>();
                slot.demoIndex = i;
                slot.loadButton = Ui.Button("Load", slot.transform);
                slot.editProjectPathButton = Ui.Button("EditPath", slot.transform, "...");
                slot.editThumbnailButton = Ui.Button("EditThumbnail", slot.transform, "...");
                foreach (var edit in new[] { slot.editProjectPathButton, slot.editThumbnailButton })
                {
                    // Both edit buttons carry the "EditDemoMode" tag and start hidden.
                    edit.tag = "EditDemoMode";
                    edit.gameObject.SetActive(false);
                }
                slot.projectName = Ui.Text("Name", slot.transform);
                slot.thumbnailImage = Ui.Add<Image>("Thumbnail", slot.transform);
                projects.demoProjects.Add(slot);
            }

            var settings = manager.GetComponent<ApplicationSettings>();
            var panel = Ui.Panel("AppSettings", canvas).transform;
            // The import quality slider runs from 0 to 10000.
            settings.importQualitySlider = Ui.Slider("ImportQuality", panel, 0, 10000);
            settings.importQualitySlider.onValueChanged.AddListener(settings.OnImportQualityChanged); // persistent listener
            settings.btnFileWatcher = Ui.Button("FileWatcher", panel, "OFF");
            settings.btnTransparentBckg = Ui.Button("TransparentBckg", panel, "OFF");
            settings.inputMinZoom = Ui.Input("MinZoom", panel);
            settings.inputMaxZoom = Ui.Input("MaxZoom", panel);

            var room = manager.GetComponent<RoomConfiguration>();
            // The room shares the layer manager's projection camera and the interface view's UI
            // camera, rather than making its own.
            room.projectionCamera = manager.GetComponent<LayerManager>().projectionCamera;
            room.uiCamera = manager.GetComponent<InterfaceSettings>().uiCamera;
            WarpBlendCanvas(room);

            var toolbar = manager.GetComponent<ToolBarMenu>();
            toolbar.aboutUI = Ui.Panel("AboutUI", canvas, false);
            toolbar.aboutInfoText = Ui.Text("AboutInfo", toolbar.aboutUI.transform);
            // The text starts hidden; the toolbar holds its GameObject.
            toolbar.easterTxt = Ui.Text("EasterText", canvas, "Made in the projection room").gameObject;
            toolbar.easterTxt.SetActive(false);
        }
    }
}
