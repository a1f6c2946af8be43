/*
 * Builds Terminal Services user reports from Active Directory. Each method searches the domain, or
 * each selected OU, with the given filter, then reads every user's Terminal Services settings
 * through the ADsTSUserEx COM object. The report code picks one setting to compare with the
 * requested value, and only users whose value matches are kept. The generic methods return typed
 * objects made by ActiveDirectorySearcher.ParseSearchResults. GetReportTable builds a DataTable
 * through parseTerminalObjects and a ResultTableMapper, and it can then drop rows that have no
 * terminal values at all. All methods share one lazily created ReportObjectResultMapper, whose
 * MappedProperties every typed call replaces.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Linq;
using ActiveDs;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DalsaTra.Utils;
using ResultTableMapper = DalsaTra.Utils.ResultTableMapper;

using TSUSEREXLib;

namespace DalsaTra.ActiveDirectory.Managers
{
    /// <summary>
    /// Report manager for per-user Terminal Services settings. It uses DomainId and IUser, from
    /// BaseManager, to open directory connections.
    /// </summary>
    public class TerminalManager : BaseManager
    {
        #region constructor

        /// <summary>
        /// Backing field for ResultMapper. It stays null until the property getter first creates
        /// it.
        /// </summary>
        private ReportObjectResultMapper _resultMapper;
        /// <summary>
        /// Only the domain and the user are kept. Every report method receives its report code as
        /// an argument.
        /// </summary>
        public TerminalManager(int domainId, string reportCode, IUser iUser)
        {
            DomainId = domainId;
            IUser = iUser;
        }

        #endregion

        #region properties

        /// <summary>
        /// The mapper is created on first read and reused by every later call on this manager. Each
        /// typed report method overwrites its MappedProperties before searching.
        /// </summary>
        private ReportObjectResultMapper ResultMapper
        {
            get
            {
                if (_resultMapper == null)
                {
                    _resultMapper = new ReportObjectResultMapper();
                }

                return _resultMapper;
            }
            set
            {
                _resultMapper = value;
            }
        }

        #endregion properties

        #region public

        /// <summary>
        /// This method is used to get the Results from Active directory based on the Criteria, given as input parameters.
        /// Filters and Results are retrived based on the valuies passed in the MappedProperties parameters
        /// </summary>
        /// <typeparam name="T">Undefined class typw to be returned</typeparam>
        /// <param name="reportCode">Server report Code</param>
        /// <param name="time">Max Disconnection time for the report</param>
        /// <param name="filter">Server filter, to be passed to Active Directory Seacher</param>
        /// <param name="mappedProerties">Proerties to be retrived from Active Directory</param>
        /// <returns>Returns a list of Undefined Objects</returns>

        public List<T> GetReport<T>(string reportCode, int time, string filter, Dictionary<string, string> mappedProerties)
        {
            // The dictionary keys name the directory attributes to load. The values name the
            // output properties they map to. This shared mapper now holds the mapping for this
            // call only.
            ResultMapper.MappedProperties = mappedProerties;

            var lstResult = new List<T>();
            SearchResultCollection objResultsColl;

            // The access object is disposed when the block ends, so every result is parsed inside
            // it.
            using (var objActiveDirectoryAccess = new ActiveDirectoryAccess(DomainId, IUser))
            {
                // Only the attributes named by the mapping keys are requested from the directory.
                var objActiveDirSearcher = new ActiveDirectorySearcher(objActiveDirectoryAccess, filter, mappedProerties.Keys.ToList());

                objResultsColl = objActiveDirSearcher.DirectorySearcher.FindAll();

                foreach (SearchResult objResult in objResultsColl)
                {
                    // Any failure for one user is swallowed and that user is skipped, so the loop
                    // goes on with the rest.
                    try
                    {
                        TSUSEREXLib.ADsTSUserEx ADsTSUser = null;
                        // The cast fails for an entry whose native ADSI object does not expose
                        // ADsTSUserEx. The catch below then skips that entry.
                        ADsTSUser = (TSUSEREXLib.ADsTSUserEx)objResult.GetDirectoryEntry().NativeObject;

                        // If the report code matches no case below, this stays 0. Then a user is
                        // kept only when the caller passed time 0, and every such user matches.
                        int TSTime = 0;
                        // Each report code selects one Terminal Services value to compare. Codes
                        // that test an on/off or action setting force time to 1, so the caller's
                        // time is ignored for them.
                        switch (reportCode)
                        {
                            case "RPT_DSCONSSTMBSRPT":
                                TSTime = ADsTSUser.MaxDisconnectionTime;
                                break;
                            case "RPT_IDLSSTMBSRPT":
                                TSTime = ADsTSUser.MaxIdleTime;
                                break;
                            case "RPT_ACTSSTMBSRPT":
                                TSTime = ADsTSUser.MaxConnectionTime;
                                break;
                            case "RPT_SSRECONFRMANYCLTUSRRPT":
                                TSTime = ADsTSUser.ReconnectionAction;
                                break;
                            case "RPT_SSRCONFRMORGCLNTUSRRPT":
                                // Example: with RPT_SSRCONFRMORGCLNTUSRRPT, only users whose
                                // ReconnectionAction equals 1 are kept, whatever time the caller
                                // passed.
                                time = 1;
                                TSTime = ADsTSUser.ReconnectionAction;
                                break;
                            case "RPT_DSCONSSUSRRPT":
                                TSTime = ADsTSUser.BrokenConnectionAction;
                                break;
                            case "RPT_ENDSSUSRRPT":
                                time = 1;
                                TSTime = ADsTSUser.BrokenConnectionAction;
                                break;
                            case "RPT_ENBLCLNTDRVATLOGUSR":
                                time = 1;
                                TSTime = ADsTSUser.ConnectClientDrivesAtLogon;
                                break;
                            case "RPT_ENBLCLNTPRTATLOG":
                                time = 1;
                                TSTime = ADsTSUser.ConnectClientPrintersAtLogon;
                                break;
                            case "RPT_ENBLMAINPRTATLOGUSR":
                                time = 1;
                                TSTime = ADsTSUser.DefaultToMainPrinter;
                                break;
                        }
                        // Example: for RPT_DSCONSSTMBSRPT with time 30, a user whose
                        // MaxDisconnectionTime is 30 is kept and a user with 0 is not.
                        if (TSTime == time)
                        {
                            // The parsed object is wrapped in a one-item list, so exactly one
                            // element is appended for each match.
                            lstResult.AddRange(new List<T> { objActiveDirSearcher.ParseSearchResults<T>(objResult, ResultMapper) });
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // An empty list means no user matched, or every user failed to read.
            return lstResult;
        }

        /// <summary>
        /// This method is used to get the Results from Active directory based on the Criteria, given as input parameters.
        /// Filters and Results are retrived based on the valuies passed in the MappedProperties parameters
        /// </summary>
        /// <typeparam name="T">Undefined class typw to be returned</typeparam>
        /// <param name="reportCode">Server report Code</param>
        /// <param name="time">Max Disconnection time for the report</param>
        /// <param name="filter">Server filter, to be passed to Active Directory Seacher</param>
        /// <param name="mappedProerties">Proerties to be retrived from Active Directory</param> 
        /// <param name="lstSelectedDomainOUs">List of domain OUs</param> 
        /// <returns>Returns a list of Undefined Objects</returns>
        public List<T> GetReport<T>(string reportCode, int time, string filter, List<string> lstSelectedDomainOUs,
                                 Dictionary<string, string> mappedProerties)
        {
            // Results from all OUs go into this one list, in OU order.
            var lstResult = new List<T>();

            ResultMapper.MappedProperties = mappedProerties;

            // An empty OU list yields an empty result with no search at all.
            foreach (string strSelectedDomainOU in lstSelectedDomainOUs)
            {
                // A failing OU, for example a bind that fails with the given credentials, is
                // skipped. The remaining OUs are still searched.
                try
                {
                    // This access object is rooted at the selected OU instead of the domain root.
                    using (var objActiveDirectoryAccess = new ActiveDirectoryAccess(DomainId, strSelectedDomainOU, IUser))
                    {

                        var objActiveDirSearcher = new ActiveDirectorySearcher(objActiveDirectoryAccess, filter,
                                                                               mappedProerties.Keys.ToList());

                        // The collection is read inside the using block, while the OU connection
                        // is still open.
                        SearchResultCollection objResultsColl = objActiveDirSearcher.DirectorySearcher.FindAll();

                        foreach (SearchResult objResult in objResultsColl)
                        {
                            try
                            {

                                TSUSEREXLib.ADsTSUserEx ADsTSUser = null;
                                // An entry without the ADsTSUserEx interface throws here and is
                                // skipped by the inner catch.
                                ADsTSUser = (TSUSEREXLib.ADsTSUserEx)objResult.GetDirectoryEntry().NativeObject;

                                int TSTime = 0;

                                // The case list is the same as in the single-domain overload,
                                // including the codes that force time to 1.
                                switch (reportCode)
                                {
                                    case "RPT_DSCONSSTMBSRPT":
                                        TSTime = ADsTSUser.MaxDisconnectionTime;
                                        break;
                                    case "RPT_IDLSSTMBSRPT":
                                        TSTime = ADsTSUser.MaxIdleTime;
                                        break;
                                    case "RPT_ACTSSTMBSRPT":
                                        TSTime = ADsTSUser.MaxConnectionTime;
                                        break;
                                    case "RPT_SSRECONFRMANYCLTUSRRPT":
                                        TSTime = ADsTSUser.ReconnectionAction;
                                        break;
                                    case "RPT_SSRCONFRMORGCLNTUSRRPT":
                                        time = 1;
                                        TSTime = ADsTSUser.ReconnectionAction;
                                        break;
                                    case "RPT_DSCONSSUSRRPT":
                                        TSTime = ADsTSUser.BrokenConnectionAction;
                                        break;
                                    case "RPT_ENDSSUSRRPT":
                                        time = 1;
                                        TSTime = ADsTSUser.BrokenConnectionAction;
                                        break;
                                    case "RPT_ENBLCLNTDRVATLOGUSR":
                                        time = 1;
                                        TSTime = ADsTSUser.ConnectClientDrivesAtLogon;
                                        break;
                                    case "RPT_ENBLCLNTPRTATLOG":
                                        time = 1;
                                        TSTime = ADsTSUser.ConnectClientPrintersAtLogon;
                                        break;
                                    case "RPT_ENBLMAINPRTATLOGUSR":
                                        time = 1;
                                        TSTime = ADsTSUser.DefaultToMainPrinter;
                                        break;
                                }

                                // The compare is the same as in the other overload. Unknown codes
                                // match only when time is 0.
                                if (TSTime == time)
                                {
                                    // A user found under two selected OUs would be added once for
                                    // each OU.
                                    lstResult.AddRange(new List<T>{objActiveDirSearcher.ParseSearchResults<T>(objResult, ResultMapper)});
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    //Exception is ignored here because it cannot be determined if the credentiasl provided for the domain is correct.
                }
            }

            // The list is empty when every OU failed or no user matched.
            return lstResult;
        }

        /// <summary>
        /// This method is used to get the Results from Active directory based on the Criteria, given as input parameters.
        /// Filters and Results are retrived based on the valuies passed in the MappedProperties parameters
        /// </summary>
        /// <typeparam name="T">Undefined class typw to be returned</typeparam>
        /// <param name="reportCode">Server report Code</param>
        /// <param name="time">Max Disconnection time for the report</param>
        /// <param name="filter">Server filter, to be passed to Active Directory Seacher</param>
        /// <param name="mappedProperties">Proerties to be retrived from Active Directory</param>
        /// <param name="lstOUS">List of domain OUs</param> 
        /// <returns>Returns a list of Undefined Objects</returns>
        public List<T> GetTreminalReport<T>(Dictionary<string, string> mappedProperties, int DomainId, int time, string filter,
                                                     List<string> lstOUS, string reportCode)
        {
            // Declarations

            ResultMapper.MappedProperties = mappedProperties;

            // Typed report over searchers from SearchManager. Each match is filled with extra
            // Terminal Services values and the OU name, then passed to
            // ReportManager.FillAddionalProperties. This list collects only the enriched output.
            var lstResult = new List<T>();
            // This list collects matched and parsed items before ReportManager adds its extra
            // properties.
            var lstAdditionalResult = new List<T>();

            // The DomainId parameter shadows the inherited property, so the searchers use the
            // domain passed to this call.
            var searchManager = new SearchManager(DomainId, IUser);


            // SearchManager builds the searchers from the filter, the domain and the OU list. The
            // mapping keys become the attributes to load.
            List<ActiveDirectorySearcher> collection = searchManager.GetResultCollection(filter, DomainId, lstOUS,
                                                               mappedProperties.Keys.ToList());

            // Using each searcher to get result

            foreach (ActiveDirectorySearcher objSearcher in collection)
            {
                // Each searcher's results are read in turn, and the loop does not dispose them.
                foreach (SearchResult objResult in objSearcher.FindAll())
                {

                    try
                    {

                        TSUSEREXLib.ADsTSUserEx ADsTSUser = null;
                        // Users without the ADsTSUserEx interface throw here and are left out of
                        // the report.
                        ADsTSUser = (TSUSEREXLib.ADsTSUserEx)objResult.GetDirectoryEntry().NativeObject;

                        int TSTime = 0;

                        // The case list is the same as in GetReport.
                        switch (reportCode)
                        {
                            case "RPT_DSCONSSTMBSRPT":
                                TSTime = ADsTSUser.MaxDisconnectionTime;
                                break;
                            case "RPT_IDLSSTMBSRPT":
                                TSTime = ADsTSUser.MaxIdleTime;
                                break;
                            case "RPT_ACTSSTMBSRPT":
                                TSTime = ADsTSUser.MaxConnectionTime;
                                break;
                            case "RPT_SSRECONFRMANYCLTUSRRPT":
                                TSTime = ADsTSUser.ReconnectionAction;
                                break;
                            case "RPT_SSRCONFRMORGCLNTUSRRPT":
                                time = 1;
                                TSTime = ADsTSUser.ReconnectionAction;
                                break;
                            case "RPT_DSCONSSUSRRPT":
                                TSTime = ADsTSUser.BrokenConnectionAction;
                                break;
                            case "RPT_ENDSSUSRRPT":
                                time = 1;
                                TSTime = ADsTSUser.BrokenConnectionAction;
                                break;
                            case "RPT_ENBLCLNTDRVATLOGUSR":
                                time = 1;
                                TSTime = ADsTSUser.ConnectClientDrivesAtLogon;
                                break;
                            case "RPT_ENBLCLNTPRTATLOG":
                                time = 1;
                                TSTime = ADsTSUser.ConnectClientPrintersAtLogon;
                                break;
                            case "RPT_ENBLMAINPRTATLOGUSR":
                                time = 1;
                                TSTime = ADsTSUser.DefaultToMainPrinter;
                                break;
                        }

                        // Only matching users are parsed and enriched.
                        if (TSTime == time)
                        {
                            // ParseSearchResults fills the mapped attributes. The blocks below
                            // then overwrite or add values that come from the COM object.
                            var item = objSearcher.ParseSearchResults<T>(objResult, ResultMapper);
                            // The key's value must name a property of T. If it does not,
                            // GetProperty returns null and SetValue throws. The catch then drops
                            // the whole item, because the Add below is never reached.
                            if (ResultMapper.MappedProperties.ContainsKey("maxdisconnectiontime"))
                                item.GetType().GetProperty(ResultMapper.MappedProperties["maxdisconnectiontime"]).
                                    SetValue(item, ADsTSUser.MaxDisconnectionTime, null);

                            // The same rule holds here: a mapped name that is not a property of T
                            // drops the item.
                            if (ResultMapper.MappedProperties.ContainsKey("maxconnectiontime"))
                                item.GetType().GetProperty(ResultMapper.MappedProperties["maxconnectiontime"]).SetValue(
                                    item, ADsTSUser.MaxConnectionTime, null);

                            // AllowLogon from the COM object is written to the property named by
                            // the "allowlogon" mapping.
                            if (ResultMapper.MappedProperties.ContainsKey("allowlogon"))
                                item.GetType().GetProperty(ResultMapper.MappedProperties["allowlogon"]).SetValue(item,
                                                                                                    ADsTSUser.
                                                                                                        AllowLogon,
                                                                                                    null);
                            // FillOUs catches its own errors, so a failed OU lookup leaves that
                            // property unset and the item is still added.
                            if (ResultMapper.MappedProperties.ContainsKey("ou"))
                                FillOUs(ref item, objResult);
                            // Only items that passed every step above reach this list.
                            lstAdditionalResult.Add(item);

                        }

                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // All enrichment is done once, in bulk, after every searcher has been read.
            lstResult.AddRange(ReportManager.FillAddionalProperties(lstAdditionalResult, DomainId, mappedProperties));

            lstAdditionalResult = new List<T>();
            // The returned list holds only what FillAddionalProperties returned.
            return lstResult;
        }

        /// <summary>
        /// Writes the name of the entry's parent container into the property mapped by the "ou"
        /// key. Any failure is swallowed, so the item is left unchanged.
        /// </summary>
        private void FillOUs<T>(ref T item, SearchResult result)
        {
            try
            {
                string strOUNAME = string.Empty;
                // A missing distinguishedName value throws on ToString. The catch below then
                // leaves the property unset.
                string distinguishedName = result.GetDirectoryEntry().Properties["distinguishedName"].Value.ToString();

                if (distinguishedName != null)
                {
                    // Only a comma after an even run of backslashes separates parts, so a name
                    // part holding "\," stays whole.
                    string[] dnParts = ValidValuesFinder.SplitDistinguishedName(distinguishedName);
                    // Example: "CN=Ann,OU=Sales,DC=example,DC=com" splits so that part 1 is
                    // "OU=Sales". Substring(3) removes the three-character "OU=" prefix and gives
                    // "Sales". A name with a single part throws here.
                    strOUNAME = dnParts[1].Substring(3);
                }

                // A mapping value that is not a property of T throws here and is swallowed.
                item.GetType().GetProperty(ResultMapper.MappedProperties["ou"]).
                                    SetValue(item, strOUNAME, null);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds a DataTable report. resultMapper must be a ResultTableMapper, because it is cast
        /// to one, and the cast throws for any other type. Its table is filled per search and
        /// merged into one result.
        /// </summary>
        public DataTable GetReportTable(string reportCode, int time, string filter, List<string> lstSelectedDomainOUs,
                         Dictionary<string, string> mappedProerties, IResultMapper resultMapper)
        {

            // dataTable collects rows from every search. Table is filled only for
            // RPT_USERSTERMINALSERVACC.
            DataTable dataTable = new DataTable();
            DataTable Table = new DataTable();

            ((ResultTableMapper)resultMapper).MappedProperties = mappedProerties;
            // A null or empty OU list means the whole domain is searched once.
            if (lstSelectedDomainOUs == null || lstSelectedDomainOUs.Count == 0)
            {
                // The domain-root search has no catch, so a bind or search error reaches the
                // caller.
                using (var objActiveDirectoryAccess = new ActiveDirectoryAccess(DomainId, IUser))
                {

                    var objActiveDirSearcher = new ActiveDirectorySearcher(objActiveDirectoryAccess, filter,
                                                                               mappedProerties.Keys.ToList());

                    // parseTerminalObjects returns the mapper's own table and clears it at the
                    // start of each call. The rows must be merged here, before the next search
                    // reuses that table.
                    dataTable.Merge(parseTerminalObjects(objActiveDirSearcher.DirectorySearcher.FindAll(), reportCode, time, resultMapper));
                }
            }
            else
            {
                // Each selected OU is searched on its own, and its rows are merged in turn.
                foreach (string strSelectedDomainOU in lstSelectedDomainOUs)
                {
                    try
                    {
                        // This access object is rooted at the selected OU.
                        using (var objActiveDirectoryAccess = new ActiveDirectoryAccess(DomainId, strSelectedDomainOU, IUser))
                        {

                            var objActiveDirSearcher = new ActiveDirectorySearcher(objActiveDirectoryAccess, filter,
                                                                                       mappedProerties.Keys.ToList());

                            // Rows from this OU are added to those of earlier OUs.
                            dataTable.Merge(parseTerminalObjects(objActiveDirSearcher.DirectorySearcher.FindAll(), reportCode, time, resultMapper));
                        }
                    }
                    catch (Exception exception)
                    {
                        //Exception is ignored here because it cannot be determined if the credentiasl provided for the domain is correct.
                    }
                }
            }



            // For RPT_USERSTERMINALSERVACC, only users with at least one filled terminal-related
            // column are kept.
            if (reportCode == "RPT_USERSTERMINALSERVACC")
            {
                //keep only the rows that have a value in one of the critical fields
                List<string> lstguids = new List<string>();
                // The Guid of each qualifying row is collected first, and the rows are copied into
                // Table afterwards.
                foreach (DataRow dr in dataTable.Rows)
                {
                    // A column counts only if the table has it. A cell counts as filled when its
                    // text differs from DBNull's text, which is the empty string, so DBNull and
                    // empty strings both count as unset.
                    if (dataTable.Columns.Contains("Max Disconnection Time") && dr["Max Disconnection Time"].ToString() != DBNull.Value.ToString() ||
                       dataTable.Columns.Contains("Allow Logon") && dr["Allow Logon"].ToString() != DBNull.Value.ToString() ||
                       dataTable.Columns.Contains("Terminal Server Profile Path") && dr["Terminal Server Profile Path"].ToString() != DBNull.Value.ToString() ||
                       dataTable.Columns.Contains("Terminal Server Home Directory") && dr["Terminal Server Home Directory"].ToString() != DBNull.Value.ToString() ||
                        dataTable.Columns.Contains("Terminal Server Intitial Program") && dr["Terminal Server Intitial Program"].ToString() != DBNull.Value.ToString() ||
                       dataTable.Columns.Contains("Ideal Session Limit") && dr["Ideal Session Limit"].ToString() != DBNull.Value.ToString() ||
                       dataTable.Columns.Contains("Terminal Server Working Directory") && dr["Terminal Server Working Directory"].ToString() != DBNull.Value.ToString() ||
                       dataTable.Columns.Contains("Home Folder") && dr["Home Folder"].ToString() != DBNull.Value.ToString() ||
                       dataTable.Columns.Contains("Home Drive") && dr["Home Drive"].ToString() != DBNull.Value.ToString())
                    {
                        // The Guid column is read unconditionally, so it must exist in the merged
                        // table.
                        lstguids.Add(dr["Guid"].ToString());
                    }
                }
                // Clone copies the schema only, so Table starts with the same columns and no rows.
                Table = dataTable.Clone();
                for (int i = 0; i < lstguids.Count; i++)
                {
                    // The Guid text is made of hex digits and hyphens, so it sits safely inside
                    // the quoted filter.
                    DataRow[] row = dataTable.Select("Guid='" + lstguids[i] + "'");
                    if (row.Length >= 1)
                    {
                        // Only the first row with this Guid is copied. A Guid collected twice
                        // copies that first row twice.
                        DataRow dr = row[0];
                        Table.Rows.Add(dr.ItemArray);
                    }
                }
            }

            // The filtered copy replaces the merged table only for this report code.
            if (reportCode == "RPT_USERSTERMINALSERVACC")
                return Table;

            // Every other report code returns all merged rows.
            return dataTable;
        }

        /// <summary>
        /// Fills the mapper's shared table from one search result collection and returns that same
        /// table instance. The caller must copy its rows before calling again, because the rows are
        /// cleared on entry.
        /// </summary>
        private DataTable parseTerminalObjects(SearchResultCollection SearchResult, string reportCode, int time,
                                               IResultMapper resultMapper)
        {
            ((ResultTableMapper) resultMapper).ResultMappedTable.Rows.Clear();
            // Each entry is handled on its own, and the outer catch skips any entry that fails
            // before mapping.
            foreach (SearchResult item in SearchResult)
            {
                try
                {

                    TSUSEREXLib.ADsTSUserEx ADsTSUser = null;
                    // An entry without the ADsTSUserEx interface throws here and gets no row.
                    ADsTSUser = (TSUSEREXLib.ADsTSUserEx)item.GetDirectoryEntry().NativeObject;

                    int TSTime = 0;

                    // The threshold cases match GetReport. The two full-report codes bypass the
                    // time test entirely.
                    switch (reportCode)
                    {
                        case "RPT_DSCONSSTMBSRPT":
                            TSTime = ADsTSUser.MaxDisconnectionTime;
                            break;
                        case "RPT_IDLSSTMBSRPT":
                            TSTime = ADsTSUser.MaxIdleTime;
                            break;
                        case "RPT_ACTSSTMBSRPT":
                            TSTime = ADsTSUser.MaxConnectionTime;
                            break;
                        case "RPT_SSRECONFRMANYCLTUSRRPT":
                            TSTime = ADsTSUser.ReconnectionAction;
                            break;
                        case "RPT_SSRCONFRMORGCLNTUSRRPT":
                            time = 1;
                            TSTime = ADsTSUser.ReconnectionAction;
                            break;
                        case "RPT_DSCONSSUSRRPT":
                            TSTime = ADsTSUser.BrokenConnectionAction;
                            break;
                        case "RPT_ENDSSUSRRPT":
                            time = 1;
                            TSTime = ADsTSUser.BrokenConnectionAction;
                            break;
                        case "RPT_ENBLCLNTDRVATLOGUSR":
                            time = 1;
                            TSTime = ADsTSUser.ConnectClientDrivesAtLogon;
                            break;
                        case "RPT_ENBLCLNTPRTATLOG":
                            time = 1;
                            TSTime = ADsTSUser.ConnectClientPrintersAtLogon;
                            break;
                        case "RPT_ENBLMAINPRTATLOGUSR":
                            time = 1;
                            TSTime = ADsTSUser.DefaultToMainPrinter;
                            break;
                        // Both full reports share one body and differ only in the later filtering
                        // done by GetReportTable.
                        case "RPT_USERSTERMINALSERV":
                        case "RPT_USERSTERMINALSERVACC":
                            // For the two full terminal reports, every user gets a row and every
                            // session and profile value is written onto it. A user without such
                            // settings, or a missing column, ends the filling; the row stays.
                            resultMapper.Map<Object>(item);
                            try
                            {
                                ((ResultTableMapper)resultMapper).ResultMappedTable.Select("Guid='" + item.GetDirectoryEntry().Guid.ToString() + "'")[0]["Max Disconnection Time"] = ADsTSUser.MaxDisconnectionTime;
                                ((ResultTableMapper)resultMapper).ResultMappedTable.Select("Guid='" + item.GetDirectoryEntry().Guid.ToString() + "'")[0]["Max Connection Time"] = ADsTSUser.MaxConnectionTime;
                                ((ResultTableMapper)resultMapper).ResultMappedTable.Select("Guid='" + item.GetDirectoryEntry().Guid.ToString() + "'")[0]["Allow Logon"] = ADsTSUser.AllowLogon;
                                ((ResultTableMapper)resultMapper).ResultMappedTable.Select("Guid='" + item.GetDirectoryEntry().Guid.ToString() + "'")[0]["Terminal Server Profile Path"] = ADsTSUser.TerminalServicesProfilePath;
                                ((ResultTableMapper)resultMapper).ResultMappedTable.Select("Guid='" + item.GetDirectoryEntry().Guid.ToString() + "'")[0]["Terminal Server Home Directory"] = ADsTSUser.TerminalServicesHomeDirectory;
                                ((ResultTableMapper)resultMapper).ResultMappedTable.Select("Guid='" + item.GetDirectoryEntry().Guid.ToString() + "'")[0]["Terminal Server Intitial Program"] = ADsTSUser.TerminalServicesInitialProgram;
                                ((ResultTableMapper)resultMapper).ResultMappedTable.Select("Guid='" + item.GetDirectoryEntry().Guid.ToString() + "'")[0]["Ideal Session Limit"] = ADsTSUser.MaxIdleTime;
                                ((ResultTableMapper)resultMapper).ResultMappedTable.Select("Guid='" + item.GetDirectoryEntry().Guid.ToString() + "'")[0]["Terminal Server Home Drive"] = ADsTSUser.TerminalServicesHomeDrive;
                                ((ResultTableMapper)resultMapper).ResultMappedTable.Select("Guid='" + item.GetDirectoryEntry().Guid.ToString() + "'")[0]["Terminal Server Working Directory"] = ADsTSUser.TerminalServicesWorkDirectory;
                                ((ResultTableMapper)resultMapper).ResultMappedTable.Select("Guid='" + item.GetDirectoryEntry().Guid.ToString() + "'")[0]["Connect client drives"] = ADsTSUser.ConnectClientDrivesAtLogon;
                                ((ResultTableMapper)resultMapper).ResultMappedTable.Select("Guid='" + item.GetDirectoryEntry().Guid.ToString() + "'")[0]["Connect client printers"] = ADsTSUser.ConnectClientPrintersAtLogon;
                                ((ResultTableMapper)resultMapper).ResultMappedTable.Select("Guid='" + item.GetDirectoryEntry().Guid.ToString() + "'")[0]["Reconnection settings"] = ADsTSUser.ReconnectionAction;
                                string strOUNAME = string.Empty;
                                // A missing distinguishedName throws here, so only the OU Name
                                // write is skipped and the values already written stay.
                                string distinguishedName = item.GetDirectoryEntry().Properties["distinguishedName"].Value.ToString();

                                if (distinguishedName != null)
                                {
                                    string[] dnParts = ValidValuesFinder.SplitDistinguishedName(distinguishedName);
                                    // As in FillOUs, part 1 of the split name minus its
                                    // three-character prefix becomes the OU name.
                                    strOUNAME = dnParts[1].Substring(3);
                                }
                                ((ResultTableMapper)resultMapper).ResultMappedTable.Select("Guid='" + item.GetDirectoryEntry().Guid.ToString() + "'")[0]["OU Name"] = strOUNAME;
                            }
                            catch (Exception ex)
                            {
                            }
                            // This skips the time test below, so full-report rows are never mapped
                            // a second time.
                            continue;
                    }

                    // The same compare as in GetReport: unknown codes match only when time is 0.
                    if (TSTime == time)
                    {
                        // Mapping adds this user's row. The Guid lookups below expect to find it
                        // and fill three columns plus the OU name.
                        resultMapper.Map<Object>(item);
                        try
                        {
                            ((ResultTableMapper)resultMapper).ResultMappedTable.Select("Guid='" + item.GetDirectoryEntry().Guid.ToString() + "'")[0]["Max Disconnection Time"] = ADsTSUser.MaxDisconnectionTime;
                            ((ResultTableMapper)resultMapper).ResultMappedTable.Select("Guid='" + item.GetDirectoryEntry().Guid.ToString() + "'")[0]["Max Connection Time"] = ADsTSUser.MaxConnectionTime;
                            ((ResultTableMapper)resultMapper).ResultMappedTable.Select("Guid='" + item.GetDirectoryEntry().Guid.ToString() + "'")[0]["Allow Logon"] = ADsTSUser.AllowLogon;

                            string strOUNAME = string.Empty;
                            // If distinguishedName is missing, this throws, so OU Name stays unset
                            // while the three values above remain.
                            string distinguishedName = item.GetDirectoryEntry().Properties["distinguishedName"].Value.ToString();

                            if (distinguishedName != null)
                            {
                                string[] dnParts = ValidValuesFinder.SplitDistinguishedName(distinguishedName);
                                // Example: "CN=Ann,OU=Sales,DC=example,DC=com" yields "Sales".
                                strOUNAME = dnParts[1].Substring(3);
                            }
                            ((ResultTableMapper)resultMapper).ResultMappedTable.Select("Guid='" + item.GetDirectoryEntry().Guid.ToString() + "'")[0]["OU Name"] = strOUNAME;

                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
                catch
                {
                }
            }

            // The returned table belongs to the mapper and will be cleared by the next call to
            // this method.
            return ((ResultTableMapper)resultMapper).ResultMappedTable;
        }

        #endregion public
    }
}
