/*
 * Builds Active Directory access control lists from DataTable input and sends them through
 * BEL.EntityFacade under the "ACLDELEGATION" key. DelegateForServerNew turns each role row into
 * one access entry per trustee. DelegateAll gives each trustee one generic-all allow entry. Both
 * build a fresh list for every target row and send all targets in a single Create call.
 * DeleteADroles reads an object's current delegated list through ACLManager, strips the given
 * trustees' entries and sends the reduced list to the facade's Delete.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DalsaTra.ActiveDirectory.Objects;
using ActiveDs;
using DalsaTra.Entities;
using SoldeVik.Logger;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Utils;
using System.Collections;
using DataClasses.Entities;

namespace SoldeVik.BEL
{
    public class ACL_Delegation
    {
        List<TortatiaMessageDetails> msgList = new List<TortatiaMessageDetails>();
        string jsFunc = string.Empty;

       public ACL_Delegation() {   }

        /// <summary>
        /// Delegation  based on server and properties - RBAC
        /// </summary>
       public TortatiaMessage DelegateForServerNew(DataTable Roles, DataTable applyto, DataTable dtTrustees, string domainId, IUser IUser)
       {
           // One Delegation is built per applyto row, and each gets its own list holding one entry
           // for every trustee and role pair. For example, 2 targets, 3 trustees and 4 roles give
           // 2 lists of 12 entries each.
           List<Delegation> dlgList = new List<Delegation>();
           // The trustee list attached to every Delegation comes from all trustee rows, even where
           // building a trustee's entries failed.
           List<string> trustees = dtTrustees.AsEnumerable().Select(r => r.Field<string>("Path")).ToList();
           AccessControlList acl = null;

           for (int apply = 0; apply < applyto.Rows.Count; apply++)
           {
               // A new list per target keeps one target's entries out of the next target's list.
               acl = new AccessControlListClass();
               try
               {
                   for (int trustee = 0; trustee < dtTrustees.Rows.Count; trustee++)
                   {
                       // A failure while building a trustee's entries is logged, and the loop goes
                       // on to the next trustee. Entries already added for that trustee stay in
                       // the list, and that trustee's later roles are skipped.
                       try
                       {
                           for (int role = 0; role < Roles.Rows.Count; role++)
                           {
                               // Every role row gets a new entry object, so no setting carries
                               // over from one role to the next.
                               ActiveDs.AccessControlEntry accOU1 = new ActiveDs.AccessControlEntryClass();
                               // Flags starts at 0 because the object type and OBJECT_GUID checks
                               // below add their bits (1 and 2) to it.
                               accOU1.Flags = 0;
                               accOU1.AceFlags = 10;
                               accOU1.Trustee = dtTrustees.Rows[trustee]["Path"].ToString();
                               // Any PERMISSION_TYPE other than exactly "Allow" yields a deny
                               // entry.
                               if (Roles.Rows[role]["PERMISSION_TYPE"].ToString() == "Allow")
                               {
                                   accOU1.AceType = (int)ActiveDs.ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED_OBJECT;
                               }

                               else
                               {
                                   accOU1.AceType = (int)ActiveDs.ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_DENIED_OBJECT;
                               }
                               string[] RightAndRightValue = new string[2];

                               // PERMISSION_CODE picks the right. PERMISSION_VALUE may hold a
                               // decimal mask, a GUID or nothing.
                               RightAndRightValue[0] = Roles.Rows[role]["PERMISSION_CODE"].ToString();
                               RightAndRightValue[1] = Roles.Rows[role]["PERMISSION_VALUE"].ToString();

                               Guid guidtemp;
                               // Each code has a default right. A PERMISSION_VALUE that is
                               // non-empty and not a GUID replaces it as a decimal mask: for RD,
                               // "5" gives a mask of 5 instead of the read-property right. A value
                               // int.Parse rejects throws into the trustee catch.
                               switch (RightAndRightValue[0])
                               {
                                   case "EX":
                                       if (!string.IsNullOrEmpty(RightAndRightValue[1]) && !Guid.TryParse(RightAndRightValue[1], out guidtemp))
                                       {
                                           accOU1.AccessMask = int.Parse(RightAndRightValue[1]);
                                           break;
                                       }

                                       accOU1.AccessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_CONTROL_ACCESS;
                                       break;
                                   case "RD":
                                       if (!string.IsNullOrEmpty(RightAndRightValue[1]) && !Guid.TryParse(RightAndRightValue[1], out guidtemp))
                                       {
                                           accOU1.AccessMask = int.Parse(RightAndRightValue[1]);
                                           break;
                                       }

                                       accOU1.AccessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_READ_PROP;
                                       break;
                                   case "WR":
                                       if (!string.IsNullOrEmpty(RightAndRightValue[1]) && !Guid.TryParse(RightAndRightValue[1], out guidtemp))
                                       {
                                           accOU1.AccessMask = int.Parse(RightAndRightValue[1]);
                                           break;
                                       }

                                       accOU1.AccessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_WRITE_PROP;
                                       break;
                                   // CT also sets the entry's object type from OBJECT_GUID,
                                   // upper-cased and in braces, whichever way the mask was chosen.
                                   case "CT":
                                       if (!string.IsNullOrEmpty(RightAndRightValue[1]) && !Guid.TryParse(RightAndRightValue[1], out guidtemp))
                                       {
                                           accOU1.AccessMask = int.Parse(RightAndRightValue[1]);
                                           accOU1.ObjectType = "{" + Roles.Rows[role]["OBJECT_GUID"].ToString().ToUpper() + "}";
                                           break;
                                       }

                                       accOU1.AccessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_CREATE_CHILD;
                                       accOU1.ObjectType = "{" + Roles.Rows[role]["OBJECT_GUID"].ToString().ToUpper() + "}";
                                       break;
                                   case "DT":
                                       if (!string.IsNullOrEmpty(RightAndRightValue[1]) && !Guid.TryParse(RightAndRightValue[1], out guidtemp))
                                       {
                                           accOU1.AccessMask = int.Parse(RightAndRightValue[1]);
                                           break;
                                       }

                                       accOU1.AccessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_DELETE_CHILD;
                                       break;
                                   case "VW":
                                       if (!string.IsNullOrEmpty(RightAndRightValue[1]) && !Guid.TryParse(RightAndRightValue[1], out guidtemp))
                                       {
                                           accOU1.AccessMask = int.Parse(RightAndRightValue[1]);
                                           break;
                                       }

                                       accOU1.AccessMask = (int)ActiveDs.ADS_RIGHTS_ENUM.ADS_RIGHT_DS_SELF;
                                       break;
                                   case "LS":
                                       if (!string.IsNullOrEmpty(RightAndRightValue[1]) && !Guid.TryParse(RightAndRightValue[1], out guidtemp))
                                       {
                                           accOU1.AccessMask = int.Parse(RightAndRightValue[1]);
                                           break;
                                       }

                                       accOU1.AccessMask = (int)ActiveDs.ADS_RIGHTS_ENUM.ADS_RIGHT_ACTRL_DS_LIST;
                                       break;
                                   case "MO":
                                       if (!string.IsNullOrEmpty(RightAndRightValue[1]) && !Guid.TryParse(RightAndRightValue[1], out guidtemp))
                                       {
                                           accOU1.AccessMask = int.Parse(RightAndRightValue[1]);
                                           break;
                                       }

                                       accOU1.AccessMask = (int)ActiveDs.ADS_RIGHTS_ENUM.ADS_RIGHT_WRITE_OWNER;
                                       break;
                                   case "DL":
                                       if (!string.IsNullOrEmpty(RightAndRightValue[1]) && !Guid.TryParse(RightAndRightValue[1], out guidtemp))
                                       {
                                           accOU1.AccessMask = int.Parse(RightAndRightValue[1]);
                                           break;
                                       }

                                       accOU1.AccessMask = (int)ActiveDs.ADS_RIGHTS_ENUM.ADS_RIGHT_DELETE;
                                       break;
                                   case "DS":
                                       if (!string.IsNullOrEmpty(RightAndRightValue[1]) && !Guid.TryParse(RightAndRightValue[1], out guidtemp))
                                       {
                                           accOU1.AccessMask = int.Parse(RightAndRightValue[1]);
                                           break;
                                       }

                                       accOU1.AccessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_DS_DELETE_TREE;
                                       break;
                                   // For AL, an empty value gives a mask of 0.
                                   case "AL":
                                       if (!string.IsNullOrEmpty(RightAndRightValue[1]) && !Guid.TryParse(RightAndRightValue[1], out guidtemp))
                                       {
                                           accOU1.AccessMask = int.Parse(RightAndRightValue[1]);
                                           break;
                                       }
                                       else
                                       {
                                           accOU1.AccessMask = string.IsNullOrEmpty(RightAndRightValue[1]) ? 0 : System.Convert.ToInt32(RightAndRightValue[1]);
                                       }
                                       break;
                                   // Codes outside this list set no mask here.
                                   default:
                                       break;
                               }

                               // A rights GUID in PERMISSION_VALUE is the entry's object type
                               // (CT's is OBJECT_GUID, set above); it counts only with its flag.
                               if (accOU1.ObjectType == null && Guid.TryParse(RightAndRightValue[1], out guidtemp))
                               {
                                   accOU1.ObjectType = "{" + guidtemp.ToString().ToUpper() + "}";
                               }
                               if (accOU1.ObjectType != null)
                               {
                                   accOU1.Flags += (int)ActiveDs.ADS_FLAGTYPE_ENUM.ADS_FLAG_OBJECT_TYPE_PRESENT;
                               }

                               // An OBJECT_GUID of "0" means no inherited object type. Any other
                               // value becomes the inherited object type and adds its flag.
                               // Example: a CT row with OBJECT_GUID g and an empty value gets the
                               // create-child right, object type {G} and inherited object type
                               // {G}, so both flags are set.
                               if (Roles.Rows[role]["OBJECT_GUID"].ToString() != "0")
                               {
                                   accOU1.Flags += (int)ActiveDs.ADS_FLAGTYPE_ENUM.ADS_FLAG_INHERITED_OBJECT_TYPE_PRESENT;
                                   accOU1.InheritedObjectType = "{" + Roles.Rows[role]["OBJECT_GUID"].ToString().ToUpper() + "}";
                               }

                               acl.AddAce(accOU1);
                           }
                       }
                       catch (Exception Exe)
                       {
                           LogError.Publish(Exe);
                       }
                   }

                   // A target is added even when some of its trustees' entries failed. Only an
                   // exception while building this object, such as a missing Path or Name column,
                   // drops the target, through the catch below.
                   dlgList.Add(new Delegation()
                   {
                       ApplyToGuid = applyto.Rows[apply]["Path"].ToString(),
                       ApplyToName = applyto.Rows[apply]["Name"].ToString(),
                       Trustees = trustees,
                       AccessControlList = acl
                   });
               }
               catch (Exception Exe)
               {
                   // An exception at this level drops the whole target, and the logged error is
                   // the only trace of it.
                   LogError.Publish(Exe);
               }

           }
           // All targets are submitted in one Create call after the loop. domainId must parse as
           // an integer id, or int.Parse throws here outside any try block.
           global::BEL.EntityFacade bl = new global::BEL.EntityFacade();
           return bl.Create<List<Delegation>>("ACLDELEGATION", dlgList, (int.Parse(domainId)), null, IUser);
       }

        /// <summary>
        /// Loads the current delegated ACL of the object, removes every entry whose trustee is in
        /// users, and submits the reduced ACL for deletion. Errors are logged and returned as an
        /// error message.
        /// </summary>
        public TortatiaMessage DeleteADroles(int domain, List<string> users, string objectGUID, string objName, IUser IUser)
        {
            TortatiaMessage cmMessage = new TortatiaMessage();
            List<Delegation> dlgList = new List<Delegation>();
            // ACLManager is bound to the domain id and the caller, and reads the object's
            // delegated list by its GUID.
            ACLManager am = new ACLManager(domain, IUser);
            try
            {
                IADsAccessControlList acl = am.GetAllDelegatePermissions(objectGUID);

                // Entries are removed from the ACL while a copy of its entries is enumerated.
                // Per-entry failures are swallowed, so unreadable entries are simply kept.
                foreach (AccessControlEntry ace in ((IEnumerable)acl).Cast<AccessControlEntry>().ToList())
                {
                    try
                    {
                        string trustee = ((IADsAccessControlEntry)ace).Trustee.ToString();
                        // Trustees are matched by List.Contains, which is an exact, case-sensitive
                        // string comparison.
                        if (users.Contains(trustee))
                        {
                            acl.RemoveAce(ace);
                        }
                    }
                    catch
                    { }
                }

                // The reduced list is carried in the IADsAccessControlList property, not the
                // AccessControlList property that the create methods fill.
                dlgList.Add(new Delegation()
                {
                    ApplyToGuid = objectGUID,
                    ApplyToName = objName,
                    IADsAccessControlList = acl,
                    Trustees = users
                });
                global::BEL.EntityFacade bl = new global::BEL.EntityFacade();
                cmMessage = bl.Delete<List<Delegation>>("ACLDELEGATION", dlgList, domain, IUser);
            }
            catch (Exception Exe)
            {
                // Any failure in reading the list or in the facade call becomes an error message
                // naming objName.
                cmMessage = ADOperationValidator.ProcessException(Exe, objName);
            }
            return cmMessage;
        }

        /// <summary>
        /// Each target gets a fresh list with one allow entry per trustee, carrying the generic-all
        /// right and the inherit flag, so 3 trustees give 3 entries per target.
        /// </summary>
        public TortatiaMessage DelegateAll(DataTable Roles, DataTable applyto, DataTable dtTrustees, string domainId, IUser IUser)
        {
            List<Delegation> dlgList = new List<Delegation>();
            AccessControlList acl = null;
            List<string> trustees = dtTrustees.AsEnumerable().Select(r => r.Field<string>("Path")).ToList();

            for (int apply = 0; apply < applyto.Rows.Count; apply++)
            {
                acl = new AccessControlListClass();

                for (int trustee = 0; trustee < dtTrustees.Rows.Count; trustee++)
                {
                    // A failure for one trustee is dropped without logging, and that trustee
                    // simply has no entry in this target's list.
                    try
                    {
                        ActiveDs.AccessControlEntry aceTemp = new ActiveDs.AccessControlEntryClass();
                        aceTemp.Trustee = dtTrustees.Rows[trustee]["Path"].ToString();
                        // The enum value passes through Convert.ToInt16 and is then widened to int
                        // for AceFlags.
                        aceTemp.AceFlags = (int)Convert.ToInt16(ADS_ACEFLAG_ENUM.ADS_ACEFLAG_INHERIT_ACE);
                        aceTemp.AccessMask = ACLManager.ACLRIGHTS._ADS_RIGHT_GENERIC_ALL;
                        aceTemp.AceType = (int)ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED;
                        acl.AddAce(aceTemp);
                    }
                    catch (Exception)
                    {
                    }

                }

                // No try block surrounds this step. A missing Path or Name column therefore ends
                // the call with an exception instead of skipping the target.
                dlgList.Add(new Delegation()
                {
                    ApplyToGuid = applyto.Rows[apply]["Path"].ToString(),
                    ApplyToName = applyto.Rows[apply]["Name"].ToString(),
                    Trustees = trustees,
                    AccessControlList = acl
                });
            }
            global::BEL.EntityFacade bl = new global::BEL.EntityFacade();
            // domainId must parse as an integer. As in DelegateForServerNew, all targets go in one
            // Create call with no container GUID.
            return bl.Create<List<Delegation>>("ACLDELEGATION", dlgList, (int.Parse(domainId)), null, IUser);
        }
    }
}
