using System.Net.Mail;
using System.Security.Principal;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DalsaTra.Utils;

namespace MireVo.ADM.Common.Utils
{
    /// <summary>
    /// Helpers of the business layer: the principal that stored rows are written for, and the mail
    /// that announces a workflow request (appSettings SmtpServer, SmtpPort, MailFrom, MailTo).
    /// </summary>
    public class TortatiaUtils
    {
        /// <summary>
        /// The user as principal, named by the user name.
        /// </summary>
        public static IPrincipal GetPrincipal(IUser iUser)
        {
            return new GenericPrincipal(new GenericIdentity(iUser.UserName), null);
        }

        /// <summary>
        /// The user as principal, named by the user's GUID.
        /// </summary>
        public static IPrincipal GetPrincipalWithUserGuid(IUser iUser)
        {
            return new GenericPrincipal(new GenericIdentity(iUser.UserGuid), null);
        }

        /// <summary>
        /// Mails that userName asked to do operation on the objectType objectName in the domain.
        /// </summary>
        public static void SendMailWhenWFRequested(string objectName, string userName, string userGuid, int domainId, IUser iUser, string operation, string objectType)
        {
            using (MailMessage mail = new MailMessage(ConfigurationManager.GetProperty("MailFrom"), ConfigurationManager.GetProperty("MailTo")))
            using (SmtpClient client = new SmtpClient(ConfigurationManager.GetProperty("SmtpServer"), int.Parse(ConfigurationManager.GetProperty("SmtpPort") ?? "25")))
            {
                mail.Subject = "Request: " + operation + " " + objectType + " " + objectName;
                mail.Body = userName + " (" + userGuid + ") requests to " + operation.ToLower() + " the " + objectType.ToLower() + " " + objectName
                    + " in the domain " + ValidValuesFinder.GetFriendlyDomainName(domainId) + ".";
                client.Send(mail);
            }
        }
    }
}
