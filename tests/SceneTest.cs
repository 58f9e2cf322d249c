// Base of the tests: a fresh engine, paths in a temporary folder, a scene loaded as the example
// builds it, the console captured and the file dialogs answered from a string.
using System;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class SceneTest : IDisposable
{
    protected readonly string Dir = Path.Combine(Path.GetTempPath(), "scene-test-" + Guid.NewGuid().ToString("N"));
    protected readonly StringWriter Log = new StringWriter();
    readonly TextWriter console = Console.Out;

    protected SceneTest()
    {
        Directory.CreateDirectory(Path.Combine(Dir, "StreamingAssets"));
        Host.Setup(Dir, Path.Combine(Dir, "persistent"), Path.Combine(Dir, "cache"));
        Engine.Reset();
        Console.SetOut(Log);
    }

    protected string StreamingAssets => Path.Combine(Dir, "StreamingAssets");
    protected string Repo => Host.FindRepo(AppDomain.CurrentDomain.BaseDirectory);

    /// <summary>Loads a scene as the example builds it and runs its first frames.</summary>
    protected void Load(string scene, int frames = 1)
    {
        Engine.LoadScene(scene);
        Engine.RunFrames(frames);
    }

    protected static T Find<T>(string path) => GameObject.Find(path).GetComponent<T>();
    protected static GameObject Find(string path) => GameObject.Find(path);

    /// <summary>The lines the next file dialogs read, in order ("" cancels).</summary>
    protected static void Answer(params string[] lines) => Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));

    protected string File(string name, byte[] bytes)
    {
        var path = Path.Combine(Dir, name);
        System.IO.File.WriteAllBytes(path, bytes);
        return path;
    }

    /// <summary>A blank w x h PNG in the test's folder.</summary>
    protected string Png(string name, int w, int h)
    {
        var png = new MemoryStream();
        new StbImageWriteSharp.ImageWriter().WritePng(new byte[w * h * 4], w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
        return File(name, png.ToArray());
    }

    public void Dispose()
    {
        Engine.Reset();
        Console.SetOut(console);
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
