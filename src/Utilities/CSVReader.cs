/*
 * Loads a CSV text asset from Resources into a lookup keyed by each row's first cell, with the
 * other cells mapped by their header names. Lines split on any newline style and cells on commas
 * outside double quotes. Each cell is stripped of surrounding quotes and backslashes and stored as
 * an int, else a float, else a string.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.Utilities
{
    public class CSVReader
    {
        #region -- Members --

        /// <summary>
        /// Matches a comma only when an even number of quote characters follows it on the line, so
        /// commas inside quoted fields stay put: a,"b,c",d splits into three cells.
        /// </summary>
        private static string SPLIT_RE = ",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))";
        private static string LINE_SPLIT_RE = @"\r\n|\n\r|\n|\r";
        private static char[] TRIM_CHARS = { '"' };

        #endregion

        #region -- Methods --

        public static Dictionary<object, Dictionary<string, object>> Read(string file)
        {
            Dictionary<object, Dictionary<string, object>> table = new Dictionary<object, Dictionary<string, object>>();

            TextAsset data = Resources.Load<TextAsset>(file);
            if (data == null)
            {
                throw new Exception("CSVReader: Resource not found: " + file);
            }

            string[] lines = Regex.Split(data.text, LINE_SPLIT_RE);
            // A file with only a header line yields an empty table instead of an error.
            if (lines.Length <= 1)
            {
                return table;
            }

            string[] header = Regex.Split(lines[0], SPLIT_RE);
            for (int lineIndex = 1; lineIndex < lines.Length; lineIndex++)
            {
                string[] cells = Regex.Split(lines[lineIndex], SPLIT_RE);
                // Rows whose first cell is empty, blank lines included, are skipped because that
                // cell becomes the row key.
                if (cells.Length == 0 || cells[0] == string.Empty)
                {
                    continue;
                }

                object rowKey = null;
                Dictionary<string, object> row = new Dictionary<string, object>();
                for (int column = 0; column < header.Length && column < cells.Length; column++)
                {
                    string cell = cells[column].TrimStart(TRIM_CHARS).TrimEnd(TRIM_CHARS).Replace("\\", string.Empty);
                    object cellValue = cell;

                    int intValue;
                    float floatValue;
                    // Int wins over float, so "5" is stored as 5 and "5.5" as 5.5f; keys follow
                    // the same rule, so lookups must use the matching boxed type.
                    if (int.TryParse(cell, out intValue))
                    {
                        cellValue = intValue;
                    }
                    else if (float.TryParse(cell, out floatValue))
                    {
                        cellValue = floatValue;
                    }

                    if (column == 0)
                    {
                        rowKey = cellValue;
                    }
                    else
                    {
                        row[header[column]] = cellValue;
                    }
                }

                // A repeated key makes Dictionary.Add throw, which aborts the whole read.
                table.Add(rowKey, row);
            }

            return table;
        }

        #endregion
    }
}
