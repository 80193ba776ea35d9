/*
 * Reads a consumer price index from a semicolon-separated CSV into year, month and value items,
 * and computes price ratios from them. The service keeps a local XML file of a License object in a
 * data folder. Its first attribute holds a date and its second holds the CSV as base64.
 * GetAktuellsteDatei reads that file and compares its date with the date from an online JSON
 * endpoint. It downloads and writes a new file when the online date is newer or no local file
 * exists, then parses the CSV. One WebClient and one XmlSerializer are shared by all calls of a
 * service instance.
 */
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Globalization;

using System.Threading.Tasks;

namespace IXRITRA.Funktionen.Destatis.VerbraucherpreisIndex
{
    /// <summary>
    /// Holds the parsed rows together with the bytes they came from, so GetCsv can return the
    /// source text.
    /// </summary>
    public class VerbraucherpreisIndex
    {

        public List<VerbraucherpreisItem> Items { get; set; } = new List<VerbraucherpreisItem>();

        /// <summary>
        /// Set only by Laden and decoded again as UTF-8 by GetCsv.
        /// </summary>
        private byte[] _b;

        public string GetCsv()
        {
            return System.Text.Encoding.UTF8.GetString(this._b, 0, this._b.Length);
        }

        /// <summary>
        /// Builds the index from UTF-8 bytes. Items keep file order, and
        /// GetInstandhaltungsKostenAnpassungsfaktor and GetPreissteigerung rely on that order when
        /// they take the last matching item or the last item.
        /// </summary>
        public static VerbraucherpreisIndex Laden(byte[] b)
        {
            VerbraucherpreisIndex ret = new VerbraucherpreisIndex();

            ret._b = b;
            string vpi = System.Text.Encoding.UTF8.GetString(b, 0, b.Length);

            using (StringReader SR = new StringReader(vpi))
            {

                //load data
                //first 8 lines are header, 2015;Januar;     100,0

                //Skip Headers
                for (int i = 1; i <= 8; i++) SR.ReadLine();
                // The first data row is read before the loop so the end test applies to each
                // following line. The row that contains "___" ends the loop and is never parsed.
                string s = SR.ReadLine();
                do
                {
                    string[] _rs = s.Split(';');
                    if (_rs.Length > 2)
                    {
                        decimal _decTemp = 0;
                        // The value is parsed with the German culture, so "100,0" reads as 100.0
                        // regardless of the current culture. Rows with fewer than 3 fields
                        // or an unparsable value are skipped, and the year is parsed only for kept
                        // rows.
                        if (decimal.TryParse(_rs[2], NumberStyles.Number, CultureInfo.GetCultureInfo("de-DE"), out _decTemp)) ret.Items.Add(new VerbraucherpreisItem() { Jahr = int.Parse(_rs[0]), Monat = GetMonat(_rs[1]), Value = _decTemp });
                    }
                    // Reading the next line here means the while test checks the row that the
                    // following pass would parse.
                    s = SR.ReadLine();
                }
                while (s.Contains("___") == false);
            }

            return ret;
        }


        /// <summary>
        /// Compares exact, case-sensitive German month names. Any other text gives 0, and a row
        /// with month 0 never matches a date in GetValue, whose months run from 1 to 12.
        /// </summary>
        private static int GetMonat(string MonatBezeichnung)
        {
            switch (MonatBezeichnung)
            {
                case "Januar":
                    return 1;
                case "Februar":
                    return 2;
                case "März":
                    return 3;
                case "April":
                    return 4;
                case "Mai":
                    return 5;
                case "Juni":
                    return 6;
                case "Juli":
                    return 7;
                case "August":
                    return 8;
                case "September":
                    return 9;
                case "Oktober":
                    return 10;
                case "November":
                    return 11;
                case "Dezember":
                    return 12;
            }
            return 0;
        }

