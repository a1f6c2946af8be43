#region using statements

using System;
using System.DirectoryServices;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DalsaTra.Persistance;

#endregion using statements

namespace BEL.Services.JobInitiators
{
    /// <summary>
    /// Records the health of the domain controllers in DOMAIN_CTRL.STATUS, which the Exchange
    /// manager and the domain pages read: 'Y' when the controller answers, else 'N'.
    /// </summary>
    public class DCHealthCheckInitiator
    {
        /// <summary>
        /// Binds to the rootDSE of each controller of each domain with its stored account and
        /// writes the result into the controller's row.
        /// </summary>
        public void UpdateDCStatusForAllDomains()
        {
            foreach (Domain domain in ValidValuesFinder.GetDomains())
            {
                foreach (DomainController controller in domain.DomainControllers)
                {
                    string status = "Y";
                    try
                    {
                        using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://" + controller.DomainControllerName + "/rootDSE", domain.DomainName + "\\" + controller.UserName, controller.Password, AuthenticationTypes.Secure))
                        {
                            rootDse.RefreshCache();
                        }
                    }
                    catch (Exception)
                    {
                        status = "N";
                    }
                    DBAccess.ExecuteNonQuery("UPDATE DOMAIN_CTRL SET STATUS=@STATUS WHERE DOMAIN_CTRL_ID=@DOMAIN_CTRL_ID",
                        new DBParameter("STATUS", status), new DBParameter("DOMAIN_CTRL_ID", controller.DomainControllerId));
                }
            }
        }
    }
}
