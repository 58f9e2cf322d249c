// Stand-in for the CAD library that src/CADImporter2D calls (namespace CADImport), written from the
// importer's calls: CADImage reads an ASCII DXF file (layers, blocks, entities), gives its extents,
// iterates the entities for the importer and paints them with System.Drawing. Not the vendor's code.
// DWG is refused: no .NET package served here reads it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text;

namespace CADImport;

public class CADImage : IDisposable
{
    internal double MinX, MinY, MaxX, MaxY;

    public CADConverter Converter { get; private set; } = new CADConverter();
    public double AbsWidth => MaxX - MinX;
    public double AbsHeight => MaxY - MinY;
    public DPoint Center => new DPoint((MinX + MaxX) / 2, (MinY + MaxY) / 2, 0);
    /// <summary>Only the model is read: one layout.</summary>
    public int LayoutsCount => 1;
    public Color BackgroundColor { get; set; } = Color.White;

    /// <summary>A CADImage for a .dxf file; other extensions (.dwg first of all) are refused.</summary>
    public static CADImage CreateImageByExtension(string path)
    {
        string ext = Path.GetExtension(path ?? "").ToLowerInvariant();
        // Here a .dwg path throws NotSupportedException, whereas the library's
        // CreateImageByExtension opens DWG drawings.
        if (ext == ".dwg")
            throw new NotSupportedException("DWG files are not supported by this stand-in: " + path +
                " (no .NET package here reads DWG; save the drawing as ASCII DXF)");
        if (ext != ".dxf")
            throw new NotSupportedException("Only ASCII DXF files are supported by this stand-in: " + path);
        return new CADImage();
    }

    public void LoadFromFile(string path)
    {
        var conv = new CADConverter { AutoInsert = Converter.AutoInsert };
        conv.Read(path);
        Converter = conv;
        bool any = false;
        Action<DPoint> add = p =>
        {
            if (!any) { MinX = MaxX = p.X; MinY = MaxY = p.Y; any = true; }
            MinX = Math.Min(MinX, p.X); MaxX = Math.Max(MaxX, p.X);
            MinY = Math.Min(MinY, p.Y); MaxY = Math.Max(MaxY, p.Y);
        };
        MinX = MinY = MaxX = MaxY = 0;
        Render((c, pts) => Array.ForEach(pts, add), (c, t, m) => Array.ForEach(t.Corners(), p => add(m.PtXMat(p))));
    }

    /// <summary>Every entity of the model (INSERTs expanded) as coloured polylines and texts.</summary>
    internal void Render(Action<Color, DPoint[]> stroke, Action<Color, CADText, CADMatrix> text)
    {
        Converter.Walk(Converter.Entities, new CADMatrix(), null, true, 0, (e, m, ins) =>
        {
            Color c = CADConst.EntColor(e, ins);
            if (e is CADText t)
            {
                if (t.Text.Length > 0) text(c, t, m);
                return;
            }
            var paths = new List<DPoint[]>();
            e.Paths(paths);
            foreach (DPoint[] p in paths)
                if (p.Length > 0) stroke(c, p.Select(m.PtXMat).ToArray());
        });
    }

    /// <summary>A colour too close to the background is drawn in black or white.</summary>
    internal static Color Ink(Color c, Color bg)
    {
        if (Math.Abs(c.R - bg.R) + Math.Abs(c.G - bg.G) + Math.Abs(c.B - bg.B) > 60)
            return c;
        return bg.GetBrightness() > 0.5 ? Color.Black : Color.White;
    }

