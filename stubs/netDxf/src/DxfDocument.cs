// Stands in for netDxf (DxfDocument with Entities.Add and Save, Vector3, Entities.Point, Entities.Text), as
// 003 DXFExport calls it. Save writes a real ASCII DXF (AutoCAD R12 form: HEADER with $ACADVER, ENTITIES
// with one POINT or TEXT per entity added, on layer 0).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using netDxf.Entities;

namespace netDxf
{
    public struct Vector3
    {
        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class DrawingEntities
    {
        internal List<EntityObject> Liste { get; } = new List<EntityObject>();

        public void Add(EntityObject entity)
        {
            Liste.Add(entity);
        }
    }

    public class DxfDocument
    {
        public DrawingEntities Entities { get; } = new DrawingEntities();

        public bool Save(string file)
        {
            using (var w = new StreamWriter(file, false, new System.Text.UTF8Encoding(false)))
            {
                w.NewLine = "\r\n";
                Gruppe(w, 0, "SECTION");
                Gruppe(w, 2, "HEADER");
                Gruppe(w, 9, "$ACADVER");
                Gruppe(w, 1, "AC1009");
                Gruppe(w, 0, "ENDSEC");
                Gruppe(w, 0, "SECTION");
                Gruppe(w, 2, "ENTITIES");
                foreach (var e in Entities.Liste)
                    e.Schreiben(w);
                Gruppe(w, 0, "ENDSEC");
                Gruppe(w, 0, "EOF");
            }
            return true;
        }

        internal static void Gruppe(TextWriter w, int code, string wert)
        {
            w.WriteLine(code.ToString(CultureInfo.InvariantCulture).PadLeft(3));
            w.WriteLine(wert);
        }

        internal static void Gruppe(TextWriter w, int code, double wert)
        {
            Gruppe(w, code, wert.ToString("0.0###########", CultureInfo.InvariantCulture));
        }
    }
}

namespace netDxf.Entities
{
    public abstract class EntityObject
    {
        internal abstract void Schreiben(TextWriter w);

        internal static void PositionSchreiben(TextWriter w, Vector3 p)
        {
            DxfDocument.Gruppe(w, 10, p.X);
            DxfDocument.Gruppe(w, 20, p.Y);
            DxfDocument.Gruppe(w, 30, p.Z);
        }
    }

    public class Point : EntityObject
    {
        public Vector3 Position { get; set; }

        internal override void Schreiben(TextWriter w)
        {
            DxfDocument.Gruppe(w, 0, "POINT");
            DxfDocument.Gruppe(w, 8, "0");
            PositionSchreiben(w, Position);
        }
    }

    public class Text : EntityObject
    {
        public Text(string text, Vector3 position, double height)
        {
            Value = text;
            Position = position;
            Height = height;
        }

        public string Value { get; set; }
        public Vector3 Position { get; set; }
        public double Height { get; set; }

        internal override void Schreiben(TextWriter w)
        {
            DxfDocument.Gruppe(w, 0, "TEXT");
            DxfDocument.Gruppe(w, 8, "0");
            PositionSchreiben(w, Position);
            DxfDocument.Gruppe(w, 40, Height);
            DxfDocument.Gruppe(w, 1, Value ?? "");
        }
    }
}
