// Stand-in for the CAD library that src/CADImporter2D calls (namespace
// CADImport.Export.DirectCADtoDXF), written from the importer's calls: CADtoDXF writes the drawing
// back as ASCII DXF. Not the vendor's code.
using System.IO;
using System.Text;

namespace CADImport.Export.DirectCADtoDXF;

public class CADtoDXF
{
    readonly CADImage image;

    public CADtoDXF(CADImage image)
    {
        this.image = image;
    }

    /// <summary>Written as $ACADVER; the groups written are the same for every version.</summary>
    public DWGVersion Version { get; set; } = DWGVersion.AC1015;

    /// <summary>Header, LAYER table, blocks and entities as ASCII DXF.</summary>
    public void SaveToFile(string path)
    {
        CADConverter conv = image.Converter;
        var w = new DxfOut();
        w.W(0, "SECTION");
        w.W(2, "HEADER");
        w.W(9, "$ACADVER");
        w.W(1, Version.ToString());
        w.W(9, "$EXTMIN");
        w.P(10, new DPoint(image.MinX, image.MinY, 0));
        w.W(9, "$EXTMAX");
        w.P(10, new DPoint(image.MaxX, image.MaxY, 0));
        w.W(0, "ENDSEC");
        w.W(0, "SECTION");
        w.W(2, "TABLES");
        w.W(0, "TABLE");
        w.W(2, "LAYER");
        w.W(70, conv.Layers.Count);
        foreach (CADLayer l in conv.Layers)
        {
            w.W(0, "LAYER");
            w.W(2, l.Name);
            w.W(70, l.Flags);
            w.W(62, l.ColorIndex);
        }
        w.W(0, "ENDTAB");
        w.W(0, "ENDSEC");
        w.W(0, "SECTION");
        w.W(2, "BLOCKS");
        foreach (CADBlock b in conv.Blocks)
        {
            w.W(0, "BLOCK");
            w.W(8, b.Layer?.Name ?? "0");
            w.W(2, b.Name);
            w.W(70, b.Flags);
            w.P(10, b.Point);
            w.W(3, b.Name);
            b.Entities.ForEach(w.Entity);
            w.W(0, "ENDBLK");
            w.W(8, b.Layer?.Name ?? "0");
        }
        w.W(0, "ENDSEC");
        w.W(0, "SECTION");
        w.W(2, "ENTITIES");
        conv.Entities.ForEach(w.Entity);
        w.W(0, "ENDSEC");
        w.W(0, "EOF");
        File.WriteAllText(path, w.ToString(), new UTF8Encoding(false));
    }

    public void Dispose()
    {
    }
}
