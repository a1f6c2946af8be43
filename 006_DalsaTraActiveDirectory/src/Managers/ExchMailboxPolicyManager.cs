/*
 * Creates Exchange mailbox policy objects in the directory under an impersonating copy of the
 * caller and reports the outcome as a TortatiaMessage.
 */
using System;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DataClasses.Entities;
using DalsaTra.Filters;
using DalsaTra.Utils;

namespace DalsaTra.ActiveDirectory.Managers
{
    public class ExchMailboxPolicyManager : BaseManager
    {
        /// <summary>
        /// One message per manager, returned by Create; a failure replaces it with the message
        /// built by ADOperationValidator.ProcessException.
        /// </summary>
        private TortatiaMessage cMessage = MessageBuilder.CreateMessage();

        public ExchMailboxPolicyManager(int domainId, IUser iUser)
        {
            DomainId = domainId;
            // The manager works on a new User copied from the caller, so switching impersonation
            // on never changes the caller's own object.
            IUser = GetImpersonatedUser(iUser);
        }
        private static IUser GetImpersonatedUser(IUser _iUser)
        {
            // Copies the listed properties one by one; any User property not listed keeps its
            // default on the copy.
            IUser objUser = new DalsaTra.Entities.User();
            objUser.ImpersonationEnabled = true;
            objUser.IsSuperAdmin = _iUser.IsSuperAdmin;
            objUser.Password = _iUser.Password;
            objUser.UserDomainControlId = _iUser.UserDomainControlId;
            objUser.UserDomainId = _iUser.UserDomainId;
            objUser.UserDomainName = _iUser.UserDomainName;
            objUser.UserGuid = _iUser.UserGuid;
            objUser.UserId = _iUser.UserId;
            objUser.UserName = _iUser.UserName;
            objUser.UserPermissionDomains = _iUser.UserPermissionDomains;
            objUser.UserPermissionOUs = _iUser.UserPermissionOUs;
            objUser.UserRoles = _iUser.UserRoles;
            objUser.WorkflowRoleType = _iUser.WorkflowRoleType;
            return objUser;
        }
        public TortatiaMessage Create(EntryPathBuilder EntryPath, ExchMailboxPolicy MailboxPolicy)
        {

            using (var psaccess = new ActiveDirectoryAccess(DomainId, EntryPath, IUser))
            {
                try
                {
                    psaccess.CreateObject<ExchMailboxPolicy>(MailboxPolicy, true);
                    cMessage.Code = "SUCCESS_CREATED_MSG";
                }
                catch (Exception exp)
                {
                    // Only failures inside CreateObject become an error message labelled MailBox;
                    // a failure while opening the access object propagates to the caller.
                    cMessage = ADOperationValidator.ProcessException(exp, "MailBox");
                }
            }
            return cMessage;
        }
    }
}
