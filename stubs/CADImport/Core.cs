// Stand-in for the CAD library that src/CADImporter2D calls (namespace CADImport), written from the
// importer's calls: points, matrix, iteration parameters, colours, layers, the DXF group writer.
// Not the vendor's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;

namespace CADImport;

public enum EntityType
{
    LINE, XLINE, POINT, SOLID, ELIPSE, ARC, CIRCLE, SPLINE, LEADER, POLYLINE, LWPOLYLINE, TEXT,
    MTEXT, ATTRIB, HATCH, DIMENSION, FACE3D, CURVEPOLYGON, VERTEX, BLOCK, TRACE, INSERT
}

public enum DWGVersion { AC1009, AC1015, AC1018, AC1021, AC1024, AC1027, AC1032 }

public delegate bool CADEntityProc(CADEntity sender);

public class CADCollection<T> : List<T>
{
}

public struct DPoint
{
    public double X, Y, Z;

    public DPoint(double x, double y, double z)
    {
        X = x; Y = y; Z = z;
    }

    public static DPoint operator *(double k, DPoint p) => new DPoint(k * p.X, k * p.Y, k * p.Z);
    public static DPoint operator *(DPoint p, double k) => k * p;
    public static DPoint operator +(DPoint a, DPoint b) => new DPoint(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static DPoint operator -(DPoint a, DPoint b) => new DPoint(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public override string ToString() => "(" + X + "; " + Y + "; " + Z + ")";
}

public struct CAD2DPoint
{
    public double X, Y;

    public CAD2DPoint(double x, double y)
    {
        X = x; Y = y;
    }

    public static explicit operator DPoint(CAD2DPoint p) => new DPoint(p.X, p.Y, 0);
}

/// <summary>A rectangle with y up: Top &gt; Bottom.</summary>
public struct DRect
{
    public double Left, Top, Right, Bottom;

    public DRect(double left, double top, double right, double bottom)
    {
        Left = left; Top = top; Right = right; Bottom = bottom;
    }

    public double Width => Right - Left;
    public double Height => Top - Bottom;
}

/// <summary>2D affine transform (x' = A x + C y + E, y' = B x + D y + F), z scaled and moved.</summary>
public class CADMatrix
{
    internal double A = 1, B, C, D = 1, E, F, Sz = 1, Oz;

    public CADMatrix()
    {
    }

    /// <summary>Scale, then translate.</summary>
    public CADMatrix(DPoint scale, DPoint offset)
    {
        A = scale.X; D = scale.Y; Sz = scale.Z;
        E = offset.X; F = offset.Y; Oz = offset.Z;
    }

    public DPoint PtXMat(DPoint p) => new DPoint(A * p.X + C * p.Y + E, B * p.X + D * p.Y + F, Sz * p.Z + Oz);

    /// <summary>This transform followed by o.</summary>
    internal CADMatrix Then(CADMatrix o) => new CADMatrix
    {
        A = o.A * A + o.C * B, C = o.A * C + o.C * D, E = o.A * E + o.C * F + o.E,
        B = o.B * A + o.D * B, D = o.B * C + o.D * D, F = o.B * E + o.D * F + o.F,
        Sz = o.Sz * Sz, Oz = o.Sz * Oz + o.Oz
    };
}

/// <summary>Iteration state handed to the entity callbacks: the current matrix and INSERT.</summary>
public class CADIterate
{
    public CADMatrix matrix = new CADMatrix();
    public CADInsert insert;
    public float angle;
    public float xScale = 1, yScale = 1;
}

public class CADLayer
{
    public string Name { get; set; }
    internal int ColorIndex = 7;   // negative: layer off
    internal int Flags;
}

public static class CADConst
{
    /// <summary>Sets xScale, yScale and angle (degrees) from the matrix.</summary>
    public static void DoScale2D(ref CADIterate p)
    {
        CADMatrix m = p.matrix ?? new CADMatrix();
        p.xScale = (float)Math.Sqrt(m.A * m.A + m.B * m.B);
        p.yScale = (float)Math.Sqrt(m.C * m.C + m.D * m.D);
        p.angle = (float)(Math.Atan2(m.B, m.A) * 180 / Math.PI);
    }

    /// <summary>Colour of an entity: true colour, ACI index, BYLAYER (256) or BYBLOCK (0).</summary>
    public static Color EntColor(CADEntity e, CADInsert insert)
    {
        if (e.TrueColor >= 0)
            return Color.FromArgb(255, Color.FromArgb(e.TrueColor));
        int i = e.ColorIndex;
        if (i == 256)
            i = e.Layer != null ? e.Layer.ColorIndex : 7;
        else if (i == 0)
            return insert != null ? EntColor(insert, null) : Aci(7);
        return Aci(i);
    }

    /// <summary>AutoCAD Color Index to RGB: 1..9 exact, 10..249 by hue, 250..255 greys.</summary>
    internal static Color Aci(int i)
    {
        i = Math.Abs(i);
        switch (i)
        {
            case 1: return Color.Red;
            case 2: return Color.Yellow;
            case 3: return Color.Lime;
            case 4: return Color.Cyan;
            case 5: return Color.Blue;
            case 6: return Color.Magenta;
            case 8: return Color.FromArgb(128, 128, 128);
            case 9: return Color.FromArgb(192, 192, 192);
        }
        if (i >= 250 && i <= 255)
        {
            int g = (int)Math.Round(51 + (i - 250) * 40.8);
            return Color.FromArgb(g, g, g);
        }
        if (i < 10 || i > 249)
            return Color.White;
        // hue in steps of 15 degrees; value and saturation from the last digit
        double h = (i / 10 - 1) * 15 / 60.0, v = new[] { 1, 0.65, 0.5, 0.3, 0.15 }[(i % 10) / 2], s = i % 2 == 1 ? 0.5 : 1;
        Func<int, int> ch = n =>
        {
            double k = (n + h) % 6;
            return (int)(255 * (v - v * s * Math.Max(0, Math.Min(Math.Min(k, 4 - k), 1))));
        };
        return Color.FromArgb(ch(5), ch(3), ch(1));
    }
}

/// <summary>DXF group writer.</summary>
internal class DxfOut
{
    readonly StringBuilder sb = new StringBuilder();

    internal void W(int code, string v) => sb.Append(code.ToString().PadLeft(3)).Append("\r\n").Append(v).Append("\r\n");
    internal void W(int code, double v) => W(code, v.ToString("R", CultureInfo.InvariantCulture));
    internal void W(int code, int v) => W(code, v.ToString(CultureInfo.InvariantCulture));

    internal void P(int code, DPoint p)
    {
        W(code, p.X);
        W(code + 10, p.Y);
        W(code + 20, p.Z);
    }

    internal void Entity(CADEntity e)
    {
        W(0, e.DxfName);
        W(8, e.Layer?.Name ?? "0");
        if (e.ColorIndex != 256) W(62, e.ColorIndex);
        if (e.TrueColor >= 0) W(420, e.TrueColor);
        if (e.PaperSpace) W(67, 1);
        e.Write(this);
    }

    public override string ToString() => sb.ToString();
}
