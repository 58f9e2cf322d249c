/*
 * Shows the object's local position as text every frame and, every 100 frames, as a 256 × 256 QR
 * code that ZXing draws into a new texture.
 */
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using ZXing.QrCode;

public class QRcode : MonoBehaviour
{
    public RawImage QR;
    public UnityEngine.UI.Text DebugText;
    private static Color32[] Encode(string textForEncoding, int width, int height)
    {
        var writer = new BarcodeWriter
        {
            Format = ZXing.BarcodeFormat.QR_CODE,
            Options = new QrCodeEncodingOptions
            {
                Height = height,
                Width = width
            }
        };
        return writer.Write(textForEncoding);
    }
    public Texture2D generateQR(string text)
    {
        var encoded = new Texture2D(256, 256);
        // ZXing returns one colour per pixel at the requested size, matching the texture's 256 ×
        // 256, so SetPixels32 fills it exactly.
        var color32 = Encode(text, encoded.width, encoded.height);
        encoded.SetPixels32(color32);
        encoded.Apply();
        return encoded;
    }
    void Start()
    {
        QR.texture = generateQR("0.00, 0.00, 0.00");
    }
    // Update is called once per frame
    void Update()
    {
        DebugText.text = "position (x,y,z) = " + transform.localPosition.ToString();
        // frameCounter starts at 1, so the first code is regenerated on the 100th frame; resetting
        // it to 0 and then incrementing keeps 100 frames between later codes.
        if (frameCounter % 100 == 0)
        {
            frameCounter = 0;
            Destroy(QR.texture);
            QR.texture = generateQR(transform.localPosition.ToString());
        }
        frameCounter++;
    }
    private int frameCounter = 1;
}
