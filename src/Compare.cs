/*
 * Compares the first two objects tagged ShownData, the parents spawned for loaded data files, by
 * matching their direct children by name. For each child of the first whose namesake in the second
 * sits at a different world position, it adds a row to four parallel text columns: the name, both
 * file names, each child's local z, x and Y rotation, and the distance.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Compare : MonoBehaviour
{
    public Text logText_Obj;
    public Text logText_File;
    public Text logText_xyr;
    public Text logText_dist;

    public void CompareButton()
    {
        GameObject[] objects = GameObject.FindGameObjectsWithTag("ShownData");
        if(objects.Length<=1)
        {
            return;
        }

        // Objects beyond the first two are ignored.
        Debug.Log("Comparing [" + objects[0].name + "] and [" + objects[1].name + "]");

        // loop only the first files children (objects)
        foreach (Transform objectOne in objects[0].transform)
        {
            // Get the object with the same name in the second file
            Transform correspondingObject = objects[1].transform.Find(objectOne.name);

            if (correspondingObject != null)
            {
                // Calculate the distance between the two objects
                float distance = Vector3.Distance(objectOne.transform.position, correspondingObject.transform.position);

                // Any nonzero float difference is listed, however small; children without a
                // namesake in the second file are skipped.
                if (distance != 0f)
                {
                    // Rows are appended and never cleared, so repeated clicks add rows below the
                    // earlier ones.
                    logText_Obj.text += objectOne.name + "\n";
                    logText_File.text += objects[0].name + "\n" + objects[1].name + "\n";
                    // z is printed before x, so each row reads (z, x; yaw).
                    logText_xyr.text += "(" + objectOne.localPosition.z.ToString("F3") + " , " + objectOne.localPosition.x.ToString("F3") + " ; " + objectOne.localRotation.eulerAngles.y.ToString("F3") + "°) \n";
                    logText_xyr.text += "(" + correspondingObject.localPosition.z.ToString("F3") + " , " + correspondingObject.localPosition.x.ToString("F3") + " ; " + correspondingObject.localRotation.eulerAngles.y.ToString("F3") + "°)\n";
                    logText_dist.text += distance.ToString("F3") + "\n";
                }
            }
        }
    }
}
