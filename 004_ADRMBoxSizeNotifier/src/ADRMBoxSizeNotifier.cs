/*
 * Runs as a Windows service that polls a set of report initiators on fixed timers. The constructor
 * only creates the timers. OnStart loads configuration, attaches one Elapsed handler to each
 * timer, sets its interval and starts it, then runs a one-off status update for service-based
 * reports. Each handler builds a fresh initiator, asks it to process its report and logs any
 * exception, so one failing report does not stop the others or its own timer. A separate hourly
 * timer forces garbage collection. OnStop disables every timer, and the handlers share no state
 * with each other.
 */
namespace ADRMBoxSizeNotifier
{
    using DalsaTra.Utils;
    using BEL.Services.JobInitiators;
    using SoldeVik.Logger;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.ServiceProcess;
    using System.Threading;
    using System.Timers;
    using BEL.Services.ReportsInitiators;
    using BEL.Services.ReportsWithService;

    /// <summary>
    /// Service host whose only state is the container and the timer fields; all report work happens
    /// in the Elapsed handlers on timer threads.
    /// </summary>
    class ADRMBoxSizeNotifier : ServiceBase
    {
        #region Fields

        /// <summary>
        /// Created in InitializeComponent and released in Dispose; nothing else is added to it, so
        /// disposing it does not touch the timers.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        // heartbeat service timer / timers for some processes
        private System.Timers.Timer _inActiveUsers = null;
        private System.Timers.Timer _recentlyLoggedOnUsers = null;
        private System.Timers.Timer _recentlyNotLoggedOnUsers = null;
        private System.Timers.Timer _logonHourBasedReport = null;
        private System.Timers.Timer _usersNeverLoggedOn = null;
        private System.Timers.Timer _userLogonHistory = null;
        private System.Timers.Timer _activeUsers = null;
        private System.Timers.Timer _lastLogon = null;
        private System.Timers.Timer _ieDetails = null;
        private System.Timers.Timer _javaDetails = null;
        private System.Timers.Timer _listofApplications = null;
        private System.Timers.Timer _detailsofApplications = null;
        private System.Timers.Timer _fullControlPermissionObjects = null;
        private System.Timers.Timer _nonInheritableObjects = null;
        private System.Timers.Timer _accessControlListOfForest = null;
        private System.Timers.Timer _listAllPermissionsOfGroup = null;
        private System.Timers.Timer _nonInheritableFoldersOrFiles = null;
        /// <summary>
        /// Its handler calls GenerateReportIfSheduled, unlike the other report timers, whose
        /// handlers call ProcessServiceReport.
        /// </summary>
        private System.Timers.Timer _SendAsAndAllowToAuthenticate = null;
        /// <summary>
        /// Not a report timer: it fires hourly and forces a garbage collection in
        /// _unusedMemoryCollector_Elapsed.
        /// </summary>
        private System.Timers.Timer _unusedMemoryCollector = null;
        #endregion Fields   
        #region Protected Methods

        /// <summary>
        /// release resources
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The container is released only on the explicit Dispose path; when disposing is
            // false, other managed objects must not be touched.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Always reached, so ServiceBase releases its own resources even when there is no
            // container.
            base.Dispose(disposing);
        }

