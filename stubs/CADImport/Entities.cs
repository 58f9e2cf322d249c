// Stand-in for the CAD library that src/CADImporter2D calls (namespace CADImport), written from the
// importer's calls: the entity classes it reads, each reading and writing its own DXF groups and
// giving its outline as points. Not the vendor's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CADImport;

public abstract class CADEntity
{
    internal DPoint[] P = new DPoint[4];   // groups 10..13 (x), 20..23 (y), 30..33 (z)
    internal int Seen;                      // bit i: group 1i read
    internal int ColorIndex = 256, TrueColor = -1;
    internal bool PaperSpace;

    public abstract EntityType EntType { get; }
    public CADLayer Layer { get; set; }
    public DPoint Point { get => P[0]; set => P[0] = value; }

    internal virtual string DxfName => EntType.ToString();

    internal static double D(string v) => double.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture);
    internal static int I(string v) => (int)D(v);

    internal static void Coord(ref DPoint p, int code, double v)
    {
        if (code < 20) p.X = v;
        else if (code < 30) p.Y = v;
        else p.Z = v;
    }

    /// <summary>One DXF group of this entity (layer and colour are read by the reader).</summary>
    internal virtual void Group(int code, string v)
    {
        if (code >= 10 && code < 40 && code % 10 < 4)
        {
            Coord(ref P[code % 10], code, D(v));
            Seen |= 1 << (code % 10);
        }
    }

    /// <summary>After reading: build the outline point lists.</summary>
    internal virtual void Finish()
    {
    }

    internal virtual void Write(DxfOut w)
    {
    }

    /// <summary>Outline as polylines in the entity's own coordinates (for drawing and extents).</summary>
    internal virtual void Paths(List<DPoint[]> paths)
    {
    }

    internal static DPoint[] Path(List<DPoint> pts, bool closed) =>
        closed && pts.Count > 0 ? pts.Concat(new[] { pts[0] }).ToArray() : pts.ToArray();

    /// <summary>Points on an arc round c, radius r, from angle a0 sweeping da (radians).</summary>
    internal static IEnumerable<DPoint> ArcPoints(DPoint c, double r, double a0, double da)
    {
        int n = Math.Max(2, (int)Math.Ceiling(Math.Abs(da) / (Math.PI / 32)));
        for (int i = 0; i <= n; i++)
        {
            double a = a0 + da * i / n;
            yield return new DPoint(c.X + r * Math.Cos(a), c.Y + r * Math.Sin(a), c.Z);
        }
    }
}

public class CADCustomVertex : CADEntity
{
    public override EntityType EntType => EntityType.VERTEX;
}

public class CADVertex : CADCustomVertex
{
    internal double Bulge;

    internal override void Group(int code, string v)
    {
        if (code == 42) Bulge = D(v);
        else base.Group(code, v);
    }
}

public class CADPoint : CADCustomVertex
{
    public override EntityType EntType => EntityType.POINT;
    internal override void Write(DxfOut w) => w.P(10, Point);
    internal override void Paths(List<DPoint[]> paths) => paths.Add(new[] { Point });
}

public class CADLine : CADEntity
{
    public override EntityType EntType => EntityType.LINE;
    public DPoint Point1 { get => P[1]; set => P[1] = value; }
    public CADCollection<DPoint> DottedSingPts { get; } = new CADCollection<DPoint>();

    internal override void Finish()
    {
        DottedSingPts.Clear();
        DottedSingPts.Add(Point);
        DottedSingPts.Add(Point1);
    }

    internal override void Write(DxfOut w)
    {
        w.P(10, Point);
        w.P(11, Point1);
    }

    internal override void Paths(List<DPoint[]> paths) => paths.Add(new[] { Point, Point1 });
}

public class CADXLine : CADLine
{
    public override EntityType EntType => EntityType.XLINE;
}

