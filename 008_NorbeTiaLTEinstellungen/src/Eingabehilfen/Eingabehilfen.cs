/*
 * Keeps the data-entry lookup lists in named collections of a LiteDB settings database and moves
 * legacy XML files into them. Laden must run first: it opens a key-value store on the given
 * connection, records the folder that holds the database file and binds ten collections.
 * DoXmlUpdate then looks in the "Eingabehilfen" subfolder of that folder. It parses each known XML
 * file with a matching reader, upserts the results, deletes the file and finally removes the
 * subfolder. Public static readers parse the same kinds of lists from byte arrays, log any parse
 * error and return the list built so far. GetObjektArtFürPnr maps a point number to an object type
 * by start index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

using IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb;
using static IXRITRA.Logging.SerilogExtension;

using NorbeTia.Datenbank;

using LiteDB;


namespace NorbeTiaLT.Einstellungen.Eingabehilfen
{
	/// <summary>
	/// Collection properties stay null until Laden binds them, so every other instance member
	/// except OA and GetObjektArtFürPnr depends on Laden having run.
	/// </summary>
	[Serializable]
	public class Eingabehilfen
	{
		/// <summary>
		/// Its db member is the LiteDB database from which Laden takes every collection.
		/// </summary>
		private GsLiteSchlüsselWertSpeicher speicher;
		/// <summary>
		/// Folder of the database file. DoXmlUpdate builds the "Eingabehilfen" and "Symbole" paths
		/// from it, and Path.Combine throws ArgumentNullException while it is still null.
		/// </summary>
		private string Ordner;

		/// <summary>
		/// ABM, DES, GST, KST and LST share one record type but live in separate collections.
		/// </summary>
		public ILiteCollection<EingabehilfeWertBezeichnung> ABM { get; private set; }
		public ILiteCollection<Eingabehilfe_Bemerkung> Bemerkung { get; private set; }
		public ILiteCollection<Eingabehilfe_SY> SY { get; private set; }
		public ILiteCollection<EingabehilfeWertBezeichnung> DES { get; private set; }
		public ILiteCollection<EingabehilfeWertBezeichnung> GST { get; private set; }
		public ILiteCollection<Eingabehilfe_HST> HST { get; private set; }
		public ILiteCollection<EingabehilfeWertBezeichnung> KST { get; private set; }
		public ILiteCollection<EingabehilfeWertBezeichnung> LST { get; private set; }
		/// <summary>
		/// Bound to the collection named "Eingabehilfe_Messtapel", while the import file is named
		/// "Meßstapel.xml".
		/// </summary>
		public ILiteCollection<Eingabehilfe_Meßstapel> Messtapel { get; private set; }
		public ILiteCollection<Eingabehilfe_RH_AH> RH { get; private set; }

		/// <summary>
		/// Held only in memory and not touched by Laden, so it starts empty and GetObjektArtFürPnr
		/// returns null until entries are added.
		/// </summary>
		public List<EingabehilfenObjektArt> OA { get; private set; } = new List<EingabehilfenObjektArt>();

		public void Laden(NorbeTiaEinstellungenLiteDB cn)
		{
			speicher = new GsLiteSchlüsselWertSpeicher(cn, "Eingabehilfen");
			// The cast sits outside the try, so a failure here propagates to the caller instead of
			// being logged.
			Ordner = Path.GetDirectoryName(((GsLiteDatabase)cn).DatabasePath);

			// If one GetCollection call throws, the collections assigned before it stay bound and
			// the rest remain null.
			try
			{
				// The name strings are the storage keys, so changing one binds to a different,
				// empty collection.
				ABM = speicher.db.GetCollection<EingabehilfeWertBezeichnung>("Eingabehilfe_ABM", BsonAutoId.ObjectId);
				DES = speicher.db.GetCollection<EingabehilfeWertBezeichnung>("Eingabehilfe_DES", BsonAutoId.ObjectId);
				GST = speicher.db.GetCollection<EingabehilfeWertBezeichnung>("Eingabehilfe_GST", BsonAutoId.ObjectId);
				HST = speicher.db.GetCollection<Eingabehilfe_HST>("Eingabehilfe_HST", BsonAutoId.ObjectId);
				KST = speicher.db.GetCollection<EingabehilfeWertBezeichnung>("Eingabehilfe_KST", BsonAutoId.ObjectId);
				LST = speicher.db.GetCollection<EingabehilfeWertBezeichnung>("Eingabehilfe_LST", BsonAutoId.ObjectId);
				Messtapel = speicher.db.GetCollection<Eingabehilfe_Meßstapel>("Eingabehilfe_Messtapel", BsonAutoId.ObjectId);
				RH = speicher.db.GetCollection<Eingabehilfe_RH_AH>("Eingabehilfe_RH", BsonAutoId.ObjectId);
				Bemerkung = speicher.db.GetCollection<Eingabehilfe_Bemerkung>("Eingabehilfe_Bemerkung", BsonAutoId.ObjectId);
				SY = speicher.db.GetCollection<Eingabehilfe_SY>("Eingabehilfe_SY", BsonAutoId.ObjectId);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Verschmelzen von Eingabehilfen");
			}
		}

		/// <summary>
		/// Each block follows the same pattern: the file is deleted only after all of its records
		/// have been upserted. The RH, HST and Meßstapel readers have no catch of their own, so
		/// their parse errors propagate out of this method. Their file and all later files then
		/// stay on disk. The other readers log the error and return an empty or partial list, and
		/// that file is still deleted.
		/// </summary>
		public void DoXmlUpdate()
		{
			Logger.TraceStart("DoXmlUpdate");

			string F1 = Path.Combine(Ordner, "Eingabehilfen", "ABM.xml");
			Logger.Debug("Import " + F1);
			if (File.Exists(F1))
			{
				foreach (var x in EingabehilfeWertBezeichnung(F1, "Bezeichnung", "ABM"))
				{
					ABM.Upsert(x);
				}

				File.Delete(F1);
			}

			F1 = Path.Combine(Ordner, "Eingabehilfen", "DES.xml");
			Logger.Debug("Import " + F1);
			if (File.Exists(F1))
			{
				foreach (var x in EingabehilfeWertBezeichnung(F1, "Bezeichnung", "DES"))
				{
					DES.Upsert(x);
				}

				File.Delete(F1);
			}

			F1 = Path.Combine(Ordner, "Eingabehilfen", "GST.xml");
			Logger.Debug("Import " + F1);
			if (File.Exists(F1))
			{
				foreach (var x in EingabehilfeWertBezeichnung(F1, "Bezeichnung", "GST"))
				{
					GST.Upsert(x);
				}

				File.Delete(F1);
			}

			F1 = Path.Combine(Ordner, "Eingabehilfen", "HST.xml");
			Logger.Debug("Import " + F1);
			if (File.Exists(F1))
			{
				foreach (var x in EingabehilfeWertHST(F1))
				{
					HST.Upsert(x);
				}

				File.Delete(F1);
			}

			F1 = Path.Combine(Ordner, "Eingabehilfen", "KST.xml");
			Logger.Debug("Import " + F1);
			if (File.Exists(F1))
			{
				foreach (var x in EingabehilfeWertBezeichnung(F1, "Bezeichnung", "KST"))
				{
					KST.Upsert(x);
				}

				File.Delete(F1);
			}

			F1 = Path.Combine(Ordner, "Eingabehilfen", "LST.xml");
			Logger.Debug("Import " + F1);
			if (File.Exists(F1))
			{
				foreach (var x in EingabehilfeWertBezeichnung(F1, "Bezeichnung", "LST"))
				{
					LST.Upsert(x);
				}

				File.Delete(F1);
			}

			// The file name uses ß, unlike the collection name bound in Laden.
			F1 = Path.Combine(Ordner, "Eingabehilfen", "Meßstapel.xml");
			Logger.Debug("Import " + F1);
			if (File.Exists(F1))
			{
				foreach (var x in EingabehilfeWertMesstapel(F1, "Bezeichnung"))
				{
					Messtapel.Upsert(x);
				}

				File.Delete(F1);
			}

			F1 = Path.Combine(Ordner, "Eingabehilfen", "RH.xml");
			Logger.Debug("Import " + F1);
			if (File.Exists(F1))
			{
				foreach (var x in EingabehilfeWertRH(F1))
				{
					RH.Upsert(x);
				}

				File.Delete(F1);

			}

			F1 = Path.Combine(Ordner, "Eingabehilfen", "Bemerkungen.xml");
			Logger.Debug("Import " + F1);
			if (File.Exists(F1))
			{
				foreach (var x in EingabehilfeWertBemerkungen(F1))
				{
					Bemerkung.Upsert(x);
				}

				File.Delete(F1);
			}

			F1 = Path.Combine(Ordner, "Eingabehilfen", "SY.xml");
			Logger.Debug("Import " + F1);
			if (File.Exists(F1))
			{
				// Passing the symbol folder makes the reader attach icon files to the items before
				// they are stored.
				foreach (var x in EingabehilfeWertSy(F1, Path.Combine(Ordner, "Symbole")))
				{
					SY.Upsert(x);
				}

				File.Delete(F1);
			}

			// The recursive delete also removes files in the subfolder that none of the blocks
			// above recognised.
			F1 = Path.Combine(Ordner, "Eingabehilfen");
			Logger.Debug("Lösche " + F1);
			if (Directory.Exists(F1))
			{
				Directory.Delete(F1, true);
			}
		}

		/// <summary>
		/// Each element whose local name starts with "Eingabehilfe" yields one record. The first
		/// descendant named by Bezeichnung gives the label, and the one named by Wert gives the
		/// number. For example,
		/// &lt;Eingabehilfe&gt;&lt;Bezeichnung&gt;Nord&lt;/Bezeichnung&gt;&lt;ABM&gt;3&lt;/ABM&gt;&lt;/Eingabehilfe&gt;
		/// with Wert "ABM" gives 3 and "Nord". A missing number gives 0, and a missing label gives
		/// null in place of the "" default.
		/// </summary>
		private List<EingabehilfeWertBezeichnung> EingabehilfeWertBezeichnung(string Datei, string Bezeichnung, string Wert)
		{
			List<EingabehilfeWertBezeichnung> dts = new List<EingabehilfeWertBezeichnung>();

			// A non-numeric value makes int.Parse throw FormatException. It is caught here, and
			// the records parsed before it are returned.
			try
			{
				if (File.Exists(Datei))
				{
					using (FileStream stream = File.OpenRead(Datei))
					{
						foreach (XElement dt in XDocument.Load(stream).Descendants().Where(x => x.Name.LocalName.StartsWith("Eingabehilfe")))
						{
							dts.Add(new EingabehilfeWertBezeichnung()
							{
								Bezeichnung = dt.Descendants().Where(x => x.Name.LocalName == Bezeichnung).Select(x => x.Value).FirstOrDefault(),
								Wert = dt.Descendants().Where(x => x.Name.LocalName == Wert).Select(x => int.Parse(x.Value)).FirstOrDefault()
							});
						}
					}
				}

				return dts;
			}
			catch (Exception ex)
			{
				Logger.Error(ex, Datei);
				return dts;
			}
		}

		/// <summary>
		/// Art must name a member of eArt, Höhe is parsed as decimal in the current culture, and
		/// Standard accepts only "true" or "false" in any case. A missing element passes null to
		/// the parser, which throws. There is no File.Exists check, so the caller's check is relied
		/// on.
		/// </summary>
		private List<Eingabehilfe_RH_AH> EingabehilfeWertRH(string Datei)
		{
			List<Eingabehilfe_RH_AH> RHs = new List<Eingabehilfe_RH_AH>();

			using (FileStream stream = File.OpenRead(Datei))
			{
				foreach (XElement dt in XDocument.Load(stream).Descendants().Where(x => x.Name.LocalName.StartsWith("Eingabehilfe")))
				{
					RHs.Add(new Eingabehilfe_RH_AH()
					{
						Art = (Eingabehilfe_RH_AH.eArt)Enum.Parse(typeof(Eingabehilfe_RH_AH.eArt), dt.Descendants().Where(x => x.Name.LocalName == "Art").Select(x => x.Value).FirstOrDefault()),
						Höhe = decimal.Parse(dt.Descendants().Where(x => x.Name.LocalName == "Höhe").Select(x => x.Value).FirstOrDefault()),
						Standard = bool.Parse(dt.Descendants().Where(x => x.Name.LocalName == "Standard").Select(x => x.Value).FirstOrDefault())
					});
				}
			}

			return RHs;
		}

		/// <summary>
		/// All three fields are plain strings, so a missing element only leaves that field null and
		/// cannot throw.
		/// </summary>
		private List<Eingabehilfe_HST> EingabehilfeWertHST(string Datei)
		{
			List<Eingabehilfe_HST> HSTs = new List<Eingabehilfe_HST>();

			if (File.Exists(Datei))
			{
				using (FileStream stream = File.OpenRead(Datei))
				{
					foreach (XElement dt in XDocument.Load(stream).Descendants().Where(x => x.Name.LocalName.StartsWith("Eingabehilfe")))
					{
						HSTs.Add(new Eingabehilfe_HST()
						{
							Bezeichnung = dt.Descendants().Where(x => x.Name.LocalName == "Bezeichnung").Select(x => x.Value).FirstOrDefault(),
							HST = dt.Descendants().Where(x => x.Name.LocalName == "HST").Select(x => x.Value).FirstOrDefault(),
							Undulationstabelle = dt.Descendants().Where(x => x.Name.LocalName == "Undulationstabelle").Select(x => x.Value).FirstOrDefault()
						});
					}
				}
			}

			return HSTs;
		}

		/// <summary>
		/// Unlike the element-scanning readers, XmlSerializer needs the whole document to match
		/// List&lt;Eingabehilfe_Bemerkung&gt;, whose default root element is
		/// ArrayOfEingabehilfe_Bemerkung. A mismatch throws InvalidOperationException, which is not
		/// caught here.
		/// </summary>
		private List<Eingabehilfe_Bemerkung> EingabehilfeWertBemerkungen(string Datei)
		{
			Logger.Verbose("Lade EingabehilfeWertBezeichnung Bemerkungen");

			List<Eingabehilfe_Bemerkung> itms = new List<Eingabehilfe_Bemerkung>();
			if (File.Exists(Datei))
			{
				using (FileStream fs = File.OpenRead(Datei))
				{
					XmlSerializer deserializer = new XmlSerializer(itms.GetType());
					itms = (List<Eingabehilfe_Bemerkung>)deserializer.Deserialize(fs);
				}
			}

			if (itms != null)
			{
				Logger.Debug(string.Format("Anzahl Bemerkungen geladen {0}", itms.Count()));
			}
			else
				Logger.Debug("Anzahl Bemerkungen geladen NULL");

			return itms;

		}

		/// <summary>
		/// NUL character references are stripped because XML 1.0 forbids that character and the
		/// deserializer would reject the document. The text is then handed on as UTF-8 bytes.
		/// </summary>
		private List<Eingabehilfe_SY> EingabehilfeWertSy(string Datei, string OrdnerDerSymbole)
		{
			List<Eingabehilfe_SY> itms = new List<Eingabehilfe_SY>();
			if (File.Exists(Datei))
			{
				string p = File.ReadAllText(Datei);
				p = p.Replace("&#x0;", String.Empty);
				itms.AddRange(EingabehilfeWertSy(System.Text.Encoding.UTF8.GetBytes(p), OrdnerDerSymbole));
			}
			return itms;

		}

		/// <summary>
		/// The default null folder skips icon lookup, so byte data from other sources yields items
		/// without icons. On a parse error the list stays empty, because it is only replaced on
		/// success.
		/// </summary>
		public static List<Eingabehilfe_SY> EingabehilfeWertSy(byte[] Data, string OrdnerDerSymbole = null)
		{
			Logger.Verbose("EingabehilfeWertSy");

			List<Eingabehilfe_SY> itms = new List<Eingabehilfe_SY>();
			try
			{
				using (MemoryStream fs = new MemoryStream(Data))
				{
					XmlSerializer deserializer = new XmlSerializer(typeof(List<Eingabehilfe_SY>));
					itms = (List<Eingabehilfe_SY>)deserializer.Deserialize(fs);

					if (OrdnerDerSymbole != null)
						itms = IconsNachladen(OrdnerDerSymbole, itms);
				}

				Logger.Information(string.Format("itms.Count() = {0}", itms.Count));
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "EingabehilfeWertSy(BYTE[])");
			}

			return itms;
		}

		/// <summary>
		/// Deserializes a whole List&lt;Eingabehilfe_HST&gt; document, unlike the file reader,
		/// which scans elements by name.
		/// </summary>
		public static List<Eingabehilfe_HST> Eingabehilfe_HST(byte[] Data, string OrdnerDerSymbole = null)
		{
			Logger.Verbose("Eingabehilfe_HST");

			List<Eingabehilfe_HST> itms = new List<Eingabehilfe_HST>();
			try
			{
				using (MemoryStream fs = new MemoryStream(Data))
				{
					XmlSerializer deserializer = new XmlSerializer(typeof(List<Eingabehilfe_HST>));
					itms = (List<Eingabehilfe_HST>)deserializer.Deserialize(fs);
				}

				Logger.Information(string.Format("itms.Count() = {0}", itms.Count));
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Eingabehilfe_HST(BYTE[])");
			}

			return itms;
		}

		/// <summary>
		/// Same element rules as the file-based overload, but it reads from memory and also logs
		/// the record count.
		/// </summary>
		public static List<EingabehilfeWertBezeichnung> EingabehilfeWertBezeichnung(byte[] Data, string Bezeichnung, string Wert)
		{
			Logger.Verbose("EingabehilfeWertBezeichnung");

			List<EingabehilfeWertBezeichnung> dts = new List<EingabehilfeWertBezeichnung>();

			try
			{
				using (MemoryStream stream = new MemoryStream(Data))
				{
					foreach (XElement dt in XDocument.Load(stream).Descendants().Where(x => x.Name.LocalName.StartsWith("Eingabehilfe")))
					{
						dts.Add(new EingabehilfeWertBezeichnung()
						{
							Bezeichnung = dt.Descendants().Where(x => x.Name.LocalName == Bezeichnung).Select(x => x.Value).FirstOrDefault(),
							Wert = dt.Descendants().Where(x => x.Name.LocalName == Wert).Select(x => int.Parse(x.Value)).FirstOrDefault()
						});
					}
				}

				Logger.Information(string.Format("itms.Count() = {0}", dts.Count));
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Eingabehilfe_HST(BYTE[])");
			}

			return dts;
		}

		/// <summary>
		/// Deserializes a whole List&lt;Eingabehilfe_RH_AH&gt; document. On failure the error is
		/// logged and an empty list is returned, unlike the file reader, which throws.
		/// </summary>
		public static List<Eingabehilfe_RH_AH> Eingabehilfe_RH(byte[] Data, string OrdnerDerSymbole = null)
		{
			Logger.Verbose("Eingabehilfe_RH");

			List<Eingabehilfe_RH_AH> itms = new List<Eingabehilfe_RH_AH>();
			try
			{
				using (MemoryStream fs = new MemoryStream(Data))
				{
					XmlSerializer deserializer = new XmlSerializer(typeof(List<Eingabehilfe_RH_AH>));
					itms = (List<Eingabehilfe_RH_AH>)deserializer.Deserialize(fs);
				}

				Logger.Information(string.Format("itms.Count() = {0}", itms.Count));
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Eingabehilfe_HST(BYTE[])");
			}

			return itms;
		}

		/// <summary>
		/// Deserializes a whole List&lt;Eingabehilfe_Meßstapel&gt; document, while the file reader
		/// builds each item from a single label element.
		/// </summary>
		public static List<Eingabehilfe_Meßstapel> Eingabehilfe_Messtapel(byte[] Data, string OrdnerDerSymbole = null)
		{
			Logger.Verbose("Eingabehilfe_Messtapel");

			List<Eingabehilfe_Meßstapel> itms = new List<Eingabehilfe_Meßstapel>();
			try
			{
				using (MemoryStream fs = new MemoryStream(Data))
				{
					XmlSerializer deserializer = new XmlSerializer(typeof(List<Eingabehilfe_Meßstapel>));
					itms = (List<Eingabehilfe_Meßstapel>)deserializer.Deserialize(fs);
				}

				Logger.Information(string.Format("itms.Count() = {0}", itms.Count));
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Eingabehilfe_HST(BYTE[])");
			}

			return itms;
		}

		/// <summary>
		/// Same pattern as the other byte readers: an empty list is returned on failure and the
		/// deserialized list on success.
		/// </summary>
		public static List<Eingabehilfe_Bemerkung> Eingabehilfe_Bemerkung(byte[] Data, string OrdnerDerSymbole = null)
		{
			Logger.Verbose("EingabehilfeWertBemerkungen");
			List<Eingabehilfe_Bemerkung> itms = new List<Eingabehilfe_Bemerkung>();

			try
			{
				using (MemoryStream fs = new MemoryStream(Data))
				{
					XmlSerializer deserializer = new XmlSerializer(typeof(List<Eingabehilfe_Bemerkung>));
					itms = (List<Eingabehilfe_Bemerkung>)deserializer.Deserialize(fs);
				}

				Logger.Information(string.Format("itms.Count() = {0}", itms.Count));
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Eingabehilfe_Bemerkung(BYTE[])");
			}

			return itms;

		}

		/// <summary>
		/// Files are sorted by name, so when several match, the first in that order wins. Only the
		/// file name is lowercased before comparing, and a name matches if it equals SY or starts
		/// with SY plus "_". For example, SY "bm" matches "BM.png" or "bm_2.svg" but not "bmx.png".
		/// Items without a match keep their current icon, and the same list is returned, modified
		/// in place.
		/// </summary>
		private static List<Eingabehilfe_SY> IconsNachladen(string OrdnerDerSymbole, List<Eingabehilfe_SY> itms)
		{
			if (Directory.Exists(OrdnerDerSymbole))
			{
				string[] dateien = Directory.GetFiles(OrdnerDerSymbole, "*.*").OrderBy(x => Path.GetFileName(x)).ToArray();

				foreach (Eingabehilfe_SY itm in itms)
				{
					string f1 = dateien.Where(x => Path.GetFileNameWithoutExtension(x).ToLower() == itm.SY || Path.GetFileNameWithoutExtension(x).ToLower().StartsWith(itm.SY + "_")).FirstOrDefault();

					if (!string.IsNullOrEmpty(f1))
					{
						itm.Icon = new Eingabehilfe_SY_Image(f1);
					}
				}
			}

			return itms;
		}

		/// <summary>
		/// Each element starting with "Eingabehilfe" yields one item, built from its first
		/// descendant named by Bezeichnung, or from null if there is none.
		/// </summary>
		private List<Eingabehilfe_Meßstapel> EingabehilfeWertMesstapel(string Datei, string Bezeichnung)
		{
			List<Eingabehilfe_Meßstapel> MeßstapelTypen = new List<Eingabehilfe_Meßstapel>();

			if (File.Exists(Datei))
			{
				using (FileStream stream = File.OpenRead(Datei))
				{
					foreach (XElement dt in XDocument.Load(stream).Descendants().Where(x => x.Name.LocalName.StartsWith("Eingabehilfe")))
					{
						MeßstapelTypen.Add(
							new Eingabehilfe_Meßstapel(
								dt.Descendants().Where(x => x.Name.LocalName == Bezeichnung).Select(x => x.Value).FirstOrDefault()
							));
					}
				}
			}

			return MeßstapelTypen;
		}

		/// <summary>
		/// Checking in descending StartIndex order returns the highest start not above Pnr. For
		/// example, with starts 0, 1000 and 5000, Pnr 1200 gives the 1000 entry and Pnr 6000 gives
		/// 5000. A Pnr below every start returns null. With equal starts, the stable sort keeps
		/// list order, so the earlier entry wins.
		/// </summary>
		public EingabehilfenObjektArt GetObjektArtFürPnr(int Pnr)
		{
			foreach (EingabehilfenObjektArt x in OA.Select(x => x).OrderByDescending(x => x.StartIndex))
			{
				if (x.CouldBeMe(Pnr))
					return x;
			}

			return null;
		}
	}

	/// <summary>
	/// OA, StartIndex and KurzBezeichnung are get-only and set only by the three-argument
	/// constructor. The parameterless one leaves them null, 0 and null.
	/// </summary>
	[Serializable]
	public class EingabehilfenObjektArt
	{
		public int Id { get; set; }

		public EingabehilfenObjektArt() { }

		public EingabehilfenObjektArt(string KurzBezeichnung, string OA, int StartIndex)
		{
			this.KurzBezeichnung = KurzBezeichnung;
			this.OA = OA;
			this.StartIndex = StartIndex;
		}

		/// <summary>
		/// Object-Art Bezeichnung
		/// </summary>
		public string OA { get; }

		/// <summary>
		/// Startnummer der OA
		/// </summary>
		public int StartIndex { get; }

		public string KurzBezeichnung { get; }

		/// <summary>
		/// Starts as "0". BsonIgnore on the public property keeps it out of LiteDB documents, so it
		/// is not stored.
		/// </summary>
		private string _LetztzeAbgefragteNummer = "0";

		[BsonIgnore]
		public string LetzteAbgefragtePunktnummer { get => _LetztzeAbgefragteNummer; set => _LetztzeAbgefragteNummer = value; }

		/// <summary>
		/// For example, KurzBezeichnung "PP" with last number "17" gives "PP (17)".
		/// </summary>
		public string GetBezeichnungInkl_LetzteAbgefragtePunktnummer()
		{
			return KurzBezeichnung + " (" + _LetztzeAbgefragteNummer + ")";
		}

		public override string ToString()
		{
			return KurzBezeichnung;
		}

		/// <summary>
		/// Only a lower bound is checked here. GetObjektArtFürPnr supplies the upper bound through
		/// its descending order.
		/// </summary>
		public bool CouldBeMe(int Pnr)
		{
			return Pnr >= StartIndex;
		}
	}

	/// <summary>
	/// Pairs a numeric value with a label. ToString gives "3 - Nord" for Wert 3 and Bezeichnung
	/// "Nord".
	/// </summary>
	[Serializable]
	public class EingabehilfeWertBezeichnung
	{
		public int Id { get; set; }
		public string Bezeichnung { get; set; } = "";
		public EingabehilfeWertBezeichnung() { }
		public int Wert { get; set; }

		public override string ToString()
		{
			return Wert.ToString() + " - " + Bezeichnung;
		}
	}
}
