/*
 * Creates an address-list object under a given entry path in a domain. It acts as a copy of the
 * caller's user with impersonation forced on. Create returns a TortatiaMessage: the
 * SUCCESS_CREATED_MSG code on success, or the message ADOperationValidator.ProcessException builds
 * from the exception with the "MailBox" label.
 */
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DataClasses.Entities;
using DalsaTra.Filters;
using System;

namespace DalsaTra.ActiveDirectory.Managers
{
    public class ExchAddressListManager : BaseManager
    {
        /// <summary>
        /// This message belongs to the instance and is reused across Create calls. A failure
        /// replaces it, and a later success sets Code on that replaced object.
        /// </summary>
        TortatiaMessage cMessage = MessageBuilder.CreateMessage();

        public ExchAddressListManager(int domainId,IUser iUser)
        {
            DomainId = domainId;
            IUser = GetImpersonatedUser(iUser);
        }
        /// <summary>
        /// Copies every shown user field into a new User but sets ImpersonationEnabled to true
        /// whatever the caller's value was.
        /// </summary>
        private static IUser GetImpersonatedUser(IUser _iUser)
        {
            IUser iUser = new DalsaTra.Entities.User();

            iUser.ImpersonationEnabled = true;
            iUser.IsSuperAdmin = _iUser.IsSuperAdmin;
            iUser.Password = _iUser.Password;
            iUser.UserDomainControlId = _iUser.UserDomainControlId;
            iUser.UserDomainId = _iUser.UserDomainId;
            iUser.UserDomainName = _iUser.UserDomainName;
            iUser.UserGuid = _iUser.UserGuid;
            iUser.UserId = _iUser.UserId;
            iUser.UserName = _iUser.UserName;
            iUser.UserPermissionDomains = _iUser.UserPermissionDomains;
            iUser.UserPermissionOUs = _iUser.UserPermissionOUs;
            iUser.UserRoles = _iUser.UserRoles;
            iUser.WorkflowRoleType = _iUser.WorkflowRoleType;

            return iUser;
        }
       
        public TortatiaMessage Create(EntryPathBuilder EntryPath, ExchAddressList AddressList) 
        {
            // The access is opened outside the try, so a failure while connecting propagates
            // instead of becoming a message.
            using (ActiveDirectoryAccess _ada = new ActiveDirectoryAccess(this.DomainId, EntryPath, IUser))
            {
                try
                {
                    _ada.CreateObject<ExchAddressList>(AddressList, true);

                    cMessage.Code = "SUCCESS_CREATED_MSG";
                }
                catch (Exception ex)
                {
                    cMessage = ADOperationValidator.ProcessException(ex, "MailBox");
                }
            }

            return cMessage;
        }
    }
}
