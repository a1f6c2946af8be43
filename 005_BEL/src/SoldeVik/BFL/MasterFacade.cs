using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;
using DalsaTra.Persistance;
using SoldeVik.Logger;

namespace SoldeVik.BFL
{
    /// <summary>
    /// Saves the tables of a DataSet into the database tables of the same names by the state of
    /// each row: added rows are inserted, changed rows updated and deleted rows deleted by the
    /// table's PrimaryKey. The named table is the parent: it is written before the others and
    /// cleared after them.
    /// </summary>
    public class MasterFacade
    {
        public const string Success = "Success";

        public const string Exists = "Exists";

        /// <summary>
        /// Saves the changes of every table; configKey names the caller's configuration (the same
        /// saving rule serves every one). Returns "Success" or the error's message.
        /// </summary>
        public string Update(DataSet ds, string tableName, string configKey, IPrincipal principal)
        {
            try
            {
                Save(ds, tableName);
                return Success;
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// Saves the new rows (and any other changes) as Update does; returns "Exists" when a row's
        /// key is already stored, else "Success" or the error's message.
        /// </summary>
        public string Create(DataSet ds, string tableName, string configKey, IPrincipal principal)
        {
            try
            {
                Save(ds, tableName);
                return Success;
            }
            catch (SqlException ex) when (ex.Number == 2627 || ex.Number == 2601)
            {
                return Exists;
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// Saves the deleted rows (and any other changes) as Update does; the callers' rows carry
        /// their keys, so whereCondition (given empty) is not needed.
        /// </summary>
        public string Delete(DataSet ds, string tableName, string configKey, string whereCondition, IPrincipal principal)
        {
            return Update(ds, tableName, configKey, principal);
        }

        private static void Save(DataSet ds, string tableName)
        {
            List<DataTable> tables = ds.Tables.Cast<DataTable>().OrderBy(t => t.TableName == tableName ? 0 : 1).ToList();
            foreach (DataTable table in Enumerable.Reverse(tables))
            {
                foreach (DataRow row in table.Select(null, null, DataViewRowState.Deleted))
                {
                    DBAccess.ExecuteNonQuery("DELETE FROM " + table.TableName + " WHERE " + KeyCondition(table), KeyParameters(table, row, DataRowVersion.Original));
                }
            }
            foreach (DataTable table in tables)
            {
                foreach (DataRow row in table.Select(null, null, DataViewRowState.Added | DataViewRowState.ModifiedCurrent))
                {
                    bool added = row.RowState == DataRowState.Added;
                    List<DataColumn> columns = table.Columns.Cast<DataColumn>()
                        .Where(c => !c.AutoIncrement && (added ? row[c] != DBNull.Value : !table.PrimaryKey.Contains(c))).ToList();
                    DBParameter[] values = columns.Select(c => new DBParameter(c.ColumnName, row[c])).ToArray();
                    DataColumn identity = table.PrimaryKey.FirstOrDefault(c => c.AutoIncrement);
                    if (added)
                    {
                        // The key the database gives passes on to the child rows through the
                        // DataSet's relations (a parent's temporary keys are negative).
                        object id = DBAccess.ExecuteScalar("INSERT INTO " + table.TableName + " (" + string.Join(", ", columns.Select(c => c.ColumnName)) + ") VALUES ("
                            + string.Join(", ", columns.Select(c => "@" + c.ColumnName)) + ");SELECT SCOPE_IDENTITY()", values);
                        if (identity != null && table.ChildRelations.Count > 0)
                        {
                            row[identity] = Convert.ChangeType(id, identity.DataType);
                        }
                    }
                    else
                    {
                        DBAccess.ExecuteNonQuery("UPDATE " + table.TableName + " SET " + string.Join(", ", columns.Select(c => c.ColumnName + "=@" + c.ColumnName))
                            + " WHERE " + KeyCondition(table), values.Concat(KeyParameters(table, row, DataRowVersion.Current)).ToArray());
                    }
                }
            }
            ds.AcceptChanges();
        }

        private static string KeyCondition(DataTable table)
        {
            return string.Join(" AND ", table.PrimaryKey.Select(c => c.ColumnName + "=@KEY_" + c.ColumnName));
        }

        private static DBParameter[] KeyParameters(DataTable table, DataRow row, DataRowVersion version)
        {
            return table.PrimaryKey.Select(c => new DBParameter("KEY_" + c.ColumnName, row[c, version])).ToArray();
        }
    }
}
