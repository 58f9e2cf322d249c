// The licence check, mode selection and the license generator.
using System.IO;
using System.Text;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LauncherTests : SceneTest
{
    [Fact]
    public void LicenceMissingOrForeignIsRefusedAndTheAppQuits()
    {
        System.Environment.SetEnvironmentVariable("DISPLAY", null); // no display: the box can't open, the error is logged
        Load(Scenes.Launcher);
        // With no licence file at all, the launcher asks to quit.
        Assert.True(Engine.QuitRequested);
        Assert.Contains("[LicenseCheck] MessageBox failed", Log.ToString());

        // A key made from another key than the product's is refused too.
        Engine.Reset();
        string id = SystemInfo.deviceUniqueIdentifier, other = "another key";
        var forged = new StringBuilder();
        // XORs the id with a different key, repeating that key, so the product key decodes this
        // file to something other than the id.
        for (int i = 0; i < id.Length; i++) forged.Append((char)(id[i] ^ other[i % other.Length]));
        System.IO.File.WriteAllText(Path.Combine(StreamingAssets, "license.key"), forged.ToString());
        Load(Scenes.Launcher);
        Assert.True(Engine.QuitRequested);
        Assert.DoesNotContain("verified", Log.ToString());
    }

    [Theory]
    [InlineData(0, "VIOSO_scene")]
    [InlineData(1, "Media_scene")]
    public void ModeDropdownLoadsTheScene(int mode, string scene)
    {
        Load(Scenes.Launcher);
        // The scene switch only shows after the next frame.
        Host.Execute($"set Canvas/ModeDropdown {mode}");
        Engine.RunFrame();
        Assert.Equal(scene, Engine.ActiveScene);
    }

    [Fact]
    public void GeneratorWritesTheIdXoredWithTheTypedKey()
    {
        Load(Scenes.LicenseGenerator);
        Host.Execute("click Canvas/GenerateID");
        Host.Execute("type Canvas/Key s3cret");
        Host.Execute("click Canvas/Save");
        string id = SystemInfo.deviceUniqueIdentifier, path = Path.Combine(Dir, "license.key");
        Assert.Equal(id, Find<InputField>("Canvas/HardwareID").text);
        // The key file is written to the test directory, and its path is reported in the Log
        // label.
        Assert.Equal("Saved: " + Dir + "/license.key", Find<Text>("Canvas/Log").text);
        var saved = System.IO.File.ReadAllText(path);
        var back = new StringBuilder();
        // XOR with the same 6-character key, repeating, undoes the generator's XOR and gives back
        // the id.
        for (int i = 0; i < saved.Length; i++) back.Append((char)(saved[i] ^ "s3cret"[i % 6]));
        Assert.Equal(id, back.ToString());
    }
}