public class CADSolid : CADEntity
{
    public override EntityType EntType => EntityType.SOLID;
    public DPoint Point1 { get => P[1]; set => P[1] = value; }
    public DPoint Point2 { get => P[2]; set => P[2] = value; }
    public DPoint Point3 { get => P[3]; set => P[3] = value; }

    internal override void Finish()
    {
        if ((Seen & 8) == 0) P[3] = P[2];
    }

    internal override void Write(DxfOut w)
    {
        for (int i = 0; i < 4; i++) w.P(10 + i, P[i]);
    }

    // a SOLID's corners go 1, 2, 4, 3 round its outline
    internal override void Paths(List<DPoint[]> paths) => paths.Add(new[] { P[0], P[1], P[3], P[2], P[0] });
}

public class CAD3dFace : CADSolid
{
    public override EntityType EntType => EntityType.FACE3D;
    internal override string DxfName => "3DFACE";
    internal override void Paths(List<DPoint[]> paths) => paths.Add(new[] { P[0], P[1], P[2], P[3], P[0] });
}

public class CADCircle : CADEntity
{
    public override EntityType EntType => EntityType.CIRCLE;
    public double Radius { get; set; }
    /// <summary>The outline as segment pairs (p0, p1, p1, p2, ...).</summary>
    public CADCollection<DPoint> DottedSingPoints { get; } = new CADCollection<DPoint>();

    internal virtual double Start => 0;
    internal virtual double Sweep => 2 * Math.PI;

    internal override void Group(int code, string v)
    {
        if (code == 40) Radius = D(v);
        else base.Group(code, v);
    }

    internal override void Finish()
    {
        DottedSingPoints.Clear();
        DPoint[] pts = ArcPoints(Point, Radius, Start, Sweep).ToArray();
        for (int i = 0; i + 1 < pts.Length; i++)
        {
            DottedSingPoints.Add(pts[i]);
            DottedSingPoints.Add(pts[i + 1]);
        }
    }

    internal override void Write(DxfOut w)
    {
        w.P(10, Point);
        w.W(40, Radius);
    }

    internal override void Paths(List<DPoint[]> paths)
    {
        for (int i = 0; i + 1 < DottedSingPoints.Count; i += 2)
            paths.Add(new[] { DottedSingPoints[i], DottedSingPoints[i + 1] });
    }
}

public class CADArc : CADCircle
{
    public override EntityType EntType => EntityType.ARC;
    /// <summary>Degrees, counter-clockwise from StartAngle to EndAngle.</summary>
    public double StartAngle { get; set; }
    public double EndAngle { get; set; }

    internal override double Start => StartAngle * Math.PI / 180;
    internal override double Sweep
    {
        get
        {
            double s = (EndAngle - StartAngle) % 360;
            return (s <= 0 ? s + 360 : s) * Math.PI / 180;
        }
    }

    internal override void Group(int code, string v)
    {
        if (code == 50) StartAngle = D(v);
        else if (code == 51) EndAngle = D(v);
        else base.Group(code, v);
    }

    internal override void Write(DxfOut w)
    {
        base.Write(w);
        w.W(50, StartAngle);
        w.W(51, EndAngle);
    }
}

public class CADEllipse : CADEntity
{
    internal double P0, P1 = 2 * Math.PI;   // groups 41, 42 (radians)

    public override EntityType EntType => EntityType.ELIPSE;
    internal override string DxfName => "ELLIPSE";
    /// <summary>Half the major axis; the minor one is Radius * Ratio.</summary>
    public double Radius => Math.Sqrt(P[1].X * P[1].X + P[1].Y * P[1].Y);
    public double Ratio { get; set; } = 1;
    /// <summary>Major axis direction, radians.</summary>
    public double Angle => Math.Atan2(P[1].Y, P[1].X);
    /// <summary>Parameters in degrees; EndParam &gt; StartParam.</summary>
    public double StartParam => P0 * 180 / Math.PI;
    public double EndParam => (P1 <= P0 ? P1 + 2 * Math.PI : P1) * 180 / Math.PI;
    public double StartAngle => StartParam;
    public double EndAngle => EndParam;
    public CADCollection<DPoint> DottedSingPoints { get; } = new CADCollection<DPoint>();

