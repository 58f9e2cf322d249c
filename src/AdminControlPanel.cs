/*
 * Loads a JSON config from the streaming assets folder at Start and turns it into admin buttons.
 * Entries in defaultButtons are wired onto the pre-placed button slots by position, and each entry
 * in customButtons clones the template button. A click runs ExecuteButton, which dispatches on the
 * lowercased type: a shell command, a batch file, a PJLink command sent to every projector, a raw
 * TCP line, or a macro that runs nested entries in order. The parsed config is shared state read
 * by the PIN flow and the PJLink sends, and all errors go to SystemMonitor.consoleLog instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;           // for TcpClient
using System.Text;                  // Encoding
using System.Threading.Tasks;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;

public class AdminControlPanel : MonoBehaviour
{
    public GameObject adminControlPanelUI;
    public GameObject pinBox;
    public InputField pinInput;
    public GameObject[] defaultButtons = new GameObject[4];
    public GameObject templateCustomBtn;
    string configPath;   // full path


    /// <summary>
    /// Stays null when the file is missing or fails to parse; ToggleAdminControlPanel checks for
    /// that, other methods read it directly.
    /// </summary>
    AdminPanelConfig config;


    // ------------------------------------------------------------------ //
    //  MONO-BEHAVIOUR                                                     //
    // ------------------------------------------------------------------ //
    void Start()
    {
        configPath = Path.Combine(
                    Application.streamingAssetsPath,
                    "Exaplan_AdminControlPanel.json");

        LoadAdminPanelConfig();
    }

    // ------------------------------------------------------------------ //
    //  UI TOGGLE + PIN                                                    //
    // ------------------------------------------------------------------ //
    public void ToggleAdminControlPanel()
    {
        // With no config the PIN is skipped entirely, so the panel can still be opened when the
        // file is missing or broken.
        if (config == null || !config.admin.pinLock)
        {
            /* simple show / hide */
            adminControlPanelUI.SetActive(!adminControlPanelUI.activeSelf);
            return;
        }

        /* pin flow */
        if (adminControlPanelUI.activeSelf)
        {
            adminControlPanelUI.SetActive(false);
        }
        else
        {
            pinBox.SetActive(!pinBox.activeSelf);
            // Cleared each time so a previously typed PIN is never reused.
            pinInput.text = string.Empty;
        }
    }

    /// <summary>
    /// Plain case-sensitive string comparison with config.admin.pin; on a mismatch the field is
    /// cleared and the PIN box stays open for another try.
    /// </summary>
    public void ConfirmPIN()
    {
        if (pinInput.text == config.admin.pin)
        {
            adminControlPanelUI.SetActive(true);
            pinBox.SetActive(false);
        }
        else
        {
            pinInput.text = string.Empty;
            SystemMonitor.consoleLog.text = "(!) invalid PIN";
        }
    }

    /// <summary>
    /// Any early return leaves buttons unwired: a missing file or parse error returns before both
    /// loops, and an empty default slot returns before any custom button is created.
    /// </summary>
    void LoadAdminPanelConfig()
    {
        if (!File.Exists(configPath))
        {
            Debug.LogError("Missing config file: " + configPath);
            SystemMonitor.consoleLog.text = "(!) Missing config file [" + configPath + "]: ";
            return;
        }

        string json = File.ReadAllText(configPath);
        try
        {
            config = JsonUtility.FromJson<AdminPanelConfig>(json);
        }
        catch (Exception e)
        {
            Debug.LogError("Can't parse config: " + e.Message);
            SystemMonitor.consoleLog.text = "(!) " + e.Message;
            return;
        }

        // Default entries fill slots by position, and extra entries are ignored: six entries with
        // four slots wire only the first four.
        int i = 0; foreach (var def in config.defaultButtons)
        {
            if (i == defaultButtons.Length) break;
            if (defaultButtons[i] == null) { Debug.LogError("Missing default button slot"); return; }
            // Each iteration's def is its own variable, so every listener runs the entry it was
            // made for.
            defaultButtons[i].GetComponent<Button>().onClick.AddListener(
                () => ExecuteButton(def));
            i++;
        }
        foreach (var def in config.customButtons)
        {
            // Clones go under the template's parent so they line up beside it; each clone is
            // activated, so the template can stay hidden.
            GameObject clone = Instantiate(templateCustomBtn.gameObject, templateCustomBtn.gameObject.transform.parent);
            clone.name = def.label;
            clone.SetActive(true);

            /* cosmetics once */
            Text lbl = clone.GetComponentInChildren<Text>();                // text
            if (lbl)
            {
                lbl.text = def.label;
                lbl.color = GetColor(def.color);
            }

            Outline shadow = clone.GetComponent<Outline>();                // shadow
            if (shadow) shadow.effectColor = lbl.color;

            Button b = clone.GetComponent<Button>();                         // click
            b.onClick.RemoveAllListeners();
            b.onClick.AddListener(() => ExecuteButton(def));
        }
    }

    /* ---------------------------------------------------------- *
         *  Run the corresponding action
         * ---------------------------------------------------------- */
    async Task ExecuteButton(AdminButtons button)
    {
        /* normalise to lower-case once */
        string t = (button.type ?? "").ToLowerInvariant();

        switch (t)
        {
            /* ---------- CMD / batch helpers ------------------------------------ */
            case "system":
                // System and batch types start a process and return at once without waiting for it
                // to finish.
                RunSystemCmd(button.command);
                return;

            case "batch":
                RunBatchFile(button.path);
                return;

            /* ---------- PJLink -------------------------------------------------- */
            case "pjlink":
                // Goes to every IP in config.projectors with the shared pjlinkPort; the entry's
                // own ip and port are ignored for this type.
                await SendPJLink(config.projectors, config.pjlinkPort, button.command);
                return;

            /* ---------- Macro = list of commands ------------------------------- */
            case "macro":
                // Nested entries are awaited one by one, so their sends happen in list order; a
                // nested macro recurses the same way.
                if (button.commands == null) return;
                foreach (var c in button.commands)
                    await ExecuteButton(c);
                return;

            /* ---------- Exaplayer raw command --------------------------------- */
            case "exaplay":
                // Lines end in CR LF; a missing ip or a port of 0 is refused inside SendTcp.
                await SendTcp(button.ip, button.port, button.command + "\r\n");
                return;

            default:
                SystemMonitor.consoleLog.text = " (!) Admin Panel: Unknown button type: " + button.type;
                return;
        }
    }


    /// <summary>
    /// Opens a fresh connection per call, writes the payload once and disposes client and stream on
    /// return; no reply is read. Failures are logged, not thrown, so SendPJLink goes on to the next
    /// projector.
    /// </summary>
    async Task SendTcp(string ip, int port, string payload)
    {
        if (string.IsNullOrEmpty(ip) || port <= 0)
        {
            SystemMonitor.consoleLog.text = "TCP target invalid";
            return;
        }

        try
        {
            using TcpClient client = new TcpClient();
            client.NoDelay = true;

            var connectTask = client.ConnectAsync(ip, port);
            var timeoutTask = Task.Delay(2000);              // 2 s
            // Whichever task finishes first wins the race; if the 2000 ms delay wins, nothing is
            // sent.
            if (await Task.WhenAny(connectTask, timeoutTask) == timeoutTask)
            {
                SystemMonitor.consoleLog.text = $"TCP connect timeout {ip}:{port}";
                return;
            }

            using NetworkStream stream = client.GetStream();
            // Encoding.ASCII turns any non-ASCII character into '?'.
            byte[] bytes = Encoding.ASCII.GetBytes(payload);
            await stream.WriteAsync(bytes, 0, bytes.Length);
        }
        catch (Exception e)
        {
            SystemMonitor.consoleLog.text = $"TCP send failed to {ip}:{port} -> {e.Message}";
        }
    }

    /// <summary>
    /// Sends sequentially, each with its own 2 s connect timeout, so three unreachable projectors
    /// can delay the call by about 6 s. Example: pjCmd "POWR 1" goes out as "%1POWR 1\r".
    /// </summary>
    async Task SendPJLink(List<string> ips, int port, string pjCmd)
    {
        if (string.IsNullOrEmpty(pjCmd))
        {
            SystemMonitor.consoleLog.text = "PJLINK command empty";
            return;
        }

        foreach (var ip in ips)
        {
            await SendTcp(ip, port, "%1" + pjCmd + "\r");
        }
    }

        /// <summary>
        /// Runs the string through cmd.exe /C with no window and does not wait; Dispose only
        /// releases the Process handle, and the child keeps running. Start failures land in the
        /// console log.
        /// </summary>
        void RunSystemCmd(string cmd)
        {
        try
        {
            var psi = new ProcessStartInfo("cmd.exe", $"/C {cmd}")
            {
                CreateNoWindow = true,
                UseShellExecute = false
            };
            Process.Start(psi)?.Dispose();
        }
        catch (Exception e)
        {
            SystemMonitor.consoleLog.text = e.Message;
        }
    }

    void RunBatchFile(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            SystemMonitor.consoleLog.text = "Batch path empty";
            return;
        }

        try
        {
            // With UseShellExecute the OS opens the path by its file association, which is how a
            // .bat file gets run.
            var psi = new ProcessStartInfo(path)
            {
                UseShellExecute = true
            };
            Process.Start(psi)?.Dispose();
        }
        catch (Exception e)
        {
            SystemMonitor.consoleLog.text = $"Batch failed: {e}";
        }
    }

    /// <summary>
    /// Case-insensitive name lookup: red, green and blue come from the ColorPalette on this
    /// GameObject, a few names map to Unity's built-in colours, and empty or unknown names give
    /// white.
    /// </summary>
    Color GetColor(string name)
    {
        var P = GetComponent<ColorPalette>();

        if (string.IsNullOrEmpty(name)) return Color.white;

        switch (name.ToLowerInvariant())
        {
            case "red": return P.VRed;
            case "green": return P.VGreen;
            case "blue": return P.VBlue;
            // optional ad-hoc colours
            case "white": return Color.white;
            case "yellow": return Color.yellow;
            case "magenta": return Color.magenta;
            case "grey": return Color.gray;
            default: return Color.white;
        }
    }
    // ------------------------------------------------------------------ //
    //  DATA CLASSES                                                      //
    // ------------------------------------------------------------------ //
    [Serializable] public class PinConfig { public bool pinLock; public string pin; }
    [Serializable]
    public class AdminCommand
    {        // payload for “exaplay” & “pjlink”
        public string type;       // "exaplay" | "pjlink" | "system" | "batch"
        public string command;
    }

    [Serializable]
    public class AdminButtons
    {
        public string label;               // text on button
        public string color;               // “green|red|blue”

        public string type;            // exaplay | pjlink | system | batch | macro
        public string command;         // for exaplay / pjlink / system
        public string ip;              // exaplay
        /// <summary>
        /// A value of 0 or below makes SendTcp refuse the send.
        /// </summary>
        public int port;                      // exaplay
        public string path;            // batch
        /// <summary>
        /// Read only for type macro; nested entries can use any type, including macro.
        /// </summary>
        public List<AdminButtons> commands;  // macro
    }

    /// <summary>
    /// JsonUtility maps public fields by name, so these field names must match the JSON keys.
    /// </summary>
    [Serializable] public class AdminPanelConfig
    {
        /// <summary>
        /// pinLock switches ToggleAdminControlPanel to the PIN flow; pin is compared as plain text
        /// by ConfirmPIN.
        /// </summary>
        public PinConfig admin;
        public List<string> projectors;   // IP list for PJLink
        public int pjlinkPort;
        public List<AdminButtons> defaultButtons;
        public List<AdminButtons> customButtons;
    }
}
