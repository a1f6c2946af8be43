using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Reflection;
using DalsaTra.ActiveDirectory.Attributes;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DalsaTra.Extensions;
using DalsaTra.Filters;
using DalsaTra.Persistance;

namespace DalsaTra.ActiveDirectory.Persistance
{
    /// <summary>
    /// An object of a configured domain, bound on one of its domain controllers (the primary
    /// first): with the controller's stored account when the user has ImpersonationEnabled, else
    /// with the user's own name and password. The bind happens in the constructor, so wrong
    /// credentials or a missing object throw there.
    /// </summary>
    public class ActiveDirectoryAccess : DisposableObject
    {
        private DalsaTra.Entities.Domain domain;
        private DomainController controller;
        private string userName;
        private string password;

        /// <summary>
        /// The domain's root object.
        /// </summary>
        public ActiveDirectoryAccess(int domainId, IUser user) : this(domainId, (string)null, user)
        {
        }

        /// <summary>
        /// The object with the objectGUID (or the DN the pickers give as an object's path); the
        /// domain's root when objectGuid is null or empty.
        /// </summary>
        public ActiveDirectoryAccess(int domainId, string objectGuid, IUser user)
        {
            Guid guid;
            Open(domainId, user);
            Bind(string.IsNullOrEmpty(objectGuid) ? domain.DefaultNamingContext : Guid.TryParse(objectGuid, out guid) ? "<GUID=" + objectGuid + ">" : objectGuid);
        }

        /// <summary>
        /// The object at the path below the domain's DN.
        /// </summary>
        public ActiveDirectoryAccess(int domainId, EntryPathBuilder entryPath, IUser user) : this(domainId, entryPath, true, user)
        {
        }

        /// <summary>
        /// The object at the path: below the domain's DN when appendDomainDn is true (a path ending
        /// in CN=Configuration lies in the forest's configuration partition), else the path as it
        /// is (a DN, or "RootDSE").
        /// </summary>
        public ActiveDirectoryAccess(int domainId, EntryPathBuilder entryPath, bool appendDomainDn, IUser user)
        {
            Open(domainId, user);
            string dn = entryPath.ToString();
            if (appendDomainDn)
            {
                dn = dn.EndsWith("CN=Configuration", StringComparison.OrdinalIgnoreCase)
                    ? dn.Substring(0, dn.Length - "CN=Configuration".Length) + RootDse("configurationNamingContext")
                    : dn + "," + domain.DefaultNamingContext;
            }
            Bind(dn);
        }

        /// <summary>
        /// The bound object.
        /// </summary>
        public DirectoryEntry DirectoryEntry { get; set; }

        /// <summary>
        /// The schema of the domain's forest, read on the same controller with the same account.
        /// </summary>
        public ActiveDirectorySchema DirectorySchema
        {
            get { return ActiveDirectorySchema.GetSchema(new DirectoryContext(DirectoryContextType.DirectoryServer, controller.DomainControllerName, userName, password)); }
        }

        /// <summary>
        /// Writes the attributes (a null value clears one) and commits.
        /// </summary>
        public void SetObjectProperties(Dictionary<string, object> properties)
        {
            foreach (KeyValuePair<string, object> property in properties)
            {
                if (property.Value == null)
                {
                    DirectoryEntry.Properties[property.Key].Clear();
                }
                else
                {
                    DirectoryEntry.Properties[property.Key].Value = property.Value;
                }
            }
            DirectoryEntry.CommitChanges();
        }

        /// <summary>
        /// A connection to the same controller with the same account, for requests that need
        /// controls (such as reviving a deleted object).
        /// </summary>
        public System.DirectoryServices.Protocols.LdapConnection Connection()
        {
            System.DirectoryServices.Protocols.LdapConnection connection = new System.DirectoryServices.Protocols.LdapConnection(controller.DomainControllerName);
            connection.Credential = new System.Net.NetworkCredential(userName, password);
            return connection;
        }

        /// <summary>
        /// Creates the entity as a child of the bound object (class from its DirectoryType, name
        /// CN=GetCnValue()) with the attributes set on it; the access then stands on the new object.
        /// </summary>
        public void CreateObject<T>(T entity, bool commitChanges) where T : EntryObject
        {
            DalsaTra.Attributes.DirectoryTypeAttribute type = (DalsaTra.Attributes.DirectoryTypeAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(DalsaTra.Attributes.DirectoryTypeAttribute));
            DirectoryEntry parent = DirectoryEntry;
            DirectoryEntry = parent.Children.Add("CN=" + entity.GetCnValue(), type.Name);
            parent.Dispose();
            WriteChanges(entity);
            if (commitChanges)
            {
                DirectoryEntry.CommitChanges();
            }
        }

        /// <summary>
        /// Writes the attributes set or cleared on the entity to the bound object.
        /// </summary>
        public void UpdateObject<T>(T entity, bool commitChanges) where T : EntryObject
        {
            WriteChanges(entity);
            if (commitChanges)
            {
                DirectoryEntry.CommitChanges();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (DirectoryEntry != null)
            {
                DirectoryEntry.Dispose();
            }
        }

        /// <summary>
        /// Puts the changed, writable attributes of the entity and of its sub-entities into the
        /// bound object's cache.
        /// </summary>
        private void WriteChanges(EntryObject entity)
        {
            foreach (PropertyInfo property in entity.ElementType.GetProperties())
            {
                DalsaTra.Attributes.DirectoryPropertyAttribute attribute = property.GetAttribute<DalsaTra.Attributes.DirectoryPropertyAttribute>();
                bool isNull;
                if (attribute is EntryCollectionPropertyAttribute)
                {
                    EntryObject part = property.GetValue(entity, null) as EntryObject;
                    if (part != null)
                    {
                        WriteChanges(part);
                    }
                }
                else if (attribute != null && !attribute.ReadOnly && entity.ChangedProperties.TryGetValue(attribute.Name, out isNull))
                {
                    if (isNull)
                    {
                        DirectoryEntry.Properties[attribute.Name].Clear();
                    }
                    else
                    {
                        DirectoryEntry.Properties[attribute.Name].Value = property.GetValue(entity, null);
                    }
                }
            }
        }

        private void Open(int domainId, IUser user)
        {
            domain = ValidValuesFinder.GetDomains().First(d => d.DomainId == domainId);
            controller = domain.DomainControllers.OrderByDescending(d => d.IsPrimary).First();
            userName = user.ImpersonationEnabled ? domain.DomainName + "\\" + controller.UserName : user.UserName + "@" + user.UserDomainName;
            password = user.ImpersonationEnabled ? controller.Password : user.Password;
        }

        private void Bind(string dn)
        {
            DirectoryEntry = Entry(dn);
            DirectoryEntry.RefreshCache();
        }

        private DirectoryEntry Entry(string dn)
        {
            return new DirectoryEntry("LDAP://" + controller.DomainControllerName + "/" + dn.Replace("/", "\\/"), userName, password, AuthenticationTypes.Secure);
        }

        private string RootDse(string name)
        {
            using (DirectoryEntry rootDse = Entry("RootDSE"))
            {
                return rootDse.Properties[name].Value.ToString();
            }
        }
    }
}