        /// <summary>
        /// Berechnet die den Instandhaltungskostenbeiwert anhand des Wertermittlungsstichtags
        /// </summary>
        /// <param name="WSt"></param>
        /// <returns></returns>
        public decimal GetInstandhaltungsKostenAnpassungsfaktor(DateTime WSt)
        {

            //10/2001
            decimal i2001Wert = Items.Where(x => x.Jahr == 2001 && x.Monat == 10).Select(x => x.Value).FirstOrDefault();
            //xx/Erwägungsjahr                
            decimal iWertZuWSt = Items.Where(x => x.Jahr < WSt.Year && x.Monat == 10).Select(x => x.Value).LastOrDefault();

            //VBPI_BK = 1 / VBPI_2001  * VBPI_Erwägungsjahr
            decimal iResult = ((decimal)1 / i2001Wert) * iWertZuWSt;            

            // Example: the October 2001 value is 80 and the last October value before the year of
            // WSt is 100, so 1 / 80 * 100 = 1.25. For a WSt in 2024 the filter admits October 2023
            // and earlier, and LastOrDefault takes the latest one in file order. Math.Round on a
            // decimal rounds a midpoint to the even digit.
            return System.Math.Round(iResult, 3);
        }

        /// <summary>
        /// Gibt die Preissteigerung zwischen 2 Datum zurück. Wenn das Datum im Indexwert nicht zur Verfügung steht wird das letzte Zurückgegebens
        /// </summary>
        /// <param name="von"></param>
        /// <param name="bis"></param>
        /// <returns></returns>
        public decimal GetPreissteigerung(DateTime von, DateTime bis)
        {

            // Returns the relative increase, e.g. 100 to 105 gives 0.05. A missing month uses the
            // newest item.
            decimal dValVon = GetValue(von);
            decimal dValBis = GetValue(bis);

            // GetValue gives 0 when no item matches, so 0 is read as missing. "Newest" means last
            // in file order.
            if (dValVon == 0) dValVon = Items.Last().Value;
            if (dValBis == 0) dValBis = Items.Last().Value;

            // The result can be negative. For example, 110 to 99 gives 0.9 - 1 = -0.1.
            decimal dRet = dValBis / dValVon;
            dRet = dRet - 1;

            return dRet;

        }

        /// <summary>
        /// Takes the first item with the same year and month. When none matches, the decimal
        /// default 0 is returned.
        /// </summary>
        public decimal GetValue(DateTime Datum)
        {
            return Items
                    .Where(x => x.Jahr == Datum.Year && x.Monat == Datum.Month)
                    .Select(x => x.Value)
                    .FirstOrDefault();
        }




    }

    /// <summary>
    /// One CSV row. Monat is 1 to 12, or 0 when the month name was not recognised.
    /// </summary>
    public class VerbraucherpreisItem
    {
        public int Jahr { get; set; }

        public int Monat { get; set; }

        public decimal Value { get; set; }

    }

    public class VerbraucherpreisIndexService
    {
        private WebClient c;

        const string URIVersionsStand = "https://webapi.vpi-dienst.example/api/v1/geowert/versionsstand";
        const string Dateiname = "Verbraucherpreisindex.csv";

        /// <summary>
        /// Folder of the local file. LokaleDatei combines it with Dateiname.
        /// </summary>
        private string Datenpfad;
        private string LokaleDatei()
        {
            return System.IO.Path.Combine(this.Datenpfad, Dateiname);
        }

        /// <summary>
        /// Reads both the downloaded data and the local file, and writes the local file, so both
        /// use the same XML format.
        /// </summary>
        XmlSerializer serializer = new XmlSerializer(typeof(License));


        public VerbraucherpreisIndexService(string Datenpfad)
        {
            this.c = new WebClient();
            this.Datenpfad = Datenpfad;
        }



        /// <summary>
        /// Gibt den Versionsstand des Online Datendienstes zurück
        /// </summary>
        /// <returns></returns>
        public DateTime GetOnlineVersionsstand()
        {
            // Reads the "items" array and looks for the first entry whose "bezeichnung" matches,
            // ignoring case through ToLower. It returns the date part of its "stand". When no
            // entry matches, the DateTime default is returned, so the "local < online" test in
            // GetAktuellsteDatei fails and the local file is kept.
            string json = c.DownloadString(URIVersionsStand);
            JObject jsonResult = JObject.Parse(json);

            foreach (var token in jsonResult["items"])
            {
                if (((string)(token["bezeichnung"]).ToString()).ToLower() == "Verbraucherpreisindex".ToLower())
                {
                    string jsonResultURI = (string)(token["stand"]).ToString();
                    // Parsed with the current culture.
                    DateTime time1 = DateTime.Parse(jsonResultURI);
                    return time1.Date;
                }
            }
            return new DateTime();
        }

