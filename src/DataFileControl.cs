/*
 * Backs one entry in the loaded-file list. showData reads the file named by the child LoadFileName
 * text from Export.dataPath, one JSON object per line, and spawns a sphere for each under a new
 * parent named after the file and tagged ShownData, all sharing one new material. deleteData
 * destroys that parent by name, colorChange recolours the shared material, and the three buttons'
 * interactable flags are flipped so only the valid next actions are offered.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DataFileControl : MonoBehaviour
{
    // using this to load JSON data
    private string jsonString;
    private string filename;
    // 16 to begin with; showData grows it for a longer file
    private Export.objData[] jsonData = new Export.objData[16];

    public Button ShowButton;
    public Button DeleteButton;
    public Button ColorButton;

    private Material objMat;

    public void showData()
    {
        // Access the LoadFile_Name
        filename = transform.Find("LoadFileName").GetComponent<Text>().text;
        // Read JSON
        int i = 0;
        foreach (string line in System.IO.File.ReadLines(Path.Combine(Export.dataPath, filename)))
        {
            // Grows by 16 each time it fills, so a 20-line file resizes once, to 32; Take(i) then
            // skips the unused slots and any left over from an earlier, longer read.
            if (i == jsonData.Length)
                System.Array.Resize(ref jsonData, i + 16);
            jsonData[i] = JsonUtility.FromJson<Export.objData>(line);
            i++;
        }
        // Instantiate and apply
        GameObject spawnedList = new GameObject(filename);
        spawnedList.tag = "ShownData";
        // One material per showData call, so colorChange recolours every sphere of this file at
        // once and no other file's.
        objMat = new Material(Shader.Find("Standard"));
        // DOT
        foreach (Export.objData jsonDataObject in jsonData.Take(i))
        {
            GameObject targetDot = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // DOT SETTINGS
            targetDot.transform.parent = spawnedList.transform;
            targetDot.name = jsonDataObject.name;
            targetDot.transform.position = new Vector3(jsonDataObject.posx, jsonDataObject.posy, jsonDataObject.posz);
            targetDot.transform.localRotation = Quaternion.Euler(jsonDataObject.rotx, jsonDataObject.roty, jsonDataObject.rotz);
            targetDot.transform.localScale = new Vector3(jsonDataObject.scx, jsonDataObject.scy, jsonDataObject.scz);
            targetDot.GetComponent<Renderer>().material = objMat;
            targetDot.AddComponent<ObjectSelect>();
        }
        GetComponent<Image>().color = new Color32(70, 70, 70, 255);
        DeleteButton.interactable = true;
        ColorButton.interactable = true;
        ShowButton.interactable = false;
    }

    public void deleteData()
    {
        // Finds the parent by the name showData gave it, so filename must still hold that file's
        // name.
        Destroy(GameObject.Find(filename));
        GetComponent<Image>().color = new Color32(48, 48, 48, 255);
        DeleteButton.interactable = false;
        ColorButton.interactable = false;
        ShowButton.interactable = true;
    }
    public void colorChange()
    {
        objMat.color = Random.ColorHSV();

    }
}
