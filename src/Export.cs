/*
 * Saves a snapshot of the scene under a project name: a screenshot, a 3D export through
 * RuntimeExporterMono, and a text file with the transform of every object tagged "Marker".
 * SaveButton picks the name and checks whether that project's JSON file already exists. If it
 * does, the warning box is shown and nothing is written. Otherwise SaveData writes all three
 * outputs into dataPath, which the input field shows at Start and DataPathChanged replaces.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class Export : MonoBehaviour
{
    /// <summary>
    /// Static, so every Export instance shares one folder. Changing it in one place changes where
    /// all of them save.
    /// </summary>
    public static string dataPath = @"D:\tmp\";
    public InputField dataPathInput;
    public InputField projectNameInput;
    string projectName = "DefaultAirspace";
    public GameObject WarningBox;

    /// <summary>
    /// One marker's record: its name, world position, Euler rotation in degrees and local scale.
    /// JsonUtility writes it as one JSON object.
    /// </summary>
    public struct objData
    {
        public string name;
        public float posx;
        public float posy;
        public float posz;
        public float rotx;
        public float roty;
        public float rotz;
        public float scx;
        public float scy;
        public float scz;
    }
    /// <summary>
    /// Reused between saves. It starts with 16 slots and only ever grows. Entries beyond the
    /// current marker count are left in place but not written, because SavedObjects has exactly one
    /// slot per marker.
    /// </summary>
    public objData[] markerObj = new objData[16];

    // Start is called before the first frame update
    void Start()
    {
        dataPathInput.text = dataPath;
    }

    public void SaveButton()
    {
        // Reset on every click, so an empty name field falls back to the default instead of
        // reusing the last typed name.
        projectName = "DefaultAirspace";
        if (projectNameInput.text == "")
        {
            SaveData();
        }
        else
        {
            projectName = projectNameInput.text;
            // Only the .json file is checked. If it exists, this click saves nothing and the
            // warning box is shown instead.
            if (File.Exists(Path.Combine(dataPath, projectNameInput.text + ".json")))
            {
                WarningBox.SetActive(true);
            }
            else
            {
                SaveData();
            }
        }
    }

    public void SaveData()
    {
        // A superSize of 2 captures the screenshot at twice the screen resolution.
        ScreenCapture.CaptureScreenshot(Path.Combine(dataPath, projectName + ".png"), 2);
        Debug.Log("Screenshot saved: " + Path.Combine(dataPath, projectName + ".png"));

        GetComponent<RuntimeExporterMono>().Export3D(projectName); 

        int markerNum = 0;
        string[] SavedObjects = new string[GameObject.FindGameObjectsWithTag("Marker").Length];
        // The buffer grows only when there are more markers than slots. For example, 20 tagged
        // markers with 16 slots resizes it to 20.
        if (markerObj.Length < SavedObjects.Length)
        {
            System.Array.Resize(ref markerObj, SavedObjects.Length);
        }
        foreach (GameObject marker in GameObject.FindGameObjectsWithTag("Marker"))
        {
            markerObj[markerNum].name = marker.name;
            markerObj[markerNum].posx = marker.transform.position.x;
            markerObj[markerNum].posy = marker.transform.position.y;
            markerObj[markerNum].posz = marker.transform.position.z;
            markerObj[markerNum].rotx = marker.transform.rotation.eulerAngles.x;
            markerObj[markerNum].roty = marker.transform.rotation.eulerAngles.y;
            markerObj[markerNum].rotz = marker.transform.rotation.eulerAngles.z;
            markerObj[markerNum].scx = marker.transform.localScale.x;
            markerObj[markerNum].scy = marker.transform.localScale.y;
            markerObj[markerNum].scz = marker.transform.localScale.z;
            SavedObjects[markerNum] = JsonUtility.ToJson(markerObj[markerNum]);
            markerNum++;
        }

        // The file is emptied first and then given one JSON object per line, one per marker. It is
        // not a single JSON array.
        File.WriteAllText(Path.Combine(dataPath, projectName + ".json"), string.Empty);
        File.AppendAllLines(Path.Combine(dataPath, projectName + ".json"), SavedObjects);
    }

    public void DataPathChanged()
    {
        // The text is taken as typed, with no checks, and used by the next save.
        dataPath = dataPathInput.text;
    }

}
