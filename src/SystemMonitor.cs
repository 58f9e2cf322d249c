/*
 * Shows a clock, the app version and a shared log. Its static fields let other scripts reach the
 * log text and the loading box once Start has run. Start also loads a project passed on the
 * command line.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.IO;

public class SystemMonitor : MonoBehaviour
{
    public Text timeText;
    public Text consoleLogUI;
    public static Text consoleLog;
    public GameObject loadingBoxRef;
    public static GameObject loadingBox;

    private float updateInterval = 60f;
    public Text appVersionText;
    void Start()
    {
        consoleLog = consoleLogUI;
        loadingBox = loadingBoxRef;
        if (timeText != null)
        {
            StartCoroutine(UpdateMonitor());
        }
        appVersionText.text = "v" + Application.version;
        CLI_Startup();
    }


    private IEnumerator UpdateMonitor()
    {
        while (true)
        {
            // The clock refreshes every 60 seconds, so the minute shown can lag the real clock by
            // up to a minute.
            timeText.text = DateTime.Now.ToString("yyyy-MM-dd HH:mm");

            yield return new WaitForSeconds(updateInterval);
        }
    }
    // CLI workflow
    // Structure args: -startup path/to/your/project

    public static class StartupArgs
    {
        public static string projectPath;
        /// <summary>
        /// Static fields survive scene reloads, so used stops the startup project from loading
        /// again after a restart.
        /// </summary>
        public static bool used = false;
    }

 

    private void CLI_Startup()
    {

        if (!StartupArgs.used)
        {
            string[] args = Environment.GetCommandLineArgs();

            int argIndex = Array.IndexOf(args, "-startup");
            // Expects "-startup" followed by a path. A missing path or a missing file skips
            // loading and leaves used false.
            if (argIndex >= 0 && (argIndex + 1) < args.Length)
            {
                StartupArgs.projectPath = args[argIndex + 1];
                if (!File.Exists(StartupArgs.projectPath))
                {
                    consoleLogUI.text = "Startup project: path not found !";
                    return;
                }

                this.GetComponent<ProjectManager>().LoadProject(StartupArgs.projectPath);
                StartupArgs.used = true;

            }
        }
    }

    public void ClearLog()
    {
        consoleLog.text = string.Empty;
    }
}
