/*
 * Reads a point file, decoded as UTF-8, into a Norbetia2 Project named after the file. ImportAsync
 * walks the text line by line and splits each line on '|' and ':'. Rows whose first field starts
 * with "L" become a line of two new vertices joined by one segment; every other row becomes a
 * point with a vertex, an optional label from the first field and a PUNKTSPEICHER attribute.
 * IstGültigeImportDateiAsync only checks that the text and its first line are not blank.
 * ImportAsync must be called before Dispose, which drops the text.
 */
using PELNOMEX.ImEx.Norbetia2;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace NorbeTia.Datenbank.Datenaustausch.NorbeTia1
{
    public class PktNorbetia1Import : IFileImport
    {
        private string Projektname;
        private string dataString;

        public void Dispose()
        {
            dataString = null;
        }
        /// <summary>
        /// Point rows are parsed with de-DE numbers, where ',' is the decimal sign and '.' a group
        /// separator, so "1234,56" gives 1234.56 but "1234.56" gives 123456. Line rows use en-US,
        /// where '.' is the decimal sign.
        /// </summary>
        private System.Globalization.CultureInfo kultur = System.Globalization.CultureInfo.CreateSpecificCulture("de-DE");
        private System.Globalization.CultureInfo kultur2 = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");

        public PktNorbetia1Import(string Projektname, byte[] b)
        {
            // Only the file name without folder and extension is kept, so "A7.pkt" names the
            // project "A7".
            this.Projektname = Path.GetFileNameWithoutExtension(Projektname);
            dataString = System.Text.Encoding.UTF8.GetString(b);
        }

        public async Task<PELNOMEX.ImEx.Norbetia2.Project> ImportAsync()
        {
            var projekt = new Project();

            projekt.ProjectSettings = new PELNOMEX.ImEx.Norbetia2.ProjectSettings();
            projekt.ProjectSettings.ProjectSetting = new List<ProjectSetting>();

            projekt.Name = this.Projektname;
            // The project name doubles as the Meta~Auftragsnummer setting.
            projekt.ProjectSettings.ProjectSetting.Add(new PELNOMEX.ImEx.Norbetia2.ProjectSetting("Meta~Auftragsnummer", projekt.Name));

            using (var dataStreamReader = new StringReader(dataString))
            {
                while (dataStreamReader.Peek() != -1)
                {
                    var Line1 = await dataStreamReader.ReadLineAsync();

                    if (!string.IsNullOrWhiteSpace(Line1))
                    {
                        // Any line shorter than 30 characters is skipped, whatever fields it has.
                        if (Line1.Length < 30)
                        {
                            continue;
                        }

                        List<string> ParseList = new List<string>();

                        // Splitting on each of '|', ':' and '|' splits on either character. Empty
                        // fields, such as an empty remark, are kept so the fields keep their positions.
                        foreach (var parseItem in Line1.Split("|:|".ToCharArray()))
                        {
                            // "P1|10|20|30" gives the fields P1, 10, 20 and 30. A ':' inside a
                            // field splits that field as well and shifts every later field.
                            ParseList.Add(parseItem);
                        }

                        // A row with fewer than 4 fields, such as a heading, is skipped.
                        if (ParseList.Count < 4)
                        {
                            continue;
                        }

                        // Any first field starting with "L", including a point remark such as
                        // "L5", marks a line row.
                        if (ParseList[0].StartsWith("L"))
                        {
                            Vertex Vertex1 = new Vertex();

                            string myString = ParseList[1];

                            // Fields 1 and 2 each hold one end in fixed columns: East in
                            // characters 0 to 11 and North in characters 13 to 23. For example,
                            // "123456.78901 5432109.876" gives East 123456.78901 and North
                            // 5432109.876.
                            Vertex1.East = double.Parse(myString.Substring(0, 12), this.kultur2.NumberFormat);
                            Vertex1.North = double.Parse(myString.Substring(13, 11), this.kultur2.NumberFormat);
                            // Both ends become new vertices every time, even where a row shares an
                            // end with another line.
                            projekt.Objects.Vertices.Add(Vertex1);

                            Vertex Vertex2 = new Vertex();
                            myString = ParseList[2];
                            Vertex2.East = double.Parse(myString.Substring(0, 12), this.kultur2.NumberFormat);
                            Vertex2.North = double.Parse(myString.Substring(13, 11), this.kultur2.NumberFormat);
                            projekt.Objects.Vertices.Add(Vertex2);

                            var MySegment = new Segment();
                            MySegment.StartVertexId = Vertex1.Id;
                            MySegment.EndVertexId = Vertex2.Id;
                            projekt.Objects.Segments.Add(MySegment);

                            var MyLinestring = new LineString();
                            MyLinestring.SegmentList.Add(new SegmentId(MySegment.Id));

                            projekt.Objects.LineStrings.Add(MyLinestring);
                            continue;
                        }
                        else
                        {
                            // Fields 0 to 3 are the remark, East, North and height; the height
                            // status is always empty.
                            string Bemerkung = ParseList[0];
                            string Höhenstatus = "";

                            double East = double.Parse(ParseList[1], this.kultur.NumberFormat);
                            double North = double.Parse(ParseList[2], this.kultur.NumberFormat);
                            double Height = double.NaN;

                            Height = double.Parse(ParseList[3], this.kultur.NumberFormat);

                            var Point = new PELNOMEX.ImEx.Norbetia2.Point();
                            var Vertex = new PELNOMEX.ImEx.Norbetia2.Vertex(East, North, Height, Bemerkung, Höhenstatus);
                            Point.VertexId = Vertex.Id;
                            projekt.Objects.Vertices.Add(Vertex);

                            PointLabel myPointLabel = null;
                            
                            // Only a non-empty remark yields a point label, which is named after
                            // the remark.
                            if( string.IsNullOrEmpty(Bemerkung) == false )
                             {
                                    myPointLabel = new PointLabel();
                                    Point.PointLabelId = myPointLabel.Id;
                                    myPointLabel.Name = Bemerkung;
                                    projekt.Objects.PointLabels.Add(myPointLabel);
                            }
                            
                            // Every imported point is marked with the attribute PUNKTSPEICHER set
                            // to "1".
                            Point.Attributes.Add(new PELNOMEX.ImEx.Norbetia2.Attribute("PUNKTSPEICHER", "1"));
                            projekt.Objects.Points.Add(Point);

                        }
                    }
                }


                return projekt;
            }
            
        }


        /// <summary>
        /// Checks only that the text is not blank and that its first line is not blank. The format
        /// itself is not checked, and a file whose first line is empty is rejected even if later
        /// lines hold points.
        /// </summary>
        public async Task<bool> IstGültigeImportDateiAsync()
        {
            return await Task.Run(() =>
            {
                string Linie1;

                if (string.IsNullOrWhiteSpace(dataString))
                {
                    return false;
                }

                using (var dataStreamReader = new StringReader(dataString))
                {
                    Linie1 = dataStreamReader.ReadLine();
                }

                if (string.IsNullOrWhiteSpace(Linie1))
                {
                    return false;
                }

                return true;

            });
        }

    }
}