        /// <summary>
        /// Gibt den DownloadLink pder Datensatzes zurück
        /// </summary>
        /// <returns></returns>
        private string GetDownloadUrl()
        {
            // Sends the same request as GetOnlineVersionsstand a second time, but reads
            // "updateUri" from the matching entry. Returns an empty string when no entry matches.
            string json = c.DownloadString(URIVersionsStand);
            JObject jsonResult = JObject.Parse(json);

            foreach (var token in jsonResult["items"])
            {
                if (((string)(token["bezeichnung"]).ToString()).ToLower() == "Verbraucherpreisindex".ToLower())
                {
                    string jsonResultURI = (string)(token["updateUri"]).ToString();
                    return jsonResultURI;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Lädt den Datensatz des Online Services 
        /// </summary>
        /// <returns></returns>
        public License GetOnlineDatei()
        {
            string url = this.GetDownloadUrl();
            // The downloaded bytes are the XML form of a License, not the CSV itself.
            byte[] file = c.DownloadData(url);

            License license = null;
            using (var ms = new MemoryStream(file))
            {
                license = (License)this.serializer.Deserialize(ms);
            }

            return license;
        }


        private License GetLokaleDatendatei()
        {
            var file = LokaleDatei();

            License license = null;
            byte[] l = File.ReadAllBytes(LokaleDatei());
            using (var ms = new MemoryStream(l))
            {
                license = (License)this.serializer.Deserialize(ms);
            }

            return license;
        }

        /// <summary>
        /// Lädt den Datensatz des lokalen Datenbestandes
        /// </summary>
        /// <returns></returns>
        public VerbraucherpreisIndex GetLokaleDatei()
        {

            var file = LokaleDatei();

            if (System.IO.File.Exists(file))
            {
                License lic = this.GetLokaleDatendatei();
                // Attribute 1 holds the CSV as base64, and it is decoded before parsing.
                return VerbraucherpreisIndex.Laden(System.Convert.FromBase64String(lic.LicenseAttributes[1].Value));
            }
            else return null;

        }

        /// <summary>
        /// Prüft ob die Datendatei aktualisiert werden muss. Wenn ja wird diese herrunter geladen
        /// </summary>
        /// <returns></returns>
        public async Task<VerbraucherpreisIndex> GetAktuellsteDateiAsync()
        {
            // Runs the blocking network and file work on a pool thread.
            return await Task.Run(() =>
            {
               return this.GetAktuellsteDatei();
            });

        }

        /// <summary>
        /// Downloads only when no local file exists or the online date is strictly newer. An equal
        /// date keeps the local copy without another download.
        /// </summary>
        public VerbraucherpreisIndex GetAktuellsteDatei()
        {

            License license;

            string file = LokaleDatei();

            if (System.IO.File.Exists(file))
            {
                License lic = this.GetLokaleDatendatei();

                // Attribute 0 holds the date of the local data, parsed with the current culture.
                DateTime dDatum_vor = DateTime.Parse(lic.LicenseAttributes[0].Value).Date;
                DateTime dDatum_Aktuell = this.GetOnlineVersionsstand();
                if (dDatum_vor < dDatum_Aktuell)
                {
                    license = this.GetOnlineDatei();

                    using (var ms = new MemoryStream())
                    {
                        // Writing the new data back keeps the next call's date comparison based on
                        // the version just loaded.
                        this.serializer.Serialize(ms, license);
                        System.IO.File.WriteAllBytes(LokaleDatei(), ms.ToArray());
                    }

                }
                else
                {
                    license = lic;
                }
            }
            else
            {
                license = this.GetOnlineDatei();
                using (var ms = new MemoryStream())
                {
                    this.serializer.Serialize(ms, license);
                    System.IO.File.WriteAllBytes(LokaleDatei(), ms.ToArray());
                }
            }

            // Both branches end here with the CSV taken from attribute 1.
            return VerbraucherpreisIndex.Laden(System.Convert.FromBase64String(license.LicenseAttributes[1].Value));
        }
    }
}
