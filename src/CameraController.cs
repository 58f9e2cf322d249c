/*
 * Flies the camera each frame: the Horizontal and Vertical axes move it along its own local X and
 * Z at moveSpeed units per second, and mouse movement accumulates yaw and pitch, written as
 * absolute Euler angles with no roll.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{

    float yaw = 0.0f; // Initial yaw (around Y-axis)
    float pitch = 0.0f; // Initial pitch (around X-axis)
    public int moveSpeed = 3;
    public int rotSpeed = 1;

    void Update()
    {
        // Movement
        this.transform.Translate((moveSpeed * Input.GetAxis("Horizontal") * Time.deltaTime), 0, (moveSpeed * Input.GetAxis("Vertical") * Time.deltaTime));

        // Rotation
        yaw += rotSpeed * Input.GetAxis("Mouse X");
        pitch -= rotSpeed * Input.GetAxis("Mouse Y");

        transform.eulerAngles = new Vector3(pitch, yaw, 0.0f);
    }


}
