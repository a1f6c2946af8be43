/*
 * Static lookups over configured data and distinguished-name strings. GetDomains and GetAttributes
 * read database tables and, inside a web request, cache the result in the HttpContext cache.
 * Outside a request they query on every call. The domain-based helpers all go through GetDomains,
 * so they share that cache. The remaining methods parse distinguished names with regular
 * expressions or string splitting and need no state.
 */
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.Entities;
using DalsaTra.Persistance;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using DBAccess = DalsaTra.Persistance.DBAccess;
using DBParameter = DalsaTra.Persistance.DBParameter;
using ADAccess = DalsaTra.ActiveDirectory.Persistance.ActiveDirectoryAccess;
using AppConstants = DalsaTra.Utils.AppConstants;
using EncryptionMgr = DalsaTra.Utils.EncryptionMgr;
using System.Web;

namespace DalsaTra.ActiveDirectory.Utils
{
    public class ValidValuesFinder 
    {
        /// <summary>
        /// Two statements in one batch: the active domains, then the controllers of active domains.
        /// GetDataSet receives the table names DOMAINS and DOMAIN_CTRLS in that order.
        /// </summary>
        const string _domainDetailsSQL = "SELECT DOMAIN_ID,DOMAIN_NAME,FRNDLY_DOMAIN_NAME,DFLT_NAMING_CONTEXT,EXCH_CODE FROM DOMAIN WHERE STATUS='Y'; SELECT DOMAIN_CTRL_ID,DOMAIN_CTRL.DOMAIN_ID,DOMAIN_CTRL_NAME,DOMAIN_CTRL_GUID,ENTRY_PATH,USER_NAME,PASSWORD,IS_PRIMARY,DISTINGUISHED_NAME FROM DOMAIN_CTRL INNER JOIN DOMAIN ON DOMAIN.DOMAIN_ID=DOMAIN_CTRL.DOMAIN_ID WHERE DOMAIN.STATUS='Y'";
        const string _rptAttributesSQL = "Select ATTRIBUTE_TEXT,ATTRIBUTE_VALUE from RPT_ATTRIBUTES";
        const string _subnetMaskIPAddSQL = @"SELECT * FROM SUBNET_MASK where CIDR=@CIDR";
        const string _ouExpression = @"OU=(.*?)(?:,[A-Z]+=|$)";
        const string _cnExpression = @"^CN=(.*?),.*$";
        const string _dcExpression = @"DC=(.*?)(?:,[A-Z]+=|$)";

        /// <summary>
        /// The database is read only when there is no web context or no cached "DOMAIN_DETAILS"
        /// entry. Each domain gets the controllers whose DOMAIN_ID matches its own, with passwords
        /// decrypted by TripleDESDecrypt.
        /// </summary>
        public static List<Domain> GetDomains()
        {
            // Eg: System.Web.HttpContext.Current.Cache["DOMAIN_DETAILS"]
            if (System.Web.HttpContext.Current == null || System.Web.HttpContext.Current.Cache["DOMAIN_DETAILS"] == null)
            {
                 lock (typeof(ValidValuesFinder))
                {
                    DataSet ds = DBAccess.GetDataSet(_domainDetailsSQL, "DOMAINS", "DOMAIN_CTRLS");
                    DataTable dms = ds.Tables["DOMAINS"];
                    DataTable dmCntrls = ds.Tables["DOMAIN_CTRLS"];
                    List<Domain> domains = dms.AsEnumerable().Select(dRow => new Domain
                    {
                        DomainId = dRow.Field<int>("DOMAIN_ID"),
                        DomainName = dRow.Field<string>("DOMAIN_NAME"),
                        FriendlyDomainName = dRow.Field<string>("FRNDLY_DOMAIN_NAME"),
                        DefaultNamingContext = dRow.Field<string>("DFLT_NAMING_CONTEXT"),
                        ExchCode = dRow.Field<string>("EXCH_CODE")
                    }).ToList();

                    EncryptionMgr encManager = null;
                    try
                    {
                        encManager = new EncryptionMgr();
                    }
                    catch (Exception e) { }

                    foreach (Domain domain in domains)
                    {
                        var result = from dRow in dmCntrls.AsEnumerable()
                                     where dRow.Field<int>("DOMAIN_ID") == domain.DomainId
                                     select dRow;

                        // IsPrimary is true only for the exact value "Y". Any other value,
                        // including null or "y", gives false.
                        List<DomainController> controllers = result.Select(dRow => new DomainController
                        {
                            DomainControllerId = dRow.Field<int>("DOMAIN_CTRL_ID"),
                            DomainControllerGUID = dRow.Field<string>("DOMAIN_CTRL_GUID"),
                            DomainControllerName = dRow.Field<string>("DOMAIN_CTRL_NAME"),
                            EntryPath = dRow.Field<string>("ENTRY_PATH"),
                            UserName = dRow.Field<string>("USER_NAME"),
                            Password = encManager.TripleDESDecrypt(dRow.Field<string>("PASSWORD")),
                            IsPrimary = dRow.Field<string>("IS_PRIMARY") == "Y" ? true : false,
                            DistinguishedName = dRow.Field<string>("DISTINGUISHED_NAME")
                        }).ToList();

                        domain.DomainControllers = controllers;
                    }

                    encManager = null;

                    // The list is cached only inside a web request. The cache entry is the same
                    // list object later callers receive.
                    if (System.Web.HttpContext.Current != null)
                    {
                        System.Web.HttpContext.Current.Cache["DOMAIN_DETAILS"] = domains;
                    }

                    return domains;
                }
            }
            else
                return (List<Domain>)System.Web.HttpContext.Current.Cache["DOMAIN_DETAILS"];
        }

