/*
 * Provides schema-level operations for one domain. These are GUID-to-name lookup tables for
 * extended rights and schema objects, switching a domain controller's schema-update registry value
 * over WMI, and listing a schema class's attributes as table rows. Directory reads go through
 * ActiveDirectoryAccess with the DomainId and IUser set by the constructor. The registry change
 * targets the first domain controller known to ActiveDirectoyWMIAccess. EnableDisableSchema hands
 * the WMI method call to configDCtoSites, whose empty-string result marks success.
 */
using System;
using System.Collections;
using System.Data;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Management;
using System.Text;

using DalsaTra.ActiveDirectory.Objects.WmiObjects;
using DalsaTra.ActiveDirectory.Persistance;

using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Filters;

namespace DalsaTra.ActiveDirectory.Managers
{
    
   public class SchemaManager: BaseManager
    {
        public SchemaManager(int domainId, DalsaTra.Entities.IUser iUser)
        {
            DomainId = domainId;
            IUser = iUser;
        }
        /// <summary>
        /// Returns two tables. Index 0 maps each extended right's rightsGuid text to its cn, and
        /// index 1 maps each schema object's schemaIDGUID, as Guid text, to its cn. Any exception
        /// discards both tables and returns null, so callers must check for null before indexing.
        /// </summary>
        public Hashtable[] getADSchemaNamesandGUidsDelegation()
        {
            Hashtable[] htADschemaName = new Hashtable[2];
            try
            {
                Hashtable htExtRightSchmName = new Hashtable();

                Hashtable htADschemaNames = new Hashtable();

                EntryPathBuilder EntPath = new EntryPathBuilder();
                #region  Extended Rights
                {
                    EntPath.AddAttribute("CN", FilterOperator.Equal, "Extended-Rights");
                    EntPath.AddAttribute("CN", FilterOperator.Equal, "Configuration");
                }
                #endregion

                using (ActiveDirectoryAccess activeDirectoryAccessObj = new ActiveDirectoryAccess(DomainId, EntPath, IUser))
                {
                    #region Extended Rights
                    // Every child of the Extended-Rights container contributes one entry, keyed by
                    // its rightsGuid text.
                    foreach (DirectoryEntry ChildEntry in activeDirectoryAccessObj.DirectoryEntry.Children)
                    {
                        // avoid the unnecessary data.
                        PropertyValueCollection propColl = ChildEntry.Properties["rightsGuid"];
                        if (!htExtRightSchmName.Contains(propColl.Value))
                            htExtRightSchmName.Add(propColl.Value.ToString(), ChildEntry.Properties["cn"].Value);

                    }//end foreach
                    #endregion
                }

                htADschemaName[0] = htExtRightSchmName;

                EntPath = new EntryPathBuilder();
                #region get active directory attribute names
                {
                    EntPath.AddAttribute("CN", FilterOperator.Equal, "Schema");
                    EntPath.AddAttribute("CN", FilterOperator.Equal, "Configuration");
                }
                using (ActiveDirectoryAccess schemaAccess = new ActiveDirectoryAccess(DomainId, EntPath, IUser))
                {
                    // schemaIDGUID is stored as a byte array, and converting it through Guid gives
                    // the hyphenated text used as the key. Children without the value are skipped,
                    // and a repeated GUID keeps the first cn found for it.
                    foreach (DirectoryEntry ChildEntry in schemaAccess.DirectoryEntry.Children)
                    {
                        PropertyValueCollection propval = ChildEntry.Properties["schemaIDGUID"];
                        if (propval.Value != null)
                        {
                            Guid guidVal = new Guid((byte[])propval.Value);
                            if (!htADschemaNames.Contains(guidVal.ToString()))
                                htADschemaNames.Add(guidVal.ToString(), ChildEntry.Properties["cn"].Value);
                        }
                    }//end foreach
                }
                #endregion

                htADschemaName[1] = htADschemaNames;




            
        }
            catch (Exception)
            {
                return null;
            }


            return htADschemaName;
        }
        #region WMI CALL
        /// <summary>
        /// Writes objWmiAtt.Value as the DWORD "Schema Update Allowed" under the NTDS Parameters
        /// key of the domain's first domain controller, using the WMI StdRegProv class. Returns an
        /// empty string on success; otherwise returns the WMI return code or the error text.
        /// </summary>
        public string EnableDisableSchema(ComputerPropWithWmi objWmiAtt)
        {
            StringBuilder stbResult = new StringBuilder();
            
            ActiveDirectoyWMIAccess ADWMIAcess = new ActiveDirectoyWMIAccess(DomainId);
            ConnectionOptions wmiConnetOps = ADWMIAcess.GetConnectionOptions();
            string computerName = ADWMIAcess.Domain.DomainControllers[0].DomainControllerName;
            ManagementScope scope;

            // When this machine is the domain controller, the scope gets no connection options,
            // because WMI refuses explicit credentials on a local connection.
            if (Environment.MachineName.ToLower() == computerName)
            {
                scope = new ManagementScope("//" + computerName + "/root/default");

            }
            else
            {
                scope = new ManagementScope("//" + computerName + "/root/default", wmiConnetOps);
            }
            try
            {
                scope.Connect();
            }
            catch (Exception ex)
            {
                // A connect error that mentions local connections is handled by rebuilding the
                // scope without credentials and continuing. Any other error ends the method with
                // no registry write and no audit record.
                if (!ex.Message.Contains("local connections"))
                {
                    // Keeps only the first sentence of the error; a message with no '.' is
                    // returned whole.
                    int index = ex.Message.IndexOf('.');

                    return index < 0 ? ex.Message : ex.Message.Substring(0, index);
                }
                else
                {
                    scope = new ManagementScope("//" + computerName + "/root/default");
                }
            }

            // SetDWORDValue takes the hive in hDefKey, then the key path, the value name and the
            // new value. The call itself is made in configDCtoSites.
            ManagementClass registry = new ManagementClass(scope, new ManagementPath("StdRegProv"), null);
            ManagementBaseObject inParam = registry.GetMethodParameters("SetDWORDValue");
            inParam["hDefKey"] = 0x80000002;
            inParam["sSubKeyName"] = "SYSTEM\\CurrentControlSet\\Services\\NTDS\\Parameters";
            inParam["sValueName"] = "Schema Update Allowed";
            inParam["uValue"] = objWmiAtt.Value;

            // The audit record below is written whatever result came back, including a non-zero
            // return code.
            stbResult.Append(configDCtoSites(registry, inParam, "SetDWORDValue"));
            //logging the activity

            AuditManager.AuditObject<ComputerPropWithWmi>(objWmiAtt, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);

            return stbResult.ToString();
        }
        /// <summary>
        /// Invokes methodName with inParam and reads ReturnValue. A value of 0 becomes an empty
        /// string, any other code is returned as its text (5 gives "5"), and an exception returns
        /// its message.
        /// </summary>
        public string configDCtoSites(ManagementClass wmiRegistry, ManagementBaseObject inParam, string methodName)
        {
            string returnResult = string.Empty;
            try
            {
                ManagementBaseObject outParams = wmiRegistry.InvokeMethod(methodName, inParam, null);
                if (outParams["ReturnValue"].ToString() == "0")
                {
                    returnResult = "";
                }
                else
                {
                    returnResult = outParams["ReturnValue"].ToString();
                }

            }
            catch (Exception ex)
            {
                returnResult = ex.Message;
            }

            return returnResult;
        }
        #endregion

