// Stand-ins for objects of System.Management.Automation (Windows PowerShell, which has no counterpart
// on this platform) that commands give out: variables, snap-ins, remote sessions.
namespace System.Management.Automation
{
    /// <summary>
    /// A variable of a runspace, as Get-Variable gives it.
    /// </summary>
    public class PSVariable
    {
        public PSVariable(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// A snap-in added to a runspace configuration.
    /// </summary>
    public class PSSnapInInfo
    {
        internal PSSnapInInfo(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace System.Management.Automation.Runspaces
{
    /// <summary>
    /// A remote session (New-PSSession) to Exchange Online, with the tenant its credential signed in to.
    /// </summary>
    public class PSSession
    {
        internal PSSession(string name, string tenant)
        {
            Name = name;
            Tenant = tenant;
        }

        public string Name { get; private set; }

        internal string Tenant { get; private set; }

        public override string ToString()
        {
            return "[PSSession]" + Name;
        }
    }
}