        /// <summary>
        /// Returns the RPT_ATTRIBUTES table, cached in the web context under the same key name in
        /// the same way as GetDomains.
        /// </summary>
        public static DataTable GetAttributes()
        {
            if (System.Web.HttpContext.Current == null || System.Web.HttpContext.Current.Cache["RPT_ATTRIBUTES"] == null)
            {
                lock (typeof(ValidValuesFinder))
                {
                    DataSet ds = DBAccess.GetDataSet(_rptAttributesSQL, "RPT_ATTRIBUTES");
                    DataTable dt = ds.Tables["RPT_ATTRIBUTES"];

                    if (System.Web.HttpContext.Current != null)
                    {
                        System.Web.HttpContext.Current.Cache["RPT_ATTRIBUTES"] = dt;
                    }
                    return dt;
                }
            }
            else
                return (DataTable)System.Web.HttpContext.Current.Cache["RPT_ATTRIBUTES"];
        }

        public static Object GetStaticRouteToIP(string Ipadder)
        {
            string IpWithNetMask = string.Empty;
            DataSet dsCIDR = null;

            try
            {
                string[] routeParts = Ipadder.Split('/');// to split routeto
                string[] prefixAndMetric = routeParts[1].Split(' ');// to split NEt Mask
                string metric = prefixAndMetric[prefixAndMetric.Length - 1]; // Last value is metric
                string NetmMaskValue = string.Empty;

                DBParameter sqlParam = new DBParameter("CIDR", "/" + prefixAndMetric[0]);

                dsCIDR = DBAccess.GetDataSet(_subnetMaskIPAddSQL, "SUBNET_MASK", sqlParam);

                if (dsCIDR.Tables["SUBNET_MASK"].Rows.Count > 0)
                    NetmMaskValue = dsCIDR.Tables["SUBNET_MASK"].Rows[0]["NET_MASK"].ToString();

                if (string.IsNullOrWhiteSpace(NetmMaskValue))
                    NetmMaskValue = prefixAndMetric[0];

                IpWithNetMask = string.Format(" IPAddress : {0} , SubNetAddress : {1} and Metric : {2} ", routeParts[0], NetmMaskValue, metric);
            }

            catch { }

            finally
            {
                if (dsCIDR != null)
                    dsCIDR.Dispose();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }

            return IpWithNetMask;

        }

