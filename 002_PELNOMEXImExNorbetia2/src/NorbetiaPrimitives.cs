/*
 * Defines data types that XmlSerializer turns into an export document: project settings,
 * representations, segments, vertices, and texts that carry display styles. Segment and SegmentId
 * write their own XML through IXmlSerializable, and the other types rely on serializer attributes
 * and element Order values. A text label is built by a chain of constructors, Text to
 * DisplayInformation to Style, which ends in one Section of key/value entries. Doubles in settings
 * and segments are written with the invariant culture, while other string values use the current
 * culture's ToString.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PELNOMEX.ImEx.Norbetia2
{
	public class ProjectSetting
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Type { get; set; }

		[XmlAttribute]
		public string Value { get; set; }

		public ProjectSetting()
		{

		}

		public ProjectSetting(string Name, object Value)
		{
			SetValue(Name, Value);
		}

		public ProjectSetting(string Name, string Type, string Value)
		{
			this.Name = Name;
			this.Type = Type;
			this.Value = Value;
		}

		/// <summary>
		/// Type is taken from the runtime type's full name. Only System.Double is formatted
		/// invariantly, so 1.5 is stored as "1.5" even under a German culture. A null Value throws
		/// at GetType.
		/// </summary>
		public void SetValue(string Name, object Value)
		{
			this.Name = Name;
			this.Type = Value.GetType().ToString();
			if (Type == "System.Double")
			{
				this.Value = ((double)Value).ToString(CultureInfo.InvariantCulture);
			}
			else
			{
				this.Value = Value.ToString();
			}
		}
	}
	
	
	
	public class Representations
	{
		[XmlElement(Order = 1)]
        public List<RepresentationClass> Representation { get; set; } = new List<RepresentationClass>();
	}

	[XmlRoot(ElementName = "Representation")]
	public class RepresentationClass
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
        public string Id { get; set; } = "1";
	}

	/// <summary>
	/// Links a start and an end vertex id. A curve is given either by an AdditionalVertexId above
	/// zero or by a nonzero Bulge.
	/// </summary>
	public class Segment : NorbeTia2ID, IXmlSerializable
	{
		public int StartVertexId { get; set; }

		public int EndVertexId { get; set; }

		public int AdditionalVertexId { get; set; }

		public double Bulge { get; set; }





		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// ReadOuterXml takes the whole element as a string and moves the reader past it, and the
		/// string is then parsed as its own document. If the Id attribute is missing, the int cast
		/// throws. An element that is absent leaves its property unchanged. If an element appears
		/// more than once, the last one wins.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			var mySeg = reader.ReadOuterXml();
			var y = XDocument.Parse(mySeg).Elements().First();
			this.Id = (int)y.Attribute("Id");

			foreach (var singlelaststandorte in y.Descendants("StartVertexId"))
				this.StartVertexId = int.Parse(singlelaststandorte.Value);
			foreach (var singlelaststandorte in y.Descendants("EndVertexId"))
				this.EndVertexId = int.Parse(singlelaststandorte.Value);

		    foreach (var singlelaststandorte in y.Descendants("Bulge"))
		        this.Bulge = double.Parse(singlelaststandorte.Value, CultureInfo.InvariantCulture);

		    foreach (var singlelaststandorte in y.Descendants("AdditionalVertexId"))
		        this.AdditionalVertexId = int.Parse(singlelaststandorte.Value);

		}

		/// <summary>
		/// When AdditionalVertexId is above zero, Bulge is never written. A Bulge of 0 is left out
		/// as well. Example: AdditionalVertexId 7 with Bulge 0.3 writes only the AdditionalVertexId
		/// element.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("Id", this.Id.ToString());
			writer.WriteElementString("StartVertexId", this.StartVertexId.ToString());
			writer.WriteElementString("EndVertexId", this.EndVertexId.ToString());
			if (this.AdditionalVertexId > 0)
			{
				writer.WriteElementString("AdditionalVertexId", this.AdditionalVertexId.ToString());
			}
			else
			{
				if (Bulge != 0)
				{
					writer.WriteElementString("Bulge", this.Bulge.ToString(CultureInfo.InvariantCulture));
				}
			}
		}

		/// <summary>
		/// Matches segments whose end vertices agree in either direction. If both have
		/// AdditionalVertexId above zero, those ids decide. Otherwise a zero bulge on either side
		/// counts as a match. Two nonzero bulges must be equal for the same direction, or negated
		/// when the direction is reversed. Example: 1→2 with bulge 0.5 matches 2→1 with bulge -0.5.
		/// A null Fremd throws.
		/// </summary>
		public bool istGleich(Segment Fremd)
		{
			bool Startgleich = this.StartVertexId == Fremd.StartVertexId & this.EndVertexId == Fremd.EndVertexId;
		    bool Startgendgleich = this.EndVertexId == Fremd.StartVertexId & this.StartVertexId == Fremd.EndVertexId;
		    if( Startgleich |  Startgendgleich )
		    {
		        if (AdditionalVertexId > 0 & Fremd.AdditionalVertexId > 0)
		        {
		            return AdditionalVertexId == Fremd.AdditionalVertexId;
		        }
		    }
            else
		    {
		        return false;
		    }

		    if (Bulge == 0 || Fremd.Bulge == 0)
		    {
		        return true;
		    }

		    return (Startgleich & Bulge == Fremd.Bulge) | (Startgendgleich & Bulge == Fremd.Bulge * (-1));
		}


	}

	/// <summary>
	/// XML form is the integer id as element text, plus an optional Reversed attribute.
	/// </summary>
	public class SegmentId : IXmlSerializable
	{
		public SegmentId()
		{

		}

		public SegmentId(int ID)
		{
			this.ID = ID;
		}

		[XmlIgnore]
		public bool Reversed { get; set; }
		[XmlIgnore]
		public int ID { get; set; }

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
            // Only the exact string "true" sets Reversed. The attribute must be read before
            // ReadElementContentAsInt moves past the element.
            Reversed = reader.GetAttribute("Reversed") == "true";
			ID = reader.ReadElementContentAsInt();
		}

		public void WriteXml(XmlWriter writer)
		{
			// Attributes must be written before the text content, so this check comes first.
			if(Reversed)
			{
				writer.WriteAttributeString("Reversed", "true");
			}
			writer.WriteString(ID.ToString());
		}
	}

    public class Text : ObjektBeschreibung
    {
        [XmlElement(Order = 1)]
        public int VertexId { get; set; }

        [XmlElement(Order = 101)]
        public DisplayInformation DisplayInformation { get; set; }

        public Text()
        {
            DisplayInformation = null;
        }

        /// <summary>
        /// Creates an annotation-type style from the angle in gon and the optional reference arrow.
        /// </summary>
        public Text(double WinkelInGon, TextPfeil BezugsPfeil)
        {
            DisplayInformation = new DisplayInformation(WinkelInGon, Style.eRotationsart.Annotation, BezugsPfeil);
        }
    }

    public class TextPfeil
    {
        public System.Drawing.PointF StartPunkt { get; set; }

        /// <summary>
        /// The string puts Y first and then X, in the form "Y,X;". ToString uses the current
        /// culture, so commas are swapped for dots. Example: X=3,5 and Y=7,25 under a German
        /// culture give "7.25,3.5;".
        /// </summary>
        public KeyValuePair getKeyValuePair()     
        {
            //Achtung: Norbetia verwendet komplett falsch Koordinaten punkte(näm. DrawingPointF), wie ein doppelter Y,X. siehe ReferenceLinePathWay im Beispielprojekt.
            return new KeyValuePair("ReferenceLinePathWay", @StartPunkt.Y.ToString().Replace(",", ".") + "," + StartPunkt.X.ToString().Replace(",", ".") + ";", false);
        }

    }

    public class TwoPointSymbol : ObjektBeschreibung
    {
        [XmlElement(Order = 1)]
        public int FirstVertexId { get; set; }

        [XmlElement(Order = 2)]
        public int SecondVertexId { get; set; }



    }

    /// <summary>
    /// The angle constructor adds exactly one Style to the default Representation.
    /// </summary>
    public class DisplayInformation
    {
        public Representation Representation { get; set; } = new Representation();

        public DisplayInformation()
        {

        }
        public DisplayInformation(double WinkelInGon, Style.eRotationsart RotationsArt, TextPfeil BezugsPfeil)
        {
            Style style = new Style(WinkelInGon, RotationsArt, BezugsPfeil);
            Representation.Styles.Add(style);
        }
    }

    public class Representation
    {
		[XmlAttribute]
        public int Id { get; set; }

        public List<Style> Styles { get; set; } = new List<Style>();
    }

    public class RepresentationID
    {
		[XmlAttribute]
        public int Id { get; set; }
    }

    public class RepresentationOfViewID
    {
		[XmlAttribute]
        public int Id { get; set; }
    }

    /// <summary>
    /// Defaults to Id 1 and the Annotation section type.
    /// </summary>
    public class Section
    {
		[XmlAttribute]
	    public int Id { get; set; } = 1;

	    public string SectionType { get; set; } = "Annotation";

	    public List<KeyValuePair> KeyValuePairs { get; set; } = new List<KeyValuePair>();
	}

	public class KeyValuePair
    {
        public KeyValuePair() : base()
        {

        }

        /// <summary>
        /// Type is the runtime type name, such as System.Int32 or System.Double. Value uses
        /// current-culture ToString, so 12.5 becomes "12,5" under a German culture.
        /// ConsiderScaleFactor is stored as "True" or "False". A null Value throws.
        /// </summary>
        public KeyValuePair(string Key, object Value, bool ConsiderScaleFactor)
        {
            this.Key = Key;
            Type = Value.GetType().ToString();
            this.Value = Value.ToString();
            this.ConsiderScaleFactor = ConsiderScaleFactor.ToString();
        }

		[XmlAttribute]
		public string Key { get; set; }

        [XmlAttribute]
        public string Type { get; set; }

		[XmlAttribute]
        public string Value { get; set; }

        [XmlAttribute]
        public string ConsiderScaleFactor { get; set; }
    }

    public class ScaleRange
    {
        [XmlAttribute]
        public int StartScale { get; set; }

        [XmlAttribute]
        public int EndScale { get; set; }
    }

    public class Style
    {
        public enum eRotationsart {Annotation, Block}
        /// <summary>
        /// Sets the same defaults as the property initializers: Id 1, an empty representation, a
        /// zero scale range and no sections.
        /// </summary>
        public Style()
        {
            Id = 1;
            Representation = new RepresentationID();
            ScaleRange = new ScaleRange();
            Sections = new List<Section>();
        }

        /// <summary>
        /// Always produces exactly one Section. The default branch is reached only by enum values
        /// cast from undefined integers.
        /// </summary>
        public Style(double WinkelInGon, eRotationsart Rotationsart, TextPfeil BezugsPfeil)
        {
            Id = 1;
            Representation = new RepresentationID();
            Representation.Id = 0;
            ScaleRange = new ScaleRange();
            ScaleRange.EndScale = 0;
            ScaleRange.StartScale = 0;
            Section section = new Section();
            switch (Rotationsart)
            {
                case eRotationsart.Annotation:
	                section.SectionType = "Annotation";
                    break;
                case eRotationsart.Block:
                    section.SectionType = "Block";
                    break;
                default:
                    section.SectionType = "Annotation";
                    break;
            }

            // Rotation entries are added only for a nonzero angle. RelativeAngle is the only entry
            // created here with ConsiderScaleFactor true.
            if (WinkelInGon != 0)
            {
                section.KeyValuePairs.Add(new KeyValuePair("Rotate", 3, false));
                section.KeyValuePairs.Add(new KeyValuePair("RelativeAngle", WinkelInGon, true));
            }

            if (BezugsPfeil != null)
            {
                // PointF.IsEmpty is true when both X and Y are 0, so an arrow starting at the
                // origin adds no reference line.
                if (!BezugsPfeil.StartPunkt.IsEmpty)
                {
                    section.KeyValuePairs.Add(new KeyValuePair("ReferenceLine",4,false));
                    section.KeyValuePairs.Add(BezugsPfeil.getKeyValuePair());
                }
            }



            Sections.Add(section);


        }
		[XmlAttribute]
        public int Id { get; set; } = 1;

		public RepresentationID Representation { get; set; } = new RepresentationID();

        public ScaleRange ScaleRange { get; set; } = new ScaleRange();

        public List<Section> Sections { get; set; } = new List<Section>();

		/// <summary>
		/// Neither constructor sets Action or RepresentationOfView, so both stay null unless
		/// assigned.
		/// </summary>
		public string Action { get; set; }

		public RepresentationOfViewID RepresentationOfView { get; set; }


    }

    /// <summary>
    /// Coordinates start as NaN, which marks them as unset. The point number, kind, country and arc
    /// vertex are kept out of the XML.
    /// </summary>
    public class Vertex : NorbeTia2ID
    {

        #region Properties



        public double East { get; set; } = double.NaN;

        public double North { get; set; } = double.NaN;

        public double Elevation { get; set; } = double.NaN;

        private string _Punktnummer;

		[XmlIgnore]
		public string Punktnummer
        {
            // Never returns null; an unset point number reads as an empty string.
            get
            {
                if (_Punktnummer == null)
                {
                    return string.Empty;
                }
                else
                {
                    return _Punktnummer;
                }
            }
            set
            {
                _Punktnummer = value;
            }
        }

        [XmlIgnore]
        public string PunktArt { get; set; } = "";

        [XmlIgnore]
        public string Land { get; set; } = "";

		[XmlIgnore]
		public Vertex BogenVertex { get; set; }

		#endregion

        #region Constructor

        public Vertex() : base()
        {

        }

        public override string ToString()
        {
            // Whitespace-only point numbers are treated as missing.
            if(!string.IsNullOrWhiteSpace(Punktnummer))
            {
                return Punktnummer;
            }
            else
            {
                return "ohne Punktnummer";
            }
        }

        /// <summary>
        /// An elevation of exactly 0 is treated as no elevation and stored as NaN. The
        /// five-argument constructor keeps 0 as given.
        /// </summary>
        public Vertex(double East, double North, double Elevation)
        {
            this.East = East;
            this.North = North;

            if (Elevation != 0)
            {
                this.Elevation = Elevation;
            }
            else
            {
                this.Elevation = double.NaN;
            }
            
        }

        public Vertex(double East, double North, double Elevation, string Punktnummer, string Punktart)
        {
            this.East = East;
            this.North = North;
            this.Elevation = Elevation;
            this.Punktnummer = Punktnummer;
            PunktArt = Punktart;

        }

        public Vertex(double East, double North)
        {
            this.East = East;
            this.North = North;
            this.Elevation = double.NaN;
        }

        #endregion


        /// <summary>
        /// Both coordinates must be strictly positive. NaN fails the comparison, so a default
        /// vertex is undefined, and so is any vertex at or below zero on either axis.
        /// </summary>
        public bool istDefiniert()
        {
            return East > 0 & North > 0;
        }

        /// <summary>
        /// Uses exact floating-point equality and ignores Elevation. A NaN coordinate never
        /// compares equal, so two default vertices are not considered the same.
        /// </summary>
        public bool istKoordinatenGleich(Vertex Item)
        {
            return this.East == Item.East && this.North == Item.North;
        }
    }
}