    internal override void Group(int code, string v)
    {
        if (code == 40) Ratio = D(v);
        else if (code == 41) P0 = D(v);
        else if (code == 42) P1 = D(v);
        else base.Group(code, v);
    }

    internal override void Finish()
    {
        DottedSingPoints.Clear();
        double c = Math.Cos(Angle), s = Math.Sin(Angle), r = Radius;
        foreach (DPoint u in ArcPoints(new DPoint(), 1, P0, (EndParam - StartParam) * Math.PI / 180))
        {
            double x = r * u.X, y = r * Ratio * u.Y;
            DottedSingPoints.Add(new DPoint(Point.X + x * c - y * s, Point.Y + x * s + y * c, Point.Z));
        }
    }

    internal override void Write(DxfOut w)
    {
        w.P(10, Point);
        w.P(11, P[1]);
        w.W(40, Ratio);
        w.W(41, P0);
        w.W(42, P1);
    }

    internal override void Paths(List<DPoint[]> paths) => paths.Add(DottedSingPoints.ToArray());
}

/// <summary>POLYLINE: its CADVertex entities; LWPOLYLINE derives from it.</summary>
public class CADPolyLine : CADEntity
{
    internal int Flags;

    public override EntityType EntType => EntityType.POLYLINE;
    public CADCollection<CADEntity> Entities { get; } = new CADCollection<CADEntity>();
    public int Count => Entities.Count;
    public bool Closed => (Flags & 1) != 0;
    /// <summary>The vertices with bulges as arcs; the closing point is not repeated.</summary>
    public CADCollection<DPoint> DottedSingPoints { get; } = new CADCollection<DPoint>();

    internal override void Group(int code, string v)
    {
        if (code == 70) Flags = I(v);
        else base.Group(code, v);
    }

    internal override void Finish()
    {
        DottedSingPoints.Clear();
        var vs = Entities.Cast<CADVertex>().ToList();
        for (int i = 0; i < vs.Count; i++)
        {
            DottedSingPoints.Add(vs[i].Point);
            if (vs[i].Bulge == 0 || (i == vs.Count - 1 && !Closed))
                continue;
            DPoint a = vs[i].Point, b = vs[(i + 1) % vs.Count].Point;
            double th = 4 * Math.Atan(vs[i].Bulge), dx = b.X - a.X, dy = b.Y - a.Y;
            double r = Math.Sqrt(dx * dx + dy * dy) / (2 * Math.Sin(th / 2));
            double ca = Math.Atan2(dy, dx) + Math.PI / 2 - th / 2;
            var c = new DPoint(a.X + r * Math.Cos(ca), a.Y + r * Math.Sin(ca), a.Z);
            var arc = ArcPoints(c, Math.Abs(r), Math.Atan2(a.Y - c.Y, a.X - c.X), th).ToList();
            DottedSingPoints.AddRange(arc.Skip(1).Take(arc.Count - 2));
        }
    }

    internal override void Write(DxfOut w)
    {
        w.W(66, 1);
        w.P(10, new DPoint());
        w.W(70, Flags);
        foreach (CADVertex v in Entities)
        {
            w.W(0, "VERTEX");
            w.W(8, Layer?.Name ?? "0");
            w.P(10, v.Point);
            if (v.Bulge != 0) w.W(42, v.Bulge);
        }
        w.W(0, "SEQEND");
        w.W(8, Layer?.Name ?? "0");
    }

    internal override void Paths(List<DPoint[]> paths) => paths.Add(Path(DottedSingPoints, Closed));
}

public class CADLWPolyLine : CADPolyLine
{
    internal double Elevation;

    public override EntityType EntType => EntityType.LWPOLYLINE;