        /// <summary>
        /// An id with no active domain leaves domain null, and reading FriendlyDomainName then
        /// throws NullReferenceException.
        /// </summary>
        public static string GetFriendlyDomainName(int domainId)
        {
            Domain domain = GetDomains().Where(d => d.DomainId == domainId).FirstOrDefault();
            return domain.FriendlyDomainName;
        }

        /// <summary>
        /// Returns the first OU value. For "CN=Ann,OU=Sales,OU=Staff,DC=corp" the lazy group stops
        /// at ",OU=" and gives "Sales". No OU component gives an empty string. The match is
        /// case-sensitive.
        /// </summary>
        public static string GetOUName(string ouPath)
        {
            Match match = Regex.Match(ouPath, _ouExpression);
            return match.Groups[1].Value;
        }

        /// <summary>
        /// Needs the text to start with "CN=" and contain a comma. "CN=Ann,OU=Sales" gives "Ann",
        /// and anything else gives an empty string.
        /// </summary>
        public static string GetCNName(string ouPath)
        {
            Match match = Regex.Match(ouPath, _cnExpression);
            return match.Groups[1].Value;
        }

        /// <summary>
        /// For "CN=Ann,OU=Sales" the upper-cased text becomes "♥ANN,♥SALES". The first piece "ANN,"
        /// loses its backslashes and its last character and is lower-cased to "ann". The last
        /// character is assumed to be the separating comma.
        /// </summary>
        public static string GetObjectName(string distinguishedName)
        {
            distinguishedName = distinguishedName.ToUpper().Replace("CN=", "♥").Replace("OU=", "♥").Replace("DC=", "♥");
            string[] containers = distinguishedName.Split(new string[] { "♥" }, StringSplitOptions.RemoveEmptyEntries);

            string container = containers[0].Replace("\\", "");

            return container.Substring(0, container.Length -1).ToLower();
        }
        /// <summary>
        /// "CN=Ann,OU=Sales,DC=corp" gives "OU=Sales,DC=corp". Without an OU,
        /// "CN=Ann,CN=Users,DC=corp" gives "CN=Users,DC=corp". With neither marker, LastIndexOf
        /// returns -1 and Substring throws.
        /// </summary>
        public static string GetContainerName(string distinguishedName)
        {
            string containerName = string.Empty;

            if (distinguishedName.Contains("OU="))
            {
                int idx = distinguishedName.IndexOf("OU=");
                containerName = distinguishedName.Substring(idx);
            }
            else
            {
                int idx = distinguishedName.LastIndexOf("CN=");
                containerName = distinguishedName.Substring(idx);
            }

            return containerName;
        }
        /// <summary>
        /// Returns the first DC value, so "DC=corp,DC=local" gives "corp".
        /// </summary>
        public static string GetDCName(string Path)
        {
            Match match = Regex.Match(Path, _dcExpression);
            return match.Groups[1].Value;
        }

        /// <summary>
        /// Matches the id or the friendly name, ignoring case. Returns -1 when no active domain
        /// matches.
        /// </summary>
        public static int GetDomainId(string domainName)
        {
            Domain matchedDomain = GetDomains().Where(d => d.DomainName.ToUpper() == domainName.ToUpper()
                                    || d.FriendlyDomainName.ToUpper() == domainName.ToUpper()).FirstOrDefault();

            if (null != matchedDomain)
                return matchedDomain.DomainId;
            else
                return -1;
        }
        /// <summary>
        /// Takes the first comma-separated part and drops its first three characters, so
        /// "CN=Ann,OU=Sales" gives "Ann".
        /// </summary>
        public static string GetObjName(string distinguishedName)
        {
           
            string[] objects = distinguishedName.Split(new char[] { ',' });
            return objects[0].Substring(3);

        }

        /// <summary>
        /// The components of a distinguished name; a comma escaped with a backslash stays inside
        /// its component.
        /// </summary>
        public static string[] SplitDistinguishedName(string distinguishedName)
        {
            // A comma splits when it is preceded by an even number of backslashes, including none.
            // So a comma after an escaped backslash (\\,) still splits, while a comma after a
            // single \ does not.
            return Regex.Split(distinguishedName, @"(?<=(?<!\\)(?:\\\\)*),");
        }
    }
}
