using System.ComponentModel;
using System.ServiceProcess;

namespace ADChangeNotifierService
{
	/// <summary>
	/// Designer class of the project installer     
	/// </summary>
	public partial class ProjectInstaller
	{
		#region Private Veriables

		private IContainer components = null;
		private ServiceProcessInstaller serviceProcessInstaller1;
		private ServiceInstaller serviceInstaller1;

		#endregion

		#region Protected methods

		/// <summary>
		/// Clean up any resources being used.        
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) 
			{
				components.Dispose();
			}
			
			base.Dispose(disposing);
		}

		#endregion

	
		#region platform specific core code

		/// <summary>
		/// Initialize the installer object and properties        
		/// </summary>
		void InitializeComponent()
		{
			this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
			this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            
			// 
			// serviceProcessInstaller1
			// 
			this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
			this.serviceProcessInstaller1.Password = null;
			this.serviceProcessInstaller1.Username = null;
            
			// 
			// serviceInstaller1
			// 
			this.serviceInstaller1.ServiceName = "ADChangeNotification";
			this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {this.serviceProcessInstaller1, this.serviceInstaller1});
		}
		#endregion
	}
}
