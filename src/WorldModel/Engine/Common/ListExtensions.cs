/*
 * List helpers that split a list at separator items and replace one list's contents with
 * another's.
 */
using System;
using System.Collections.Generic;

namespace WorldModel.Engine.Common
{
    public static class ListExtensions
    {
        /// <summary>
        /// Items matching filter are dropped and start a new chunk, so [1,0,2,0] split at 0 gives
        /// [[1],[2],[]], and an empty list gives no chunks at all.
        /// </summary>
        public static List<List<T>> Split<T>(this List<T> list, Func<T, bool> filter)
        {
            List<List<T>> lists = new List<List<T>>();

            List<T> currentList = null;
            foreach (var item in list)
            {
                if (currentList == null) { currentList = new List<T>(); lists.Add(currentList); }

                if (filter(item))
                {
                    currentList = new List<T>();
                    lists.Add(currentList);
                }
                else
                    currentList.Add(item);
            }

            return lists;
        }

        public static void CloneFrom<T>(this List<T> destination, List<T> source)
        {
            destination.Clear();
            destination.AddRange(source);
        }
    }
}
