/*
 * Switches between two cameras found by name at Start; both must be active then, since
 * GameObject.Find skips inactive objects. The 3D camera is hidden at start, and CameraToggle swaps
 * which one is active, tracked by b2D.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class CameraSwitch : MonoBehaviour
{
    GameObject MainCam;
    GameObject cam3D;

    bool b2D = true;

    private void Start()
    {
        MainCam = GameObject.Find("Main Camera");
        cam3D = GameObject.Find("3D Camera");

        cam3D.SetActive(false);

    }


    // Update is called once per frame
    void Update()
    {
    }

    public void CameraToggle()
    {
        if (b2D == true)
        {
            cam3D.SetActive(true);
            MainCam.SetActive(false);
            b2D = false;
        }
        else
        {
            MainCam.SetActive(true);
            cam3D.SetActive(false);
            b2D = true;
        }
    }
}
