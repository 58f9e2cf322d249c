/*
 * Holds one layer's settings together with its UI controls and display plane. It has no behaviour
 * of its own, so other code reads and updates these fields.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Paroxe.PdfRenderer;

public class LayerData : MonoBehaviour
{
    public int LayerIndex = 0;
    public Button importButton;
    public Text fileName;
    public string filePath;
    public LayerType layerType;
    /// <summary>
    /// Zero-based, so 0 is the document's first page.
    /// </summary>
    public int pdfPageIndex = 0;
    public Slider opacitySlider;
    public bool bColorInverted = false;
    public LayerColor colorFx;
    public Button colorInvert;
    public Button colorGreen;
    public Button colorBlue;
    public Button colorRed;
    public Button colorPink;
    public Button colorWhite;
    public Button visibilityButton;
    public Button controlButton;
    public Button controlButtonExtra_bg;

    public GameObject layerPlane;
}
