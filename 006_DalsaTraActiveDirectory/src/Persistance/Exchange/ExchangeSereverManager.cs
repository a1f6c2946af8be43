/*
 * Finds which Exchange version a domain runs and builds the matching server object.
 * GetExchangeServerVersion walks the domain's controllers and skips those whose DOMAIN_CTRL row is
 * not marked available. It reads the serialNumber of msExchExchangeServer objects in the
 * configuration partition and maps the first non-blank serial to a version string, which
 * ExchangeServer turns into an IExchangeServer. An empty or unknown version string yields null.
 */
using DalsaTra.Filters;
using DalsaTra.Persistance;
using SoldeVik.Logger;
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using DalsaTra.ActiveDirectory.Persistance;
using System.Management.Automation.Remoting;
using System.Linq;
using DalsaTra.Utils;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;

namespace DalsaTra.ActiveDirectory.Persistance.Exchange
{
    /// <summary>
    /// Creates Exchange server objects and finds the Exchange version
    /// </summary>
    public class ExchangeSereverManager
    {
        /// <summary>
        /// Only the exact strings 2003, 2007, 2010 and 2013 produce a server; any other input,
        /// including the empty string GetExchangeServerVersion returns on failure, gives null.
        /// </summary>
        public static IExchangeServer ExchangeServer(string ExchVersion)
        {
            IExchangeServer exchangeServer = null;


            switch (ExchVersion)
            {
                case "2003":
                    exchangeServer = new ExchangeServer2003();
                    break;
                case "2007":
                    exchangeServer = new ExchangeServer2007();
                    break;
                case "2010":
                    exchangeServer = new ExchangeServer2010();
                    break;
                case "2013":
                    exchangeServer = new ExchangeServer2013();
                    break;
                default:
                    break;
            }
            return exchangeServer;
        }


        /// <summary>
        /// This Method Used to Get the Exchange server version of the domain
        /// </summary>
        /// <param name="DomainId"></param>
        /// <param name="iUser"></param>
        /// <returns></returns>
        public static string GetExchangeServerVersion(int DomainId, IUser iUser)
        {
            string exchangeVersion = string.Empty;
            try
            {
                List<Domain> domains = ValidValuesFinder.GetDomains();
                // An unknown DomainId makes DomObj null, so the foreach below throws into the
                // outer catch, which logs the error and returns an empty string.
                Domain DomObj = domains.Where(d => d.DomainId == DomainId).FirstOrDefault();
                string serialNumber = string.Empty;
                foreach (DomainController Controller in DomObj.DomainControllers)
                {

                    try
                    {
                        // A controller with no DOMAIN_CTRL row throws on Rows[0]; the inner catch
                        // swallows it and the loop moves on to the next controller.
                        DataTable dt = DBAccess.GetDataSet(" SELECT * FROM DOMAIN_CTRL WHERE DOMAIN_CTRL_ID='" + Controller.DomainControllerId + "'").Tables[0];
                        bool isServerAvailable = dt.Rows[0]["STATUS"].ToString() == "Y" ? true : false;
                        // Controllers whose STATUS is not Y are skipped, and once a serial number
                        // is found no further controller is queried.
                        if (isServerAvailable && string.IsNullOrWhiteSpace(serialNumber))
                        {
                            // rootDSE is read first to learn the configurationNamingContext, which
                            // the second bind uses as the search base on the same controller.
                            using (DirectoryEntry RootEntry = new DirectoryEntry(string.Format("LDAP://{0}/rootDSE", Controller.DomainControllerName), Controller.UserName, Controller.Password))
                            {
                                using (DirectoryEntry Entry = new DirectoryEntry(string.Format("LDAP://{0}/{1}", Controller.DomainControllerName, RootEntry.Properties["configurationNamingContext"].Value.ToString()), Controller.UserName, Controller.Password))
                                {
                                    using (DirectorySearcher Searcher = new DirectorySearcher(Entry, "(&(objectClass=msExchExchangeServer))", new string[] { "serialNumber" }))
                                    {
                                        SearchResultCollection Results = Searcher.FindAll();
                                        foreach (SearchResult result in Results)
                                        {
                                            // A result without serialNumber throws here and
                                            // abandons this controller; a blank value is kept, and
                                            // the next result is tried.
                                            serialNumber = result.Properties["serialNumber"][0].ToString();
                                            if (!string.IsNullOrWhiteSpace(serialNumber))
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch {}
                    // The inner break only leaves the result loop, so this check is what stops the
                    // controller loop as well.
                    if (!string.IsNullOrWhiteSpace(serialNumber))
                    {
                        break;
                    }
                }

                // The checks are substring matches tried in order. For example, a serial
                // containing Version 15 fails the first three tests and gives 2013, while no match
                // leaves the empty string.
                if (serialNumber.Contains("Version 6"))
                {
                    exchangeVersion = "2003";
                }
                else if (serialNumber.Contains("Version 8"))
                {
                    exchangeVersion = "2007";
                }
                else if (serialNumber.Contains("Version 14"))
                {
                    exchangeVersion = "2010";
                }
                else if (serialNumber.Contains("Version 15"))
                {
                    exchangeVersion = "2013";
                }
            }
            catch (Exception Ex)
            {
                LogError.Publish(Ex);
            }
            return exchangeVersion;

        }
    }
}