        /// <summary>
        /// Lists the non-defunct attributes of schemaClass as rows. Any attribute whose name
        /// already appears in dtExistsData's ATTR_NAME column is left out. New rows are unselected,
        /// carry DomainId and the upper-cased class name, and get negative ATTR_ID values.
        /// </summary>
        public DataTable GetSchemaAttributes(string schemaClass, DataTable dtExistsData)
        {
            DataTable audConfig = new DataTable("OBJECTS_SCHEMA_ATTIBUTES");
            audConfig.Columns.Add("ATTR_ID", typeof(int));
            audConfig.Columns.Add("DOMAIN_ID", typeof(int));
            audConfig.Columns.Add("ATTR_NAME", typeof(string));
            audConfig.Columns.Add("DISPLAY_NAME", typeof(string));
            audConfig.Columns.Add("ATTR_DATA_TYPE", typeof(string));
            audConfig.Columns.Add("ATTR_VALUE_TYPE", typeof(string));
            audConfig.Columns.Add("IS_SELECTED", typeof(bool));
            audConfig.Columns.Add("OBJECT_TYPE", typeof(string));

            DataRow drNew = null;
            try
            {
                ActiveDirectorySchema ADSchema = null;
                using (ActiveDirectoryAccess domainAccess = new ActiveDirectoryAccess(DomainId, IUser))
                {
                    ADSchema = domainAccess.DirectorySchema;
                }
                // The class is looked up by its lower-cased name; for example "User" is found as
                // "user" and recorded as OBJECT_TYPE "USER".
                ActiveDirectorySchemaClass schemaObj = ADSchema.FindClass(schemaClass.ToLower());
                // i counts temporary ids down from -1 and is decremented only when a row is added,
                // so three added attributes get -1, -2 and -3.
                int i = -1;
                foreach (ActiveDirectorySchemaProperty item in schemaObj.GetAllProperties())
                {
                    // With no existing rows, every non-defunct attribute is added; otherwise only
                    // names missing from dtExistsData are added.
                    if (dtExistsData.Rows.Count > 0)
                    {
                        if (dtExistsData.Select("ATTR_NAME ='" + item + "'").Length == 0)
                        {
                            drNew = audConfig.NewRow();
                            // A row is created before the defunct test but added only for
                            // attributes that are not defunct.
                            if (!item.IsDefunct)
                            {
                                drNew["ATTR_ID"] = i--;
                                drNew["DOMAIN_ID"] = DomainId;
                                drNew["ATTR_NAME"] = item.Name.Trim();
                                drNew["DISPLAY_NAME"] = item.Name.Trim();
                                drNew["ATTR_DATA_TYPE"] = item.Syntax.ToString();
                                drNew["ATTR_VALUE_TYPE"] = item.IsSingleValued ? "Single" : "Multi";
                                drNew["IS_SELECTED"] = false;
                                drNew["OBJECT_TYPE"] = schemaClass.ToUpper();
                                audConfig.Rows.Add(drNew);
                            }
                        }
                    }
                    else {
                        drNew = audConfig.NewRow();
                        if (!item.IsDefunct)
                        {
                            drNew["ATTR_ID"] = i--;
                            drNew["DOMAIN_ID"] = DomainId;
                            drNew["ATTR_NAME"] = item.Name.Trim();
                            drNew["DISPLAY_NAME"] = item.Name.Trim();
                            drNew["ATTR_DATA_TYPE"] = item.Syntax.ToString();
                            drNew["ATTR_VALUE_TYPE"] = item.IsSingleValued ? "Single" : "Multi";
                            drNew["IS_SELECTED"] = false;
                            drNew["OBJECT_TYPE"] = schemaClass.ToUpper();
                            audConfig.Rows.Add(drNew);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The error is logged and not rethrown. A class that cannot be found or a null
                // dtExistsData therefore yields the table with whatever rows were added before the
                // failure.
                SoldeVik.Logger.LogError.Publish(exc);
            }
            return audConfig;
        }
    }

}
