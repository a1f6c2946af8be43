/*
 * Reads and rewrites the discretionary ACL and owner held in a directory object's
 * ntSecurityDescriptor. It also builds GUID-to-name lookups of extended rights and schema objects
 * from the Configuration partition. Each write opens an ActiveDirectoryAccess on the object's
 * GUID, reads the descriptor, changes its DACL or owner, writes it back and reports the outcome as
 * a TortatiaMessage; several writes are also audited. The static objectTypesByGuid table is shared
 * by every instance and mirrored in the web cache under "ACLOBJECTS", all under
 * objectTypesByGuidLock. GetObjectType fills that table, and FindKey and FindValue search it. Tree
 * helpers add rights and possible child classes as TreeNodes, escaping values placed in LDAP
 * filters.
 */
using System;
using System.Linq;



using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.DirectoryServices;

using System.Web.UI.WebControls;
using DalsaTra.Filters;
using DalsaTra.ActiveDirectory.Persistance;
using ActiveDs;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.Entities;
using DataClasses.Entities;
using DalsaTra.ActiveDirectory.Attributes;
using DalsaTra.ActiveDirectory.Utils;
using System.Web;

using System.Data.SqlClient;
namespace DalsaTra.ActiveDirectory.Managers
{
public class ACLManager: BaseManager
{ 
    /// <summary>
    /// Maps upper-cased GUID strings, taken from the rightsGuid of extended rights and the
    /// schemaIDGUID of schema objects, to each object's cn. Because it is static, all ACLManager
    /// instances read and reset the same table.
    /// </summary>
    private static Hashtable objectTypesByGuid;

    /// <summary>
    /// Held while objectTypesByGuid is filled, replaced or read, as requests share it.
    /// </summary>
    private static readonly object objectTypesByGuidLock = new object();

    /// <summary>
    /// The directory service rights of an access mask.
    /// </summary>
    public static class ACLRIGHTS
    {
        public const int _ADS_RIGHT_DS_CREATE_CHILD = 0x1;
        public const int _ADS_RIGHT_DS_DELETE_CHILD = 0x2;
        public const int _ADS_RIGHT_DS_READ_PROP = 0x10;
        public const int _ADS_RIGHT_DS_WRITE_PROP = 0x20;
        public const int _ADS_RIGHT_DS_DELETE_TREE = 0x40;
        /// <summary>
        /// activeDirectoryRights compares validAccess with this value to decide whether attribute
        /// rows are nested under each right it finds.
        /// </summary>
        public const int _ADS_RIGHT_DS_CONTROL_ACCESS = 0x100;
        public const int _ADS_RIGHT_GENERIC_ALL = 0x10000000;
    }


