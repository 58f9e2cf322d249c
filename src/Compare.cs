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

        Debug.Log("Comparing [" + objects[0].name + "] and [" + objects[1].name + "]");

        // loop only the first files children (objects)
        foreach (Transform objectOne in objects[0].transform)
        {
            // Get the cube with the same name as the sphere
            Transform correspondingCube = objects[1].transform.Find(objectOne.name);

            if (correspondingCube != null)
            {
                // Calculate the distance between the sphere and the cube
                float distance = Vector3.Distance(objectOne.transform.position, correspondingCube.transform.position);

                if (distance != 0f)
                {
                    logText_Obj.text += objectOne.name + "\n";
                    logText_File.text += objects[0].name + "\n" + objects[1].name + "\n";
                    logText_xyr.text += "(" + objectOne.localPosition.z.ToString("F3") + " , " + objectOne.localPosition.x.ToString("F3") + " ; " + objectOne.localRotation.eulerAngles.y.ToString("F3") + "°) \n";
                    logText_xyr.text += "(" + correspondingCube.localPosition.z.ToString("F3") + " , " + correspondingCube.localPosition.x.ToString("F3") + " ; " + correspondingCube.localRotation.eulerAngles.y.ToString("F3") + "°)\n";
                    logText_dist.text += distance.ToString("F3") + "\n";
                }
            }
        }
    }
}