    internal override void Group(int code, string v)
    {
        CADVertex last = Entities.Count > 0 ? (CADVertex)Entities[Entities.Count - 1] : null;
        if (code == 10) Entities.Add(new CADVertex { Point = new DPoint(D(v), 0, Elevation), Layer = Layer });
        else if ((code == 20 || code == 42) && last != null) last.Group(code, v);
        else if (code == 38) Elevation = D(v);
        else base.Group(code, v);
    }

    internal override void Finish()
    {
        foreach (CADVertex v in Entities) v.P[0].Z = Elevation;
        base.Finish();
    }

    internal override void Write(DxfOut w)
    {
        w.W(90, Entities.Count);
        w.W(70, Flags);
        if (Elevation != 0) w.W(38, Elevation);
        foreach (CADVertex v in Entities)
        {
            w.W(10, v.Point.X);
            w.W(20, v.Point.Y);
            if (v.Bulge != 0) w.W(42, v.Bulge);
        }
    }
}

/// <summary>SPLINE kept by its control points (fit points when it has none).</summary>
public class CADSpline : CADEntity
{
    internal int Flags, Degree = 3;
    internal List<double> Knots = new List<double>();
    internal List<DPoint> Controls = new List<DPoint>(), Fits = new List<DPoint>();

    public override EntityType EntType => EntityType.SPLINE;
    public bool Closed => (Flags & 1) != 0;
    public CADCollection<DPoint> DottedSingPoints { get; } = new CADCollection<DPoint>();

    internal override void Group(int code, string v)
    {
        List<DPoint> list = code % 10 == 0 ? Controls : code % 10 == 1 ? Fits : null;
        if (code == 70) Flags = I(v);
        else if (code == 71) Degree = I(v);
        else if (code == 40) Knots.Add(D(v));
        else if ((code == 10 || code == 11) && list != null) list.Add(new DPoint(D(v), 0, 0));
        else if (code >= 20 && code <= 31 && list != null && list.Count > 0)
        {
            DPoint p = list[list.Count - 1];
            Coord(ref p, code, D(v));
            list[list.Count - 1] = p;
        }
    }

    /// <summary>
    /// Here the outline is the control polygon, or the fit points when there are no control points,
    /// joined by straight segments. Degree and knots are kept only for writing back. The library
    /// gives the evaluated curve.
    /// </summary>
    internal override void Finish()
    {
        DottedSingPoints.Clear();
        DottedSingPoints.AddRange(Controls.Count > 0 ? Controls : Fits);
    }

    internal override void Write(DxfOut w)
    {
        w.W(70, Flags);
        w.W(71, Degree);
        w.W(72, Knots.Count);
        w.W(73, Controls.Count);
        w.W(74, Fits.Count);
        foreach (double k in Knots) w.W(40, k);
        foreach (DPoint p in Controls) w.P(10, p);
        foreach (DPoint p in Fits) w.P(11, p);
    }

    internal override void Paths(List<DPoint[]> paths) => paths.Add(Path(DottedSingPoints, Closed));
}

/// <summary>TEXT (and, as CADMText, MTEXT): StartPoint, Height, Rotation (degrees), Box.</summary>
public class CADText : CADEntity
{
    internal double WidthFactor = 1, RefWidth;
    internal int HJust, VJust, Attach = 1;
    internal bool HasRotation;
    internal string Raw = "";

    public override EntityType EntType => EntityType.TEXT;
    public string Text { get; set; } = "";
    public bool IsUnicodeText => Text.Any(ch => ch > 127);
    public string UnicodeText => Text;
    public DPoint StartPoint { get => P[0]; set => P[0] = value; }
    public double Height { get; set; } = 1;
    public float Rotation { get; set; }
    /// <summary>The text's box before rotation, StartPoint at the first baseline's left (TEXT).</summary>
    public DRect Box { get; private set; }

    internal string[] Lines => Text.Split('\n');
    internal double LinePitch => Lines.Length > 1 ? Height * 5 / 3 : Height;

