// The admin control panel (config, PIN, default and custom buttons, device commands).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AdminTests : SceneTest
{
    /// <summary>
    /// Custom buttons are named by their label and default buttons by "Default" plus their index,
    /// which is how the clicks below address them.
    /// </summary>
    const string Panel = "Canvas/AdminControlPanel/Buttons/";

    /// <summary>
    /// Turns every single quote into a double quote so configs can be written inline, so no value
    /// in a test config can hold a single quote.
    /// </summary>
    void Config(string json) => System.IO.File.WriteAllText(Path.Combine(StreamingAssets, "Exaplan_AdminControlPanel.json"), json.Replace('\'', '"'));
    /// <summary>
    /// The console label shows only the panel's latest report, so each check sees the message from
    /// the step just before it.
    /// </summary>
    static string Console_ => Find<Text>("Canvas/Console").text;

    // Accepts connections on 127.0.0.1 and keeps what each one sent, in order.
    static List<string> Listen(TcpListener listener)
    {
        var got = new List<string>();
        listener.Start();
        // One list entry holds everything a client sent before it closed. The loop ends only when
        // Stop makes AcceptTcpClient throw, and the empty catch takes that exception. Readers must
        // lock the list as the writer does.
        Task.Run(() =>
        {
            try
            {
                while (true)
                    using (var c = listener.AcceptTcpClient())
                    {
                        var text = new StreamReader(c.GetStream()).ReadToEnd();
                        lock (got) got.Add(text);
                    }
            }
            catch (Exception) { }
        });
        return got;
    }

    static void RunUntil(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        // Pumps a frame every 5 ms until the condition holds or 10 s pass. A timeout fails nothing
        // here; the assertions after the call do.
        while (!done() && clock.ElapsedMilliseconds < 10000) { Engine.RunFrame(); Thread.Sleep(5); }
    }

    [Fact]
    public void ButtonsSendToPlayerAndProjectorsAndRunCommands()
    {
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint after
        // Listen has started the listener.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        var got = Listen(listener);
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        string output = Path.Combine(Dir, "out.txt"), script = File("job.sh", System.Text.Encoding.ASCII.GetBytes("#!/bin/sh\necho batch > " + Dir + "/batch.txt\n"));
        Process.Start("chmod", "+x " + script).WaitForExit();
        string play = "{'type':'exaplay','ip':'127.0.0.1','port':" + port + ",'command':'play'}";
        string power = "{'type':'PJLink','command':'POWR 1'}";
        // The projector list and pjlinkPort send PJLink to the same listener as exaplay, so every
        // send lands in got. play.Substring(1) drops the opening brace, so the Play button's label
        // and color come first and its exaplay fields follow. "Both on" is a macro that sends both
        // commands.
        Config("{'projectors':['127.0.0.1'],'pjlinkPort':" + port + ",'defaultButtons':[" + power + "],'customButtons':[" +
            "{'label':'Play','color':'red'," + play.Substring(1) + "," +
            "{'label':'Both on','color':'Blue','type':'macro','commands':[" + play + "," + power + "]}," +
            "{'label':'Write','type':'System','command':'echo done > " + output + "'},{'label':'Job','type':'batch','path':'" + script + "'}]}");
        // Puts the repo's stubs folder first on PATH, so commands the panel runs by name are found
        // there before the system's.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(Repo, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Load(Scenes.Planning);

        var palette = Find<ColorPalette>("Manager");
        Assert.Equal("Play", Find<Text>(Panel + "Play/Text").text);
        // Color names map to palette entries whatever their case ('red', 'Blue'). A button with no
        // color gets white text.
        Assert.Equal(palette.VRed, Find<Text>(Panel + "Play/Text").color);
        Assert.Equal(palette.VBlue, Find<Outline>(Panel + "Both on").effectColor);
        Assert.Equal(Color.white, Find<Text>(Panel + "Write/Text").color);
        Assert.False(Find<AdminControlPanel>("Manager").templateCustomBtn.activeSelf);

        foreach (var b in new[] { "Play", "Default0", "Both on" })
        {
            int before = got.Count;
            Host.Execute("click " + Panel + b);
            // Waits for one new connection per click, or two for the macro, so the sends are
            // recorded in click order.
            RunUntil(() => { lock (got) return got.Count >= before + (b == "Both on" ? 2 : 1); });
        }
        listener.Stop();
        // exaplay commands end in CR LF. PJLink commands start with "%1" and end in one CR. The
        // macro's two entries show its commands were sent in list order.
        lock (got) Assert.Equal(new[] { "play\r\n", "%1POWR 1\r", "play\r\n", "%1POWR 1\r" }, got);

        Host.Execute("click " + Panel + "Write");
        Host.Execute("click " + Panel + "Job");
        string Read(string f) => System.IO.File.Exists(f) ? System.IO.File.ReadAllText(f) : null;
        // The System and batch buttons finish after the click returns, so the test waits for both
        // files. Read gives null while a file does not exist yet.
        RunUntil(() => Read(output) == "done\n" && Read(Dir + "/batch.txt") == "batch\n");
        Assert.Equal("done\n", Read(output));
        Assert.Equal("batch\n", Read(Dir + "/batch.txt"));
    }

    [Fact]
    public void PanelOpensDirectlyOrBehindThePin()
    {
        // The shipped config: no PIN lock.
        System.IO.File.Copy(Path.Combine(Repo, "src/StreamingAssets/Exaplan_AdminControlPanel.json"), Path.Combine(StreamingAssets, "Exaplan_AdminControlPanel.json"));
        Load(Scenes.Planning);
        var admin = Find<AdminControlPanel>("Manager");
        // The shipped config has no PIN lock and the panel is open at load. The first toggle hides
        // it, and the second shows it with no PIN box.
        admin.ToggleAdminControlPanel();
        Assert.False(admin.adminControlPanelUI.activeSelf);
        admin.ToggleAdminControlPanel();
        Assert.True(admin.adminControlPanelUI.activeSelf);
        Assert.False(admin.pinBox.activeSelf);

        Engine.Reset();
        Config("{'admin':{'pinLock':true,'pin':'4321'}}");
        Load(Scenes.Planning);
        admin = Find<AdminControlPanel>("Manager");
        admin.ToggleAdminControlPanel(); // hides the panel open at load
        admin.ToggleAdminControlPanel();
        // With pinLock on, opening shows only the PIN box. The panel itself waits for ConfirmPIN.
        Assert.True(admin.pinBox.activeSelf);
        Assert.False(admin.adminControlPanelUI.activeSelf);
        Host.Execute("type Canvas/PinBox/PinInput 1111");
        admin.ConfirmPIN();
        Assert.Equal("(!) invalid PIN", Console_);
        // A wrong PIN is reported, clears the input and leaves the panel closed.
        Assert.Equal("", admin.pinInput.text);
        Assert.False(admin.adminControlPanelUI.activeSelf);
        Host.Execute("type Canvas/PinBox/PinInput 4321");
        admin.ConfirmPIN();
        Assert.True(admin.adminControlPanelUI.activeSelf);
        Assert.False(admin.pinBox.activeSelf);
        admin.ToggleAdminControlPanel();
        Assert.False(admin.adminControlPanelUI.activeSelf);
    }

    [Fact]
    public void MissingOrInvalidConfigIsReported()
    {
        Load(Scenes.Planning);
        // With no config file, the message names the full path and has nothing after ": ".
        Assert.Equal("(!) Missing config file [" + Path.Combine(StreamingAssets, "Exaplan_AdminControlPanel.json") + "]: ", Console_);

        Engine.Reset();
        Config("{ not json");
        Load(Scenes.Planning);
        // Unparsable JSON is reported with the same "(!) " prefix, but not as a missing file.
        Assert.StartsWith("(!) ", Console_);
        Assert.DoesNotContain("Missing", Console_);
    }

    [Fact]
    public void UnknownTypeEmptyTargetAndRefusedConnectionAreReported()
    {
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        int port = ((IPEndPoint)closed.LocalEndpoint).Port;
        // Starting and stopping a listener gives a port with nothing listening on it, so the later
        // send is refused.
        closed.Stop();
        Config("{'defaultButtons':[{'type':'telnet'},{'type':'batch'},{'type':'exaplay','port':9}," +
            "{'type':'exaplay','ip':'127.0.0.1','port':" + port + ",'command':'x'}]}");
        Load(Scenes.Planning);
        // One message per default button, in order: unknown type, batch with no path, exaplay with
        // no ip, and the refused send. The text after "-> " is not checked.
        var expected = new[] { " (!) Admin Panel: Unknown button type: telnet", "Batch path empty", "TCP target invalid", "TCP send failed to 127.0.0.1:" + port + " -> " };
        for (int i = 0; i < 4; i++)
        {
            Host.Execute("click " + Panel + "Default" + i);
            // Each click waits until the console shows its own message.
            RunUntil(() => Console_.StartsWith(expected[i]));
            Assert.StartsWith(expected[i], Console_);
        }
    }
}
