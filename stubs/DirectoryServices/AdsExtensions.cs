// Part of the System.DirectoryServices stand-in (ADSI aggregates the COM extensions registered for an
// object class with its own object): the extensions of a user's NativeObject, named here as their
// setups register them, loaded when their stand-in assembly is beside the program.
namespace System.DirectoryServices
{
    /// <summary>
    /// ADSI extensions of the user class: CDOEXM (Exchange 2003 mailboxes, in the
    /// System.Management.Automation stand-in).
    /// </summary>
    internal static class AdsExtensions
    {
        private static readonly string[] Registered = { "CDOEXM.MailboxExtension, Stub.Automation" };

        /// <summary>
        /// The ADSI object aggregated with each extension present (a static Aggregate(entry, object)).
        /// </summary>
        internal static object Aggregate(DirectoryEntry entry, object adsObject)
        {
            foreach (string name in Registered)
            {
                Type extension = Type.GetType(name, false);
                if (extension != null)
                {
                    adsObject = extension.GetMethod("Aggregate").Invoke(null, new[] { entry, adsObject });
                }
            }
            return adsObject;
        }
    }
}
