/*
 * Reads the Active Directory schema definition of one class for a numeric domain id and lists its
 * mandatory attributes and then its optional ones. The generic method fills a caller-supplied type
 * by reflection. The two DataTable methods build rows with Name, Type, Description and Domain Name
 * columns. Get opens the schema through ActiveDirectoryAccess, and every public method calls it
 * first. Only LoadClassSchemaAttributes(string, string) also calls getOnlyCustomAttributes, so
 * that rows for attributes it lists are typed "CustomAttribute" instead of "Mandatory" or
 * "Optional".
 */
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.Entities;
using DalsaTra.Filters;
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Linq;
using ActiveDirectoryUtils = DalsaTra.ActiveDirectory.Utils;
using User = DalsaTra.Entities.User;
using System.DirectoryServices.ActiveDirectory;
using System.Reflection;

namespace DalsaTra.ActiveDirectory.Managers
{
    public class CustomAttributeManager
    {
        /// <summary>
        /// Opens an ActiveDirectoryAccess for the domain and returns its DirectorySchema. The
        /// schema is read inside the using block and is still returned after the access has been
        /// disposed. Convert.ToInt32 turns a null id into 0 and throws FormatException on
        /// non-numeric text.
        /// </summary>
        private static ActiveDirectorySchema Get(string Domain)
        {
            ActiveDirectorySchema schema = null;

            try
            {

                // The access runs as a user built here with the super-admin and impersonation
                // flags set, so callers supply only a domain id and no identity.
                IUser _iUser = new DalsaTra.Entities.User();
                _iUser.UserName = "admin";
                _iUser.IsSuperAdmin = true;
                _iUser.ImpersonationEnabled = true;

                using (ActiveDirectoryAccess _ada = new ActiveDirectoryAccess(Convert.ToInt32(Domain),_iUser))
                {
                    schema = _ada.DirectorySchema;
                }

            }
            catch (Exception e)
            {
                throw e;
            }            

            return schema;
        }

       
        /// <summary>
        /// Fills T by reflection, so T needs a public parameterless constructor and writable
        /// properties named Column1, Column2, Column3 and DomainName; GetProperty returns null
        /// for a missing name, so the SetValue call throws.
        /// </summary>
        public static List<T> LoadClassSchemaAttributes<T>(string ClassName, string DomainId)
        {
            // Nothing in this method catches, so a bad id, an unknown domain or a missing class
            // reaches the caller as an exception. The DataTable variants catch these instead and
            // return an empty table.
            ActiveDirectorySchema _schema = Get(DomainId);
            string _domain = ActiveDirectoryUtils.ValidValuesFinder.GetFriendlyDomainName(int.Parse( DomainId));

            // ActiveDirectorySchema.FindClass throws ActiveDirectoryObjectNotFoundException when
            // the schema has no class with this name.
            ActiveDirectorySchemaClass _class = _schema.FindClass(ClassName);
            List<T> lst = new List<T>();

            // Mandatory properties are added first and optional ones after, so the list keeps that
            // order. Column2 holds the literal category, and Column3 may be null when the schema
            // has no description.
            foreach (ActiveDirectorySchemaProperty prop in _class.MandatoryProperties)
            {
                T pAtt = Activator.CreateInstance<T>();
                pAtt.GetType().GetProperty("Column1").SetValue(pAtt, prop.Name.Trim(), null);
                pAtt.GetType().GetProperty("Column2").SetValue(pAtt, "Mandatory", null);
                pAtt.GetType().GetProperty("Column3").SetValue(pAtt, prop.Description, null);
                pAtt.GetType().GetProperty("DomainName").SetValue(pAtt, _domain, null);
                lst.Add(pAtt);
            }

            foreach (ActiveDirectorySchemaProperty prop in _class.OptionalProperties)
            {
                T pAtt = Activator.CreateInstance<T>();
                pAtt.GetType().GetProperty("Column1").SetValue(pAtt, prop.Name.Trim(), null);
                pAtt.GetType().GetProperty("Column2").SetValue(pAtt, "Optional", null);
                pAtt.GetType().GetProperty("Column3").SetValue(pAtt, prop.Description, null);
                pAtt.GetType().GetProperty("DomainName").SetValue(pAtt, _domain, null);
                lst.Add(pAtt);
            }

            return lst;
        }
        /// <summary>
        /// On any exception the table comes back with its four columns and only the rows added
        /// before the failure. That means it is empty if the schema or class lookup failed.
        /// </summary>
        public static DataTable LoadClassSchemaAttributes(string ClassName, string DomainId)
        {
            DataTable table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Type");
            table.Columns.Add("Description");
            table.Columns.Add("Domain Name");

            try
            {
                DataRow row = null;
                ActiveDirectorySchema _schema = Get(DomainId);
                string _domain = ActiveDirectoryUtils.ValidValuesFinder.GetFriendlyDomainName(int.Parse( DomainId));
                ActiveDirectorySchemaClass _class = _schema.FindClass(ClassName);

                // The names in this list are lower-cased, so the checks below lower-case and trim
                // prop.Name before comparing. If the search fails, the list is empty and every row
                // keeps Mandatory or Optional.
                List<string> onlyCustomAttributes = getOnlyCustomAttributes(DomainId);

                foreach (ActiveDirectorySchemaProperty prop in _class.MandatoryProperties)
                {
                    row = table.NewRow();
                    row["Name"] = prop.Name.Trim();
                    // A custom attribute can be mandatory or optional for the class. Either way
                    // its Type becomes "CustomAttribute", and the category it had is not kept.
                    if (onlyCustomAttributes.Contains(prop.Name.ToLower().Trim()))
                    {
                        row["Type"] = "CustomAttribute";
                    }
                    else
                    {
                        row["Type"] = "Mandatory";
                    }
                    row["Description"] = prop.Description;
                    row["Domain Name"] = _domain;
                    
                    table.Rows.Add(row);
                }

                foreach (ActiveDirectorySchemaProperty prop in _class.OptionalProperties)
                {                    
                    row = table.NewRow();
                    row["Name"] = prop.Name.Trim();
                    if (onlyCustomAttributes.Contains(prop.Name.ToLower().Trim()))
                    {
                        row["Type"] = "CustomAttribute";
                    }
                    else
                    {
                        row["Type"] = "Optional";
                    }
                    row["Description"] = prop.Description;
                    row["Domain Name"] = _domain;
                    
                    table.Rows.Add(row);
                }
            }
            catch (Exception ex) { }

            return table;
        }
        /// <summary>
        /// Gives the same rows as LoadClassSchemaAttributes without the attribute-schema search, so
        /// Type is only ever "Mandatory" or "Optional".
        /// </summary>
        public static DataTable LoadClassSchemaAttributesWithOutCustomAttributes(string ClassName, string DomainId)
        {
            DataTable table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Type");
            table.Columns.Add("Description");
            table.Columns.Add("Domain Name");

            try
            {
                DataRow row = null;
                ActiveDirectorySchema _schema = Get(DomainId);
                string _domain = ActiveDirectoryUtils.ValidValuesFinder.GetFriendlyDomainName(int.Parse(DomainId));
                ActiveDirectorySchemaClass _class = _schema.FindClass(ClassName);

                foreach (ActiveDirectorySchemaProperty prop in _class.MandatoryProperties)
                {
                    row = table.NewRow();
                    row["Name"] = prop.Name.Trim();
                   
                    row["Type"] = "Mandatory";
                   
                    row["Description"] = prop.Description;
                    row["Domain Name"] = _domain;

                    table.Rows.Add(row);
                }

                foreach (ActiveDirectorySchemaProperty prop in _class.OptionalProperties)
                {
                    row = table.NewRow();
                    row["Name"] = prop.Name.Trim();
                    
                    row["Type"] = "Optional";                    
                    row["Description"] = prop.Description;
                    row["Domain Name"] = _domain;

                    table.Rows.Add(row);
                }
            }
            catch (Exception ex) { }

            return table;
        }

