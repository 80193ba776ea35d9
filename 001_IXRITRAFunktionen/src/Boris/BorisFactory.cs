namespace IXRITRA.Funktionen.Boris
{
    /// <summary>
    /// Texts of the BORIS codes (development state, usage, supplementary usage), taken out of BorisNRW so that
    /// BorisBW uses the same tables.
    /// </summary>
    public static class BorisFactory
    {
        public static string GetEntwicklungszustandByENTW(string ENTW)
        {
            switch (ENTW)
            {
                case "B":
                    return "Baureifes Land";
                case "R":
                    return "Rohbauland";
                case "E":
                    return "Bauerwartungsland";
                case "LF":
                    return "Fläche der Land- und Forstwirtschaft";
                case "SF":
                    return "Sonstige Fläche";
            }
            return null;
        }

        public static string GetNutzungsartByNUTA(string NUTA)
        {
            switch (NUTA)
            {
                case "W":
                    return "Wohnbaufläche";
                case "WS":
                    return "Kleinsiedlungsgebiete";
                case "WR":
                    return "reine Wohngebiete";
                case "WA":
                    return "allgemeine Wohngebiete";
                case "WB":
                    return "besondere Wohngebiete";
                case "M":
                    return "gemischte Bauflächen";
                case "MK":
                    return "Kerngebiete";
                case "MD":
                    return "Dorfgebiete";
                case "MI":
                    return "Mischgebiet";
                case "G":
                    return "gewerbliche Bauflächen";
                case "GE":
                    return "Gewerbegebiete";
                case "GI":
                    return "Industriegebiete";
                case "S":
                    return "Sonderbauflächen";
                case "SE":
                    return "Sondergebiet für Erholung";
                case "SO":
                    return "sonstige Sondergebiete";
                case "GB":
                    return " Baufläche für Gemeinbedarf";
                case "LW":
                    return "landwirtschaftliche Fläche";
                case "A":
                    return "Acker";
                case "GR":
                    return "Grünland";
                case "EGA":
                    return "Erwerbsgartenanbaufläche";
                case "SK":
                    return "Anbaufläche für Sonderkulturen";
                case "WG":
                    return "Weingarten";
                case "KUP":
                    return "Kurzumtriebsplantagen/Agroforst";
                case "UN":
                    return "Unland, Geringstland, Bergweide, Moor";
                case "F":
                    return "forstwirtschaftliche Fläche";
                case "PG":
                    return "private Grünfläche";
                case "KGA":
                    return "Kleingartenfläche";
                case "FGA":
                    return "Freizeitgartenfläche";
                case "CA":
                    return "Campingplatz";
                case "SPO":
                    return "Sportfläche (u.a. Golfplatz)";
                case "SG":
                    return "sonstige private Fläche";
                case "FH":
                    return "Friedhof";
                case "WF":
                    return "Wasserfläche";
                case "FP":
                    return "Flughäfen, Flugplätze usw.";
                case "PP":
                    return "private Parkplätze, Stellplatzfläche";
                case "LG":
                    return "Lagerfläche";
                case "AB":
                    return "Abbauland";
                case "GF":
                    return "Gemeinbedarfsfläche (kein Bauland)";
                case "SN":
                    return "Sondernutzungsfläche";
                default:
                    return NUTA;
            }
        }

        public static string GetNutzungsartByERGNUTA(string ERGNUTA)
        {
            switch (ERGNUTA)
            {
                case "ed":
                    return "Einzel-/Doppelhäuser";
                case "dh":
                    return "Doppelhaushälfte";
                case "eh":
                    return "freist. Ein-/Zweifamilienhaus";
                case "rh":
                    return "Reihenhaus";
                case "rm":
                    return "Reihenmittelhaus";
                case "re":
                    return "Reihenendhaus";
                case "ASB":
                    return "Außenbereich";
                default:
                    return "";
            }
        }
    }
}
