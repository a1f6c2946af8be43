namespace ADReporterScheduler
{
    using System;
    using System.ComponentModel;
    using System.ServiceProcess;
    using System.Timers;
    using BEL.Services.JobInitiators;
    using Microsoft.Win32;
    using System.Threading;
    using DalsaTra.Utils;
    using SoldeVik.BEL;
    using SoldeVik.Logger;

    /// <summary>
    /// Create and Configure ADMP AD Reporter Scheduler service.
    /// Service Control Manager is Started by OnStart method.
    /// Stopping Functionality is declared in OnStop method.
    /// </summary>
    internal class ADReporterSchedulerService : ServiceBase
    {
        #region  Global Variable Declaration

        /// <summary>
        /// True once the companion service has been stopped during hour 0. Because the recycle
        /// timer ticks every minute, this limits the stop to one per night. It is cleared at any
        /// other hour.
        /// </summary>
        private bool isNotifierStopped;
        /// <summary>
        /// True once details have been sent on the current Monday, so the hourly timer sends them
        /// only once that day. It is cleared on any other day.
        /// </summary>
        private bool isConfigDetailsSent;

        private System.ComponentModel.IContainer components;
        private System.Timers.Timer _timer;
        private System.Timers.Timer _Notifications;
        private System.Timers.Timer _ShareFolderPermissions;
        private System.Timers.Timer _DCHealthChecker;
        private System.Timers.Timer _serviceRecycle;
        private System.Timers.Timer _serviceStarter;
        private System.Timers.Timer _SendApplicationConfigDetails;

        private DateTime _WFDateTime;

        /// <summary>
        /// Handles the date and times of Scheduled Report.
        /// </summary>
        private DateTime _SchReportDateTime;

        /// <summary>
        /// Handles the date and times of Notification.
        /// </summary>
        private DateTime _NotificationsDateTime;

        #endregion       

        /// <summary>
        /// Release Resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Set Service Name.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.ServiceName = "ADReporterSchedulerService";

        }

        /// <summary>
        /// Initialises the task timers.
        /// </summary>
        public ADReporterSchedulerService()
        {
            InitializeComponent();
            try
            {
                // System.Timers.Timer raises Elapsed on a thread-pool thread. With AutoReset, a
                // handler that runs longer than its interval can overlap with its next run.
                _timer = new System.Timers.Timer();
                _timer.AutoReset = true;

                _Notifications = new System.Timers.Timer();
                _Notifications.AutoReset = true;


                _ShareFolderPermissions = new System.Timers.Timer();
                _ShareFolderPermissions.AutoReset = true;

                _DCHealthChecker = new System.Timers.Timer();
                _DCHealthChecker.AutoReset = true;

                _serviceRecycle = new System.Timers.Timer();
                _serviceRecycle.AutoReset = true;

                _serviceStarter = new System.Timers.Timer();
                _serviceStarter.AutoReset = true;

                _SendApplicationConfigDetails = new System.Timers.Timer();
                _SendApplicationConfigDetails.AutoReset = true;                
            }
            catch { }
        }

        /// <summary>
        /// Actions that schedule the Service is performed here.
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            try
            {
                // Loaded before any timer starts, so the handlers see the application properties.
                // If anything in this block throws, the exception is logged and the timers
                // after the failing step never start.
                ConfigurationManager.LoadAppProps();

                //Schedule Report Task Timer starting
                _timer.Elapsed += new System.Timers.ElapsedEventHandler(_timer_Elapsed);
                // 60000 ms is one minute. Setting Enabled = true and calling Start() do the same
                // thing.
                _timer.Interval = 60000;
                _timer.Enabled = true;
                _timer.Start();

                //Notifications Task Timer starting
                _Notifications.Elapsed += new System.Timers.ElapsedEventHandler(_Notifications_Elapsed);
                _Notifications.Interval = 60000;
                _Notifications.Enabled = true;
                _Notifications.Start();

                //Share Folder Permission Task Timer starting
                _ShareFolderPermissions.Elapsed += new System.Timers.ElapsedEventHandler(_ShareFolderPermissions_Elapsed);
                _ShareFolderPermissions.Interval = 60000;
                _ShareFolderPermissions.Enabled = true;
                _ShareFolderPermissions.Start();

                //DC Health Checker Task Timer starting
                _DCHealthChecker.Elapsed += new System.Timers.ElapsedEventHandler(_DCHealthChecker_Elapsed);
                _DCHealthChecker.Interval = 3600000; //once in every hour
                _DCHealthChecker.Enabled = true;
                _DCHealthChecker.Start();

                //ADRM Service Recycler Task Timer starting
                _serviceRecycle.Elapsed += new System.Timers.ElapsedEventHandler(_serviceRecycle_Elapsed);
                _serviceRecycle.Interval = 60000;
                _serviceRecycle.Enabled = true;
                _serviceRecycle.Start();

                //ADRM Service Starting Task Timer starting
                _serviceStarter.Elapsed += new System.Timers.ElapsedEventHandler(_serviceStarter_Elapsed);
                // 180000 ms is three minutes. Repeated start attempts bring the companion service
                // back within about three minutes of the midnight stop.
                _serviceStarter.Interval = 180000;
                _serviceStarter.Enabled = true;
                _serviceStarter.Start();

                //Service Details Sender Task Timer starting
                _SendApplicationConfigDetails.Elapsed += new System.Timers.ElapsedEventHandler(_SendApplicationConfigDetails_Elapsed);
                // Fires hourly. The Monday check and isConfigDetailsSent reduce this to one send per
                // week.
                _SendApplicationConfigDetails.Interval = 3600000; //once in every hour
                _SendApplicationConfigDetails.Enabled = true;
                _SendApplicationConfigDetails.Start();
                
            }
            catch (Exception ex)
            {
                SoldeVik.Logger.LogError.Publish(ex);
            }
        }

        /// <summary>
        /// Service Stop Actions are done here.
        /// This happens while uninstalling the service and stopping it manually.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                // Disabling a timer only prevents further Elapsed events. A handler that is
                // already running finishes.
                _timer.Enabled = false;
                _Notifications.Enabled = false;
                _ShareFolderPermissions.Enabled = false;
                _DCHealthChecker.Enabled = false;
                _serviceRecycle.Enabled = false;
                _serviceStarter.Enabled = false;
                _SendApplicationConfigDetails.Enabled = false;
            }
            catch { }
        }

        /// <summary>
        ///  Start portal timer service
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _serviceStarter_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Start throws when the service is already running or not installed. The exception
                // is swallowed, so calling this every three minutes has no effect while the
                // service runs.
                System.ServiceProcess.ServiceController scNotifier = new System.ServiceProcess.ServiceController("ADRMBoxSizeNotifier");
                scNotifier.Start();
                scNotifier.Close();
            }
            catch (Exception)
            {
               
            }
        }

        /// <summary>
        /// Stop Portal Timer Service once at midnight.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _serviceRecycle_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Hour ranges from 0 to 23, so % 24 leaves it unchanged. The condition holds for
                // the whole hour after midnight, which is about 60 ticks.
                if (System.DateTime.Now.Hour % 24 == 0)
                {
                    if (!isNotifierStopped)
                    {
                        try
                        {
                            System.ServiceProcess.ServiceController scNotifier = new System.ServiceProcess.ServiceController("ADRMBoxSizeNotifier");
                            scNotifier.Stop();
                            scNotifier.Close();
                        }
                        catch (Exception) { }
                        // Set even when Stop failed, so there is no retry until the next night.
                        isNotifierStopped = true;
                    }
                }
                else
                {
                    isNotifierStopped = false;
                }
            }
            catch (Exception ex)
            {
                SoldeVik.Logger.LogError.Publish(ex);
            }
        }

        /// <summary>
        /// Action to be taken when DC health checker timer is invoked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _DCHealthChecker_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                DCHealthCheckInitiator objDCHealthCheckerInitiator = new DCHealthCheckInitiator();
                objDCHealthCheckerInitiator.UpdateDCStatusForAllDomains();
            }
            catch (Exception ex)
            {
                SoldeVik.Logger.LogError.Publish(ex);
            }
        }

        /// <summary>
        /// Action to be taken when ShareFolderPermissions is invoked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ShareFolderPermissions_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ShareFolderPermissionsJobInitiator objShareFolderPermissions = new ShareFolderPermissionsJobInitiator();
                objShareFolderPermissions.GetShareFolderPermissions();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Action to be taken when Notification is invoked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _Notifications_Elapsed(object sender, ElapsedEventArgs e)
        {

            try
            {
                // Timestamp taken at the tick and passed to the initiator as the reference time.
                _NotificationsDateTime = System.DateTime.Now;
                NotificationsJobInitiator objNotifications = new NotificationsJobInitiator(_NotificationsDateTime);
                objNotifications.NotificationsValidator();
            }
            catch (Exception ex)
            {
                SoldeVik.Logger.LogError.Publish(ex);
            }


        }

        /// <summary>
        /// Action to be taken when Timer is invoked. 
        /// Scheduled Report and Daily Audit Report Actions are taken here.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {

            try
            {
                // Timestamp taken at the tick. Both validators below use the same instant.
                _SchReportDateTime = System.DateTime.Now;
                ScheduleReportJobInitiator objScheduleReportEmailer = new ScheduleReportJobInitiator(_SchReportDateTime);
                objScheduleReportEmailer.ScheduleReportValidator();
                // Runs after the scheduled-report check on every minute tick. An exception in
                // ScheduleReportValidator skips it for that tick.
                objScheduleReportEmailer.DailyAuditReportValidator();
            }
            catch (Exception ex)
            {
                SoldeVik.Logger.LogError.Publish(ex);
            }
        }

        private void _SendApplicationConfigDetails_Elapsed(object sender, ElapsedEventArgs e)
        {
            ApplicationDetailsManager objApp = null;
            try
            {
                // Uses local time, so the week boundary follows the server's time zone.
                if (System.DateTime.Now.DayOfWeek.Equals(DayOfWeek.Monday))
                {
                    if (!isConfigDetailsSent)
                    {
                        objApp = new ApplicationDetailsManager();
                        objApp.SendApplicationDetails();

                        // Set only after SendApplicationDetails returns. If the send throws, the
                        // flag stays false and the next hourly tick on Monday tries again.
                        isConfigDetailsSent = true;
                    }
                }
                else
                {
                    isConfigDetailsSent = false;
                }
            }
            catch 
            {
                
            }
            finally
            {
                objApp = null;
            }
        }
    }
}
