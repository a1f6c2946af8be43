using System.Net.Mail;
using System.Security.Principal;
using System.Web.UI.WebControls;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DalsaTra.Utils;

namespace MireVo.ADM.Common.Utils
{
    /// <summary>
    /// Helpers of the business layer and the web pages: the principal that stored rows are written
    /// for, the mail that announces a workflow request (appSettings SmtpServer, SmtpPort, MailFrom,
    /// MailTo), and list boxes rebuilt from the pages' hidden fields.
    /// </summary>
    public class TortatiaUtils
    {
        /// <summary>
        /// Rebuilds the list box from the hidden field that the client fills as
        /// "name♠…♠value♥name♠…♠value♥": one item per non-empty entry, in order, its text the part
        /// before the first ♠ and its value the part after the last ♠.
        /// </summary>
        public void ListBoxViewStateNew(ref ListBox listBox, string hiddenValue)
        {
            listBox.Items.Clear();
            foreach (string entry in hiddenValue.Split('♥'))
            {
                if (entry != "")
                {
                    listBox.Items.Add(new ListItem(entry.Split('♠')[0], entry.Substring(entry.LastIndexOf('♠') + 1)));
                }
            }
        }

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
