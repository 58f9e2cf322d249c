/*
 * Checks at startup that the license file in StreamingAssets matches this device. The device
 * identifier is XORed with a fixed key using the same scheme as LicenseGenerator, and the result
 * must equal the whole file text. A missing file or a mismatch shows an error box with the app
 * version and device ID, then quits.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Application = UnityEngine.Application;

public class LicenseManager : MonoBehaviour
{
    string licensePath = "";
    private static readonly string key = "LICENSE_KEY_PLACEHOLDER";

    void Start()
    {
        string version = Application.version;
        string myID = SystemInfo.deviceUniqueIdentifier;
        licensePath = Path.Combine(Application.streamingAssetsPath, "license.key");
        if (!File.Exists(licensePath))
        {
            try
            {
                // The box blocks until it is closed; finally quits whether or not the box could be
                // shown.
                MessageBox.Show("License file not found!\nExaplan Version: " + version + "\nID: " + myID + "\n\nPlease contact support@vendor.example.\n\nThe application will now shutdown.",
                                "License Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (System.Exception ex)
            {
                Debug.LogError("[LicenseCheck] MessageBox failed: " + ex.Message);
                Application.Quit();
            }
            finally
            {
                Application.Quit();
            }
            // Returns so the comparison below never reads a missing file.
            return;
        }

        string EncryptedID = EncryptDecrypt(myID);
        string saveLicene = File.ReadAllText(licensePath);

        // The comparison is exact, so any extra character in the file, such as a trailing newline,
        // fails the check.
        if (saveLicene == EncryptedID) Debug.Log("License verified successfully!");
        else
        {
            try
            {
                MessageBox.Show("License verification failed!\nExaplan Version: " + version + "\nID: " + myID + "\n\nPlease contact support@vendor.example.\n\nThe application will now shutdown.",
                                "License Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                
            }
            catch (System.Exception ex)
            {
                Debug.LogError("[LicenseCheck] MessageBox failed: " + ex.Message);
                Application.Quit();
            }
            finally
            {
                Application.Quit();
            }
        }
    }

    void GenerateLicene() //unused for end-user version. Use "LicenseGenerator" to to the job
    {
        // Encrypt ID and save it
        string EncryptedID = EncryptDecrypt(SystemInfo.deviceUniqueIdentifier);
        File.WriteAllText(licensePath, EncryptedID);
        Debug.Log("License file generated at: " + licensePath);
    }

    /// <summary>
    /// A file passes only if LicenseGenerator was given this same key.
    /// </summary>
    public static string EncryptDecrypt(string input)
    {
        StringBuilder output = new StringBuilder();
        for (int i = 0; i < input.Length; i++)
        {
            output.Append((char)(input[i] ^ key[i % key.Length]));
        }
        return output.ToString();
    }
}