    internal override void Group(int code, string v)
    {
        switch (code)
        {
            case 1:
            case 3: Raw += v; break;
            case 40: Height = D(v); break;
            case 41: if (this is CADMText) RefWidth = D(v); else WidthFactor = D(v); break;
            case 50: Rotation = (float)D(v); HasRotation = true; break;
            case 71: Attach = I(v); break;
            case 72: HJust = I(v); break;
            case 73: VJust = I(v); break;
            default: base.Group(code, v); break;
        }
    }

    internal override void Finish()
    {
        string t = Regex.Replace(Raw, @"\\U\+([0-9A-Fa-f]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        t = Regex.Replace(t, "%%[dpcuo]", m => "dpc".IndexOf(char.ToLower(m.Value[2])) is int k && k >= 0 ? "\u00B0\u00B1\u00D8"[k].ToString() : "", RegexOptions.IgnoreCase);
        Text = Clean(t);
        // Width is estimated, not measured from a font as the library does: 0.6 × Height for each
        // character of the longest line, times the width factor. So "ABCD" at Height 2.5 is 4 ×
        // 2.5 × 0.6 = 6 wide. The height is Height plus one LinePitch for each further line.
        double w = Lines.Max(l => l.Length) * Height * 0.6 * WidthFactor, h = Height + LinePitch * (Lines.Length - 1);
        if (RefWidth > 0) w = Math.Max(w, RefWidth);
        // For TEXT, Attach stays 1, so left is 0 and the box top is Height above StartPoint.
        // Groups 72 and 73 and the alignment point never move the box, unlike the library, which
        // places justified text from the alignment point. For MTEXT, attachment 5 gives left =
        // -w/2 and top = h/2, since (5 - 1) % 3 = 1 and (5 - 1) / 3 = 1.
        double left = -((Attach - 1) % 3) * w / 2, top = this is CADMText ? (Attach - 1) / 3 * h / 2 : Height;
        Box = new DRect(Point.X + left, Point.Y + top, Point.X + left + w, Point.Y + top - h);
    }

    internal virtual string Clean(string t) => t;

    /// <summary>A point given in the text's unrotated frame (relative to StartPoint), rotated.</summary>
    internal DPoint Rot(double dx, double dy)
    {
        double a = Rotation * Math.PI / 180, c = Math.Cos(a), s = Math.Sin(a);
        return new DPoint(Point.X + dx * c - dy * s, Point.Y + dx * s + dy * c, Point.Z);
    }

    internal DPoint[] Corners()
    {
        double l = Box.Left - Point.X, r = Box.Right - Point.X, t = Box.Top - Point.Y, b = Box.Bottom - Point.Y;
        return new[] { Rot(l, t), Rot(r, t), Rot(r, b), Rot(l, b) };
    }

    /// <summary>Each line with the left end of its baseline.</summary>
    internal IEnumerable<KeyValuePair<string, DPoint>> Baselines()
    {
        string[] lines = Lines;
        for (int k = 0; k < lines.Length; k++)
            yield return new KeyValuePair<string, DPoint>(lines[k],
                Rot(Box.Left - Point.X, Box.Top - Point.Y - Height - k * LinePitch));
    }

    internal static string Encode(string t)
    {
        var sb = new StringBuilder();
        foreach (char ch in t)
            sb.Append(ch > 126 ? "\\U+" + ((int)ch).ToString("X4") : ch == '\n' ? "\\P" : ch.ToString());
        return sb.ToString();
    }

    internal override void Write(DxfOut w)
    {
        w.P(10, Point);
        w.W(40, Height);
        w.W(1, Encode(Text));
        if (Rotation != 0) w.W(50, Rotation);
        if (WidthFactor != 1) w.W(41, WidthFactor);
        if (HJust != 0) w.W(72, HJust);
        if (VJust != 0) w.W(73, VJust);
        if ((Seen & 2) != 0) w.P(11, P[1]);
    }
}

public class CADMText : CADText
{
    public override EntityType EntType => EntityType.MTEXT;

    internal override void Finish()
    {
        if (!HasRotation && (Seen & 2) != 0)
            Rotation = (float)(Math.Atan2(P[1].Y, P[1].X) * 180 / Math.PI);
        base.Finish();
    }

