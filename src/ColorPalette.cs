/*
 * Holds shared UI colours as inspector fields; other components fetch it with GetComponent, as
 * AdminControlPanel does for its red, green and blue labels.
 */
using UnityEngine;

public class ColorPalette : MonoBehaviour
{
    public Color EyeButtonOff = new Color32(70, 70, 70, 255);
    public Color EyeButtonOn = new Color32(164, 164, 164, 255);
    public Color LayerPassive;
    public Color LayerActive;
    public Color ButtonPassive;
    public Color ButtonActive;
    public Color VGreen;
    public Color DarkGreen;
    public Color DarkRed;
    public Color VBlue;
    public Color VRed;
    public Color TabActive;
    public Color TabInactive;

}
