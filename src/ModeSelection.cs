/*
 * Loads one of two scenes when the dropdown's selection changes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;   // Required for old UI (Legacy UI)

public class ModeSelection : MonoBehaviour
{
    public Dropdown modeDropdown; // For old UI Dropdown

    void Start()
    {
        // The listener reads the dropdown's value itself. Indices other than 0 and 1 load nothing.
        modeDropdown.onValueChanged.AddListener(delegate { OnModeSelected(modeDropdown.value); });
    }

    void OnModeSelected(int modeIndex)
    {
        switch (modeIndex)
        {
            case 0:
                SceneManager.LoadScene("VIOSO_scene");
                break;
            case 1:
                SceneManager.LoadScene("Media_scene");
                break;
        }
    }
}
