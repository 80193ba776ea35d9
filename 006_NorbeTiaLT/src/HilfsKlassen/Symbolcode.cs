/*
 * A struct of SY, a list of string pairs and RAW_Sachdaten; copies share the list.
 */
using System.Collections.Generic;

namespace NorbeTiaLT.HilfsKlassen
{
	public struct Symbolcode
	{
        public string SY;
        public List<KeyValuePair<string, string>> Sachdaten;
        public string RAW_Sachdaten;
    }
}
