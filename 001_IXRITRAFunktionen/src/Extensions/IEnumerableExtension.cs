/*
 * Splits a sequence into consecutive lists of a fixed size, or into sizes derived from the
 * processor count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRITRA.Funktionen.Extensions
{
    public static class IEnumerableExtension
    {

        /// <summary>
        /// Gruppiert  eine Enumeration in fixe Batch Größen
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <param name="batchSize"></param>
        /// <returns></returns>
        public static List<IEnumerable<T>> Batch<T>(this IEnumerable<T> items, int batchSize)
        {
            List<IEnumerable<T>> lstItem = new List<IEnumerable<T>>();

            int total = 0;
            // Example: 10 items with size 4 give batches of 4, 4 and 2. Because the do loop runs
            // once before the test, empty input gives one empty batch.
            do
            {
                List<T> lstSub = items.Skip(total).Take(batchSize).ToList();
                total += lstSub.Count;
                lstItem.Add(lstSub);
            }
            while (total < items.Count());


            return lstItem;
        }


        /// <summary>
        ///  Gruppiert anhand der CPU Auslastung. 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <returns></returns>
        public static List<IEnumerable<T>> BatchCPU<T>(this IEnumerable<T> items)
        {
            var lstRest = new List<IEnumerable<T>>();

            // Example: with 8 processors the divisor is 6.4, so 100 items give a size of 15 and
            // seven batches. With fewer than 6.4 items the size is 0, and all items go into one
            // batch.
            int batchSize = (int)(items.Count() / (Environment.ProcessorCount * 0.8));

            if (batchSize > 0)
            {
                return items.Batch(batchSize);
            }
            else
            {
                lstRest.Add(items);
                return lstRest;
            }

        }
    }
}