    // MTEXT inline formatting: paragraphs become new lines, other codes and braces go
    internal override string Clean(string t)
    {
        t = t.Replace("\\P", "\n").Replace("\\~", " ");
        t = Regex.Replace(t, @"\\[ACcFfHhQqTtWp][^;]*;|\\[LlOoKkNX]", "");
        t = Regex.Replace(t, @"\\S([^^;]*)\^([^;]*);", "$1/$2");
        t = Regex.Replace(t, @"(?<!\\)[{}]", "");
        return t.Replace("\\{", "{").Replace("\\}", "}").Replace("\\\\", "\\");
    }

    internal override void Write(DxfOut w)
    {
        w.P(10, Point);
        w.W(40, Height);
        if (RefWidth > 0) w.W(41, RefWidth);
        w.W(71, Attach);
        w.W(1, Encode(Text));
        if (Rotation != 0) w.W(50, Rotation);
    }
}

public class CADInsert : CADEntity
{
    internal string BlockName = "";
    internal DPoint Scale = new DPoint(1, 1, 1);
    internal double Rotation;

    public override EntityType EntType => EntityType.INSERT;

    internal override void Group(int code, string v)
    {
        if (code == 2) BlockName = v.Trim();
        else if (code >= 41 && code <= 43) Coord(ref Scale, (code - 40) * 10, D(v));
        else if (code == 50) Rotation = D(v);
        else base.Group(code, v);
    }

    /// <summary>Block coordinates to the insert's parent coordinates.</summary>
    internal CADMatrix Matrix(CADBlock b)
    {
        double a = Rotation * Math.PI / 180, c = Math.Cos(a), s = Math.Sin(a);
        var m = new CADMatrix { A = Scale.X * c, B = Scale.X * s, C = -Scale.Y * s, D = Scale.Y * c, Sz = Scale.Z };
        DPoint o = m.PtXMat(b.Point);
        m.E = Point.X - o.X;
        m.F = Point.Y - o.Y;
        m.Oz = Point.Z - o.Z;
        return m;
    }

    internal override void Write(DxfOut w)
    {
        w.W(2, BlockName);
        w.P(10, Point);
        if (Scale.X != 1) w.W(41, Scale.X);
        if (Scale.Y != 1) w.W(42, Scale.Y);
        if (Scale.Z != 1) w.W(43, Scale.Z);
        if (Rotation != 0) w.W(50, Rotation);
    }
}

public class CADBlock : CADEntity
{
    internal int Flags;

    public override EntityType EntType => EntityType.BLOCK;
    public string Name { get; set; } = "";
    public CADCollection<CADEntity> Entities { get; } = new CADCollection<CADEntity>();

    internal override void Group(int code, string v)
    {
        if (code == 2) Name = v.Trim();
        else if (code == 70) Flags = I(v);
        else base.Group(code, v);
    }
}

// Declared for the importer's switch; the DXF reader does not produce these.
public class CADLeader : CADEntity
{
    public override EntityType EntType => EntityType.LEADER;
    public CADCollection<DPoint> Fit { get; } = new CADCollection<DPoint>();
    public CADCollection<DPoint> Controls { get; } = new CADCollection<DPoint>();
    public int FitCount => Fit.Count;
    public int ControlCount => Controls.Count;
}

public class CADCurvePolygon : CADEntity
{
    public override EntityType EntType => EntityType.CURVEPOLYGON;
    public CADCollection<CADCollection<CAD2DPoint>> Boundaries { get; } = new CADCollection<CADCollection<CAD2DPoint>>();
}

public class CADHatch : CADCurvePolygon
{
    public override EntityType EntType => EntityType.HATCH;
    public CADCollection<DPoint> ParsedLines { get; } = new CADCollection<DPoint>();
}

public class CADDimension : CADEntity
{
    public override EntityType EntType => EntityType.DIMENSION;
}