        /// <summary>
        /// initialize the component - by hiding auto generated code section from user
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "ADRMBoxSizeNotifier";

        }

        #endregion Protected Methods

        #region Constructor
        public ADRMBoxSizeNotifier()
        {
            // Must run first so ServiceName is set; the service control manager matches it against
            // the name that ProjectInstaller registers.
            InitializeComponent();
            // Timers are only created here, not started: each keeps the default 100 ms interval
            // and stays disabled until OnStart attaches its handler and sets its real interval. An
            // exception here is swallowed without logging. Any timer not yet created stays null,
            // and OnStart's first use of it throws, which OnStart's catch logs.
            try
            {
                _SendAsAndAllowToAuthenticate = new System.Timers.Timer();
                // AutoReset true is also the default; it makes the timer fire again every interval
                // instead of only once.
                _SendAsAndAllowToAuthenticate.AutoReset = true;
                _unusedMemoryCollector = new System.Timers.Timer();
                _unusedMemoryCollector.AutoReset = true;

                _inActiveUsers = new System.Timers.Timer();
                _inActiveUsers.AutoReset = true;

                _recentlyLoggedOnUsers = new System.Timers.Timer();
                _recentlyLoggedOnUsers.AutoReset = true;

                _recentlyNotLoggedOnUsers = new System.Timers.Timer();
                _recentlyNotLoggedOnUsers.AutoReset = true;

                _logonHourBasedReport = new System.Timers.Timer();
                _logonHourBasedReport.AutoReset = true;

                _usersNeverLoggedOn = new System.Timers.Timer();
                _usersNeverLoggedOn.AutoReset = true;

                _userLogonHistory = new System.Timers.Timer();
                _userLogonHistory.AutoReset = true;

                _activeUsers = new System.Timers.Timer();
                _activeUsers.AutoReset = true;

                _lastLogon = new System.Timers.Timer();
                _lastLogon.AutoReset = true;

                _ieDetails = new System.Timers.Timer();
                _ieDetails.AutoReset = true;

                _javaDetails = new System.Timers.Timer();
                _javaDetails.AutoReset = true;

                _listofApplications = new System.Timers.Timer();
                _listofApplications.AutoReset = true;

                _detailsofApplications = new System.Timers.Timer();
                _detailsofApplications.AutoReset = true;

                _fullControlPermissionObjects = new System.Timers.Timer();
                _fullControlPermissionObjects.AutoReset = true;

                _nonInheritableObjects = new System.Timers.Timer();
                _nonInheritableObjects.AutoReset = true;

                _accessControlListOfForest = new System.Timers.Timer();
                _accessControlListOfForest.AutoReset = true;

                _listAllPermissionsOfGroup = new System.Timers.Timer();
                _listAllPermissionsOfGroup.AutoReset = true;

                _nonInheritableFoldersOrFiles = new System.Timers.Timer();
                _nonInheritableFoldersOrFiles.AutoReset = true;


            }
            catch
            {
                // client is not connected exception comes which should not appear in log
            }


        }
        #endregion Constructor
        #region Protected Methods

        /// <summary>
        /// start the service
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            // Any exception stops setup where it happened and is logged. Timers already started
            // keep running, later ones stay idle and the status update below is skipped.
            try
            {
                // load configuration from xml
                ConfigurationManager.LoadAppProps();

                // Elapsed runs on a thread-pool thread, not the service thread; with AutoReset, a
                // handler that takes longer than its interval can run alongside the next tick of
                // the same timer.
                _SendAsAndAllowToAuthenticate.Elapsed += new System.Timers.ElapsedEventHandler(_SendAsAndAllowToAuthenticate_Elapsed);
                // 60000 ms is one minute; the first tick comes one interval after Start, not
                // immediately.
                _SendAsAndAllowToAuthenticate.Interval = 60000;
                // Setting Enabled to true and calling Start do the same thing, so the Start call
                // that follows has no further effect.
                _SendAsAndAllowToAuthenticate.Enabled = true;
                _SendAsAndAllowToAuthenticate.Start();

                _unusedMemoryCollector.Elapsed += new System.Timers.ElapsedEventHandler(_unusedMemoryCollector_Elapsed);
                // 3600000 ms is one hour (60 × 60000).
                _unusedMemoryCollector.Interval = 3600000;
                _unusedMemoryCollector.Enabled = true;
                _unusedMemoryCollector.Start();


                _inActiveUsers.Elapsed += new System.Timers.ElapsedEventHandler(_inActiveUsers_Elapsed);
                // Interval is a double, so 60000 * 1.0 is 60000.0 ms, one minute, the same value
                // as the plain 60000 above; every report timer below uses this value.
                _inActiveUsers.Interval = 60000 * 1.0;
                _inActiveUsers.Enabled = true;
                _inActiveUsers.Start();

                _recentlyLoggedOnUsers.Elapsed += new System.Timers.ElapsedEventHandler(_recentlyLoggedOnUsers_Elapsed);
                _recentlyLoggedOnUsers.Interval = 60000 * 1.0;
                _recentlyLoggedOnUsers.Enabled = true;
                _recentlyLoggedOnUsers.Start();

                _recentlyNotLoggedOnUsers.Elapsed += new System.Timers.ElapsedEventHandler(_recentlyNotLoggedOnUsers_Elapsed);
                _recentlyNotLoggedOnUsers.Interval = 60000 * 1.0;
                _recentlyNotLoggedOnUsers.Enabled = true;
                _recentlyNotLoggedOnUsers.Start();

                _logonHourBasedReport.Elapsed += new System.Timers.ElapsedEventHandler(_logonHourBasedReport_Elapsed);
                _logonHourBasedReport.Interval = 60000 * 1.0;
                _logonHourBasedReport.Enabled = true;
                _logonHourBasedReport.Start();

                _usersNeverLoggedOn.Elapsed += new System.Timers.ElapsedEventHandler(_usersNeverLoggedOn_Elapsed);
                _usersNeverLoggedOn.Interval = 60000 * 1.0;
                _usersNeverLoggedOn.Enabled = true;
                _usersNeverLoggedOn.Start();

                _userLogonHistory.Elapsed += new System.Timers.ElapsedEventHandler(_userLogonHistory_Elapsed);
                _userLogonHistory.Interval = 60000 * 1.0;
                _userLogonHistory.Enabled = true;
                _userLogonHistory.Start();

                _activeUsers.Elapsed += new System.Timers.ElapsedEventHandler(_activeUsers_Elapsed);
                _activeUsers.Interval = 60000 * 1.0;
                _activeUsers.Enabled = true;
                _activeUsers.Start();

                _lastLogon.Elapsed += new System.Timers.ElapsedEventHandler(_lastLogon_Elapsed);
                _lastLogon.Interval = 60000 * 1.0;
                _lastLogon.Enabled = true;
                _lastLogon.Start();

                _ieDetails.Elapsed += new System.Timers.ElapsedEventHandler(_ieDetails_Elapsed);
                _ieDetails.Interval = 60000 * 1.0;
                _ieDetails.Enabled = true;
                _ieDetails.Start();

                _javaDetails.Elapsed += new System.Timers.ElapsedEventHandler(_javaDetails_Elapsed);
                _javaDetails.Interval = 60000 * 1.0;
                _javaDetails.Enabled = true;
                _javaDetails.Start();

                _listofApplications.Elapsed += new System.Timers.ElapsedEventHandler(_listofApplications_Elapsed);
                _listofApplications.Interval = 60000 * 1.0;
                _listofApplications.Enabled = true;
                _listofApplications.Start();

                _detailsofApplications.Elapsed += new System.Timers.ElapsedEventHandler(_detailsofApplications_Elapsed);
                _detailsofApplications.Interval = 60000 * 1.0;
                _detailsofApplications.Enabled = true;
                _detailsofApplications.Start();

                _fullControlPermissionObjects.Elapsed += new System.Timers.ElapsedEventHandler(_fullControlPermissionObjects_Elapsed);
                _fullControlPermissionObjects.Interval = 60000 * 1.0;
                _fullControlPermissionObjects.Enabled = true;
                _fullControlPermissionObjects.Start();

                _nonInheritableObjects.Elapsed += new System.Timers.ElapsedEventHandler(_nonInheritableObjects_Elapsed);
                _nonInheritableObjects.Interval = 60000 * 1.0;
                _nonInheritableObjects.Enabled = true;
                _nonInheritableObjects.Start();

                _accessControlListOfForest.Elapsed += new System.Timers.ElapsedEventHandler(_accessControlListOfForest_Elapsed);
                _accessControlListOfForest.Interval = 60000 * 1.0;
                _accessControlListOfForest.Enabled = true;
                _accessControlListOfForest.Start();

                _listAllPermissionsOfGroup.Elapsed += new System.Timers.ElapsedEventHandler(_listAllPermissionsOfGroup_Elapsed);
                _listAllPermissionsOfGroup.Interval = 60000 * 1.0;
                _listAllPermissionsOfGroup.Enabled = true;
                _listAllPermissionsOfGroup.Start();

                _nonInheritableFoldersOrFiles.Elapsed += new System.Timers.ElapsedEventHandler(_nonInheritableFoldersOrFiles_Elapsed);
                _nonInheritableFoldersOrFiles.Interval = 60000 * 1.0;
                _nonInheritableFoldersOrFiles.Enabled = true;
                _nonInheritableFoldersOrFiles.Start();


                // Runs synchronously after all timers are started. The report timers' first ticks
                // come a minute later, so a status update that finishes within that minute
                // completes before any report run. It catches and logs its own exceptions, so a
                // failure there never reaches the catch below.
                UpdateReportStatusForServiceBasedReports();
            }
            catch (Exception ex)
            {
                // Logged but not rethrown, so the service still reports itself as started even if
                // setup stopped part way.
                LogError.Publish(ex);
            }
        }

        /// <summary>
        /// stop the service
        /// </summary>
        protected override void OnStop()
        {
            // Disabling only stops future ticks. Handlers stay subscribed, and a handler already
            // running on a pool thread can still be running after OnStop returns. Any exception
            // here is swallowed unlogged.
            try
            {


                _SendAsAndAllowToAuthenticate.Enabled = false;
                _unusedMemoryCollector.Enabled = false;
                _inActiveUsers.Enabled = false;
                _recentlyLoggedOnUsers.Enabled = false;
                _recentlyNotLoggedOnUsers.Enabled = false;
                _logonHourBasedReport.Enabled = false;
                _usersNeverLoggedOn.Enabled = false;
                _userLogonHistory.Enabled = false;
                _activeUsers.Enabled = false;
                _lastLogon.Enabled = false;
                _ieDetails.Enabled = false;
                _javaDetails.Enabled = false;
                _listofApplications.Enabled = false;
                _detailsofApplications.Enabled = false;
                _fullControlPermissionObjects.Enabled = false;
                _nonInheritableObjects.Enabled = false;
                _accessControlListOfForest.Enabled = false;
                _listAllPermissionsOfGroup.Enabled = false;
                // This covers all nineteen timers; a newly added timer needs its own line here, or
                // it keeps firing while the service is stopping.
                _nonInheritableFoldersOrFiles.Enabled = false;
            }
            catch
            {
                // client is not connected exception comes which should not appear in log
            }
        }

        /// <summary>
        /// Event fires to  generate report for SendAsAndAllowToAuth
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _SendAsAndAllowToAuthenticate_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A new initiator on every tick keeps no state between runs; this handler calls it
            // every minute, and whether a report comes out of a given call is decided inside
            // GenerateReportIfSheduled.
            try
            {
                SendAsAndAllowToAuthInitiator sendAsAndAllowToAuth = new SendAsAndAllowToAuthInitiator();
                sendAsAndAllowToAuth.GenerateReportIfSheduled();

            }
            catch (Exception ex)
            {
                // Catching here keeps one failed run from reaching the timer; the next tick still
                // fires a minute later.
                LogError.Publish(ex);
            }
        }

        /// <summary>
        /// Event fires to clear unused memory which get consumed by service
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _unusedMemoryCollector_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The first collection finds unreachable objects and queues those with finalizers;
                // waiting lets those finalizers run, and the second collection then reclaims what
                // they released.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
            }
            catch (Exception ex)
            {
                // Logged and swallowed so the hourly timer keeps firing.
                LogError.Publish(ex);
            }


        }

        /// <summary>
        /// Event fires to generate report for in-active users
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _inActiveUsers_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Declared outside the try only so the finally block can clear it; each tick still
            // builds a fresh instance.
            InActiveUserInitiator init = null;
            try
            {
                init = new InActiveUserInitiator();
                // Every report handler below follows this pattern: build a new initiator and call
                // ProcessServiceReport, with no instance shared between ticks or between timers.
                init.ProcessServiceReport();


            }
            catch (Exception ex)
            {
                // Logged and swallowed so the exception does not leave the Elapsed event; the
                // timer fires again next minute.
                LogError.Publish(ex);
            }
            finally
            {
                init = null;
            }

        }

        /// <summary>
        /// Event fires to generate report for recently logged on users
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _recentlyLoggedOnUsers_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Runs on its own timer; this and the other report handlers can execute at the
                // same time on different threads, because each timer fires independently every
                // minute.
                RecentlyLoggedOnUsersInitiator init = new RecentlyLoggedOnUsersInitiator();
                init.ProcessServiceReport();


            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }

        /// <summary>
        /// Event fires to generate report for recently non logged on users
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _recentlyNotLoggedOnUsers_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                RecentlyNotLoggedOnUsersInitiator init = new RecentlyNotLoggedOnUsersInitiator();
                init.ProcessServiceReport();


            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }

        /// <summary>
        /// Event fires to generate report for logon hour based users
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _logonHourBasedReport_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The whole report run happens inside this call on the timer's thread, so a slow
                // run delays nothing else but can overlap this timer's next tick.
                LogonHourBasedInitiator init = new LogonHourBasedInitiator();
                init.ProcessServiceReport();


            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }

        /// <summary>
        /// Event fires to generate report for users who never logged on
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _usersNeverLoggedOn_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                UsersNeverLoggedOnInitiator init = new UsersNeverLoggedOnInitiator();
                init.ProcessServiceReport();


            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }
        /// <summary>
        /// Event fires to generate report for users logon history
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _userLogonHistory_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                UsersLogonHistoryInitiator init = new UsersLogonHistoryInitiator();
                init.ProcessServiceReport();


            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }
        /// <summary>
        /// Event fires to generate report for active users
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _activeUsers_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ActiveUsersInitiator init = new ActiveUsersInitiator();
                init.ProcessServiceReport();


            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }
        /// <summary>
        /// Event fires to generate report for last logon
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _lastLogon_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                LastLogonInitiator init = new LastLogonInitiator();
                init.ProcessServiceReport();


            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }
        /// <summary>
        /// Event fires to generate report for ie details
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ieDetails_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The initiator is rebuilt on every tick, so any setup done in its constructor
                // repeats each minute.
                IEDetailsInitiator init = new IEDetailsInitiator();
                init.ProcessServiceReport();


            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }
        /// <summary>
        /// Event fires to generate report for java details
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _javaDetails_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                JavaDetailsInitiator init = new JavaDetailsInitiator();
                init.ProcessServiceReport();


            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }
        /// <summary>
        /// Event fires to generate report for list of applications
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _listofApplications_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ListofApplicationsInitiator init = new ListofApplicationsInitiator();
                init.ProcessServiceReport();


            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }
        /// <summary>
        /// Event fires to generate report for details of applications
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _detailsofApplications_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                DetailsofApplicationsInitiator init = new DetailsofApplicationsInitiator();
                init.ProcessServiceReport();


            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }
        /// <summary>
        ///Event fires to generate report for full control permission objects 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _fullControlPermissionObjects_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                FullControlPermissionObjectsInitiator init = new FullControlPermissionObjectsInitiator();
                init.ProcessServiceReport();


            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }
        /// <summary>
        ///Event fires to generate report for non inheritable permission objects 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _nonInheritableObjects_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                NonInheritableObjectsInitiator init = new NonInheritableObjectsInitiator();
                init.ProcessServiceReport();


            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }

        /// <summary>
        ///Event fires to generate report for Access Control List Of Forest  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _accessControlListOfForest_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The initiator class name says ForForest while the timer and handler say
                // OfForest; the pairing is made only by the Elapsed subscription in OnStart.
                AccessControlListForForestInitiator init = new AccessControlListForForestInitiator();
                init.ProcessServiceReport();


            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }
        /// <summary>
        ///Event fires to generate report for list all permissions of group  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _listAllPermissionsOfGroup_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ListAllPermissionsOfGroupInitiator init = new ListAllPermissionsOfGroupInitiator();
                init.ProcessServiceReport();


            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }
        /// <summary>
        ///Event fires to generate report for Non-InheritableFolders OrFiles  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _nonInheritableFoldersOrFiles_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Each report is wired in five places: a timer field, its creation in the
                // constructor, a block in OnStart, a line in OnStop and a handler like this one.
                // Adding or removing a report means changing all five.
                NonInheritableFoldersOrFilesInitiator init = new NonInheritableFoldersOrFilesInitiator();
                init.ProcessServiceReport();


            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }

        /// <summary>
        /// update the status of reports which are based on service
        /// if for some reason they fail to move from pending to failed, service would block them and move to failed
        /// </summary>
        private void UpdateReportStatusForServiceBasedReports()
        {
            ReportsByServiceManager repManager = null;
            try
            {
                // Runs once per service start, before any report timer has ticked; nothing is
                // returned, so its whole effect lies in what UpdateServiceBasedReportStatus
                // changes.
                repManager = new ReportsByServiceManager();
                repManager.UpdateServiceBasedReportStatus();
            }
            catch (Exception ex)
            {
                // Logged here rather than passed up, so OnStart never sees this failure and the
                // timers it already started keep running.
                LogError.Publish(ex);
            }
            finally
            {
                repManager = null;
            }
        }



        #endregion Private Methods

    }
}
