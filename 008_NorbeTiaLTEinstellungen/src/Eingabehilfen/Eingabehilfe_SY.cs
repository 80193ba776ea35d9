/*
 * Models a symbol code entry for input aids: a trimmed code, a description, optional attribute
 * field definitions and Kataster/Topografie flags. Bindable properties route writes through
 * SetProperty of gsBindableBase, and SY and Bezeichnung are normalised so they never return null.
 * The nested classes describe each attribute field and its numeric, text or list settings.
 * HatBaumfunktion inspects these fields, and EinfacheKopie duplicates the whole object graph
 * through a JSON round trip.
 */
using IXRITRA.Funktionen;
using IXRITRA.Funktionen.MVVM;
using LiteDB;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using JsonSerializer = System.Text.Json.JsonSerializer;
using System.Xml.Serialization;

namespace NorbeTiaLT.Einstellungen.Eingabehilfen
{
    [Serializable]
    public class Eingabehilfe_SY : gsBindableBase
    {
        public Eingabehilfe_SY()
        { }

        public int Id { get; set; }

        private string _SY = "";

        private string _Bezeichnung = "";

        [EingabehilfeEditor(0, "Kürzel / Symbolcode", typeof(string))]
        public string SY
        {
            // Getter and setter both trim, so " B1 " is stored and read as "B1", and writing null
            // yields an empty string.
            get { return Trim(_SY); }
            set { SetProperty(ref _SY, Trim(value), nameof(SY)); }
        }

        /// <summary>
        /// Wird zum Trimmen von Kürzel benutzt
        /// </summary>
        private string Trim(string txt)
        {
            // Null maps to an empty string instead of throwing, which keeps SY non-null for
            // ToString and callers.
            if (txt != null)
                return txt.Trim();
            else
                return string.Empty;
        }

        [EingabehilfeEditor(1, "Bezeichnung", typeof(string))]
        public string Bezeichnung
        {
            get
            {
                // A null backing value is replaced on read, so Bezeichnung never returns null;
                // HatBaumfunktion and ToString rely on this.
                if (_Bezeichnung == null)
                    _Bezeichnung = string.Empty;
                return _Bezeichnung;
            }
            set { SetProperty(ref _Bezeichnung, value, nameof(Bezeichnung)); }
        }

        /// <summary>
        /// Excluded from XML, SQLite and LiteDB storage, so an icon is kept only in memory;
        /// System.Text.Json does not read these attributes, though.
        /// </summary>
        [XmlIgnore, Ignore, BsonIgnore]
        public Eingabehilfe_SY_Image Icon
        {
            get { return _Icon; }
            set { SetProperty(ref _Icon, value, nameof(Icon)); }
        }
        private Eingabehilfe_SY_Image _Icon;

        [Serializable]
        public class Sachdatenfeld : gsBindableBase
        {
            public Sachdatenfeld()
            { }

            public string Name { get; set; }

            public string Typ { get; set; }

            public string Feldfunktion { get; set; }
            public bool Muss { get; set; }

            public Eigenschaften_Numerisch Eigenschaften_Numerisch { get; set; }
            public Eigenschaften_Text Eigenschaften_Text { get; set; }
            public Eigenschaften_Liste Eigenschaften_Liste { get; set; }

            /// <summary>
            /// Holds the value entered for this field at runtime only; the three ignore attributes
            /// keep it out of XML, SQLite and LiteDB storage.
            /// </summary>
            [XmlIgnore, Ignore, BsonIgnore]
            public string Value
            {
                get { return _value; }
                set { SetProperty(ref _value, value, nameof(Value)); }
            }
            private string _value;
        }

        [Serializable]
        public class Eigenschaften_Text
        {
            public Eigenschaften_Text()
            { }

            public string Defaultwert { get; set; }

            public string Einheit { get; set; }
        }

        [Serializable]
        public class Eigenschaften_Liste
        {
            public Eigenschaften_Liste()
            { }

            public List<string> Auswahlliste { get; set; }

            public bool FreieEingabeMöglich { get; set; }

            public string Defaultwert { get; set; }
        }

        [Serializable]
        public class Eigenschaften_Numerisch
        {
            public Eigenschaften_Numerisch()
            { }

            public int NKStellen { get; set; }

            public string Einheit { get; set; }

            public bool mit_Minimum { get; set; }

            public int Minimum { get; set; }

            public bool mit_Maximum { get; set; }

            public int Maximum { get; set; }

            public bool mit_Defaultwert { get; set; }

            public decimal Defaultwert { get; set; }
        }

        public List<Sachdatenfeld> Sachdatenfelder { get; set; }

        [EingabehilfeEditor(2, "Info-Sachendatenfelder; Bearbeitung nur über WEB-Interface", typeof(string), true)]
        public string InfoSachdatenfelder
        {
            get
            {
                // Gives a read-only summary for the editor: "keine Felder" when the list is null
                // or empty, otherwise one field name per line, e.g. fields Art and Höhe give
                // "Art", a newline, then "Höhe".
                if (Sachdatenfelder == null || Sachdatenfelder.Count == 0)
                {
                    return "keine Felder";
                }
                else
                {
                    return string.Join(Environment.NewLine, Sachdatenfelder.Select(x => x.Name));
                }
            }
        }
        /// <summary>
        /// Prüft, ob die Sachdatenfelder für eine Baumfunktion vorgesehen sind
        /// </summary>
        public bool HatBaumfunktion()
        {
            // Fields are checked first, and the method returns true at the first Feldfunktion that
            // exactly equals one of five names, case-sensitively; null, empty or blank functions
            // are skipped.
            if (Sachdatenfelder != null && Sachdatenfelder.Any())
            {
                foreach (Sachdatenfeld feld in Sachdatenfelder)
                {
                    if (!string.IsNullOrWhiteSpace(feld.Feldfunktion))
                    {
                        if (
                                feld.Feldfunktion == "Stammdurchmesser" ||
                                feld.Feldfunktion == "Traufe" ||
                                feld.Feldfunktion == "Kronendurchmesser" ||
                                feld.Feldfunktion == "Höhe" ||
                                feld.Feldfunktion == "Baumart")
                        {
                            return true;
                        }
                    }
                }
            }

            // Without a matching field, a description containing "Baum" decides, again
            // case-sensitively, so "Baumreihe" matches but "Laubbaum" does not.
            if (Bezeichnung.Contains("Baum"))
                return true;

            return false;
        }


        public Eingabehilfe_SY EinfacheKopie()
        {
            // Serializing and then deserializing builds a new object graph, so the copy shares no
            // lists or nested objects with the original; only members that System.Text.Json can
            // read and write are carried over.
            Byte[] jsonUtf8Bytes1 = JsonSerializer.SerializeToUtf8Bytes(this);
            return JsonSerializer.Deserialize<Eingabehilfe_SY>(jsonUtf8Bytes1);
        }

        public override string ToString()
        {
            // A blank description shows only the code, e.g. "B1"; otherwise the result is "B1 -
            // Baum".
            if (string.IsNullOrWhiteSpace(Bezeichnung))
                return SY;
            else
                return SY + " - " + Bezeichnung;
        }

        /// <summary>
        /// Kataster and Topografie are plain bindable flags, both false by default.
        /// </summary>
        public bool Kataster
        {
            get { return _Kataster; }
            set { SetProperty(ref _Kataster, value, nameof(Kataster)); }
        }
        private bool _Kataster;

        public bool Topografie
        {
            get { return _Topografie; }
            set { SetProperty(ref _Topografie, value, nameof(Topografie)); }
        }
        private bool _Topografie;
    }
}
