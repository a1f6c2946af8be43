/*
 * Builds System.Management ConnectionOptions for one configured domain, chosen by id. The domain
 * record is loaded lazily from ValidValuesFinder.GetDomains. GetConnectionOptions first takes the
 * primary domain controller's server name and credentials. If that throws, it walks the
 * non-primary controllers. It also sets Server and DomainName as side effects, so callers read
 * them after the call. Dispose does nothing.
 */
using DalsaTra.Entities;
using DalsaTra.Persistance;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using DalsaTra.ActiveDirectory.Utils;


namespace DalsaTra.ActiveDirectory.Persistance
{
    public class ActiveDirectoyWMIAccess : DisposableObject
     {
        private Domain _domain = null;
        protected override void Dispose(bool disposing)
        {
        }

        string _server = string.Empty;
        public string Server
        {
            get
            {
                return _server;
            }
            set
            {
                _server = value;
            }
        }
       
     
        private int DomainId { get; set; }

        public string DomainName { get; set; }
        private List<DomainController> _domainControllers = null;

        public Domain Domain
        {
            get
            {
                // The lookup result is cached after the first non-null match. An id with no active
                // domain leaves it null, so each access searches again.
                if (_domain == null)
                    _domain = ValidValuesFinder.GetDomains().Where(d => d.DomainId == DomainId).FirstOrDefault();
                return _domain;
            }
        }
        public List<DomainController> DomainControllers
        {
            get
            {
                // This is re-read from Domain on every get, so the field only mirrors the last
                // read.
                _domainControllers = Domain.DomainControllers;
                return _domainControllers;
            }
        }

        public ActiveDirectoyWMIAccess(int domainID)
        {
            this.DomainId = domainID;
        }

        public ConnectionOptions GetConnectionOptions()
        {
            ConnectionOptions conOptions = new ConnectionOptions();
            // With no primary controller, dc is null and the next line throws
            // NullReferenceException, which sends control to the fallback loop.
            DomainController dc = Domain.DomainControllers.Where(d => d.IsPrimary == true).FirstOrDefault();
            try
            {
                Server = dc.DomainControllerName;
                DomainName = Domain.DomainName;
                // The user name is qualified with the domain name. For domain "corp" and
                // controller user "svc" it becomes "corp\svc".
                conOptions.Username = Domain.DomainName + "\\" + dc.UserName;
                conOptions.Password = dc.Password;
                conOptions.Authentication = AuthenticationLevel.PacketPrivacy;
                conOptions.Impersonation = ImpersonationLevel.Impersonate;
            }
            catch (Exception)
            {
                // Each iteration overwrites the same fields and the loop does not stop early, so
                // the values of the last non-primary controller are what remain. With no such
                // controllers the options keep their defaults.
                foreach (DomainController domainController in Domain.DomainControllers.Where(x => x.IsPrimary == false).ToList())
                {
                    try
                    {

                    Server = domainController.DomainControllerName;
                    DomainName = Domain.DomainName;
                    conOptions.Username = Domain.DomainName + "\\" + domainController.UserName;
                    conOptions.Password = domainController.Password;
                    conOptions.Authentication = AuthenticationLevel.PacketPrivacy;
                    conOptions.Impersonation = ImpersonationLevel.Impersonate;
                    }
                    catch (Exception ex)
                    {
                        continue;
                    }
                }
            }    

            return conOptions; 

        }

    }
}
