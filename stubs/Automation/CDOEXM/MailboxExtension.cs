// Stand-in for CDOEXM (Exchange 2003's CDO for Exchange Management, a COM extension of ADSI's user
// object, which has no counterpart on this platform): a user's DirectoryEntry.NativeObject also
// answers for CDOEXM's IMailboxStore and IExchangeMailbox (by their interface IDs, as COM's
// QueryInterface does), acting on the same mailbox attributes as the Exchange cmdlets. As in CDOEXM,
// DeleteMailbox and MailboxRights change the entry's cache (CommitChanges writes them); MoveMailbox
// moves at once.
using System;
using System.DirectoryServices;
using System.Management.Automation.Engine;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace CDOEXM
{
    /// <summary>
    /// The ADSI object of a user aggregated with the CDOEXM extension: calls of the ADSI object's own
    /// interfaces go to it, those of CDOEXM's interfaces to the extension.
    /// </summary>
    internal class MailboxExtension : RealProxy, IRemotingTypeInfo
    {
        private static readonly Guid IMailboxStore = new Guid("25150F41-5734-11D2-A593-00C04F990D8A");
        private static readonly Guid IExchangeMailbox = new Guid("25150F51-5734-11D2-A593-00C04F990D8A");
        private readonly DirectoryEntry entry;
        private readonly object adsObject;

        private MailboxExtension(DirectoryEntry entry, object adsObject) : base(typeof(MarshalByRefObject))
        {
            this.entry = entry;
            this.adsObject = adsObject;
        }

        /// <summary>
        /// The user's ADSI object with the extension (called by the System.DirectoryServices stand-in,
        /// as ADSI loads the extensions registered for the user class).
        /// </summary>
        public static object Aggregate(DirectoryEntry entry, object adsObject)
        {
            return new MailboxExtension(entry, adsObject).GetTransparentProxy();
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsInstanceOfType(adsObject) || fromType.GUID == IMailboxStore || fromType.GUID == IExchangeMailbox;
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            try
            {
                object result = null;
                if (call.MethodBase.DeclaringType.IsInstanceOfType(adsObject))
                {
                    result = call.MethodBase.Invoke(adsObject, call.Args);
                }
                else if (call.MethodName == "DeleteMailbox")
                {
                    ExchangeDirectory.Remove(entry);
                }
                else if (call.MethodName == "MoveMailbox")
                {
                    Move((string)call.Args[0]);
                }
                else if (call.MethodName == "get_MailboxRights")
                {
                    result = ExchangeDirectory.Permissions(entry);
                }
                else if (call.MethodName == "set_MailboxRights")
                {
                    entry.Properties[ExchangeDirectory.Rights].Value = call.Args[0];
                }
                else
                {
                    throw new NotSupportedException(call.MethodName);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
            catch (Exception e)
            {
                return new ReturnMessage(e is System.Reflection.TargetInvocationException ? e.InnerException : e, call);
            }
        }

        /// <summary>
        /// Homes the mailbox on the store of the URL ("LDAP://server/DN" or a DN).
        /// </summary>
        private void Move(string homeMDBUrl)
        {
            if (entry.Properties["homeMDB"].Value == null)
            {
                throw new InvalidOperationException("The user has no mailbox.");
            }
            string dn = homeMDBUrl, server = ExchangeDirectory.ServerOf(entry.Path);
            if (dn.Contains("://"))
            {
                server = ExchangeDirectory.ServerOf(dn) ?? server;
                dn = dn.Substring(dn.IndexOf("://", StringComparison.Ordinal) + 3);
                dn = dn.Substring(dn.IndexOf('/') >= 0 && dn.IndexOf('/') < dn.IndexOf('=') ? dn.IndexOf('/') + 1 : 0);
            }
            using (DirectoryEntry database = ExchangeDirectory.Open(server, dn))
            {
                ExchangeDirectory.Home(entry, database);
                entry.CommitChanges();
            }
        }
    }
}