        #region "Private Methods"

        /// <summary>
        /// Searches attributeSchema objects through an access opened at the CN=Schema and
        /// CN=Configuration entry path. It returns the lower-cased lDAPDisplayName of each
        /// attribute that passes the filter below. Errors are logged and an empty or partial list
        /// is returned.
        /// </summary>
        private static List<string> getOnlyCustomAttributes(string domainId)
        {
            List<string> customAttributes = new List<string>();

            try
            {
                EntryPathBuilder entryPath = new EntryPathBuilder();
                entryPath.AddAttribute("CN", FilterOperator.Equal, "Schema");
                entryPath.AddAttribute("CN", FilterOperator.Equal, "Configuration");

                IUser _iUser = new DalsaTra.Entities.User();
                _iUser.UserName = "admin";
                _iUser.IsSuperAdmin = true;
                _iUser.ImpersonationEnabled = true;

                using (ActiveDirectoryAccess ada = new ActiveDirectoryAccess(Convert.ToInt32(domainId), entryPath, true, _iUser))
                {
                    ActiveDirectorySearcher searcher = new ActiveDirectorySearcher(ada, "(objectClass=attributeSchema)", new List<string>() { "systemOnly", "cn", "name", "lDAPDisplayName" });
                    List<ADCustomAttribute> lstCustomAttributes = searcher.ParseSearchResults<ADCustomAttribute>(searcher.FindAll(), null);

                    foreach (ADCustomAttribute customAttribute in lstCustomAttributes)
                    {
                        // An attribute is kept only if its systemOnly value is null or whitespace
                        // and its lower-cased CN contains none of the three excluded substrings.
                        if (string.IsNullOrWhiteSpace(customAttribute.SYSTEMONLY) && !customAttribute.CN.ToLower().Contains("ms-exch-") && !customAttribute.CN.ToLower().Contains("subschemasubentry") && !customAttribute.CN.ToLower().Contains("msexch"))
                        {
                            customAttributes.Add(customAttribute.LDAPDISPLAYNAME.ToLower());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SoldeVik.Logger.LogError.Publish(ex);
            }

            return customAttributes;
        }

        #endregion
    }
}