    /// <summary>
    /// DomainId and IUser are held by BaseManager and passed to every ActiveDirectoryAccess opened
    /// here, so each operation runs against that domain as that user.
    /// </summary>
    public ACLManager(int domainId,IUser iUser)
    {
        DomainId = domainId;
        IUser = iUser;
    }
   
    
    public TortatiaMessage DelegateObject(string objectGuid, AccessControlEntry aceObj)
    {
       TortatiaMessage message = new TortatiaMessage();
        try
        {
            using (ActiveDirectoryAccess disDirEntry = new ActiveDirectoryAccess(DomainId,
                                                                  objectGuid, IUser))
            {
                // The descriptor is read, changed and then assigned back to the property, because
                // CommitChanges only sends the new descriptor once the property value has been set
                // again.
                SecurityDescriptor objSD =
                   (SecurityDescriptor)disDirEntry.DirectoryEntry.Properties["ntSecurityDescriptor"].Value;
                AccessControlList objDACL = (AccessControlList)objSD.DiscretionaryAcl;

                objDACL.AddAce(aceObj);
                objSD.DiscretionaryAcl = objDACL;
                disDirEntry.DirectoryEntry.Properties["ntSecurityDescriptor"].Value = objSD;
                disDirEntry.DirectoryEntry.CommitChanges();

                // This message is produced only after the commit succeeds, so reaching it means
                // the ACE was written.
                message = ADOperationValidator.ParseTortatiaMessage("Delegation", ActiveDirectoryConstants.ADOperation.Delegate);

            }
        }
        catch (Exception ex)
        {
            // Any failure becomes an error message instead of leaving the method, including a
            // failure to open the object or to commit.
            message = ADOperationValidator.ProcessException(ex,"Delegation");
        }
        return message;
    }
     /// <summary>
     /// Each Delegation is handled on its own: an exception for one is recorded as an error message
     /// and the loop moves on, and commits already made for earlier items stay in place.
     /// </summary>
     public TortatiaMessage DelegateObject(List<Delegation> lstAcl)
    {
         List<TortatiaMessage> _delMesages = new List<TortatiaMessage>();
         // Keeps the first label of the friendly domain name, lower-cased; for example "A.B.C"
         // gives "a". It is used to strip an "a\" prefix from trustee names shown in the messages.
         string Domain = ValidValuesFinder.GetFriendlyDomainName(DomainId).Split('.')[0].ToLower();
     foreach (Delegation acl in lstAcl)
     {
         try
         {
                    using (ActiveDirectoryAccess disDirEntry = new ActiveDirectoryAccess(DomainId,
                                                                          acl.ApplyToGuid,IUser))
                    {
                        SecurityDescriptor objSD = (SecurityDescriptor)disDirEntry.DirectoryEntry.Properties["ntSecurityDescriptor"].Value;
                        AccessControlList objDACL = (AccessControlList)objSD.DiscretionaryAcl;
                        // All ACEs of one delegation go into the same descriptor, so they are
                        // written by a single commit.
                        foreach (AccessControlEntry ac in acl.AccessControlList)
                        {
                            objDACL.AddAce(ac);
                        }
                        objSD.DiscretionaryAcl = objDACL;
                        disDirEntry.DirectoryEntry.Properties["ntSecurityDescriptor"].Value = objSD;
                        disDirEntry.DirectoryEntry.CommitChanges();
                        var _thisMessage = ADOperationValidator.ParseTortatiaMessage(acl.ApplyToName, ActiveDirectoryConstants.ADOperation.Delegate);
                        // For example, trustees "a\x" and "a\y" with Domain "a" give "x, y".
                        // Replace is case-sensitive, so only prefixes written in lower case are
                        // removed.
                        if (acl.Trustees != null)
                            _thisMessage.Parameters = new List<string>() {acl.ApplyToName, String.Join(", ", acl.Trustees.ToArray()).Replace(Domain+"\\","")};
                        else
                            _thisMessage.Parameters = new List<string>() { acl.ApplyToName, "Selected Objects"};
                        _delMesages.Add(_thisMessage);
                        // The audit runs only after the commit and message succeed; a failed item
                        // is reported but not audited.
                        AuditManager.AuditObject(acl, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);
                    }
            }

            catch (Exception ex)
            {
                _delMesages.Add(ADOperationValidator.ProcessException(ex,acl.ApplyToName));
            }
        }
    // More than one delegation gives a combined bulk message; exactly one returns its own message.
    // An empty list adds no message, so reading _delMesages[0] throws ArgumentOutOfRangeException.
    if(lstAcl.Count>1)
        return ADOperationValidator.ParseTortatiaMessageForBulkOperation("Permissions", _delMesages, ActiveDirectoryConstants.ADOperation.Delegate);
    else
        return _delMesages[0];

    }
    /// <summary>
    /// Remove Delegation on ObjectGuid
    /// </summary>
    /// <param name="objectGuid">ObjectGuid on which the Permission has to be removed</param>
    /// <param name="aceObj">Ace Object Containig Trustee and the AccessMask</param>


    public TortatiaMessage RemoveDelegation(string objectGuid, AccessControlEntry aceObj)
    {
       // Starts as a success message. Only an exception changes it, setting Code to "Error_Msg"
       // and Description to the exception text rather than going through ADOperationValidator.
       TortatiaMessage message = MessageBuilder.CreateMessage(null, null, null, DalsaTra.Utils.AppConstants.TortatiaMessageType.Success);
        try
        {
            using (ActiveDirectoryAccess disDirEntry = new ActiveDirectoryAccess(DomainId,
                                                                  objectGuid, IUser))
            {
                SecurityDescriptor objSD =
                   (SecurityDescriptor)disDirEntry.DirectoryEntry.Properties["ntSecurityDescriptor"].Value;
                AccessControlList objDACL = (AccessControlList)objSD.DiscretionaryAcl;

                objDACL.RemoveAce(aceObj);
                objSD.DiscretionaryAcl = objDACL;
                // The changed descriptor is written through SetObjectProperties instead of setting
                // the property and committing here.
                disDirEntry.SetObjectProperties(new Dictionary<string, object>() { { "ntSecurityDescriptor", objSD } });

            }
        }
        catch (Exception Ex)
        {

            message.Code = "Error_Msg";
            message.Description = Ex.Message;
        }

        return message;

    }
    /// <summary>
    /// Removes Delegation on ObjectGuid
    /// </summary>
    /// <param name="acl">AccessControlList containing Delegations</param>


