using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace IXRITRA.Funktionen.Extensions
{
    
    public static class StringExtension
    {


        /// <summary>
        /// Bestimmt den Differenzwert
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="Comparer"></param>
        /// <returns></returns>
        public static int LevenshteinDistance(this string Source, string Comparer)
        {
            var iLength = Source.Length; // return early if one string is empty
            var jLength = Comparer.Length;
            var dist = new int[iLength + 1 - 1 + 1, jLength + 1 - 1 + 1]; // matrix

            // init matrix d
            if (iLength == 0) return jLength;
            else if (jLength == 0) return iLength;


            // These loops fill the first column and the first row with 0..n. The index is read
            // before Interlocked.Increment, and i - 1 is the old value, so dist[2, 0] = 2.
            for (var i = 0; i <= iLength; dist[i, 0] = Math.Min(Interlocked.Increment(ref i), i - 1))
            {

            }

            for (var j = 0; j <= jLength; dist[0, j] = Math.Min(Interlocked.Increment(ref j), j - 1))
            {
            }

            // start computing edit distance
            for (int i = 1; i <= iLength; i++)
            {
                for (int j = 1; j <= jLength; j++)
                {
                    // Characters are compared exactly, case included, so "Haus" to "Maus" gives 1
                    // and "haus" to "Haus" gives 1.
                    int cost = Comparer[j - 1] == Source[i - 1] ? 0 : 1; // minimum of cell to the left+1, to the top+1, diagonally left and up +cost
                    dist[i, j] = Math.Min(Math.Min(dist[i - 1, j] + 1, dist[i, j - 1] + 1), dist[i - 1, j - 1] + cost);
                }
            }

            return dist[iLength, jLength];


        }

        /// <summary>
        /// Bestimm den Differenzwert der Source zu Comparer
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="Comparer"></param>
        /// <returns></returns>
        public static List<Tuple<int, string>> GetDistanceOverview(this string Source, string[] Comparer)
        {
            // Sorted ascending by distance, so the closest match comes first. OrderBy is stable,
            // so ties keep the order of Comparer.
            var lstRet = new List<Tuple<int, string>>();

            foreach (var v in Comparer)
                lstRet.Add(new Tuple<int, string>(Source.LevenshteinDistance(v), v));


            return lstRet.OrderBy(x => x.Item1).ToList();
        }
    }
}
