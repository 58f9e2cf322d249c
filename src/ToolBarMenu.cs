/*
 * Handles the toolbar actions: quit, reload the main scene, open the documentation page, a hidden
 * click counter, and an about panel. The about text is rebuilt each time the panel opens, from the
 * app version, file timestamps and system info, using rich-text bold tags.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.IO;
using System;

public class ToolBarMenu : MonoBehaviour
{
    public GameObject aboutUI;
    public Text aboutInfoText;
    public GameObject easterTxt;

    private int clicks;
    public void Shutdown()
    {
        Application.Quit();
    }

    public void Restart()
    {
        SceneManager.LoadScene("LORRINEX_scene");
    }

    // About UI functionality
    public void ToggleAboutUI()
    {
        aboutUI.SetActive(!aboutUI.activeSelf);
        // The text is built only when the panel has just been shown, so it picks up current file
        // dates each time.
        if (aboutUI.activeSelf)
        {
            DisplayAppInfo();
        }
    }

    private void DisplayAppInfo()
    {
        if (aboutInfoText == null) return;

        aboutInfoText.text = GetAppInformation();
    }

    private string GetAppInformation()
    {
        string info = "";
        info += $"<b>Version:</b> {Application.version}\n";

        // Get build date
        string buildDate = GetBuildDate();
        // The build date line is left out when the date cannot be read.
        if (!string.IsNullOrEmpty(buildDate))
            info += $"<b>Build Date:</b> {buildDate}\n\n";

    
        info += GetLicenseInfo() + "\n";

        // GPU Information
        info += "<b>System Information</b>\n\n";
        info += $"<b>GPU:</b> {SystemInfo.graphicsDeviceName}\n";

        info += $"<b>Display:</b> {GetDisplayInfo()}\n";



        return info;
    }

    private string GetLicenseInfo()
    {
        string licensePath = Path.Combine(Application.streamingAssetsPath, "license.key");
        string result = "";

        // The status comes from the file's presence alone, and the license date is the file's last
        // write time.
        if (File.Exists(licensePath))
        {
            result += "<b>License Status:</b> Valid\n";

            try
            {
                System.DateTime modificationTime = File.GetLastWriteTime(licensePath);
                result += $"<b>License Date:</b> {modificationTime:yyyy-MM-dd}\n";
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"Could not retrieve license date: {ex.Message}");
                result += "<b>License Date:</b> Unknown\n";
            }
        }
        else
        {
            result += "<b>License Status:</b> Not Found\n";
        }

        return result;
    }

    private string GetDisplayInfo()
    {
        if (Display.displays.Length == 0)
            return "No displays found";

        string result = "";
        // Each display adds its own native resolution, so two displays at 1920x1080 give
        // "1920x1080 | 1920x1080".
        for (int i = 0; i < Display.displays.Length; i++)
        {
            if (i > 0) result += " | ";

            result += $"{Display.displays[i].systemWidth}x{Display.displays[i].systemHeight}";
        }
        return result;
    }

    private string GetBuildDate()
    {
        try
        {
            string path = Application.dataPath;
            // The executable is looked for in the folder that contains the data folder, and its
            // last write time serves as the build date; any failure returns an empty string.
            path = Path.Combine(Path.GetDirectoryName(path), "Exaplan.exe");
            if (File.Exists(path))
            {
                DateTime lastWrite = File.GetLastWriteTime(path);
                return lastWrite.ToString("yyyy-MM-dd HH:mm");
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"Could not retrieve build date: {e.Message}");
        }
        return "";
    }

    // Documentation functionality
    public void OpenDocumentation()
    {
        Application.OpenURL("https://docs.vendor.example");
    }

    public void OnEasterEggClick()
    {

        clicks++;
        // Only the twelfth click shows the text. Two seconds later ResetEasterText hides it and
        // zeroes the count, so the text can show again.
        if (clicks == 12)
        {
            easterTxt.SetActive(true);
            Invoke("ResetEasterText", 2);
        }
    }

    private void ResetEasterText()
    {
        easterTxt.SetActive(false);
        clicks = 0;
    }
}
