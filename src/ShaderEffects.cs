/*
 * Drives display effects through the global shader properties _InvertOn, _ColorizeOn and _Color,
 * which any shader reading them picks up at once. It also recolors or flips the TextMeshPro labels
 * under the scene object named "CAD". Start resets all three properties, so every session begins
 * uninverted and uncolored.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShaderEffects : MonoBehaviour
{
    public GameObject planeDXF;
    private GameObject cadModel;
    private Renderer objectRenderer;
    private bool isInverted;
    private bool isInvertedTxt;
    void Start()
    {
        objectRenderer= planeDXF.GetComponent<Renderer>();
        Shader.SetGlobalFloat("_InvertOn", 0f);
        Shader.SetGlobalFloat("_ColorizeOn", 0f);
        Shader.SetGlobalColor("_Color", Color.white);
    }

    public void ToggleColorize(string colorName)
    {
        Color selectedColor = Color.white;
        Shader.SetGlobalFloat("_ColorizeOn", 1f);
        // Matching ignores case; "blue" maps to cyan and "pink" to magenta, and any other name
        // keeps white.
        switch (colorName.ToLower())
        {
            case "green":
                selectedColor = Color.green;
                break;
            case "blue":
                selectedColor = Color.cyan;
                break;
            case "red":
                selectedColor = Color.red;
                break;
            case "pink":
                selectedColor = Color.magenta;
                break;
            case "white":
                selectedColor = Color.white;
                Shader.SetGlobalFloat("_ColorizeOn", 0f);
                break;
        }
        Shader.SetGlobalColor("_Color", selectedColor);

        
    }


    public void ToggleInvert()
    {

        // isInverted records the current state and flips after each call, so the method
        // alternates; both branches also toggle the label color.
        if (isInverted)
        {

            Shader.SetGlobalFloat("_InvertOn", 0f);
            Shader.SetGlobalFloat("_ColorizeOn", 0f);
            ToggleCADTextcolor();
        }
        else
        {
            Shader.SetGlobalFloat("_InvertOn", 1f);
            Shader.SetGlobalColor("_Color", Color.white);
            Shader.SetGlobalFloat("_ColorizeOn", 1f);

            ToggleCADTextcolor();

        }
        isInverted = !isInverted;

    }

    public void ToggleCADTextcolor()
    {

        cadModel = GameObject.Find("CAD");
        if (cadModel != null)
        {
            
            // Passing true includes inactive labels.
            var textElements = cadModel.GetComponentsInChildren<TextMeshPro>(true);
            if (textElements.Length > 0)
            {
                foreach (var text in textElements)
                {

                    text.faceColor = Color.white;
                    // isInvertedTxt starts false, so the first call makes labels white and the
                    // next makes them black; the flag flips only when the CAD object exists.
                    text.color = isInvertedTxt ? Color.black : Color.white;
                }
            }
            isInvertedTxt = !isInvertedTxt;
        }
    }

    public void ToggleCADTextDirection()
    {

        cadModel = GameObject.Find("CAD");
        if (cadModel == null) return;
        var textElements = cadModel.GetComponentsInChildren<TextMeshPro>(true);
        if (textElements.Length > 0)
        {
            foreach (var text in textElements)
            {

                // A 180 degree turn about x flips each label, and two calls restore the original
                // orientation.
                text.transform.Rotate(180,0,0);
            }
        }
    }
}
