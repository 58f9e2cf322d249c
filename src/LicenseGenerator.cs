/*
 * Writes a license file for a machine: GenerateHWID puts this device's identifier in the ID field,
 * and GenerateLicene XORs the ID field with the typed key and saves the result as license.key in
 * the data folder.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Text;

public class LicenseGenerator : MonoBehaviour
{
    public InputField hardwareIDfield;
    public InputField encryptKeyfield;
    public Text log;
    string licensePath = "";
    string key;

    void Start()
    {
        licensePath = Application.dataPath+"/license.key";
        // Fixes a small 600x250 window.
        Screen.SetResolution(600,250, false);
    }
    public void GenerateHWID()
    {
        string myID = SystemInfo.deviceUniqueIdentifier;
        hardwareIDfield.text = myID;
    }
    public void GenerateLicene()
    {
        key = encryptKeyfield.text;
        string EncryptedID = EncryptDecrypt(hardwareIDfield.text);
        File.WriteAllText(licensePath, EncryptedID);
        log.text = "Saved: " + licensePath;
    }
    /// <summary>
    /// XORs each character with the key, repeated cyclically; running it again with the same key
    /// restores the input.
    /// </summary>
    string EncryptDecrypt(string input)
    {
        StringBuilder output = new StringBuilder();
        for (int i = 0; i < input.Length; i++)
        {
            output.Append((char)(input[i] ^ key[i % key.Length]));
        }
        return output.ToString();
    }
}
