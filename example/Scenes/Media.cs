// The Media scene: the "Manager" object with the media components, the projection camera and the
// warp-and-blend canvas, the media plane (pictures and videos fade in on it), the playlist's floor
// and rows, the floor text.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Example
{
    public static partial class Scenes
    {
        static void BuildMedia()
        {
            var canvas = Ui.Canvas();
            var m = new GameObject("Manager");
            // Start order: SystemMonitor's log and loading box are set before the media components use them.
            var monitor = m.AddComponent<SystemMonitor>();
            var media = m.AddComponent<MediaManager>();
            var room = m.AddComponent<RoomConfiguration>();
            var player = m.AddComponent<MediaPlayer>();
            var text = m.AddComponent<MediaText>();

            MonitorUi(monitor, canvas);
            room.projectionCamera = ProjectionCamera();
            WarpBlendCanvas(room);

            // The media plane: a 12 m x 6 m room until the room configuration sizes it.
            var plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
            plane.name = "MediaPlane";
            plane.transform.localScale = new Vector3(1.2f, 1, 0.6f);
            media.targetRenderer = plane.GetComponent<Renderer>();
            media.videoPlayer = plane.AddComponent<VideoPlayer>();
            media.mediaBox = Ui.Panel("MediaBox", canvas);
            media.picturePath = Ui.Text("PicturePath", media.mediaBox.transform);
            media.videoPath = Ui.Text("VideoPath", media.mediaBox.transform);
            room.mediaScenePlane = plane;

            // The playlist plays on its own floor plane.
            var floor = GameObject.CreatePrimitive(PrimitiveType.Plane);
            floor.name = "Floor";
            player.floorRenderer = floor.GetComponent<Renderer>();
            player.videoPlayer = floor.AddComponent<VideoPlayer>();
            player.playlistContent = Ui.Panel("Content", Ui.Panel("Playlist", canvas).transform);
            player.mediaItemPrefab = Engine.Asset(() =>
            {
                var row = new GameObject("MediaItem", typeof(RectTransform), typeof(Image)).AddComponent<MediaItemUI>();
                row.fileNameText = Ui.Text("Name", row.transform);
                row.playButton = Ui.Button("Play", row.transform, "Play");
                row.stopButton = Ui.Button("Stop", row.transform, "Stop");
                row.deleteButton = Ui.Button("Delete", row.transform, "Delete");
                return row.gameObject;
            });

            text.inputField = Ui.Input("FloorTextInput", canvas);
            text.inputField.onEndEdit.AddListener(_ => text.UpdateFloorText()); // persistent listener
            var floorText = new GameObject("FloorText", typeof(RectTransform), typeof(MeshRenderer), typeof(TextMeshPro));
            floorText.transform.position = new Vector3(0, 0.02f, 0);
            floorText.transform.rotation = Quaternion.Euler(90, 0, 0);
            text.floorText = floorText.GetComponent<TextMeshPro>();
            text.mediaPlane = plane;
            text.colorlabelSquare = Ui.Text("ColorLabel", canvas);
        }
    }
}
