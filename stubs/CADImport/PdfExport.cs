// Stand-in for the CAD library that src/CADImporter2D calls (namespace CADImport.Export), written
// from the importer's calls: CADToPDF draws the drawing onto one PDF page with PdfPig's document
// builder. Not the vendor's code.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace CADImport.Export;

public enum LayoutsExportOption
{
    AsSeparatePagesMultilayoutFile
}

public class CADToPDFSettings
{
    /// <summary>Page size in points; 0 takes the drawing's extents.</summary>
    public double PageWidth { get; set; }
    public double PageHeight { get; set; }
    /// <summary>Only the model is drawn, on one page, whatever this says.</summary>
    public LayoutsExportOption LayoutsExportMode { get; set; }
}

public class CADToPDF : IDisposable
{
    readonly CADImage image;

    public CADToPDF(CADImage image)
    {
        this.image = image;
    }

    public CADToPDFSettings Settings { get; } = new CADToPDFSettings();

    /// <summary>One page, the drawing's extents scaled to the page size; lines and texts (Helvetica).</summary>
    public void SaveToFile(string path)
    {
        double w = image.AbsWidth, h = image.AbsHeight;
        double pw = Math.Max(Settings.PageWidth > 0 ? Settings.PageWidth : w, 1);
        double ph = Math.Max(Settings.PageHeight > 0 ? Settings.PageHeight : h, 1);
        double sx = w > 0 ? pw / w : 1, sy = h > 0 ? ph / h : 1, lw = Math.Max(pw, ph) / 1000;
        Func<DPoint, PdfPoint> map = p => new PdfPoint((p.X - image.MinX) * sx, (p.Y - image.MinY) * sy);
        using (var builder = new PdfDocumentBuilder())
        {
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            PdfPageBuilder page = builder.AddPage(pw, ph);
            image.Render((c, pts) =>
            {
                c = CADImage.Ink(c, Color.White);
                page.SetStrokeColor(c.R, c.G, c.B);
                for (int i = 0; i + 1 < pts.Length; i++)
                    page.DrawLine(map(pts[i]), map(pts[i + 1]), lw);
            }, (c, t, m) =>
            {
                var it = new CADIterate { matrix = m };
                CADConst.DoScale2D(ref it);
                double size = t.Height * it.yScale * Math.Min(sx, sy);
                if (size <= 0)
                    return;
                c = CADImage.Ink(c, Color.White);
                page.SetTextAndFillColor(c.R, c.G, c.B);
                // the builder writes no rotated text: each line starts at its rotated baseline point
                foreach (var line in t.Baselines())
                {
                    string s = new string(line.Key.Select(ch => ch >= 32 && ch < 127 ? ch : '?').ToArray());
                    if (s.Trim().Length > 0)
                        page.AddText(s, size, map(m.PtXMat(line.Value)), font);
                }
            });
            File.WriteAllBytes(path, builder.Build());
        }
    }

    public void Dispose()
    {
    }
}
