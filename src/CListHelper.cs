/*
 * Joins integers, strings, dictionary values or key IDs into one separator-delimited text. Each
 * join appends the separator and a space after every item, then strips the last two characters, so
 * {1, 2, 3} with ',' becomes "1, 2, 3". The key-based methods first turn the keys into an int list
 * and then reuse the int join.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Allador.Data.Common
{
    public static class CListHelper
    {
        /// <summary>
        /// Unboxes the value at position 0 of each key as int. A null there or a non-int boxed
        /// value throws.
        /// </summary>
        public static List<int> DbKeyArrayToIntList(CDbKey[] dbKeys)
        {
            List<int> list = new List<int>();
            foreach (CDbKey key in dbKeys)
                list.Add((int) key.GetDbValue(0).Value);

            return list;
        }

        public static string DbKeyArrayToString(CDbKey[] dbKeys, char cSeparator)
        {
            return ListToString(DbKeyArrayToIntList(dbKeys), cSeparator);
        }

        public static string ListToString(List<int> intValues, char cSeparator)
        {
            StringBuilder sb = new StringBuilder();
            foreach(int i in intValues)
                sb.Append(i.ToString() + cSeparator + ' ');

            // Removes the trailing separator and space. An empty input leaves the builder empty,
            // so nothing is removed and an empty string is returned.
            if (sb.Length > 2)
                sb.Remove(sb.Length - 2, 2);

            return sb.ToString();
        }

        public static string ListToString(List<string> stringValues, char cSeparator)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string s in stringValues)
                sb.Append(s + cSeparator + ' ');

            if (sb.Length > 2)
                sb.Remove(sb.Length - 2, 2);

            return sb.ToString();
        }

        public static string ListToString(Dictionary<string, string> stringDictionary, char cSeparator)
        {
            StringBuilder sb = new StringBuilder();
            // Only the trimmed values are joined; keys are ignored, and order follows the
            // dictionary's enumeration.
            foreach (KeyValuePair<string, string> kvp in stringDictionary)
                sb.Append(kvp.Value.Trim() + cSeparator + ' ');

            if (sb.Length > 2)
                sb.Remove(sb.Length - 2, 2);

            return sb.ToString();
        }

        /// <summary>
        /// Example: ["a", "O'Neil"] with ',' gives 'a', 'O''Neil'.
        /// </summary>
        public static string ListToQuotedString(List<string> stringValues, char cSeparator)
        {
            StringBuilder sb = new StringBuilder();
            // Values are quoted and embedded quotes are doubled, as in CDbValueString.GetSqlString.
            foreach (string s in stringValues)
                sb.Append("'" + s.Replace("'", "''") + "'" + cSeparator + ' ');

            if (sb.Length > 2)
                sb.Remove(sb.Length - 2, 2);

            return sb.ToString();
        }
        
        public static string ArrayToString(int[] intValues, char cSeparator)
        {
            StringBuilder sb = new StringBuilder();
            foreach (int i in intValues)
                sb.Append(i.ToString() + cSeparator + ' ');

            if (sb.Length > 2)
                sb.Remove(sb.Length - 2, 2);

            return sb.ToString();   
        }
    }
}
