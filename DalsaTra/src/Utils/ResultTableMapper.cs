using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Globalization;

namespace DalsaTra.Utils
{
    /// <summary>
    /// Maps each search result to a new row of ResultMappedTable. MappedProperties names the column
    /// of each attribute; AdditionalProperties adds columns (key: column key, value: source
    /// attribute and column name) that take the source attribute's values, or the source text
    /// itself when the result has no such attribute (e.g. a domain name for every row).
    /// </summary>
    public class ResultTableMapper : IResultMapper
    {
        private readonly DataTable resultMappedTable = new DataTable();

        public Dictionary<string, string> MappedProperties { get; set; }

        public Dictionary<string, KeyValuePair<string, string>> AdditionalProperties { get; set; } = new Dictionary<string, KeyValuePair<string, string>>();

        /// <summary>
        /// The rows mapped so far; a column is added when a mapping first names it.
        /// </summary>
        public DataTable ResultMappedTable
        {
            get { return resultMappedTable; }
        }

        /// <summary>
        /// Adds the result's row to ResultMappedTable and returns it (T is DataRow or object).
        /// </summary>
        public T Map<T>(SearchResult result)
        {
            Dictionary<string, object> cells = new Dictionary<string, object>();
            if (MappedProperties != null)
            {
                foreach (KeyValuePair<string, string> mapping in MappedProperties)
                {
                    cells[mapping.Value] = ColumnValue(mapping.Key, result.Properties[mapping.Key]);
                }
            }
            if (AdditionalProperties != null)
            {
                foreach (KeyValuePair<string, KeyValuePair<string, string>> additional in AdditionalProperties)
                {
                    KeyValuePair<string, string> source = additional.Value;
                    cells[source.Value] = result.Properties.Contains(source.Key) ? AdditionalValue(additional.Key, source.Key, result.Properties[source.Key]) : source.Key;
                }
            }
            foreach (string column in cells.Keys)
            {
                if (!resultMappedTable.Columns.Contains(column))
                {
                    resultMappedTable.Columns.Add(column);
                }
            }
            DataRow row = resultMappedTable.NewRow();
            foreach (KeyValuePair<string, object> cell in cells)
            {
                row[cell.Key] = cell.Value;
            }
            resultMappedTable.Rows.Add(row);
            return (T)(object)row;
        }

        /// <summary>
        /// The cell of an attribute: nothing, or its values as text joined by ", ".
        /// </summary>
        private object ColumnValue(string attribute, ResultPropertyValueCollection values)
        {
            if (values.Count == 0)
            {
                return DBNull.Value;
            }
            string[] texts = new string[values.Count];
            for (int i = 0; i < texts.Length; i++)
            {
                texts[i] = Text(attribute, values[i]);
            }
            return string.Join(", ", texts);
        }

        /// <summary>
        /// The cell of an additional column (by its key) made from the source attribute's values;
        /// here the values themselves.
        /// </summary>
        protected virtual object AdditionalValue(string key, string attribute, ResultPropertyValueCollection values)
        {
            return ColumnValue(attribute, values);
        }

        /// <summary>
        /// One value as text; bytes in Base64.
        /// </summary>
        protected virtual string Text(string attribute, object value)
        {
            return value is byte[] ? Convert.ToBase64String((byte[])value) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
