// The CAD importer's example scene (TaskSimpleRuningImport_03): a main camera for LoadFile, the
// importer object, and the sample button that opens a PNG into a RawImage.
using CADImporter2D.Example;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        static void BuildCadExample()
        {
            new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" }.transform.position = new Vector3(0, 0, -10);
            new GameObject("CADImporter").AddComponent<TaskSimpleRuningImport_03>();
            var canvas = Ui.Canvas();
            var output = Ui.Add<RawImage>("Output", canvas);
            Ui.Button("OpenImage", canvas, "Open PNG").gameObject.AddComponent<CanvasSampleOpenFileImage>().output = output;
        }
    }
}