    /// <summary>Paints the drawing into r, fitted and centred, y up in the drawing.</summary>
    public void Draw(Graphics g, RectangleF r)
    {
        double w = AbsWidth, h = AbsHeight;
        double s = Math.Min(w > 0 ? r.Width / w : double.MaxValue, h > 0 ? r.Height / h : double.MaxValue);
        if (s == double.MaxValue)
            return;
        double ox = r.X + (r.Width - w * s) / 2, oy = r.Y + (r.Height + h * s) / 2;
        Func<DPoint, PointF> map = p => new PointF((float)(ox + (p.X - MinX) * s), (float)(oy - (p.Y - MinY) * s));
        g.SmoothingMode = SmoothingMode.AntiAlias;
        Render((c, pts) =>
        {
            using (var pen = new Pen(Ink(c, BackgroundColor), 1))
            {
                if (pts.Length == 1)
                    g.DrawRectangle(pen, map(pts[0]).X, map(pts[0]).Y, 1, 1);
                else
                    g.DrawLines(pen, pts.Select(map).ToArray());
            }
        }, (c, t, m) =>
        {
            var it = new CADIterate { matrix = m };
            CADConst.DoScale2D(ref it);
            float size = (float)(t.Height * it.yScale * s);
            if (size < 0.5f)
                return;
            FontFamily ff = FontFamily.GenericSansSerif;
            float ascent = size * ff.GetCellAscent(FontStyle.Regular) / ff.GetEmHeight(FontStyle.Regular);
            using (var font = new Font(ff, size, GraphicsUnit.Pixel))
            using (var brush = new SolidBrush(Ink(c, BackgroundColor)))
            {
                foreach (var line in t.Baselines())
                {
                    PointF p = map(m.PtXMat(line.Value));
                    GraphicsState st = g.Save();
                    g.TranslateTransform(p.X, p.Y);
                    g.RotateTransform(-(t.Rotation + it.angle));
                    g.DrawString(line.Key, font, brush, 0, -ascent);
                    g.Restore(st);
                }
            }
        });
    }

    public void Dispose()
    {
    }
}

/// <summary>The drawing's content: layers, blocks and the ENTITIES section.</summary>
public class CADConverter
{
    internal CADCollection<CADEntity> Entities = new CADCollection<CADEntity>();
    internal CADCollection<CADLayer> Layers = new CADCollection<CADLayer>();

    public bool AutoInsert { get; set; } = true;
    public CADCollection<CADBlock> Blocks { get; } = new CADCollection<CADBlock>();

