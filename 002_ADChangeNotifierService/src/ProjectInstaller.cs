using System.ComponentModel;
using System.Configuration.Install;

namespace ADChangeNotifierService
{
	/// <summary>
	/// Designer class of the project installer     
	/// </summary>
	[RunInstaller(true)]
	public partial class ProjectInstaller : System.Configuration.Install.Installer
	{
		#region Constructor

		/// <summary>
		/// No-Arg Constructor        
		/// </summary>
		public ProjectInstaller()
		{
			// Registers the service as ADChangeNotification, running as LocalSystem and starting
			// automatically.
			InitializeComponent();
		}

		#endregion
	}
}
