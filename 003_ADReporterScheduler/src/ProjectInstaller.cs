namespace ADReporterScheduler
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.IO;
    using System.ServiceProcess;
    using System.Windows.Forms;
    using TortatiaMSIConfigurator;

    /// <summary>
    /// RunInstaller(true) lets InstallUtil find this class: it asks for the SQL Server of the
    /// product's database (SQLInstall) and registers the service.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// The folder the service is installed in; the SQL Server dialog's help button opens a
        /// file of its Help folder.
        /// </summary>
        public static string targetDirectory = string.Empty;

        private System.ComponentModel.IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ServiceName must match the name set in the service class; LocalSystem needs no user name
        /// or password.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            this.serviceInstaller1.ServiceName = "ADReporterSchedulerService";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }

        /// <summary>
        /// Shows SQLInstall, then registers the service; Cancel stops the install. The dialog and
        /// the database installer read the service's own settings (DatabaseName), so they run in a
        /// domain whose configuration file is the service's.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            string program = typeof(ProjectInstaller).Assembly.Location;
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(program), ConfigurationFile = program + ".config" };
            AppDomain domain = AppDomain.CreateDomain(serviceInstaller1.ServiceName, null, setup);
            try
            {
                domain.DoCallBack(ConfigureDatabase);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
            base.Install(stateSaver);
        }

        /// <summary>
        /// After Next, creates the database on the chosen server (or keeps the existing one) and
        /// points the service's ConnectionString at it.
        /// </summary>
        private static void ConfigureDatabase()
        {
            string program = typeof(ProjectInstaller).Assembly.Location;
            targetDirectory = Path.GetDirectoryName(program);
            using (SQLInstall dialog = new SQLInstall())
            {
                dialog.appContextUsrName = Environment.UserDomainName + "\\" + Environment.UserName;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    throw new InstallException("The SQL Server configuration was cancelled.");
                }
                ConfigurationParameters parameters = new ConfigParams().ConfigurationParameters;
                DatabaseInstaller installer = new DatabaseInstaller(parameters);
                string connectionString = installer.PrepareConnectionString(dialog.serverName, dialog.authType, dialog.userId, dialog.passwrod, dialog.portno);
                if (!dialog.isDBExist)
                {
                    installer.CreateDatabase(connectionString);
                }
                System.Configuration.Configuration settings = System.Configuration.ConfigurationManager.OpenExeConfiguration(program);
                settings.AppSettings.Settings["ConnectionString"].Value = connectionString + ";Initial Catalog=" + parameters.DatabaseName;
                settings.Save();
            }
        }
    }
}
