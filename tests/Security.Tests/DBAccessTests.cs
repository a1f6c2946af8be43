/*
 * Inserts a domain and one of its controllers, then reads them back through one two-statement
 * GetDataSet call. The check is that each result set lands in the table named at its position,
 * that integer columns keep their type, and that parameter values reach the SQL.
 */
using System;
using System.Data;
using DalsaTra.Persistance;
using Xunit;

namespace Security.Tests
{
    public class DBAccessTests
    {
        [Fact]
        public void TwoStatementBatchGivesTypedNamedTablesAndParametersArePassed()
        {
            Database.EnsureCreated();
            // A random name keeps repeated runs from matching an earlier row.
            string name = "db" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".local";
            DBAccess.ExecuteNonQuery("INSERT INTO DOMAIN (DOMAIN_NAME, DFLT_NAMING_CONTEXT, STATUS) VALUES (@NAME, 'DC=x', 'Y')", new DBParameter("NAME", name));
            // The parameter name is given here with "@" and elsewhere without; both forms are
            // expected to bind.
            object id = DBAccess.ExecuteScalar("SELECT DOMAIN_ID FROM DOMAIN WHERE DOMAIN_NAME=@NAME", new DBParameter("@NAME", name));
            DBAccess.ExecuteNonQuery("INSERT INTO DOMAIN_CTRL (DOMAIN_ID, DOMAIN_CTRL_NAME, IS_PRIMARY) VALUES (@ID, 'dc1', 'Y')", new DBParameter("ID", id));

            // Both statements use the same @ID, and the result sets are named DOMAINS and
            // DOMAIN_CTRLS in order.
            DataSet ds = DBAccess.GetDataSet("SELECT DOMAIN_ID, DOMAIN_NAME FROM DOMAIN WHERE DOMAIN_ID=@ID; SELECT DOMAIN_CTRL_ID, DOMAIN_ID, IS_PRIMARY FROM DOMAIN_CTRL WHERE DOMAIN_ID=@ID",
                new string[] { "DOMAINS", "DOMAIN_CTRLS" }, new DBParameter("ID", id));

            Assert.IsType<int>(id);
            Assert.Equal(typeof(int), ds.Tables["DOMAINS"].Columns["DOMAIN_ID"].DataType);
            Assert.Equal(name, ds.Tables["DOMAINS"].Rows[0]["DOMAIN_NAME"]);
            Assert.Equal(typeof(int), ds.Tables["DOMAIN_CTRLS"].Columns["DOMAIN_CTRL_ID"].DataType);
            Assert.Equal("Y", ds.Tables["DOMAIN_CTRLS"].Rows[0]["IS_PRIMARY"]);
        }
    }
}
