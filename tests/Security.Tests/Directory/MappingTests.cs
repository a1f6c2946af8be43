/*
 * Checks the mapping between the directory and the application's objects on the default IP site
 * link. One search result is turned both into a SiteLink entity and into a row of
 * ResultTableMapper's table. An entity written back with UpdateObject must change only the
 * attributes set on it, which the test proves through uSNChanged. Two smaller tests cover a
 * contact's name taken from a distinguished name with an escaped comma, and message text kept from
 * ending a script string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Linq;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Filters;
using DataClasses.Entities;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The mapping layer on the site link DEFAULTIPSITELINK: a search result becomes an entity
    /// (ActiveDirectorySearcher.ParseSearchResults) and a table row (ResultTableMapper); an entity
    /// writes back only the attributes set on it (ActiveDirectoryAccess.UpdateObject). Also an
    /// entity's name from its distinguished name, and a message made into the page's script.
    /// </summary>
    public class MappingTests
    {
        private const string Dn = "CN=DEFAULTIPSITELINK,CN=IP,CN=Inter-Site Transports,CN=Sites,CN=Configuration," + TestDomain.Dn;

        public MappingTests()
        {
            TestDomain.Reset();
        }

        private static ActiveDirectoryAccess IpTransport()
        {
            EntryPathBuilder path = new EntryPathBuilder();
            // Dropping the first RDN makes the search base the parent container,
            // CN=IP,CN=Inter-Site Transports and so on, where the link is then searched for by cn.
            path.AddAttribute("", FilterOperator.None, Dn.Substring(Dn.IndexOf(',') + 1));
            return new ActiveDirectoryAccess(TestDomain.Id, path, false, TestDomain.Admin());
        }

        /// <summary>
        /// uSNChanged changes with every write to the entry, so equal values before and after show
        /// nothing was written.
        /// </summary>
        private static long Usn()
        {
            using (DirectoryEntry entry = TestDomain.Entry(Dn))
            {
                ActiveDs.LargeInteger usn = (ActiveDs.LargeInteger)entry.Properties["uSNChanged"].Value;
                // Joins the two 32-bit halves; LowPart is cast to uint so a negative low half adds
                // no sign bits, e.g. HighPart 1 and LowPart -1 give 4294967296 + 4294967295 =
                // 8589934591.
                return ((long)usn.HighPart << 32) | (uint)usn.LowPart;
            }
        }

        [Fact]
        public void SearchResultMapsToTheEntityAndToATableRow()
        {
            SiteLink link;
            ResultTableMapper mapper = new ResultTableMapper();
            // Keys are lower-case attribute names; values are the column names of the table.
            mapper.MappedProperties = new Dictionary<string, string> { { "cn", "Name" }, { "objectguid", "Guid" }, { "cost", "Cost" } };
            // The expected row shows the first extra pair's value stored as given and the second's
            // read from the entry's distinguishedname.
            mapper.AdditionalProperties.Add("domain", new KeyValuePair<string, string>("test.local", "Domain Name"));
            mapper.AdditionalProperties.Add("path", new KeyValuePair<string, string>("distinguishedname", "Path"));
            using (ActiveDirectoryAccess ip = IpTransport())
            using (ActiveDirectorySearcher searcher = new ActiveDirectorySearcher(ip, "(cn=DEFAULTIPSITELINK)"))
            {
                // The same result feeds both the entity parser and the table mapper.
                SearchResult result = searcher.DirectorySearcher.FindOne();
                link = searcher.ParseSearchResults<SiteLink>(result, null);
                mapper.Map<object>(result);
            }

            DataRow row = mapper.ResultMappedTable.Rows[0];
            Assert.Equal("DEFAULTIPSITELINK", link.cn);
            Assert.Equal(100, link.Cost);
            Assert.Equal(180, link.ReplInterval);
            Assert.Equal(new object[] { "CN=Default-First-Site-Name,CN=Sites,CN=Configuration," + TestDomain.Dn }, link.SiteList);
            Assert.Equal(link.Guid.ToString(), row["Guid"]);
            Assert.Equal("DEFAULTIPSITELINK", row["Name"]);
            // The table stores the cost as text, while the entity holds it as a number.
            Assert.Equal("100", row["Cost"]);
            Assert.Equal("test.local", row["Domain Name"]);
            Assert.Equal(Dn, row["Path"]);
        }

        [Fact]
        public void ContactNameWithACommaIsWhole()
        {
            Contact contact = new Contact { DistinguishedName = @"CN=Doe\, Jane,OU=Sales," + TestDomain.Dn };

            // The escaped comma does not split the name, and the escape stays in the result.
            Assert.Equal(@"Doe\, Jane", contact.ContainerID);
        }

        [Fact]
        public void MessageTextStaysInsideTheScriptString()
        {
            TortatiaMessage message = new TortatiaMessage { Code = "ERROR_MSG" };

            Assert.Equal(@"DisplayMessage('ALERT_MESSAGE_WITH_DETAILS','it\u0027s\nC:\\x');", MessageBuilder.DisplayDetails("", "it's\nC:\\x", message, ""));
        }

        [Fact]
        public void OnlyTheAttributesSetOnTheEntityAreWritten()
        {
            SiteLink link;
            using (ActiveDirectoryAccess ip = IpTransport())
            using (ActiveDirectorySearcher searcher = new ActiveDirectorySearcher(ip, "(cn=DEFAULTIPSITELINK)"))
            {
                link = searcher.ParseSearchResults<SiteLink>(searcher.FindAll()).Single();
            }
            long before = Usn();
            using (ActiveDirectoryAccess access = new ActiveDirectoryAccess(TestDomain.Id, link.Guid.ToString(), TestDomain.Admin()))
            {
                // The entity holds only what was read, so this write must leave uSNChanged as it
                // was.
                access.UpdateObject(link, true);
            }
            long unchanged = Usn();
            using (DirectoryEntry entry = TestDomain.Entry(Dn))
            {
                // Changes replInterval behind the entity, which still holds 180; if the next write
                // sent every attribute it would put 180 back.
                entry.Properties["replInterval"].Value = 15;
                entry.CommitChanges();
            }

            link.Cost = 25;
            using (ActiveDirectoryAccess access = new ActiveDirectoryAccess(TestDomain.Id, link.Guid.ToString(), TestDomain.Admin()))
            {
                access.UpdateObject(link, true);
            }

            Assert.Equal(before, unchanged);
            using (DirectoryEntry entry = TestDomain.Entry(Dn))
            {
                Assert.Equal(25, entry.Properties["cost"].Value);
                Assert.Equal(15, entry.Properties["replInterval"].Value);
            }
        }
    }
}
