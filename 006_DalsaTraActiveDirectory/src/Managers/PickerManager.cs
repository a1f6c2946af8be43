/*
 * Queries the directory through System.DirectoryServices and turns the results into rows of a
 * DataTable or child TreeNodes for an object picker. A search goes through the
 * ActiveDirectoryAccess and ActiveDirectorySearcher wrappers using DomainId and IUser. When a
 * DomainController is supplied, it instead binds a DirectoryEntry straight to that server with its
 * stored credentials. The user's ImpersonationEnabled flag and UserPermissionOUs list decide what
 * is shown: with impersonation every result is kept, otherwise results are cut down to permitted
 * OUs and OUs with a permitted OU beneath them. Tree methods add one level of children to the node
 * passed in per call, while GetOUStoBind recurses to collect the whole OU hierarchy into a table.
 * Node icons come from SetImagePath, keyed on the upper-cased last objectClass value of each
 * entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Linq;
using System.Web.UI.WebControls;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.Entities;
using DalsaTra.Filters;

namespace DalsaTra.ActiveDirectory.Managers
{
    /// <summary>
    /// Reads DomainId and IUser, inherited from BaseManager, in nearly every method, so both
    /// constructors set them before any search can run.
    /// </summary>
    public class PickerManager : BaseManager
    {
        /// <summary>
        /// Set only by the three-argument constructor; when non-null, GetSearchResultCollection
        /// binds straight to this server instead of going through ActiveDirectoryAccess. The
        /// FillTreeView and CheckChildrensExists overloads that take a controller use their own
        /// parameter, not this field.
        /// </summary>
        DomainController domainController;
        /// <summary>
        /// Upper-case objectClass values that AddToTree and AddToTreeRestricted treat as expandable
        /// containers. Entries are compared with the upper-cased last objectClass of a result, so
        /// any new value must be added in upper case to match.
        /// </summary>
        List<string> lstContainerOU = new List<string>() { "CONTAINER", "ORGANIZATIONALUNIT", "MSEXCHSYSTEMOBJECTSCONTAINER" };

        /// <summary>
        /// Leaves domainController null, so GetSearchResultCollection always goes through
        /// ActiveDirectoryAccess for this instance.
        /// </summary>
        public PickerManager(int domainId, IUser iUser)
        {
            DomainId = domainId;
            IUser = iUser;
        }

        /// <summary>
        /// Supplying a controller switches GetSearchResultCollection to direct binds against that
        /// server with its user name and password.
        /// </summary>
        public PickerManager(int domainId, IUser iUser, DomainController _domainController)
        {
            DomainId = domainId;
            IUser = iUser;
            this.domainController = _domainController;
        }

        /// <summary>
        /// Binds the default root for DomainId and returns that entry's Guid as a string; the
        /// access object is disposed before returning, so only the string leaves the method.
        /// </summary>
        public string GetDomainGuid()
        {
            string domainGuid;
            using (ActiveDirectoryAccess rootDiretoryAccess = new ActiveDirectoryAccess(DomainId, IUser))
            {
                domainGuid = rootDiretoryAccess.DirectoryEntry.Guid.ToString();
            }
            return domainGuid;
        }

        /// <summary>
        /// Returns false only for a restricted user (impersonation off) whose non-null permission
        /// list has no entry with exactly this Guid text. A null list therefore permits everything,
        /// while an empty list permits nothing. The match is an ordinal string comparison and
        /// callers pass Guid.ToString() output, so stored Guid values must be in that same
        /// lower-case hyphenated form to match.
        /// </summary>
        public bool IsOUPermitted(string guid)
        {
            var isPermitted = true;
            if ((IUser.ImpersonationEnabled == false) && (IUser.UserPermissionOUs != null))
            {
                if (IUser.UserPermissionOUs.Where(item => item.Guid == guid).Count() == 0)
                {
                    isPermitted = false;
                }
            }
            return isPermitted;
        }

        /// <summary>
        /// Turns the characters that carry meaning in an LDAP filter into a backslash plus two hex
        /// digits. The backslash is replaced first so the backslashes added by later replacements
        /// are not escaped again; for example "a*(b)" becomes "a\2a\28b\29". Null and empty input
        /// come back unchanged.
        /// </summary>
        static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        /// <summary>
        /// Tells whether some permitted OU lies under the entry identified by guid, searching from
        /// that entry with the searcher's default scope. Every caller reaches it only after
        /// IsOUPermitted has returned false, which means a restricted user with a non-null
        /// permission list. Each call opens a bind and runs a directory search, so it costs far
        /// more than the in-memory IsOUPermitted test.
        /// </summary>
        bool checkPermissionChildsPresent(string guid)
        {
            string filterStr = string.Empty;
            // The {0} slot holds one "(name=...)" clause per permitted OU. With OUs "Sales" and
            // "HR" the filter becomes
            // "(&(objectclass=organizationalunit)(|(name=Sales)(name=HR)))".
            var filter = "(&(objectclass=organizationalunit)(|{0}))";
            // Each name is escaped so a name holding '(' or '*' cannot change the filter's
            // structure; for example "R&D (EU)" is written as "(name=R&D \28EU\29)".
            foreach (var item in IUser.UserPermissionOUs)
            {
                filterStr += "(name=" + EscapeLdapFilterValue(item.Name) + ")";
            }
            ActiveDirectoryAccess searcherDirectoryAccess = new ActiveDirectoryAccess(DomainId, guid, IUser);
            // The finally block disposes the access object on every exit, including the early
            // return from inside the result loop.
            try
            {
                filter = string.Format(filter, filterStr);
                var search = new ActiveDirectorySearcher(searcherDirectoryAccess, filter);
                // Names can repeat across the directory, so every hit is confirmed again by guid
                // against the permitted list.
                foreach (SearchResult result in search.DirectorySearcher.FindAll())
                {
                    // objectguid arrives as raw bytes; the Guid(byte[]) constructor yields the
                    // string form that is compared with the permission list's Guid values.
                    var resultGuid = new Guid((byte[])result.Properties["objectguid"][0]).ToString();
                    if (IUser.UserPermissionOUs.Where(item => item.Guid == resultGuid).Count() != 0)
                    {
                        return true;
                    }
                }
            }
            finally
            {
                if (searcherDirectoryAccess != null)
                {
                    searcherDirectoryAccess.Dispose();
                }
            }
            // Reached when the search finds nothing, or when no hit's guid is in the permission
            // list.
            return false;
        }

        /// <summary>
        /// Runs Filter and returns the raw SearchResultCollection, which the caller owns and must
        /// dispose. Without a controller it binds through ActiveDirectoryAccess at ouGuid, or at
        /// the default root when ouGuid is empty. With a controller it builds an LDAP path to that
        /// server and binds with the stored credentials.
        /// </summary>
        SearchResultCollection GetSearchResultCollection(string Filter, string ouGuid, SearchScope scope)
        {
            SearchResultCollection results = null;
            if (domainController == null)
            {
                using (ActiveDirectoryAccess rootDiretoryAccess = new ActiveDirectoryAccess(DomainId, ouGuid, IUser))
                {
                    ActiveDirectorySearcher objADsrchr;
                    // An empty ouGuid means the domain root; there the two-argument searcher is
                    // used and the scope argument is not passed on.
                    if (!string.IsNullOrEmpty(ouGuid))
                        objADsrchr = new ActiveDirectorySearcher(rootDiretoryAccess, Filter, scope);
                    else
                        objADsrchr = new ActiveDirectorySearcher(rootDiretoryAccess, Filter);
                    results = objADsrchr.DirectorySearcher.FindAll();              
                }
            }
            else
            {
                string LdapQuery = "LDAP://{0}/{1}";
                string GuidBasedLdap = "LDAP://{0}/<GUID={1}>";

                DirectoryEntry objDE;
                
                if (string.IsNullOrEmpty(ouGuid))
                    objDE = new DirectoryEntry(string.Format(LdapQuery, domainController.DomainControllerName, domainController.DistinguishedName), domainController.UserName, domainController.Password);
                else
                    objDE = new DirectoryEntry(string.Format(GuidBasedLdap, domainController.DomainControllerName, ouGuid), domainController.UserName, domainController.Password);

                // No scope is set on this path, so the search runs with DirectorySearcher's
                // default Subtree scope whatever scope the caller passed.
                DirectorySearcher objDs = new DirectorySearcher(objDE, Filter);                
                results = objDs.FindAll();										
            }
            return results;
        }

        #region [ Property: DataTable ]

        /// <summary>
        /// Get ADObjects based on Filter
        /// </summary>
        public DataTable getDataTable(string Filter, ArrayList Objects)
        {
            // Builds a table of ID, Path, Name, ADSPath, LDAPPath and UID from one search or
            // several. Of the class names in Objects, only GROUPPOLICYCONTAINER changes the flow
            // here and in BindToDataTable.
            var dtresult = new DataTable();
            dtresult.Columns.Add("ID", typeof(System.String));
            dtresult.Columns.Add("Path", typeof(System.String));
            dtresult.Columns.Add("Name", typeof(System.String));
            dtresult.Columns.Add("ADSPath", typeof(System.String));
            dtresult.Columns.Add("LDAPPath", typeof(System.String));
            dtresult.Columns.Add("UID", typeof(System.Int32));
            // DataColumn auto-increment starts at 0 and steps by 1, so UID numbers rows in
            // insertion order across all the per-OU searches.
            dtresult.Columns["UID"].AutoIncrement = true;
            
            try
            {
                // With full rights the search covers the whole domain in one pass. Otherwise it
                // runs once per permitted OU, over that OU and everything below it.
                if (IUser.ImpersonationEnabled)
                {
                    BindToDataTable(dtresult, Filter, Objects, "");
                }
                else
                {
                   
                    // Group policy containers are searched once from the root with Base scope
                    // rather than once per permitted OU, so OU permissions do not narrow this
                    // list.
                    if (Objects.Contains("GROUPPOLICYCONTAINER"))
                    {
                        BindToDTWithDomains(dtresult, Filter, Objects, "");
                    }
                    else
                    {
                        // Rows are appended in the list's order; an object reachable from two
                        // permitted OUs, one nested in the other, is added once per search. A null
                        // list throws here, and the catch below rethrows it because no rows exist
                        // yet.
                        foreach (var item in IUser.UserPermissionOUs)
                        {
                            BindToDataTable(dtresult, Filter, Objects, item.Guid);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A failure is swallowed once any row exists, so a partly filled table comes back;
                // only a failure before the first row propagates. For example, with three OUs, if
                // the second search throws after the first added 5 rows, the caller gets those 5
                // rows and the third OU is never searched.
                if (dtresult.Rows.Count == 0)
                {
                    throw;
                }
            }
            return dtresult;
        }

        /// <summary>
        /// Bind AD objects to the given datatable
        /// </summary>
        void BindToDataTable(DataTable dtresult, string Filter, ArrayList Objects, string ouGuid)
        {
            // Appends one row per search result to dtresult, reading ID, Name and Path from the
            // result's attributes; UID is left to auto-increment.
            string objGuid = string.Empty;
            string myobject = string.Empty;

            // When ouGuid is set the OU's whole subtree is searched. An empty ouGuid uses the
            // searcher's default scope from the root.
            SearchResultCollection results = GetSearchResultCollection(Filter, ouGuid, SearchScope.Subtree);
            // Each result is mapped inside its own try, so a result lacking any attribute read
            // below (for example no distinguishedname) throws at that read and is dropped while
            // the rest are still added.
            foreach (SearchResult r in results)
            {
                try
                {
                    objGuid = new Guid((byte[])r.Properties["objectguid"][0]).ToString();
                    if (r.Properties["objectClass"] != null)
                    {
                        // The last objectClass value, upper-cased, picks the layout; for a
                        // computer account the values run top, person, organizationalPerson, user,
                        // computer, which gives COMPUTER.
                        myobject = r.Properties["objectClass"][r.Properties["objectClass"].Count - 1].ToString().ToUpper();
                    }

                    DataRow objRow = dtresult.NewRow();
                    // For group policy containers the display name is shown and the name
                    // attribute, not the objectGUID, becomes the ID.
                    if (Objects.Contains("GROUPPOLICYCONTAINER"))
                    {
                        objRow["Name"] = r.Properties["DisplayName"][0].ToString();
                        objRow["ID"] = r.Properties["Name"][0].ToString();
                    }
                    else
                    {
                        // Computer account names end in '$', which TrimEnd removes for display, so
                        // "PC01$" is shown as "PC01"; samaccountname is preferred, with Name used
                        // when it is absent.
                        if (myobject.ToLower() == "computer")
                        {
                            if (r.Properties.Contains("samaccountname"))
                                objRow["Name"] = r.Properties["samaccountname"][0].ToString().TrimEnd('$');
                            else
                                objRow["Name"] = r.Properties["Name"][0].ToString().TrimEnd('$');
                            objRow["ID"] = objGuid;
                        }
                        else
                        {
                            if (r.Properties.Contains("samaccountname"))
                                objRow["Name"] = r.Properties["samaccountname"][0].ToString();
                            else
                                objRow["Name"] = r.Properties["Name"][0].ToString();

                            objRow["ID"] = objGuid;
                        }
                    }
                    // Path holds the distinguished name, while ADSPath and LDAPPath both receive
                    // the same ADsPath of the result.
                    objRow["Path"] = r.Properties["distinguishedname"][0].ToString();
                    objRow["ADSPath"] = r.Path;
                    objRow["LDAPPath"] = r.Path;
                    dtresult.Rows.Add(objRow);
                }
                catch
                {
                }
            }
            // The rows hold copied strings, so the collection can be disposed once the loop has
            // finished.
            if (results != null)
                results.Dispose();
        }

        /// <summary>
        /// Bind AD objects to the given datatable with names format name-domain
        /// </summary>
        void BindToDTWithDomains(DataTable dtresult, string Filter, ArrayList Objects, string ouGuid)
        {
            // Requests Base scope; through ActiveDirectoryAccess with an empty ouGuid, and on the
            // controller path, that scope is not applied, as GetSearchResultCollection shows. Rows
            // take DisplayName as Name and name as ID, matching the group policy branch of
            // BindToDataTable, and results lacking either attribute are dropped by the catch.
            SearchResultCollection results = GetSearchResultCollection(Filter, ouGuid, SearchScope.Base);

            foreach (SearchResult r in results)
            {
                try
                {
                    DataRow objRow = dtresult.NewRow();
                    objRow["Name"] = r.Properties["DisplayName"][0].ToString();
                    objRow["ID"] = r.Properties["Name"][0].ToString();
                    objRow["Path"] = r.Properties["distinguishedname"][0].ToString();
                    objRow["ADSPath"] = r.Path;
                    objRow["LDAPPath"] = r.Path;
                    dtresult.Rows.Add(objRow);
                }
                catch
                {
                }
            }
            if (results != null)
                results.Dispose();
        }

        /// <summary>
        /// Get ADObjects based on Filter
        /// </summary>
        public DataTable getDataTable(EntryPathBuilder Path, string Filter)
        {
            // Searches from the entry described by Path and returns ID, ADSPath, Name and Path;
            // this overload has no UID or LDAPPath column. Bind and search failures propagate to
            // the caller, while failures on single results are still swallowed.
            DataTable dtresult = new DataTable();
            dtresult.Columns.Add("ID", typeof(System.String));
            dtresult.Columns.Add("ADSPath", typeof(System.String));
            dtresult.Columns.Add("Name", typeof(System.String));
            dtresult.Columns.Add("Path", typeof(System.String));
            SearchResultCollection results = null;
            //'This function evaluates child Elements based on Filter applied and stores it in grid
            string myguid = string.Empty;
            string myobject = string.Empty;
            try
            {
                using (ActiveDirectoryAccess rootDD = new ActiveDirectoryAccess(DomainId, Path, true, IUser))
                {
                    ActiveDirectorySearcher objADsrchr = new ActiveDirectorySearcher(rootDD, Filter);
                    // The collection is obtained while the access object is open and enumerated
                    // after it is disposed; the finally block below disposes the collection
                    // itself.
                    results = objADsrchr.DirectorySearcher.FindAll();
                }

                foreach (SearchResult r in results)
                {
                    try
                    {
                        DataRow objRow = dtresult.NewRow();
                        myguid = new Guid((byte[])r.Properties["objectguid"][0]).ToString();

                        if (r.Properties["objectClass"] != null)
                        {
                            myobject = r.Properties["objectClass"][r.Properties["objectClass"].Count - 1].ToString().ToUpper();
                        }

                        // An exact, case-sensitive comparison with the filter text: only the
                        // string "(ObjectClass=msWMI-Som)" gets WMI filter naming from mswmi-name
                        // and mswmi-id, and any other spelling falls through to the Name and
                        // objectGUID layout.
                        if (Filter == "(ObjectClass=msWMI-Som)")
                        {
                            objRow["Name"] = r.Properties["mswmi-name"][0].ToString();
                            objRow["ID"] = r.Properties["mswmi-id"][0].ToString();
                        }
                        else
                        {
                            if (myobject.ToLower() == "computer")
                            {
                                // Only the Name attribute is used here, with trailing '$' trimmed
                                // for computers; samaccountname is not consulted in this overload.
                                objRow["Name"] = r.Properties["Name"][0].ToString().TrimEnd('$');
                                objRow["ID"] = myguid;
                            }
                            else
                            {
                                objRow["Name"] = r.Properties["Name"][0].ToString();
                                objRow["ID"] = myguid;
                            }
                        }
                        objRow["Path"] = r.Properties["distinguishedName"][0].ToString();
                        objRow["ADSPath"] = r.Path;
                        dtresult.Rows.Add(objRow);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (results != null)
                    results.Dispose();
            }
            return dtresult;
        }

        #endregion

        #region [ Property: FillTreeView ]

        /// <summary>
        /// The definition of the function "AddToTree"
        /// </summary>
        void AddToTree(SearchResultCollection results, ArrayList Objects, ref TreeNode tnParent, bool Ischecked, bool isMemeber, bool SingleSelection)
        {
            // Turns each result into a child node of tnParent without any permission check;
            // FillTreeView routes users with impersonation here. GPO and WMI filter pickers use
            // their own text and value attributes; otherwise Text is the account or object name
            // and Value the objectGUID string. Every failure is swallowed, and finally disposes
            // the collection, so callers must not read it afterwards.
            TreeNode tnChild = null;
            string objGuid = string.Empty;
            string myobject = string.Empty;

            try
            {
                foreach (SearchResult r in results)
                {
                    try
                    {
                        tnChild = new TreeNode();
                        
                        objGuid = new Guid((byte[])r.Properties["objectguid"][0]).ToString();

                        if (r.Properties["objectClass"] != null)
                        {
                            myobject = r.Properties["objectClass"][r.Properties["objectClass"].Count - 1].ToString().ToUpper();
                        }

                        // The GPO and WMI filter branches skip the container handling below, so
                        // such nodes keep the TreeNode defaults for SelectAction and
                        // PopulateOnDemand.
                        if (Objects.Contains("GROUPPOLICYCONTAINER"))
                        {
                            tnChild.Text = r.Properties["displayName"][0].ToString();
                            tnChild.Value = r.Properties["name"][0].ToString();
                        }
                        else if (Objects.Contains("MSWMI-SOM"))
                        {
                            tnChild.Text = r.Properties["mswmi-name"][0].ToString();
                            tnChild.Value = r.Properties["cn"][0].ToString();
                        }
                        else
                        {
                            if (myobject.ToLower() == "computer")
                            {
                                tnChild.Text = (r.Properties.Contains("samaccountname")) ? r.Properties["samaccountname"][0].ToString().TrimEnd('$') : r.Properties["name"][0].ToString().TrimEnd('$');
                                tnChild.Value = objGuid;
                            }
                            else
                            {
                                tnChild.Text = (r.Properties.Contains("samaccountname")) ? r.Properties["samaccountname"][0].ToString() : r.Properties["name"][0].ToString();
                                tnChild.Value = objGuid;
                            }

                            // PopulateOnDemand lets the TreeView ask for a container's children
                            // only when it is expanded, so each call adds just one level;
                            // non-containers get no select action at all.
                            if (lstContainerOU.Contains(myobject))
                            {
                                tnChild.SelectAction = TreeNodeSelectAction.Select;
                                tnChild.PopulateOnDemand = true;

                                // In multi-select mode containers get a check box too; in
                                // single-select mode only the Objects and Ischecked tests below
                                // can add one.
                                if (!SingleSelection)
                                    tnChild.ShowCheckBox = true;
                            }
                            else
                            {
                                tnChild.SelectAction = TreeNodeSelectAction.None;
                            }
                        }

                        // Objects holds the upper-case class names the picker may return; a match
                        // makes the node checkable whatever the branch above decided.
                        if (Objects.Contains(myobject))
                        {
                            tnChild.ShowCheckBox = true;
                        }


                        //'In AddGroup Window adding Check Boxes on child nodes
                        if (Ischecked)
                        {
                            // Ischecked overrides the earlier choices: every node becomes
                            // selectable and checkable, including leaves that were set to None
                            // above.
                            tnChild.SelectAction = TreeNodeSelectAction.Select;
                            tnChild.ShowCheckBox = true;
                        }

                        //'Turning on the check boxes on child nodes for the group object
                        if (myobject == "GROUP")
                        {
                            // With isMemeber set, a group's member list becomes child nodes, with
                            // one directory bind per member, so a group with 200 members costs 200
                            // binds.
                            if (isMemeber)
                            {
                                if (r.Properties["member"].Count > 0)
                                {
                                    TreeNode tnchildFolder = null;

                                    for (int j = 0; j < r.Properties["member"].Count; j++)
                                    {
                                        // Each member is handled in its own try, so a member that
                                        // cannot be bound or read is skipped and the rest still
                                        // appear.
                                        try
                                        {
                                            // member values are distinguished names; Substring(3)
                                            // drops the first three characters, the "CN=" prefix,
                                            // so "CN=Ann Lee,OU=Sales,DC=corp" gives "Ann
                                            // Lee,OU=Sales,DC=corp" as the CN value of the path.
                                            string cnstring = r.Properties["member"][j].ToString();

                                            EntryPathBuilder path = new EntryPathBuilder();
                                            path.AddAttribute("CN", FilterOperator.Equal, cnstring.Substring(3));

                                            using (ActiveDirectoryAccess objEntry = new ActiveDirectoryAccess(DomainId, path, false, IUser))
                                            {
                                                //'Constraints are set to display only Users and Group Objects
                                                string strClass = string.Empty;
                                                if (objEntry.DirectoryEntry.Properties["objectClass"].Value != null)
                                                {
                                                    // The loop leaves only the last objectClass value in
                                                    // strClass, and that is the class compared with
                                                    // Objects below.
                                                    for (int k = 0; k < objEntry.DirectoryEntry.Properties["objectClass"].Count; k++)
                                                    {
                                                        strClass = objEntry.DirectoryEntry.Properties["objectClass"][k].ToString();
                                                    }
                                                }
                                                // Only members whose class is in Objects are added,
                                                // and a match also turns on check boxes for both the
                                                // group node and tnParent.
                                                if (Objects.Contains(strClass.ToUpper()))
                                                {
                                                    tnParent.ShowCheckBox = true;
                                                    tnChild.ShowCheckBox = true;

                                                    //'Method to chop the user name part from the DN value

                                                    string str = string.Empty;

                                                    tnchildFolder = new TreeNode();

                                                    str = objEntry.DirectoryEntry.Name;
                                                    // Keeps the text after the last '=' of the entry's
                                                    // Name, so "CN=Ann Lee" becomes "Ann Lee".
                                                    str = str.Substring(str.LastIndexOf("=") + 1);

                                                    tnchildFolder.Text = str;
                                                    tnchildFolder.Value = objEntry.DirectoryEntry.Guid.ToString();
                                                    tnchildFolder.ToolTip = objEntry.DirectoryEntry.Properties["distinguishedname"].Value.ToString();
                                                    tnchildFolder.ImageToolTip = objEntry.DirectoryEntry.Guid.ToString();
                                                    tnchildFolder.ImageUrl = SetImagePath(strClass);
                                                    tnchildFolder.ShowCheckBox = true;
                                                    tnchildFolder.SelectAction = TreeNodeSelectAction.None;

                                                    tnChild.ChildNodes.Add(tnchildFolder);
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }

                        // ToolTip carries the DN and ImageToolTip the objectGUID; these are set
                        // just before the node is added, so a result without distinguishedname
                        // throws here and never reaches the tree.
                        tnChild.ToolTip = r.Properties["distinguishedname"][0].ToString();
                        tnChild.ImageToolTip = objGuid;
                        tnChild.ImageUrl = SetImagePath(myobject);

                        tnParent.ChildNodes.Add(tnChild);
                    }
                    catch (Exception)
                    {                        
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (results != null)
                    results.Dispose();
            }
        }

        /// <summary>
        /// Builds nodes as AddToTree does, but hides what a restricted user may not see. A
        /// container is kept if it is permitted or has a permitted OU beneath it, or, below the
        /// root, if its parent is permitted. Leaf objects appear only under a permitted parent and
        /// never directly under the root. Skipped results are dropped by continue before any member
        /// expansion, and GPO and WMI filter results pass unfiltered.
        /// </summary>
        void AddToTreeRestricted(SearchResultCollection results, ArrayList Objects, ref TreeNode tnParent, bool Ischecked, bool isMemeber, bool SingleSelection)
        {
            TreeNode tnChild = null;
            string objGuid = string.Empty;
            string myobject = string.Empty;

            try
            {
                foreach (SearchResult r in results)
                {
                    try
                    {
                        tnChild = new TreeNode();
                        objGuid = new Guid((byte[])r.Properties["objectguid"][0]).ToString();

                        if (r.Properties["objectClass"] != null)
                        {
                            myobject = r.Properties["objectClass"][r.Properties["objectClass"].Count - 1].ToString().ToUpper();
                        }

                        if (Objects.Contains("GROUPPOLICYCONTAINER"))
                        {
                            tnChild.Text = r.Properties["displayName"][0].ToString();
                            tnChild.Value = r.Properties["name"][0].ToString();
                        }
                        else if (Objects.Contains("MSWMI-SOM"))
                        {
                            tnChild.Text = r.Properties["mswmi-name"][0].ToString();
                            tnChild.Value = r.Properties["cn"][0].ToString();
                        }
                        else
                        {
                            if (myobject.ToLower() == "computer")
                            {
                                tnChild.Text = (r.Properties.Contains("samaccountname")) ? r.Properties["samaccountname"][0].ToString().TrimEnd('$') : r.Properties["name"][0].ToString().TrimEnd('$');
                                tnChild.Value = objGuid;
                            }
                            else
                            {
                                tnChild.Text = (r.Properties.Contains("samaccountname")) ? r.Properties["samaccountname"][0].ToString() : r.Properties["name"][0].ToString();
                                tnChild.Value = objGuid;
                            }
                            if (lstContainerOU.Contains(myobject))
                            {
                                //if OU is not permitted then it will not be displayed
                                if (tnParent.Value == "")
                                {
                                    // At the root a container must be permitted itself or hold a
                                    // permitted OU somewhere beneath it.
                                    if ((IUser.ImpersonationEnabled == false) && (!IsOUPermitted(objGuid)) && (!checkPermissionChildsPresent(objGuid)))
                                    {
                                        continue; //Skip the current OU
                                    }
                                }
                                // Below the root, any child container of a permitted parent is
                                // kept, so an opened permitted OU can be browsed all the way down;
                                // for example with only Sales permitted, Sales\East still shows.
                                // Because && stops at the first false operand, the costly child
                                // search runs only after both guid tests fail.
                                if ((!IsOUPermitted(tnParent.Value)) && (!IsOUPermitted(objGuid)) && (!checkPermissionChildsPresent(objGuid)))
                                {
                                    continue; //Skip the current OU
                                }


                                tnChild.SelectAction = TreeNodeSelectAction.Select;
                                tnChild.PopulateOnDemand = true;

                                if (!SingleSelection)
                                    tnChild.ShowCheckBox = true;
                            }
                            else
                            {

                                // Leaf objects sitting directly at the domain root, or in an OU that
                                // is not permitted, are never shown to restricted users.
                                if (tnParent.Value == "" || !IsOUPermitted(tnParent.Value))
                                    continue;

                                tnChild.SelectAction = TreeNodeSelectAction.None;
 
                            }

                        }

                        if (Objects.Contains(myobject))
                        {
                            tnChild.ShowCheckBox = true;
                        }


                        //'In AddGroup Window adding Check Boxes on child nodes
                        if (Ischecked)
                        {
                            tnChild.SelectAction = TreeNodeSelectAction.Select;
                            tnChild.ShowCheckBox = true;
                        }

                        //'Turning on the check boxes on child nodes for the group object
                        if (myobject == "GROUP")
                        {
                            if (isMemeber)
                            {
                                // Member expansion works as in AddToTree; member nodes are not
                                // checked against OU permissions.
                                if (r.Properties["member"].Count > 0)
                                {
                                    TreeNode tnchildFolder = null;

                                    for (int j = 0; j < r.Properties["member"].Count; j++)
                                    {
                                        try
                                        {
                                            string cnstring = r.Properties["member"][j].ToString();

                                            EntryPathBuilder path = new EntryPathBuilder();
                                            path.AddAttribute("CN", FilterOperator.Equal, cnstring.Substring(3));

                                            using (ActiveDirectoryAccess objEntry = new ActiveDirectoryAccess(DomainId, path, false, IUser))
                                            {
                                                //'Constraints are set to display only Users and Group Objects
                                                string strclass = string.Empty;
                                                if (objEntry.DirectoryEntry.Properties["objectClass"].Value != null)
                                                {
                                                    for (int k = 0; k < objEntry.DirectoryEntry.Properties["objectClass"].Count; k++)
                                                    {
                                                        strclass = objEntry.DirectoryEntry.Properties["objectClass"][k].ToString();
                                                    }
                                                }
                                                if (Objects.Contains(strclass.ToUpper()))
                                                {
                                                    tnParent.ShowCheckBox = true;
                                                    tnChild.ShowCheckBox = true;

                                                    //'Method to chop the user name part from the DN value

                                                    string str = string.Empty;

                                                    tnchildFolder = new TreeNode();

                                                    str = objEntry.DirectoryEntry.Name;
                                                    str = str.Substring(str.LastIndexOf("=") + 1);

                                                    tnchildFolder.Text = str;
                                                    tnchildFolder.Value = objEntry.DirectoryEntry.Guid.ToString();
                                                    tnchildFolder.ToolTip = objEntry.DirectoryEntry.Properties["distinguishedname"].Value.ToString();
                                                    tnchildFolder.ImageToolTip = objEntry.DirectoryEntry.Guid.ToString();
                                                    tnchildFolder.ImageUrl = SetImagePath(strclass);
                                                    tnchildFolder.ShowCheckBox = true;
                                                    tnchildFolder.SelectAction = TreeNodeSelectAction.None;

                                                    tnChild.ChildNodes.Add(tnchildFolder);
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }

                        tnChild.ToolTip = r.Properties["distinguishedname"][0].ToString();
                        tnChild.ImageToolTip = objGuid;
                        tnChild.ImageUrl = SetImagePath(myobject);

                        tnParent.ChildNodes.Add(tnChild);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (results != null)
                    results.Dispose();
            }
        }

        /// <summary>
        /// The Function to fill TreeView control
        /// </summary>
        public bool FillTreeView(string filter, ArrayList Objects, ref TreeNode tnParent, bool Ischecked, bool isMemeber, bool SingleSelection)
        {

            // This function defines filling TreeView based on Filters.

            // Initial Element after index is DrillDown to the element information is defined here.

            SearchResultCollection results = null;

            // Searches under the node being expanded and hands the results to AddToTree or
            // AddToTreeRestricted, which add the children to tnParent and dispose the collection.
            // Always returns true: bind and search failures propagate, while failures while
            // building nodes are swallowed by those methods.
            try
            {
                // tnParent.Value is the bind target: "" for the root, otherwise the guid string
                // that AddToTree or AddToTreeRestricted stored in Value.
                using (ActiveDirectoryAccess rootDD = new ActiveDirectoryAccess(DomainId, tnParent.Value, IUser))
                {
                    ActiveDirectorySearcher objADsrchr = new ActiveDirectorySearcher(rootDD, filter);

                    // GPO and WMI filter pickers keep the searcher's default scope; every other
                    // picker sees only direct children, one tree level per call.
                    if (!Objects.Contains("GROUPPOLICYCONTAINER") && !Objects.Contains("MSWMI-SOM"))
                        objADsrchr.DirectorySearcher.SearchScope = System.DirectoryServices.SearchScope.OneLevel;

                    results = objADsrchr.DirectorySearcher.FindAll();
                }

                // Users with impersonation see every result; all others go through the permission
                // filtering in AddToTreeRestricted.
                if (IUser.ImpersonationEnabled)
                {
                    AddToTree(results, Objects, ref tnParent, Ischecked, isMemeber, SingleSelection);
                }
                else
                {
                    AddToTreeRestricted(results, Objects, ref tnParent, Ischecked, isMemeber, SingleSelection);
                }
               
            }
            catch (Exception)
            {
                throw;
            }
            return true;
        }

        /// <summary>
        /// The Function to fill TreeView control
        /// </summary>
        public bool FillTreeView(string filter, ArrayList Objects, ref TreeNode tnParent, bool Ischecked, bool isMemeber, bool SingleSelection, DomainController domainController)
        {
            // Builds one tree level by binding straight to the given controller with its stored
            // credentials, bypassing ActiveDirectoryAccess; the domainController parameter hides
            // the field of the same name. The permission tests run for every result whatever its
            // class, so leaves at the root are not held back as they are in AddToTreeRestricted.
            // Always returns true; failures propagate after finally disposes the results and the
            // entry.
            SearchResultCollection results = null;
            DirectoryEntry objDE = null;

            try
            {
                TreeNode tnChild = null;
                string LdapQuery = "LDAP://{0}/{1}";
                string objGuid = string.Empty;

                if (string.IsNullOrEmpty(tnParent.Value))
                    objDE = new DirectoryEntry(string.Format(LdapQuery, domainController.DomainControllerName, domainController.DistinguishedName), domainController.UserName, domainController.Password);
                else
                    objDE = new DirectoryEntry(string.Format(LdapQuery, domainController.DomainControllerName, tnParent.Value), domainController.UserName, domainController.Password);

                DirectorySearcher objDs = new DirectorySearcher(objDE, filter);

                if (!Objects.Contains("GROUPPOLICYCONTAINER") && !Objects.Contains("MSWMI-SOM"))
                    objDs.SearchScope = System.DirectoryServices.SearchScope.OneLevel;

                results = objDs.FindAll();

                foreach (SearchResult r in results)
                {
                    try
                    {
                        tnChild = new TreeNode();                        
                        objGuid = new Guid((byte[])r.Properties["objectguid"][0]).ToString();

                        //if OU is not permitted then it will not be displayed
                        if (tnParent.Value == "")
                        {
                            if ((IUser.ImpersonationEnabled == false) && (!IsOUPermitted(objGuid)) && (!checkPermissionChildsPresent(objGuid)))
                            {
                                continue; //Skip the current OU
                            }
                        }
                        // The parent node's Value is a DN here, so the parent is checked by the guid
                        // of the entry it was bound to.
                        if ((!IsOUPermitted(objDE.Guid.ToString())) && (!IsOUPermitted(objGuid)) && (!checkPermissionChildsPresent(objGuid)))
                        {
                            continue; //Skip the current OU
                        }


                        string myobject = string.Empty;
                        if (r.Properties["objectClass"] != null)
                        {
                            myobject = r.Properties["objectClass"][r.Properties["objectClass"].Count - 1].ToString().ToUpper();
                        }

                        if (myobject.ToLower() == "computer")
                        {
                            tnChild.Text = (r.Properties.Contains("samaccountname")) ? r.Properties["samaccountname"][0].ToString().TrimEnd('$') : r.Properties["name"][0].ToString().TrimEnd('$');
                            tnChild.Value = objGuid;
                        }
                        else
                        {
                            tnChild.Text = (r.Properties.Contains("samaccountname")) ? r.Properties["samaccountname"][0].ToString() : r.Properties["name"][0].ToString();
                            // Non-computer nodes keep their DN as Value so a later call can bind
                            // to them as the parent; computer nodes keep the guid string instead.
                            tnChild.Value = r.Properties["distinguishedname"][0].ToString();
                        }
                        tnChild.ToolTip = r.Properties["distinguishedname"][0].ToString();
                        tnChild.ImageToolTip = r.Properties["distinguishedname"][0].ToString();

                        // Check boxes appear only for classes in Objects or when Ischecked, and
                        // the select action is set only on those nodes; containers are not marked
                        // PopulateOnDemand in this overload.
                        if (Objects.Contains(myobject) || Ischecked)
                        {
                            tnChild.ShowCheckBox = true;

                            if ((myobject == "ORGANIZATIONALUNIT") || (myobject == "CONTAINER") || (myobject == "MSEXCHSYSTEMOBJECTSCONTAINER"))
                                tnChild.SelectAction = TreeNodeSelectAction.Select;
                            else
                                tnChild.SelectAction = TreeNodeSelectAction.None;
                        }

                        tnChild.ImageUrl = SetImagePath(myobject);
                        tnParent.ChildNodes.Add(tnChild);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (results != null)
                    results.Dispose();
                if (objDE != null)
                    objDE.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Checks childrens Exist or not based on Filter
        /// </summary>
        bool CheckChildrensExists(TreeNode tn, string filter)
        {
            //'This function find gives results if childrens exist based on filter
            try
            {
                // Returns true when at least one direct child of tn's entry matches filter. Any
                // failure, such as an unknown guid, also yields false, so "no children" and "could
                // not search" look the same to the caller.
                using (ActiveDirectoryAccess rootDD = new ActiveDirectoryAccess(DomainId, tn.Value, IUser))
                {
                    ActiveDirectorySearcher objADsrchr = new ActiveDirectorySearcher(rootDD, filter);
                    objADsrchr.DirectorySearcher.SearchScope = System.DirectoryServices.SearchScope.OneLevel;

                    SearchResultCollection results = objADsrchr.DirectorySearcher.FindAll();

                    if (results.Count > 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // This is an intentional exception and no need to log.
            }
            return false;
        }

        bool CheckChildrensExists(TreeNode tn, string filter, DomainController domainController)
        {
            //'This function find gives results if childrens exist based on filter
            try
            {
                string LdapQuery = "LDAP://{0}/{1}";
                DirectoryEntry objDE = null;

                objDE = new DirectoryEntry(string.Format(LdapQuery, domainController.DomainControllerName, tn.Value), domainController.UserName, domainController.Password);

                DirectorySearcher objDs = new DirectorySearcher(objDE, filter);
                objDs.SearchScope = System.DirectoryServices.SearchScope.OneLevel;
                SearchResultCollection results = objDs.FindAll();

                if (results.Count > 0)
                {
                    return true;
                }

            }
            catch (Exception)
            {
                // This is an intentional exception and no need to log.
            }
            return false;
        }

        /// <summary>
        /// To Fill TreeViewControl
        /// </summary>
        public void FillTreeView(EntryPathBuilder Path, string Filter, ref TreeNode tnParent)
        {
            // This function defines filling TreeView based on Filters.
            // Initial Element after index is DrillDown to the element information is defined here.

            SearchResultCollection results = null;
            // Adds every result of Filter, searched from the entry described by Path, as a flat
            // list of checkable, non-selectable child nodes. Value holds the ADsPath, ToolTip the
            // objectGUID and ImageToolTip the DN. All errors are swallowed, bind and search
            // included, so the caller sees only fewer nodes or none.
            try
            {
                TreeNode tnChild = null;
                string objGuid = string.Empty;
                using (ActiveDirectoryAccess rootDD = new ActiveDirectoryAccess(DomainId, Path, true, IUser))
                {
                    ActiveDirectorySearcher objADsrchr = new ActiveDirectorySearcher(rootDD, Filter);
                    results = objADsrchr.DirectorySearcher.FindAll();
                }
                foreach (SearchResult r in results)
                {
                    try
                    {
                        tnChild = new TreeNode();
                        objGuid = new Guid((byte[])r.Properties["objectguid"][0]).ToString();

                        // Schema queries, detected by CLASSSCHEMA anywhere in the filter in any
                        // case, are labelled with ldapdisplayname rather than Name.
                        if (Filter.ToUpper().Contains("CLASSSCHEMA"))
                        {
                            tnChild.Text = r.Properties["ldapdisplayname"][0].ToString();
                        }
                        else
                        {
                            tnChild.Text = r.Properties["Name"][0].ToString();
                        }
                        tnChild.Value = r.Path;
                        tnChild.ImageToolTip = r.Properties["distinguishedName"][0].ToString();

                        string myobject = string.Empty;
                        if (r.Properties["objectClass"] != null)
                        {
                            // The loop leaves the last objectClass value in myobject, the same
                            // value the other methods read with Count - 1.
                            for (int i = 0; i < r.Properties["objectClass"].Count; i++)
                            {
                                myobject = r.Properties["objectClass"][i].ToString().ToUpper();
                            }
                        }

                        tnChild.ToolTip = objGuid;
                        tnChild.ImageUrl = SetImagePath(myobject);
                        tnChild.ShowCheckBox = true;
                        tnChild.SelectAction = TreeNodeSelectAction.None;

                        tnParent.ChildNodes.Add(tnChild);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (results != null)
                    results.Dispose();
            }
        }

        #endregion

        #region [ Private Methods ]

        /// <summary>
        /// Recursively adds the OU and container hierarchy below parentGuid to AllOUs, which must
        /// already have OU_GUID, PARENT_GUID and OU_NAME columns. A parentGuid of "1" is bound with
        /// an empty guid, the default root, but is still written as PARENT_GUID, so top-level rows
        /// carry parent "1". Each row is followed at once by a call for its children, so the walk
        /// is depth-first. Restricted users get only entries that are permitted or hold a permitted
        /// OU.
        /// </summary>
        public void GetOUStoBind(ref DataTable AllOUs, string parentGuid)
        {
            try
            {
                string strParentGuid = (parentGuid == "1"?"":parentGuid);
                string result_Guid = string.Empty;

                using (ActiveDirectoryAccess rootDiretoryAccess = new ActiveDirectoryAccess(DomainId, strParentGuid, IUser))
                {
                    // Only the direct children are searched, so each OU is recorded under its own
                    // parent. The self-check and the duplicate check below keep each OU only once.
                    ActiveDirectorySearcher objADsrchr = new ActiveDirectorySearcher(rootDiretoryAccess, "(|(&(|(objectClass=ORGANIZATIONALUNIT)(objectClass=CONTAINER)))(objectClass=organizationalunit))", SearchScope.OneLevel);
                    SearchResultCollection results = objADsrchr.DirectorySearcher.FindAll();

                    foreach (SearchResult result in results)
                    {
                        result_Guid = new Guid((byte[])result.Properties["objectguid"][0]).ToString();

                        if (result_Guid != parentGuid)
                        {
                            //if OU is not permitted then it will not be added
                            if ((IUser.ImpersonationEnabled == true) || (IsOUPermitted(result_Guid)) || (checkPermissionChildsPresent(result_Guid)))
                            {

                                DataRow objRow = AllOUs.NewRow();
                                // The guid is quoted straight into the Select expression;
                                // Guid.ToString() gives only hex digits and hyphens, so no quote
                                // can end the literal early. The check also stops the recursion
                                // from walking an OU that is already recorded.
                                if (AllOUs.Select("OU_GUID='" + result_Guid + "'").Length == 0)
                                {
                                    objRow["OU_GUID"] = result_Guid;
                                    objRow["PARENT_GUID"] = parentGuid;
                                    objRow["OU_NAME"] = result.Properties["name"][0].ToString();
                                    AllOUs.Rows.Add(objRow);
                                    // Recursion depth equals the OU nesting depth below the
                                    // starting entry.
                                    GetOUStoBind(ref AllOUs, objRow["OU_GUID"].ToString());
                                }
                            } // end to permission check
                        }
                    }
                }
            }
            catch (Exception)
            {
                // This is an intentional exception and no need to log.
            }
        }

        /// <summary>
        /// Maps an objectClass name, in any case, to a relative icon path; unknown classes,
        /// including the "" left when a result has no objectClass, fall back to the container icon.
        /// Every caller passes a string initialised to "", never null, so the ToUpper call is
        /// always safe to make here.
        /// </summary>
        private string SetImagePath(string objectName)
        {
            string imagePath = string.Empty;
            switch (objectName.ToUpper())
            {
                case "ORGANIZATIONALUNIT":
                    imagePath = "../Resources/Images/ou_container.gif";
                    break;
                case "GROUPPOLICYCONTAINER":
                    imagePath = "../Resources/Images/ou_container.gif";
                    break;
                case "GROUP":
                    imagePath = "../Resources/Images/group.gif";
                    break;
                case "USER":
                    imagePath = "../Resources/Images/user.gif";
                    break;
                case "COMPUTER":
                    imagePath = "../Resources/Images/computer.gif";
                    break;
                case "CONTACT":
                    imagePath = "../Resources/Images/contacts.gif";
                    break;
                case "INETORGPERSON":
                    imagePath = "../Resources/Images/user.gif";
                    break;
                case "CONTAINER":
                    imagePath = "../Resources/Images/container.gif";
                    break;
                case "MSEXCHSYSTEMOBJECTSCONTAINER":
                    imagePath = "../Resources/Images/container.gif";
                    break;
                case "BUILTINDOMAIN":
                    imagePath = "../Resources/Images/container.gif";
                    break;
                case "LOSTANDFOUND":
                    imagePath = "../Resources/Images/container.gif";
                    break;
                case "SERVER":
                    imagePath = "../Resources/Images/computer.gif";
                    break;
                default:
                    imagePath = "../Resources/Images/container.gif";
                    break;
            }
            return imagePath;
        }

        #endregion

    }
}
