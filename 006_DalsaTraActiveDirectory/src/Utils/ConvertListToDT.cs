/*
 * Turns a list into a DataTable by reflection. Each public property of T becomes a string column
 * of the same name, and each item becomes one row of the properties' ToString text, with null
 * stored as an empty string. For example, an item with Name "a" and Id 5 gives the row "a", "5",
 * and an empty list gives the columns with no rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace DalsaTra.ActiveDirectory.Utils
{
    public class ConvertListToDT
    {
        public static DataTable ToDataTable<T>(IList<T> list)
        {
            Type type = typeof(T);
            var properties = type.GetProperties();

            DataTable dataTable = new DataTable();
            foreach (PropertyInfo info in properties)
            {
                dataTable.Columns.Add(info.Name, typeof(String));
            }

            foreach (T entity in list)
            {
                DataRow row = dataTable.NewRow();
                foreach (PropertyInfo info in properties)
                {
                    if (info.GetValue(entity, null) != null)
                    {
                        row[info.Name] = info.GetValue(entity, null).ToString() ?? "";
                    }
                    else
                        row[info.Name] = "";
                }

                dataTable.Rows.Add(row);
            }

            return dataTable;
        }
    }
}
