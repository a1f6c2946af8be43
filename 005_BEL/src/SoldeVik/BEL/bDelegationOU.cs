/*
 * Builds Active Directory access control lists that delegate rights on an organizational unit to a
 * list of trustees, and stores them as ACLDELEGATION entities. Each delegation method loops over
 * every trustee and every requested right and adds ActiveDs access control entries to one shared
 * AccessControlList. It wraps that list, with the OU id, name and trustees, in a single Delegation
 * and passes the one-item list to EntityFacade.Create. The domain and user given to the
 * constructor serve every such call. DeleteTemplate is separate: it marks template rows deleted
 * and saves the dataset through MasterFacade.Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Data;

using SoldeVik.BFL;
using SoldeVik.BEL;


using DalsaTra.Entities;
using DataClasses.Entities;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Managers;
using Schema = DalsaTra.ActiveDirectory.Objects.Schema;

using DalsaTra.ActiveDirectory.Utils;

namespace SoldeVik.BEL
{
    public  class bDelegationOU
    {
        /// <summary>
        /// Set once by the constructor. It is the domain used for ACLManager lookups and for
        /// EntityFacade.Create in each delegation method.
        /// </summary>
        private int DomainId;
        private IUser IUser;
        /// <summary>
        /// Only DelegateOUCustomTask writes to this field, storing the text of an exception it
        /// caught while building an entry.
        /// </summary>
        private TortatiaMessage cMessage = new TortatiaMessage();
        private List<TortatiaMessageDetails> msgList = new List<TortatiaMessageDetails>();
        private TortatiaMessageDetails cMessageDtls = new TortatiaMessageDetails();

        /// <summary>
        /// Only stores the domain id and user; no directory work happens until a delegation method
        /// is called.
        /// </summary>
        public bDelegationOU(int domainId, IUser iUser)
        {
            DomainId = domainId;
            IUser = iUser;
          
        }


        /// <summary>
        /// Delegates rights from the ATTRIBUTES and RIGHTS tables of dsAttr_Rights. One entry is
        /// built for every trustee × attribute row × rights row, so 2 trustees, 3 attributes and 2
        /// rights give 12 entries in the one ACL. accessType true makes allow entries and false
        /// makes deny entries. By default each entry is inherit-only, with the attribute row's id
        /// as inherited object type, so it reaches only descendant objects of that type and not the
        /// OU itself.
        /// </summary>
        public TortatiaMessage DelegateOU(List<string> lstTrustees, string OuGuid, DataSet dsAttr_Rights, string ouName,bool accessType=true)
        {
            TortatiaMessage retMsgIntegration = new TortatiaMessage();
            List<Delegation> lstDelegation = new List<Delegation>();
          ActiveDs.AccessControlList acl = new ActiveDs.AccessControlListClass();
            try
            {
                // The trustee loop is the outermost one, so entries are added trustee by trustee,
                // each with every attribute and rights combination.
                foreach(string Trustee in lstTrustees)
                {
                    for (int attribute = 0; attribute < dsAttr_Rights.Tables["ATTRIBUTES"].Rows.Count; attribute++)
                    {
                        for (int rights = 0; rights < dsAttr_Rights.Tables["RIGHTS"].Rows.Count; rights++)
                        {

                            try
                            {
                                ActiveDs.AccessControlEntry ACE = new ActiveDs.AccessControlEntryClass();
                                ACE.AceFlags = ((int)(ActiveDs.ADS_ACEFLAG_ENUM.ADS_ACEFLAG_INHERIT_ACE | ActiveDs.ADS_ACEFLAG_ENUM.ADS_ACEFLAG_INHERIT_ONLY_ACE));
                                ACE.Trustee = Trustee;
                                ACE.Flags = ACE.Flags + (int)(ActiveDs.ADS_FLAGTYPE_ENUM.ADS_FLAG_INHERITED_OBJECT_TYPE_PRESENT);
                                // An id that already contains '{' is used as it is. Any other id
                                // is wrapped, so "abc" becomes "{abc}".
                                if (dsAttr_Rights.Tables["ATTRIBUTES"].Rows[attribute]["ATTRIBUTES_ID"].ToString().Contains('{'))
                                {
                                    ACE.InheritedObjectType = dsAttr_Rights.Tables["ATTRIBUTES"].Rows[attribute]["ATTRIBUTES_ID"].ToString();
                                }
                                else
                                {
                                    ACE.InheritedObjectType = "{" + dsAttr_Rights.Tables["ATTRIBUTES"].Rows[attribute]["ATTRIBUTES_ID"].ToString() + "}";
                                }
                                if (accessType == true)
                                {
                                    ACE.AceType = (int)(ActiveDs.ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED_OBJECT);
                                }
                                else
                                {
                                    ACE.AceType = (int)(ActiveDs.ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_DENIED_OBJECT);
                                }

                                // The rights name picks the access mask. A name that matches no
                                // case leaves the mask as the new entry had it, and the entry is
                                // still added.
                                switch (dsAttr_Rights.Tables["RIGHTS"].Rows[rights]["RIGHTS"].ToString())
                                {
                                    case "Full Control":
                                        ACE.AccessMask = -1;
                                        break;
                                    case "Read":
                                        ACE.AccessMask = 131092;
                                        break;
                                    case "Write":
                                        ACE.AccessMask = 40;
                                        break;
                                    case "Read All Properties":
                                        ACE.AccessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_READ_PROP;
                                        break;
                                    case "Write All Properties":
                                        ACE.AccessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_WRITE_PROP;
                                        break;
                                    // Create Child and Delete Child drop the inherit-only flag and
                                    // the inherited type set above. Instead they name the
                                    // attribute row's id as the object type, so the right applies
                                    // on the OU and is inherited, limited to that child type. The
                                    // id is trimmed of braces and then wrapped again, so "{abc}"
                                    // and "abc" both give "{abc}".
                                    case "Create Child":
                                        ACE.AceFlags = (int)ActiveDs.ADS_ACEFLAG_ENUM.ADS_ACEFLAG_INHERIT_ACE;
                                        ACE.AccessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_CREATE_CHILD;
                                        ACE.Flags = (int)ActiveDs.ADS_FLAGTYPE_ENUM.ADS_FLAG_OBJECT_TYPE_PRESENT;
                                        ACE.InheritedObjectType = null;
                                        ACE.ObjectType = "{" + dsAttr_Rights.Tables["ATTRIBUTES"].Rows[attribute]["ATTRIBUTES_ID"].ToString().Trim('{', '}') + "}";
                                        break;
                                    case "Delete Child":
                                        ACE.AceFlags = (int)ActiveDs.ADS_ACEFLAG_ENUM.ADS_ACEFLAG_INHERIT_ACE;
                                        ACE.AccessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_DELETE_CHILD;
                                        ACE.Flags = (int)ActiveDs.ADS_FLAGTYPE_ENUM.ADS_FLAG_OBJECT_TYPE_PRESENT;
                                        ACE.ObjectType = "{" + dsAttr_Rights.Tables["ATTRIBUTES"].Rows[attribute]["ATTRIBUTES_ID"].ToString().Trim('{', '}') + "}";
                                        ACE.InheritedObjectType = null;
                                        break;
                                }
                                // An entry that throws while being built or added is skipped, and
                                // the loops go on with the next rights row.
                                acl.AddAce(ACE);

                            }
                            catch (Exception ex)
                            {
                                continue;
                            }
                        }
                    }
                    
                }
                // Every entry, for every trustee, goes into this single Delegation. An empty
                // trustee list still produces one Delegation with an empty ACL.
                lstDelegation.Add(new Delegation()
                {
                    ApplyToGuid = OuGuid,
                    ApplyToName = ouName,
                    AccessControlList = acl,
                    Trustees = lstTrustees,
                });




            }
            catch (Exception ex)
            {
                // A failure outside the per-entry try returns this failure message, and nothing is
                // written.
                retMsgIntegration.Description = "Delegation Failed";
                retMsgIntegration.Code = "APPLY_DELG_FAIL_MSG";
                return retMsgIntegration;
            }
            {
                // This block is reached only when the build finished. The entity facade's result
                // is returned as it is.
                global::BEL.EntityFacade entityFacade = new global::BEL.EntityFacade();
                retMsgIntegration = entityFacade.Create<List<Delegation>>("ACLDELEGATION", lstDelegation, DomainId, null, IUser);
                return retMsgIntegration;
            }
        }

        /// <summary>
        /// Delegates the rights named in the RIGHTS column of dt, with one allow entry per trustee
        /// × row. By default an entry has the inherit flag without inherit-only and no object
        /// types, so it applies to the OU and is inherited by every descendant.
        /// </summary>
        public TortatiaMessage DelegateOU(List<string> lstTrustees, string ouGuid, string ouName, System.Data.DataTable dt)
        {
            TortatiaMessage retMsgIntegration = new TortatiaMessage();
            List<Delegation> lstDelegation = new List<Delegation>();
            ActiveDs.AccessControlList acl = new ActiveDs.AccessControlListClass();
         
         

            try
            {

                
                foreach (string Trustee in lstTrustees)
                {
                    for (int rightsValue = 0; rightsValue < dt.Rows.Count; rightsValue++)
                    {
                        try
                        {
                            ActiveDs.AccessControlEntry acEntryNew = new ActiveDs.AccessControlEntryClass();
                            acEntryNew.Flags = 0;
                            acEntryNew.AceType = (int)(ActiveDs.ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED_OBJECT);
                            acEntryNew.AceFlags = (int)(ActiveDs.ADS_ACEFLAG_ENUM.ADS_ACEFLAG_INHERIT_ACE);
                            acEntryNew.Trustee = Trustee;
                            acEntryNew.ObjectType = null;
                            acEntryNew.InheritedObjectType = null;
                            switch (dt.Rows[rightsValue]["RIGHTS"].ToString())
                            {
                                    
                                // Full Control sets mask 983551 and switches to the plain allow
                                // type. The other cases keep the object-specific allow type.
                                case "Full Control":
                                    acEntryNew.AccessMask = 983551;
                                    acEntryNew.AceType = (int)(ActiveDs.ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED);
                                    break;
                                case "Read":
                                    acEntryNew.AccessMask = 131092;
                                    break;
                                case "Write":
                                    acEntryNew.AccessMask = 40;
                                    break;
                                case "Read All Properties":
                                    acEntryNew.AccessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_READ_PROP;
                                    break;
                                case "Write All Properties":
                                    acEntryNew.AccessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_WRITE_PROP;
                                    break;
                                case "Create Child":
                                    acEntryNew.AccessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_CREATE_CHILD;
                                    break;
                                case "Delete Child":
                                    acEntryNew.AccessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_DELETE_CHILD;
                                    break;
                                // The two Generate Resultant Set of policy cases grant the
                                // control-access right limited to a fixed object type GUID. They
                                // set the object-type-present flag so that GUID is taken into
                                // account.
                                case "Generate Resultant Set of policy(Planning)":
                                    acEntryNew.Flags = (int)(ActiveDs.ADS_FLAGTYPE_ENUM.ADS_FLAG_OBJECT_TYPE_PRESENT);
                                    acEntryNew.AccessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_CONTROL_ACCESS;
                                    acEntryNew.ObjectType = "{b7b1b3dd-ab09-4242-9e30-9980e5d322f7}";
                                    break;
                                case "Generate Resultant Set of policy(Logging)":
                                    acEntryNew.Flags = (int)(ActiveDs.ADS_FLAGTYPE_ENUM.ADS_FLAG_OBJECT_TYPE_PRESENT);
                                    acEntryNew.AccessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_CONTROL_ACCESS;
                                    acEntryNew.ObjectType = "{b7b1b3de-ab09-4242-9e30-9980e5d322f7}";
                                    break;
                            }
                            // As in the other overload, an entry that throws is skipped and the
                            // loop moves to the next row.
                            acl.AddAce(acEntryNew);

                        }
                        catch (Exception ex)
                        {
                            continue;
                        }
                    }
                }
                lstDelegation.Add(new Delegation()
                {
                    ApplyToGuid = ouGuid,
                    ApplyToName = ouName,
                    AccessControlList = acl,
                    Trustees = lstTrustees,
                });


            }
            catch (Exception ex)
            {
              
            }
            {
                // This block runs whether or not the loop threw. A throw before the Add above
                // leaves lstDelegation empty when it is passed on.
                global::BEL.EntityFacade entityFacade = new global::BEL.EntityFacade();
                retMsgIntegration = entityFacade.Create<List<Delegation>>("ACLDELEGATION", lstDelegation, DomainId, null, IUser);
                return retMsgIntegration;
            }
        }



        /// <summary>
        /// Delegates common tasks named in the PERMISSION_NAME column of dtPermission. Each known
        /// name adds one or two entries per trustee, built by SetCommonPermissionDelegation from
        /// schema ids that ACLManager.FindKey looks up by name. An unknown name adds nothing and
        /// raises no error. ouPath is passed on as the Delegation's ApplyToGuid.
        /// </summary>
        public TortatiaMessage DelegateOUCustomTask(List<string> lstTrustees, string ouPath,DataTable dtPermission, string ouName)
        {
            
            // Built for each call from the stored domain and user; it serves the FindKey lookups
            // below.
            ACLManager aclManager = new ACLManager(DomainId, IUser);
            TortatiaMessage retMsgIntegration = new TortatiaMessage();
            List<Delegation> lstDelegation = new List<Delegation>();
            ActiveDs.AccessControlList acl = new ActiveDs.AccessControlListClass();
           
            try
            { 
                
                
                foreach (string Trustee in lstTrustees)
                {
                    // Rows are read by index, and each row's PERMISSION_NAME alone decides which
                    // entries are added.
                    for (int rowNumber = 0; rowNumber < dtPermission.Rows.Count; rowNumber++)
                    {
                        // A failed entry fails the whole task: the returned message says so and
                        // the ACL, with the entries already added, is not written.
                        try
                        {
                            DataRow dtPermissionRow = dtPermission.Rows[rowNumber];
                            int accessMask = 0;
                            switch (dtPermissionRow["PERMISSION_NAME"].ToString())
                            {
                                // The manage-accounts tasks add a pair of entries. The first names
                                // the class as object type with no inherited type, so it is set on
                                // the OU and inherited. The second names the class only as
                                // inherited type, which SetCommonPermissionDelegation makes
                                // inherit-only, so mask 983551 lands only on descendant objects of
                                // that class.
                                case "Create,Delete , and Manage User Accounts":
                                    accessMask = 3;
                                    
                                    acl.AddAce(SetCommonPermissionDelegation(ouPath, Trustee, aclManager.FindKey("User"), null, accessMask));
                                    accessMask = 983551;
                                    acl.AddAce(SetCommonPermissionDelegation(ouPath, Trustee, null, aclManager.FindKey("User"), accessMask));
                                    
                                    break;
                                // Both entries here are limited to descendant User objects. One
                                // grants control access on the User-Force-Change-Password key, and
                                // the other grants mask 48 on the Pwd-Last-Set key.
                                case "Reset Userpassword and force password change after next logon":
                                    accessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_CONTROL_ACCESS;
                                    
                                    acl.AddAce(SetCommonPermissionDelegation(ouPath, Trustee, aclManager.FindKey("User-Force-Change-Password"), aclManager.FindKey("User"), accessMask));
                                    accessMask = 48;
                                    acl.AddAce(SetCommonPermissionDelegation(ouPath, Trustee, aclManager.FindKey("Pwd-Last-Set"), aclManager.FindKey("User"), accessMask));
                                    break;
                                case "Read All User Information":
                                    accessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_READ_PROP;
                                    
                                    acl.AddAce(SetCommonPermissionDelegation(ouPath, Trustee, null, aclManager.FindKey("User"), accessMask));
                                    break;
                                case "Create ,Delete and Manage groups":

                                    accessMask = 3;
                                    
                                    acl.AddAce(SetCommonPermissionDelegation(ouPath, Trustee, aclManager.FindKey("Group"), null, accessMask));
                                    accessMask = 983551;

                                    acl.AddAce(SetCommonPermissionDelegation(ouPath, Trustee, null, aclManager.FindKey("Group"), accessMask));
                                    break;
                                // One inherit-only entry on descendant groups, with the
                                // Self-Membership key as object type.
                                case "Modify the membership of group":
                                    accessMask = 48;
                                    acl.AddAce(SetCommonPermissionDelegation(ouPath, Trustee, aclManager.FindKey("Self-Membership"), aclManager.FindKey("Group"), accessMask));
                                    break;
                                case "Manage group policy link":

                                    accessMask = 48;
                                    
                                    acl.AddAce(SetCommonPermissionDelegation(ouPath, Trustee, aclManager.FindKey("GP-Link"), null, accessMask));
                                    accessMask = 48;

                                    // An empty string as inherited type counts as none, exactly
                                    // like null, because SetCommonPermissionDelegation checks
                                    // IsNullOrEmpty.
                                    acl.AddAce(SetCommonPermissionDelegation(ouPath, Trustee, aclManager.FindKey("GP-Options"), "", accessMask));
                                    break;
                                case "Generate Resultant Set of policy(Planning)":
                                    accessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_CONTROL_ACCESS;

                                    acl.AddAce(SetCommonPermissionDelegation(ouPath, Trustee, aclManager.FindKey("Generate-RSoP-Planning"), null, accessMask));
                                    break;
                                case "Generate Resultant Set of policy(Logging)":
                                    accessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_CONTROL_ACCESS;
                                    acl.AddAce(SetCommonPermissionDelegation(ouPath, Trustee, aclManager.FindKey("Generate-RSoP-Logging"), null, accessMask));

                                    break;
                                // The inetOrgPerson cases repeat the User cases with the
                                // inetOrgPerson key as the class.
                                case "Create ,Delete and Manage inetOrgPerson Accounts":

                                    accessMask = 3;
                                    acl.AddAce(SetCommonPermissionDelegation(ouPath, Trustee, aclManager.FindKey("inetOrgPerson"), null, accessMask));
                                    accessMask = 983551;
                                    acl.AddAce(SetCommonPermissionDelegation(ouPath, Trustee, null, aclManager.FindKey("inetOrgPerson"), accessMask));
                                    break;
                                case "Reset inetOrgPerson Passwords and force password change at next logon":
                                    accessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_CONTROL_ACCESS;
                                    
                                    acl.AddAce(SetCommonPermissionDelegation(ouPath, Trustee, aclManager.FindKey("User-Force-Change-Password"), aclManager.FindKey("inetOrgPerson"), accessMask));
                                    accessMask = 48;
                                    acl.AddAce(SetCommonPermissionDelegation(ouPath, Trustee, aclManager.FindKey("Pwd-Last-Set"), aclManager.FindKey("inetOrgPerson"), accessMask));
                                    break;
                                case "Read all inetOrgPerson information":
                                    accessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_READ_PROP;
                                    
                                    acl.AddAce(SetCommonPermissionDelegation(ouPath, Trustee, null, aclManager.FindKey("inetOrgPerson"), accessMask));
                                    break;

                            }

                        }
                        catch (Exception ex)
                        {
                            // Only the exception text is kept, in the cMessage field; the returned
                            // message carries a fixed code.
                            cMessage.Code = ex.Message;
                            retMsgIntegration.Description = "Delegation Failed";
                            retMsgIntegration.Code = "APPLY_DELG_FAIL_MSG";
                            retMsgIntegration.IsError = true;
                            // The loop goes on after a failure, so every row for every trustee is
                            // still tried before the check below.
                            continue;
                        }
                    }
                }
                if (retMsgIntegration.IsError)
                {
                    return retMsgIntegration;
                }
                lstDelegation.Add(new Delegation()
                {
                    ApplyToGuid = ouPath,
                    ApplyToName = ouName,
                    AccessControlList = acl,
                    Trustees = lstTrustees
                });


            }
            catch (Exception ex)
            {
                // An exception outside the per-row try is only logged. Control then falls through
                // to the create below with whatever lstDelegation holds, which is empty if the Add
                // was not reached.
                SoldeVik.Logger.LogError.Publish(ex.Message);
            }
            {
                global::BEL.EntityFacade entityFacade = new global::BEL.EntityFacade();
                retMsgIntegration = entityFacade.Create<List<Delegation>>("ACLDELEGATION", lstDelegation, DomainId, null, IUser);
                return retMsgIntegration;
            }
        }

        /// <summary>
        /// Builds one object-specific allow entry. With neither type given, Flags and AceFlags stay
        /// 0 and the entry is not inheritable. An object type adds the object-type-present flag and
        /// plain inheritance. An inherited type adds the inherited-type-present flag and replaces
        /// AceFlags with inherit plus inherit-only. With both given, Flags holds both bits and the
        /// entry is inherit-only. Ids are wrapped in braces as given, so callers pass them without
        /// braces.
        /// </summary>
        private ActiveDs.AccessControlEntry SetCommonPermissionDelegation(string OuGuid, string trustee, string objectType, string inhertitedObjType, int accessMask)
        {
            ActiveDs.AccessControlEntry acEntryNew = new ActiveDs.AccessControlEntryClass();
            acEntryNew.Trustee = trustee;
            acEntryNew.AceType = (int)ActiveDs.ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED_OBJECT;
            acEntryNew.Flags = 0;
            acEntryNew.AceFlags = 0;
            if (!string.IsNullOrEmpty(objectType))
            {
                acEntryNew.ObjectType = "{" + objectType + "}";
                acEntryNew.Flags = acEntryNew.Flags + (int)ActiveDs.ADS_FLAGTYPE_ENUM.ADS_FLAG_OBJECT_TYPE_PRESENT;
                acEntryNew.AceFlags = (int)ActiveDs.ADS_ACEFLAG_ENUM.ADS_ACEFLAG_INHERIT_ACE;

            }


            if (!string.IsNullOrEmpty(inhertitedObjType))
            {
                acEntryNew.InheritedObjectType = "{" + inhertitedObjType + "}";
                acEntryNew.Flags = acEntryNew.Flags + (int)ActiveDs.ADS_FLAGTYPE_ENUM.ADS_FLAG_INHERITED_OBJECT_TYPE_PRESENT;
                acEntryNew.AceFlags = (int)ActiveDs.ADS_ACEFLAG_ENUM.ADS_ACEFLAG_INHERIT_ACE | (int)ActiveDs.ADS_ACEFLAG_ENUM.ADS_ACEFLAG_INHERIT_ONLY_ACE;

            }

            acEntryNew.AccessMask = accessMask;
            return acEntryNew;

        }

        /// <summary>
        /// Deletes, from every table of ds, the rows whose TEMPLATE_ID as text is in
        /// lstTemplateDelete. It then saves the dataset through MasterFacade.Update and returns the
        /// result string. Every table must have a TEMPLATE_ID column, and the four tables keyed
        /// below must exist.
        /// </summary>
        public string DeleteTemplate(DataSet ds, List<string> lstTemplateDelete,IPrincipal iPrincipal)
        {

            for (int tabNo = 0; tabNo < ds.Tables.Count; tabNo++)
            {

                for (int rowNo = 0; rowNo < ds.Tables[tabNo].Rows.Count; rowNo++)
                {

                    if (lstTemplateDelete.Contains(ds.Tables[tabNo].Rows[rowNo]["TEMPLATE_ID"].ToString()))
                    {
                        // The deletion is made in the dataset; storage changes only through the
                        // Update call at the end.
                        ds.Tables[tabNo].Rows[rowNo].Delete();
                    }
                }
            }
            // Each template table is keyed on its own id column before the update. Setting a key
            // throws if that column holds duplicate values among the rows.
            ds.Tables["OU_DELEGATION_TMPLT_ATTR"].PrimaryKey = new DataColumn[1] { ds.Tables["OU_DELEGATION_TMPLT_ATTR"].Columns["ATTRIBUTE_ID"] };
            ds.Tables["OU_DELEGATION_TMPLT_OPTIONS"].PrimaryKey = new DataColumn[1] { ds.Tables["OU_DELEGATION_TMPLT_OPTIONS"].Columns["OPTION_ID"] };
            ds.Tables["OU_DELEGATION_TMPLT_PERMS"].PrimaryKey = new DataColumn[1] { ds.Tables["OU_DELEGATION_TMPLT_PERMS"].Columns["PERMISSION_ID"] };
            ds.Tables["OU_DELEGATION_TMPLT"].PrimaryKey = new DataColumn[1] { ds.Tables["OU_DELEGATION_TMPLT"].Columns["TEMPLATE_ID"] };
             MasterFacade masterFacade = new MasterFacade();
            return masterFacade.Update(ds, "OU_DELEGATION_TMPLT", "OU_DEL_TMPLT", iPrincipal);
             
        }



    }
}
