// Stand-in for the PDF renderer plug-in (Paroxe.PdfRenderer): PDFDocument reads the file with
// PdfPig; PDFRenderer is a renderer, so a page becomes a blank texture of the asked size (white, or
// clear with a transparent background).
using System;
using UglyToad.PdfPig;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    /// <summary>A page handle: the stand-in renders no content.</summary>
    public class PDFPage { }

    public class PDFDocument
    {
        readonly double[][] sizes;
        public bool IsValid => sizes != null;

        public PDFDocument(string path)
        {
            try
            {
                using (var doc = PdfDocument.Open(path))
                {
                    sizes = new double[doc.NumberOfPages][];
                    for (int i = 0; i < sizes.Length; i++)
                    {
                        var page = doc.GetPage(i + 1);
                        sizes[i] = new[] { page.Width, page.Height };
                    }
                }
            }
            catch (Exception e) { Debug.LogWarning("PDF could not be read: " + e.Message); }
        }

        public int GetPageCount() => sizes.Length;
        public int GetPageWidth(int index) => (int)Math.Round(sizes[index][0]);
        public int GetPageHeight(int index) => (int)Math.Round(sizes[index][1]);
        public Vector2 GetPageSize(int index) => new Vector2((float)sizes[index][0], (float)sizes[index][1]);
        public PDFPage GetPage(int index)
        {
            if (index < 0 || index >= sizes.Length) throw new ArgumentOutOfRangeException(nameof(index));
            return new PDFPage();
        }
    }

    public class PDFRenderer
    {
        public class RenderSettings
        {
            public bool transparentBackground;
        }

        public Texture2D RenderPageToTexture(PDFPage page, int width, int height, Texture2D texture = null, RenderSettings settings = null)
        {
            var tex = new Texture2D(width, height);
            var fill = settings != null && settings.transparentBackground ? new Color32(0, 0, 0, 0) : new Color32(255, 255, 255, 255);
            var pixels = new Color32[width * height];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = fill;
            tex.SetPixels32(pixels);
            tex.Apply();
            return tex;
        }
    }
}