    public TortatiaMessage RemoveDelegation(string objectGuid, IADsAccessControlList acl)
    {
        // The using sits outside the try, so a failure to open the object reaches the caller; only
        // failures after that become an error message.
        TortatiaMessage message = new TortatiaMessage();
        using (ActiveDirectoryAccess disDirEntry = new ActiveDirectoryAccess(DomainId,
                                                             objectGuid, IUser))
        {
            try
            {
                IADsSecurityDescriptor objSD =
                    (IADsSecurityDescriptor)disDirEntry.DirectoryEntry.Properties["ntSecurityDescriptor"].Value;

                // The whole DACL is replaced by the given list, so every ACE missing from acl is
                // removed from the object.
                objSD.DiscretionaryAcl = acl;
                disDirEntry.SetObjectProperties(new Dictionary<string, object>() { { "ntSecurityDescriptor", objSD } });
                message = ADOperationValidator.ParseTortatiaMessage("Permissions", ActiveDirectoryConstants.ADOperation.Remove); 
            }
            catch (Exception ex)
            {
                message = ADOperationValidator.ProcessException(ex, "Permissions");
            }

        }
        return message;
    }
    public TortatiaMessage RemoveDelegation(Delegation acl)
    {
        TortatiaMessage message = new TortatiaMessage();
        using (ActiveDirectoryAccess disDirEntry = new ActiveDirectoryAccess(DomainId,
                                                             acl.ApplyToGuid, IUser))
        {
            try
            {
                IADsSecurityDescriptor objSD =
                    (IADsSecurityDescriptor)disDirEntry.DirectoryEntry.Properties["ntSecurityDescriptor"].Value;

                // Replaces the whole DACL with the list carried by the delegation, then commits
                // and records a Delete audit only after the write succeeds.
                objSD.DiscretionaryAcl = acl.IADsAccessControlList;
                disDirEntry.DirectoryEntry.Properties["ntSecurityDescriptor"].Value = objSD;
                disDirEntry.DirectoryEntry.CommitChanges();
                message = ADOperationValidator.ParseTortatiaMessage("Permissions", ActiveDirectoryConstants.ADOperation.Remove);
                AuditManager.AuditObject(acl, DomainId, ActiveDirectoryConstants.ActionType.Delete, IUser);
            }
            catch (Exception ex)
            {
                message = ADOperationValidator.ProcessException(ex, "Permissions");
            }

        }
        return message;
    }
    /// <summary>
    /// Gets all the permissions on the Object with ObjectGuid
    /// </summary>
    /// <param name="objectGuid">ObjectGuid for the Active Directory object</param>
    public IADsAccessControlList GetAllDelegatePermissions(string objectGuid)
    {

        // Returns the object's current DACL and lets any failure reach the caller. Its type
        // matches the list that RemoveDelegation(string, IADsAccessControlList) writes back.
        using (ActiveDirectoryAccess disDirEntry = new ActiveDirectoryAccess(DomainId,
            objectGuid, IUser))
        {

            IADsSecurityDescriptor objSD =
                (IADsSecurityDescriptor)disDirEntry.DirectoryEntry.Properties["ntSecurityDescriptor"].Value;


            return (IADsAccessControlList)objSD.DiscretionaryAcl;


        }
    }
    public string GetOwner(Delegation acl)
    {
        // Nothing is caught here for good, so any failure in opening or reading the object reaches
        // the caller.
        try
        {
            using (ActiveDirectoryAccess disDirEntry = new ActiveDirectoryAccess(DomainId,acl.ApplyToGuid, IUser))
            {

               SecurityDescriptor objSD =
                    (SecurityDescriptor)disDirEntry.DirectoryEntry.Properties["ntSecurityDescriptor"].Value;
               return objSD.Owner;
       
            }
        }
        catch (Exception ex)
        {
            throw ex;
           
        }
    }
    public TortatiaMessage SetOwner(Delegation acl)
    {
        TortatiaMessage message = new TortatiaMessage();
        try
        {
            using (ActiveDirectoryAccess disDirEntry = new ActiveDirectoryAccess(DomainId, acl.ApplyToGuid, IUser))
            {

                SecurityDescriptor objSD =
                    (SecurityDescriptor)disDirEntry.DirectoryEntry.Properties["ntSecurityDescriptor"].Value;
                // Only the owner changes; the DACL read with the descriptor is written back
                // unchanged. An Update audit follows the commit.
                objSD.Owner = acl.Owner;
                disDirEntry.DirectoryEntry.Properties["ntSecurityDescriptor"].Value = objSD;
                disDirEntry.DirectoryEntry.CommitChanges();
                message = ADOperationValidator.ParseTortatiaMessage("Owner", ActiveDirectoryConstants.ADOperation.Update);
                AuditManager.AuditObject(acl, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);
            }
        }
        catch (Exception ex)
        {
            message = ADOperationValidator.ProcessException(ex, "Owner");
        }
        return message;
    }
    /// <summary>
    /// Function to return  object type corresponding to Guid of Right
    /// </summary>
    public string GetObjectType(string ObjectGuid)
    {

        // Keys are stored upper-cased, so the lookup GUID is upper-cased to match regardless of
        // how it was written.
        ObjectGuid = ObjectGuid.ToUpper();
        // The lock is reentrant, which lets FindKey call this method while it already holds the
        // same lock.
        lock (objectTypesByGuidLock)
        {
            // Needs HttpContext.Current, so outside a web request this line throws. If the cache
            // entry exists, the static table is replaced by it. If it is missing and the table is
            // empty, both containers are read and the result is cached. If it is missing but the
            // table already has entries, those are used without caching them again.
            if ((HttpContext.Current.Cache["ACLOBJECTS"] == null))
            {
                if (objectTypesByGuid == null || objectTypesByGuid.Count == 0)
                {
                    objectTypesByGuid = new Hashtable();

                    EntryPathBuilder pathBuilder = new EntryPathBuilder();
                    pathBuilder.AddAttribute("CN", FilterOperator.Equal, "Extended-Rights");
                    pathBuilder.AddAttribute("CN", FilterOperator.Equal, "Configuration");
                    using (ActiveDirectoryAccess containerAccess =
                            new ActiveDirectoryAccess(DomainId, pathBuilder, true, IUser))
                    {
                        // Children of CN=Extended-Rights,CN=Configuration. A child without
                        // rightsGuid makes Contains(null) throw, and the empty catch skips it.
                        foreach (DirectoryEntry child in containerAccess.DirectoryEntry.Children)
                        {
                            try
                            {
                                PropertyValueCollection rightsGuid = child.Properties["rightsGuid"];
                                // Contains tests the raw value while Add stores it upper-cased. A
                                // repeated key makes Add throw, which the catch absorbs, so the
                                // first cn read for a GUID is kept.
                                if (!objectTypesByGuid.Contains(rightsGuid.Value))
                                {

                                    objectTypesByGuid.Add(rightsGuid.Value.ToString().ToUpper(), child.Properties["cn"].Value);
                                }


                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                    pathBuilder = new EntryPathBuilder();
                    pathBuilder.AddAttribute("CN", FilterOperator.Equal, "Schema");
                    pathBuilder.AddAttribute("CN", FilterOperator.Equal, "Configuration");
                    using (ActiveDirectoryAccess containerAccess =
                           new ActiveDirectoryAccess(DomainId, pathBuilder, true, IUser))
                    {
                        foreach (DirectoryEntry child in containerAccess.DirectoryEntry.Children)
                        {
                            try
                            {
                                PropertyValueCollection schemaIdGuid = child.Properties["schemaIDGUID"];
                                if (schemaIdGuid.Value != null)
                                {
                                    // schemaIDGUID holds the GUID's bytes and is turned into a
                                    // Guid. Schema objects without it are skipped by the null
                                    // check above.
                                    System.Guid guid = new Guid((byte[])schemaIdGuid.Value);
                                    // Guid.ToString gives lower-case text, so this test never
                                    // finds the upper-cased keys; repeated GUIDs are still kept
                                    // once, because the catch absorbs Add's exception.
                                    if (!objectTypesByGuid.Contains(guid.ToString()))
                                    {

                                        objectTypesByGuid.Add(guid.ToString().ToUpper(), child.Properties["cn"].Value);
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                    // The cache can drop this entry. After that, the non-empty static table keeps
                    // being used and is not cached again.
                    HttpContext.Current.Cache["ACLOBJECTS"] = objectTypesByGuid;
                }
            }
            else
                objectTypesByGuid = (Hashtable)HttpContext.Current.Cache["ACLOBJECTS"];
            {


                // An unknown GUID gives "". FindKey relies on this when it calls GetObjectType("")
                // only to fill the table.
                string key = "";
                if (objectTypesByGuid.ContainsKey(ObjectGuid))
                {

                    key = (string)objectTypesByGuid[ObjectGuid];
                }



                return key;
            }
        }

    }
    public Hashtable GetAllACLObjects()
    {
        // Builds a new table by the same rules as GetObjectType, but queries the directory on
        // every call and touches neither the static table nor the cache.
        Hashtable ht = new Hashtable();
        EntryPathBuilder pathBuilder= new EntryPathBuilder();
        pathBuilder.AddAttribute("CN", FilterOperator.Equal, "Extended-Rights");
        pathBuilder.AddAttribute("CN", FilterOperator.Equal, "Configuration");
        using (ActiveDirectoryAccess containerAccess =
                new ActiveDirectoryAccess(DomainId, pathBuilder, true, IUser))
        {
            foreach (DirectoryEntry child in containerAccess.DirectoryEntry.Children)
            {
                try
                {
                PropertyValueCollection rightsGuid = child.Properties["rightsGuid"];
                if (!ht.Contains(rightsGuid.Value))
                {

                    ht.Add(rightsGuid.Value.ToString().ToUpper(), child.Properties["cn"].Value);
                }
                

                }
                catch(Exception)
                {
                   
                }
            }
        }
        pathBuilder = new EntryPathBuilder();
        pathBuilder.AddAttribute("CN", FilterOperator.Equal, "Schema");
        pathBuilder.AddAttribute("CN", FilterOperator.Equal, "Configuration");
        using (ActiveDirectoryAccess containerAccess =
               new ActiveDirectoryAccess(DomainId, pathBuilder, true, IUser))
        {
          
            foreach (DirectoryEntry child in containerAccess.DirectoryEntry.Children)
            {
                try
                {
                PropertyValueCollection schemaIdGuid = child.Properties["schemaIDGUID"];
                if (schemaIdGuid.Value != null)
                {
                    System.Guid guid = new Guid((byte[])schemaIdGuid.Value);
                    if (!ht.Contains(guid.ToString()))
                    {

                        ht.Add(guid.ToString().ToUpper(), child.Properties["cn"].Value);
                    }
                }
                }catch(Exception)
                {
                   
                }
            }
        }
        return ht;
    }
    
    public DataTable getAllPopupClasses()
    {
        DataTable classes=new DataTable();
        lock (objectTypesByGuidLock)
        {
            // Empties the shared table. FindKey then refills it through GetObjectType, from the
            // cache if the entry still exists and from the directory otherwise. FindValue does not
            // refill it, so it finds nothing until then.
            objectTypesByGuid = new Hashtable();
        }
       
        EntryPathBuilder pathBuilder = new EntryPathBuilder();
        pathBuilder.AddAttribute("CN", FilterOperator.Equal, "Schema");
        pathBuilder.AddAttribute("CN", FilterOperator.Equal, "Configuration");
        SearchFilterBuilder<Objects.Schema> filterBuilder = new SearchFilterBuilder<Objects.Schema>();
        // Matches only class definitions in the schema container, not attribute definitions.
        filterBuilder.AddAttribute("objectcategory", FilterOperator.Equal, "classSchema");
        
        using (ActiveDirectoryAccess containerAccess = new ActiveDirectoryAccess(DomainId, pathBuilder, IUser))
        {

            string _filter = filterBuilder.GetSearchFilter();
            ActiveDirectorySearcher _Search = new ActiveDirectorySearcher(containerAccess, _filter);
            List<Schema> _ScheamList=_Search.ParseSearchResults<Schema>(_Search.FindAll());
            // The table has one row per class, holding its display name and its GUID as text.
            classes.Columns.Add("Name", typeof (System.String));
            classes.Columns.Add("Guid", typeof (System.String));
            DataRow _newRw;
            foreach(Schema _schema in _ScheamList)
            {
                _newRw=classes.NewRow();
                _newRw["Name"]=_schema.DisplayName;
                _newRw["Guid"]=_schema.Guid.ToString();
                classes.Rows.Add(_newRw);
            }

        }
        return classes;
    }

    public string FindKey(string Value)
    {
        // Does a reverse lookup from cn to GUID, ignoring case, over every entry. If several
        // entries match, the key kept is the last one enumerated, and Hashtable gives no fixed
        // order. It returns "" when nothing matches.
        lock (objectTypesByGuidLock)
        {
            Value = Value.ToUpper();

            if (objectTypesByGuid == null || objectTypesByGuid.Count == 0)
            {
                GetObjectType("");
            }

            string key = "";
            IDictionaryEnumerator enumerator = objectTypesByGuid.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (enumerator.Value.ToString().ToUpper().Equals(Value.ToUpper()))
                {
                    key = enumerator.Key.ToString();

                }
            }
            return key;
        }
    }
    public string FindValue(string key)
    {
        lock (objectTypesByGuidLock)
        {
            string value = "";
            // Compares keys ignoring case and returns "" when none match. It never fills the
            // table, so if objectTypesByGuid is still null the GetEnumerator call throws.
            IDictionaryEnumerator enumerator = objectTypesByGuid.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (enumerator.Key.ToString().ToUpper().Equals(key.ToUpper()))
                {
                    value = enumerator.Value.ToString();
                }
            }
            return value;
        }
    }

    /// <summary>
    /// Returns the Well Known Security Principals
    /// </summary>
    /// <param name="DN">DistinguishedName of the Object</param>
    /// <returns>Datatable Containing the Entries</returns>
    public DataTable GelWellknowSecurityPrincipals(string DN)
    {

        EntryPathBuilder pathBuilder = new EntryPathBuilder();
        // Drops the first three characters of DN, such as a leading "CN=", and passes the rest as
        // one CN value. A DN shorter than three characters throws here, before the try, so the
        // exception reaches the caller.
        pathBuilder.AddAttribute("CN", FilterOperator.Equal,DN.Substring(3));
        DataTable dt = new DataTable();
        dt.Columns.Add("Name", typeof(string));
        dt.Columns.Add("Path", typeof(string));
        // A failure to open or list the container returns the table with whatever rows were added,
        // possibly none, instead of an error.
        try
        {
        using (ActiveDirectoryAccess disDirEntry = new ActiveDirectoryAccess(DomainId,pathBuilder, true, IUser))
        {

            DataRow dr;
            foreach (DirectoryEntry de in disDirEntry.DirectoryEntry.Children)
            {
                // A child that fails is left out and the rest are still listed.
                try
                {
                dr = dt.NewRow();
                dr["Name"] = de.Properties["Name"].Value;
                dr["Path"] = de.Path;
                dt.Rows.Add(dr);
                }
                catch
                {
                   
                }
            }
        }
        }
        catch
        {
            
        }
        return dt;
    }


    public void activeDirectoryRights(string guid, TreeNode treenode, int validAccess,string type,string right,DataTable Attributes)
    {
        try
        {
            EntryPathBuilder pathBuilder = new EntryPathBuilder();
            pathBuilder.AddAttribute("CN", FilterOperator.Equal, "Extended-Rights");
            pathBuilder.AddAttribute("CN", FilterOperator.Equal, "Configuration");
            // validAccess is written as a decimal number; for example 0x100 becomes 256. guid is
            // escaped so that its characters cannot change the filter.
            string filter = "(&(objectClass=controlAccessRight)(appliesto=" + EscapeLdapFilterValue(guid) + ")(validaccesses=" + validAccess + "))";
            using (ActiveDirectoryAccess containerAccess = new ActiveDirectoryAccess(DomainId, pathBuilder, true, IUser))
            {
                ActiveDirectorySearcher Search = new ActiveDirectorySearcher(containerAccess, filter);
                SearchResultCollection res = Search.DirectorySearcher.FindAll();
                foreach (SearchResult sr in res)
                {
                    TreeNode trchild = new TreeNode();
                    // Each right becomes a node whose text is type followed by its cn and whose
                    // value is right followed by its rightsGuid.
                    trchild.Text = type+sr.GetDirectoryEntry().Properties["cn"].Value.ToString();
                    String rightValue = right+sr.GetDirectoryEntry().Properties["rightsguid"].Value.ToString();
                    trchild.Value = rightValue;
                    trchild.SelectAction = TreeNodeSelectAction.None;
                    treenode.ChildNodes.Add(trchild);
                    if (validAccess != ACLRIGHTS._ADS_RIGHT_DS_CONTROL_ACCESS)
                    {
                        // A row matches only if its AttributeSecGuid holds the same string,
                        // including the right prefix. The matching attribute rows become child
                        // nodes of that right.
                        DataRow[] resrows = Attributes.Select("AttributeSecGuid='" + rightValue + "'");
                        for (int i = 0; i < resrows.Length; i++)
                        {
                            TreeNode trchild1 = new TreeNode();
                            trchild1.Text = type + resrows[i]["Name"].ToString();
                            trchild1.Value = right + resrows[i]["Guid"].ToString();
                            trchild1.SelectAction = TreeNodeSelectAction.None;
                            trchild.ChildNodes.Add(trchild1);
                        }
                    }
                }
            }
        }
        catch (System.TimeoutException)
        {
        }
        catch
        {
        }
    }

    public void getchildattributes(string classname, TreeNode tnode, string type, string right)
    {
        try
        {
            using (ActiveDirectoryAccess disDirEntry = new ActiveDirectoryAccess(DomainId, IUser))
            {
                // The schema naming context comes from the default entry; its first three
                // characters are dropped before it is used as a CN value.
                string schemaname = disDirEntry.DirectoryEntry.Properties["schemaNamingContext"].Value.ToString();
                EntryPathBuilder pathBuilder = new EntryPathBuilder();
                pathBuilder.AddAttribute("CN", FilterOperator.Equal, schemaname.Substring(3));
                using (ActiveDirectoryAccess schemaAccess = new ActiveDirectoryAccess(DomainId,
                     pathBuilder, false, IUser))
                {
                    // Finds only classes that list classname in systemPossSuperiors, meaning
                    // classes the schema allows to be created under it; possSuperiors is not
                    // searched.
                    string filter = "(&(objectcategory=classSchema)(systemPossSuperiors=" + EscapeLdapFilterValue(classname) + "))";

                    ActiveDirectorySearcher Search = new ActiveDirectorySearcher(schemaAccess, filter);
                    SearchResultCollection results = Search.DirectorySearcher.FindAll();
                    foreach (SearchResult sr in results)
                    {
                        TreeNode trchild = new TreeNode();
                        trchild.Text = type + sr.GetDirectoryEntry().Properties["ldapdisplayname"].Value.ToString();
                        // Each node's value is right followed by the class's schemaIDGUID as
                        // lower-case GUID text.
                        Guid schemaguid = new Guid(
                                                  (byte[])sr.GetDirectoryEntry().Properties["schemaidguid"].Value);
                        String schemavalue = right + schemaguid.ToString();
                        trchild.Value = schemavalue;
                        trchild.SelectAction = TreeNodeSelectAction.None;
                        tnode.ChildNodes.Add(trchild);
                    }

                }
            }
        }
        catch (System.TimeoutException)
        {
        }
        catch
        {
        }
    }

    private static string EscapeLdapFilterValue(string value)
    {
        if (string.IsNullOrEmpty(value))
            return value;
        // Backslash is replaced first, so the backslashes added by the later replacements are not
        // escaped again. For example, "a*(b)" becomes "a\2a\28b\29". Null or empty input is
        // returned unchanged.
        return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
    }

}
}
