// Stand-ins for the smaller plug-ins the scripts call: the file browser (SFB), the runtime 3D
// exporter, the warp-and-blend camera, Ookii.Dialogs (only its namespace is imported) and ZXing's
// Unity binding (ZXing.Net's encoder with a renderer that gives one Color32 per pixel).
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;
        public ExtensionFilter(string name, params string[] extensions) { Name = name; Extensions = extensions; }
    }

    /// <summary>A dialog prints its title and filter and reads the chosen path from standard input;
    /// an empty line or the end of input cancels.</summary>
    public static class StandaloneFileBrowser
    {
        static string Ask(string kind, string title, string filter)
        {
            Console.WriteLine($"[{kind}] {title} ({filter}): path?");
            return Console.In.ReadLine()?.Trim() ?? "";
        }
        static string Describe(ExtensionFilter[] filters) => string.Join("; ", filters.Select(f => f.Name + ": " + string.Join(",", f.Extensions)));

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            var path = Ask("Open file", title, extension);
            return path == "" ? new string[0] : new[] { path };
        }
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            var path = Ask("Open file", title, Describe(extensions));
            return path == "" ? new string[0] : new[] { path };
        }
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) =>
            Ask("Save file", title, defaultName + "." + extension);
    }
}

/// <summary>Stand-in for the warp-and-blend camera: a renderer, so only the fields set on it.</summary>
public class VIOSOCamera : MonoBehaviour
{
    public bool staticEyepoint;
    public string customIniPath;
}

/// <summary>Stand-in for the runtime exporter: writes the scene's meshes as a Wavefront OBJ file
/// named fileName.obj in exportFolder (persistentDataPath when empty).</summary>
public class RuntimeExporterMono : MonoBehaviour
{
    public string exportFolder;

    public void Export3D(string fileName)
    {
        var obj = new StringBuilder();
        int offset = 1;
        foreach (var filter in Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<MeshFilter>()))
        {
            var mesh = filter.sharedMesh;
            if (mesh == null) continue;
            obj.AppendLine("o " + filter.name);
            foreach (var v in mesh.vertices.Select(filter.transform.TransformPoint))
                obj.AppendLine(FormattableString.Invariant($"v {v.x} {v.y} {v.z}"));
            var idx = mesh.triangles;
            for (int i = 0; i + 2 < idx.Length && mesh.topology == MeshTopology.Triangles; i += 3)
                obj.AppendLine($"f {idx[i] + offset} {idx[i + 1] + offset} {idx[i + 2] + offset}");
            offset += mesh.vertices.Length;
        }
        string folder = string.IsNullOrEmpty(exportFolder) ? Application.persistentDataPath : exportFolder;
        File.WriteAllText(Path.Combine(folder, fileName + ".obj"), obj.ToString());
    }
}

namespace Ookii.Dialogs
{
    /// <summary>Placeholder: the scripts import the namespace and call nothing in it.</summary>
    public class VistaFolderBrowserDialog { }
}

namespace ZXing
{
    /// <summary>ZXing's Unity binding: a writer whose renderer gives one Color32 per pixel.</summary>
    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter() { Renderer = new Color32Renderer(); }
    }

    public class Color32Renderer : ZXing.Rendering.IBarcodeRenderer<Color32[]>
    {
        public Color32[] Render(ZXing.Common.BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);
        public Color32[] Render(ZXing.Common.BitMatrix matrix, BarcodeFormat format, string content, ZXing.Common.EncodingOptions options)
        {
            var result = new Color32[matrix.Width * matrix.Height];
            Color32 black = new Color32(0, 0, 0, 255), white = new Color32(255, 255, 255, 255);
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    result[(matrix.Height - 1 - y) * matrix.Width + x] = matrix[x, y] ? black : white;
            return result;
        }
    }
}
