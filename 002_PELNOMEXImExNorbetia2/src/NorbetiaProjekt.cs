using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace PELNOMEX.ImEx.Norbetia2
{
	/// <summary>
	/// Base of every object that other objects refer to by Id. A new object gets the next free
	/// number, so importers can link objects by Id as they create them.
	/// </summary>
	public abstract class NorbeTia2ID
	{
		private static int _LetzteId;

		protected NorbeTia2ID()
		{
			Id = Interlocked.Increment(ref _LetzteId);
		}

		[XmlAttribute]
		public int Id { get; set; }
	}

	/// <summary>
	/// An object with free attributes (name and value).
	/// </summary>
	public abstract class ObjektBeschreibung : NorbeTia2ID
	{
		[XmlArray(Order = 100)]
		public List<Attribute> Attributes { get; set; } = new List<Attribute>();

		/// <summary>
		/// The value of the first attribute of that name, compared without case; null when there
		/// is none.
		/// </summary>
		public string GetAttributeValue(string Name)
		{
			return Attributes.FirstOrDefault(a => string.Equals(a.Name, Name, StringComparison.OrdinalIgnoreCase))?.Value;
		}
	}

	public class Attribute
	{
		public Attribute()
		{

		}

		public Attribute(string Name, string Value)
		{
			this.Name = Name;
			this.Value = Value;
		}

		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Value { get; set; }
	}

	/// <summary>
	/// A point: its coordinates are a Vertex, its number a PointLabel, both by Id.
	/// </summary>
	public class Point : ObjektBeschreibung
	{
		[XmlElement(Order = 1)]
		public int VertexId { get; set; }

		[XmlElement(Order = 2)]
		public int PointLabelId { get; set; }
	}

	/// <summary>
	/// A point number; Region goes before Name in the full number.
	/// </summary>
	public class PointLabel : NorbeTia2ID
	{
		public string Name { get; set; }

		public string Region { get; set; }
	}

	/// <summary>
	/// A line as a chain of segments, each named by its Id.
	/// </summary>
	public class LineString : ObjektBeschreibung
	{
		[XmlArray(Order = 1)]
		public List<SegmentId> SegmentList { get; set; } = new List<SegmentId>();
	}

	public class ProjectSettings
	{
		[XmlElement]
		public List<ProjectSetting> ProjectSetting { get; set; } = new List<ProjectSetting>();
	}

	public class ProjectObjects
	{
		public List<Vertex> Vertices { get; set; } = new List<Vertex>();

		public List<PointLabel> PointLabels { get; set; } = new List<PointLabel>();

		public List<Segment> Segments { get; set; } = new List<Segment>();

		public List<Point> Points { get; set; } = new List<Point>();

		public List<Text> Texts { get; set; } = new List<Text>();

		public List<LineString> LineStrings { get; set; } = new List<LineString>();
	}

	/// <summary>
	/// A project in the exchange form: settings and objects. A .g8m file is this class as XML,
	/// plain or as the first .xml/.g8m entry of a ZIP.
	/// </summary>
	public class Project
	{
		public string Name { get; set; }

		public ProjectSettings ProjectSettings { get; set; } = new ProjectSettings();

		public ProjectObjects Objects { get; set; } = new ProjectObjects();

		/// <summary>
		/// The file the project was read from, kept in the new project as raw import data.
		/// </summary>
		[XmlIgnore]
		public byte[] RAWDATA { get; set; }

		/// <summary>
		/// Symbol codes (SY.xml) that came with the project, or null.
		/// </summary>
		[XmlIgnore]
		public byte[] ImportParameterSyCode { get; set; }

		/// <summary>
		/// Symbol graphics (*.svg by file name) that came with the project.
		/// </summary>
		[XmlIgnore]
		public Dictionary<string, byte[]> ImportParameterSvgSymbole { get; set; } = new Dictionary<string, byte[]>();

		/// <summary>
		/// The order number (setting "Meta~Auftragsnummer"), else the name.
		/// </summary>
		public string GetProjektBezeichnung()
		{
			string ret = ProjectSettings?.ProjectSetting?.Where(s => s.Name == "Meta~Auftragsnummer").Select(s => s.Value).FirstOrDefault();
			if (string.IsNullOrWhiteSpace(ret)) ret = Name;
			return ret;
		}

		/// <summary>
		/// Reads a .g8m file. A ZIP holds the project as its first .xml or .g8m entry besides
		/// SY.xml, and may carry SY.xml and *.svg symbol files.
		/// </summary>
		public static Project LadenFürNorbetiaLT(byte[] Daten)
		{
			XmlSerializer ser = new XmlSerializer(typeof(Project));
			Project ret;
			if (Daten.Length > 1 && Daten[0] == 'P' && Daten[1] == 'K')
			{
				using (var ms = new MemoryStream(Daten))
				using (var zip = new ZipArchive(ms, ZipArchiveMode.Read))
				{
					var eintrag = zip.Entries.FirstOrDefault(e => (e.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) || e.Name.EndsWith(".g8m", StringComparison.OrdinalIgnoreCase)) && !e.Name.Equals("SY.xml", StringComparison.OrdinalIgnoreCase));
					if (eintrag == null) return null;
					using (var s = eintrag.Open())
						ret = (Project)ser.Deserialize(s);
					foreach (var e in zip.Entries)
					{
						if (e.Name.Equals("SY.xml", StringComparison.OrdinalIgnoreCase))
							ret.ImportParameterSyCode = Lesen(e);
						else if (e.Name.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
							ret.ImportParameterSvgSymbole[e.Name] = Lesen(e);
					}
				}
			}
			else
			{
				using (var ms = new MemoryStream(Daten))
					ret = (Project)ser.Deserialize(ms);
			}
			ret.RAWDATA = Daten;
			return ret;
		}

		private static byte[] Lesen(ZipArchiveEntry e)
		{
			using (var s = e.Open())
			using (var ms = new MemoryStream())
			{
				s.CopyTo(ms);
				return ms.ToArray();
			}
		}
	}
}
