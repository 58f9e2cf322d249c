/*
 * Copies an input field's text onto a world-space TextMeshPro label and lets sliders set its size
 * and RGB color. A UI text's color is kept equal to the label's color so it works as a swatch.
 * Start sizes the label's rect from the media plane's x and z scale.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MediaText : MonoBehaviour
{
    public InputField inputField; // Assign your input field here
    public TextMeshPro floorText; // Assign your floor text (world space UI or TextMesh)
    public GameObject mediaPlane;
    public Text colorlabelSquare;

    void Start()
    {
        colorlabelSquare.color = floorText.color;

        RectTransform rt = floorText.GetComponent<RectTransform>();
        if (rt != null)
        {
            // The plane's x and z scale are each multiplied by 10. For example, scale (2, 1, 3)
            // gives a 20 by 30 rect.
            rt.sizeDelta = new Vector2(10 * mediaPlane.transform.localScale.x, 10 * mediaPlane.transform.localScale.z); // x = width, y = height
        }
    }

    public void UpdateFloorText()
    {
        floorText.text = inputField.text;
    }

    public void UpdateTextSize(float value)
    {
        // The slider value is multiplied by 10, so a value of 3 gives font size 30.
        floorText.fontSize = value * 10;
    }

    public void UpdateColorR(float value)
    {
        // The three-argument Color constructor sets alpha to 1, so each color change also resets
        // alpha.
        floorText.color = new Color(value, floorText.color.g, floorText.color.b);
        colorlabelSquare.color = floorText.color;
    }

    public void UpdateColorG(float value)
    {
        floorText.color = new Color(floorText.color.r, value, floorText.color.b);
        colorlabelSquare.color = floorText.color;
    }

    public void UpdateColorB(float value)
    {
        floorText.color = new Color(floorText.color.r, floorText.color.g, value);
        colorlabelSquare.color = floorText.color;
    }
}
