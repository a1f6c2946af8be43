/*
 * Checks three schema lookups and one registry write against the test domain. The first two tests
 * only read: the user class's attribute lists, as DataTables and as typed rows, and the
 * GUID-to-name maps. The third passes a table of attributes that are already configured and checks
 * which rows remain. The last restores wmi.test.xml from wmi.xml, calls EnableDisableSchema, then
 * reads the written value back out of that file.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Objects.WmiObjects;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Schema lookups (CustomAttributeManager, SchemaManager) on the test DC's schema, and the
    /// schema-update flag in the DC's registry through the WMI stand-in's data file wmi.test.xml.
    /// </summary>
    public class SchemaTests
    {
        /// <summary>
        /// Path of the data file that the schema-flag write lands in; the last test parses it to
        /// see what was written.
        /// </summary>
        private static readonly string WmiFile = Path.Combine(TestPaths.BaseDir, "wmi.test.xml");

        /// <summary>
        /// Target type for the generic LoadClassSchemaAttributes overload; the asserts expect the
        /// name in Column1, the type in Column2 and the domain in DomainName.
        /// </summary>
        public class AttributeRow
        {
            public string Column1 { get; set; }
            public string Column2 { get; set; }
            public string Column3 { get; set; }
            public string DomainName { get; set; }
        }

        /// <summary>
        /// Returns the Type cell of the first row whose Name equals name; the name must be present,
        /// since indexing an empty Select result throws.
        /// </summary>
        private static string Type(DataTable table, string name)
        {
            return (string)table.Select("Name='" + name + "'")[0]["Type"];
        }

        [Fact]
        public void ClassAttributesAreListedWithTheCustomOnesMarked()
        {
            string domainId = TestDomain.Id.ToString();

            DataTable all = CustomAttributeManager.LoadClassSchemaAttributes("user", domainId);
            DataTable plain = CustomAttributeManager.LoadClassSchemaAttributesWithOutCustomAttributes("user", domainId);
            List<AttributeRow> rows = CustomAttributeManager.LoadClassSchemaAttributes<AttributeRow>("user", domainId);

            // Custom: an attribute without systemOnly, found by its lDAPDisplayName although its
            // cn (MS-DRM-Identity-Certificate) differs.
            Assert.Equal("Mandatory", Type(all, "objectClass"));
            Assert.Equal("Optional", Type(all, "description"));
            Assert.Equal("CustomAttribute", Type(all, "msDRM-IdentityCertificate"));
            Assert.Equal("Optional", Type(plain, "msDRM-IdentityCertificate"));
            Assert.Equal(all.Rows.Count, plain.Rows.Count);
            Assert.Equal("test.local", all.Rows[0]["Domain Name"]);
            // Compared as ordered sequences, so the typed list must match the unmarked table's row
            // order as well as its Name and Type values.
            Assert.Equal(plain.Rows.Cast<DataRow>().Select(r => r["Name"] + " " + r["Type"]), rows.Select(r => r.Column1 + " " + r.Column2));
            Assert.Equal("test.local", rows[0].DomainName);
        }

        [Fact]
        public void RightsAndSchemaGuidsAreMappedToNames()
        {
            // By the asserts, the map at index 0 resolves a rights GUID to its name and the map at
            // index 1 resolves a schema class GUID.
            Hashtable[] maps = new SchemaManager(TestDomain.Id, TestDomain.Admin()).getADSchemaNamesandGUidsDelegation();

            Assert.Equal("User-Force-Change-Password", maps[0]["00299570-246d-11d0-a768-00aa006e0529"]);
            Assert.Equal("User", maps[1]["bf967aba-0de6-11d0-a285-00aa003049e2"]);
        }

        [Fact]
        public void ClassAttributesNotYetConfiguredGetTemporaryIds()
        {
            // Attributes already configured, in the ATTR_NAME column; description is listed here,
            // so it must drop out of the result.
            DataTable configured = new DataTable();
            configured.Columns.Add("ATTR_NAME");
            configured.Rows.Add("description");

            DataTable table = new SchemaManager(TestDomain.Id, TestDomain.Admin()).GetSchemaAttributes("User", configured);

            DataRow sam = table.Select("ATTR_NAME='sAMAccountName'")[0];
            Assert.Empty(table.Select("ATTR_NAME='description'"));
            Assert.Equal("Single", sam["ATTR_VALUE_TYPE"]);
            Assert.Equal("USER", sam["OBJECT_TYPE"]);
            // Temporary ids count down by row from -1, so a table of 40 rows runs from -1 to -40;
            // only the two ends are checked.
            Assert.Equal(-1, table.Rows[0]["ATTR_ID"]);
            Assert.Equal(-table.Rows.Count, table.Rows[table.Rows.Count - 1]["ATTR_ID"]);
        }

        [Fact]
        public void SchemaUpdateFlagIsWrittenToTheControllersRegistry()
        {
            File.Copy(Path.Combine(TestPaths.BaseDir, "wmi.xml"), WmiFile, true);
            // Counted before the call so the final assert can expect exactly one more audit row,
            // whatever earlier tests logged.
            int audits = TestDomain.AuditRows("ComputerPropWithWmi", "Update");

            string result = new SchemaManager(TestDomain.Id, TestDomain.Admin()).EnableDisableSchema(new ComputerPropWithWmi { Value = 1 });

            XmlDocument wmi = new XmlDocument();
            wmi.Load(WmiFile);
            XmlNode flag = wmi.SelectSingleNode("/Wmi/Computer[@Name='DC1']/Registry/Key[@Path='HKLM\\SYSTEM\\CurrentControlSet\\Services\\NTDS\\Parameters']/Value[@Name='Schema Update Allowed'][@Type='DWORD']");
            // The call must return an empty string and leave the DWORD holding the Value 1 that
            // was passed in.
            Assert.Equal("", result);
            Assert.Equal("1", flag.InnerText);
            Assert.Equal(audits + 1, TestDomain.AuditRows("ComputerPropWithWmi", "Update"));
        }
    }
}