    internal CADLayer LayerByName(string name)
    {
        CADLayer l = Layers.Find(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        if (l == null)
            Layers.Add(l = new CADLayer { Name = name });
        return l;
    }

    internal CADBlock BlockByName(string name) =>
        Blocks.Find(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Calls entityProc for each entity of the ENTITIES section; with AutoInsert, an INSERT's block
    /// entities follow it, with param.matrix and param.insert set for them. Then finishProc(null).
    /// </summary>
    public CADCollection<CADLayer> Iterate(CADEntityProc entityProc, CADEntityProc finishProc, CADIterate param)
    {
        param = param ?? new CADIterate();
        CADMatrix m0 = param.matrix ?? new CADMatrix();
        CADInsert i0 = param.insert;
        Walk(Entities, m0, i0, AutoInsert, 0, (e, m, ins) =>
        {
            param.matrix = m;
            param.insert = ins;
            entityProc?.Invoke(e);
        });
        param.matrix = m0;
        param.insert = i0;
        finishProc?.Invoke(null);
        return Layers;
    }

    internal void Walk(IEnumerable<CADEntity> list, CADMatrix m, CADInsert ins, bool expand, int depth,
        Action<CADEntity, CADMatrix, CADInsert> f)
    {
        foreach (CADEntity e in list)
        {
            f(e, m, ins);
            CADBlock b = e is CADInsert i && expand && depth < 16 ? BlockByName(i.BlockName) : null;
            if (b != null)
                Walk(b.Entities, ((CADInsert)e).Matrix(b).Then(m), (CADInsert)e, true, depth + 1, f);
        }
    }

    static CADEntity Create(string type)
    {
        switch (type)
        {
            case "LINE": return new CADLine();
            case "CIRCLE": return new CADCircle();
            case "ARC": return new CADArc();
            case "ELLIPSE": return new CADEllipse();
            case "LWPOLYLINE": return new CADLWPolyLine();
            case "POLYLINE": return new CADPolyLine();
            case "SPLINE": return new CADSpline();
            case "POINT": return new CADPoint();
            case "TEXT": return new CADText();
            case "MTEXT": return new CADMText();
            case "SOLID": return new CADSolid();
            case "3DFACE": return new CAD3dFace();
            case "INSERT": return new CADInsert();
            default: return null;
        }
    }

    void Apply(CADEntity e, List<KeyValuePair<int, string>> rec)
    {
        e.Layer = LayerByName("0");
        foreach (var g in rec)
        {
            switch (g.Key)
            {
                case 8: e.Layer = LayerByName(g.Value.Trim()); break;
                case 62: e.ColorIndex = CADEntity.I(g.Value); break;
                case 420: e.TrueColor = CADEntity.I(g.Value); break;
                case 67: e.PaperSpace = CADEntity.I(g.Value) == 1; break;
                default: e.Group(g.Key, g.Value); break;
            }
        }
    }

    /// <summary>Reads an ASCII DXF file: LAYER table, BLOCKS and ENTITIES sections.</summary>
    internal void Read(string path)
    {
        byte[] bytes = File.ReadAllBytes(path);
        string head = Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 22));
        if (head.StartsWith("AutoCAD Binary DXF") || head.StartsWith("AC10"))
            throw new NotSupportedException("Binary DXF and DWG files are not supported by this stand-in: " + path);
        string text;
        try
        {
            text = new UTF8Encoding(false, true).GetString(bytes);
        }
        catch (DecoderFallbackException)
        {
            text = new string(bytes.Select(b => (char)b).ToArray());   // ANSI, read as Latin-1
        }
        string[] lines = text.Split('\n');
        var groups = new List<KeyValuePair<int, string>>();
        for (int k = 0; k + 1 < lines.Length; k += 2)
        {
            if (!int.TryParse(lines[k].Trim(' ', '\t', '\r', '\uFEFF'), out int code))
                throw new InvalidDataException("Not an ASCII DXF file (line " + (k + 1) + "): " + path);
            groups.Add(new KeyValuePair<int, string>(code, lines[k + 1].TrimEnd('\r')));
        }

        string section = null;
        CADBlock block = null;
        CADPolyLine poly = null;
        int i = groups.FindIndex(g => g.Key == 0), n = groups.Count;
        while (i >= 0 && i < n)
        {
            string type = groups[i].Value.Trim();
            int j = i + 1;
            while (j < n && groups[j].Key != 0) j++;
            var rec = groups.GetRange(i + 1, j - i - 1);
            i = j;
            if (type == "EOF")
                break;
            if (type == "SECTION" || type == "ENDSEC")
            {
                section = type == "SECTION" ? rec.FirstOrDefault(g => g.Key == 2).Value?.Trim() : null;
                continue;
            }
            if (section == "TABLES")
            {
                if (type == "LAYER" && rec.Any(g => g.Key == 2))
                {
                    CADLayer l = LayerByName(rec.First(g => g.Key == 2).Value.Trim());
                    foreach (var g in rec)
                    {
                        if (g.Key == 62) l.ColorIndex = CADEntity.I(g.Value);
                        if (g.Key == 70) l.Flags = CADEntity.I(g.Value);
                    }
                }
                continue;
            }
            if (section == "BLOCKS" && type == "BLOCK")
            {
                Apply(block = new CADBlock(), rec);
                Blocks.Add(block);
                continue;
            }
            if (type == "ENDBLK")
                block = null;
            if (type == "SEQEND" || type == "ENDBLK")
                poly = null;
            if (section != "ENTITIES" && block == null)
                continue;
            if (type == "VERTEX")
            {
                var v = new CADVertex();
                Apply(v, rec);
                poly?.Entities.Add(v);
                continue;
            }
            CADEntity e = Create(type);
            if (e == null)
                continue;
            Apply(e, rec);
            poly = type == "POLYLINE" ? (CADPolyLine)e : null;
            if (block != null)
                block.Entities.Add(e);
            else if (!e.PaperSpace)
                Entities.Add(e);
        }
        foreach (CADEntity e in Entities.Concat(Blocks.SelectMany(b => b.Entities)))
            e.Finish();
    }
}
