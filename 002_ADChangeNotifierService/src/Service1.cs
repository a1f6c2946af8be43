/*
 * Runs as a Windows service that polls Active Directory for changes, then mails and logs them.
 * OnStart starts a one-minute timer. After the config file and trial checks, its handler calls
 * run, which copies config.xml into shared fields and sends an asynchronous DirSync search
 * carrying the stored cookie. endPollDirectory receives the response and saves the new cookie.
 * Once an empty response has marked the start-up backlog as read, it classifies each changed entry
 * as add, modify or delete against settings.xml and the rules file, taking the modifier from
 * recent Security log events that GetEvents reads over WMI and matches by clock time. Changes go
 * into an HTML mail and, through AuditLogger, into files that Save later inserts into SQL Server
 * and moves to a Completed folder.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Timers;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using CryptoXML;
using SoldeVik.Logger;
using System.Xml;
using System.Data.SqlClient;
using System.Net;
using System.Net.Mail;
using System.Management;
using System.Collections.Generic;

namespace ADChangeNotifierService
{
    /// <summary>
    /// Holds all state for one service instance: the two timers, the DirSync cookie, the connection
    /// settings that run copies from config.xml, and the cached event table. The timer handlers and
    /// the LDAP callback read and write these fields.
    /// </summary>
    public class Service1 : ServiceBase
    {
        #region Properties

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Drives polling: OnStart sets it to 60,000 ms and attaches _timer_Elapsed, so run is
        /// attempted once a minute for as long as the service runs.
        /// </summary>
        private System.Timers.Timer _timer;

        /// <summary>
        /// Drives the upload of audit log files. ReloadConfig sets its interval in hours from
        /// SqlConfig.xml and attaches timer1_Elapsed, which calls Save.
        /// </summary>
        private System.Timers.Timer timer1;

        /// <summary>
        /// DirSync cookie from the last response. run sends it with each request so the server
        /// returns only what changed since then. It starts null, so the first request returns the
        /// whole naming context. endPollDirectory replaces it right after ending each request.
        /// </summary>
        private byte[] cookie;

        /// <summary>
        /// Domain controller host from the Server element's Name attribute, copied by run.
        /// endPollDirectory uses it to build the LDAP path of each changed entry.
        /// </summary>
        private String strDomainController = String.Empty;

        /// <summary>
        /// Bind user name from config.xml. endPollDirectory prefixes it with DomainDC and a
        /// backslash when it opens DirectoryEntry objects.
        /// </summary>
        private String strUsername = String.Empty;

        /// <summary>
        /// Bind password paired with strUsername for those DirectoryEntry binds.
        /// </summary>
        private String strPassword = String.Empty;

        /// <summary>
        /// Domain root DN from the DefContext attribute. ConatainerAuditSettings appends it to
        /// container names, and deleted objects are looked up under cn=Deleted Objects in it.
        /// </summary>
        private String DefaultNamingContext = String.Empty;

        /// <summary>
        /// DNS domain name from the Domain attribute. run also puts it into the mail subject.
        /// </summary>
        private String Domain = String.Empty;

        /// <summary>
        /// Domain with the part from the last dot removed, so 'lab.local' gives 'lab'. It keeps its
        /// previous value when Domain has no dot. Both GetEvents and run set it. It prefixes bind
        /// user names and builds the fallback modifier name.
        /// </summary>
        private String DomainDC = String.Empty;

        private String loginUser = String.Empty;

        /// <summary>
        /// Mail switch from the fourth child of the first Email element; only 'YES' turns mail on.
        /// endPollDirectory keeps the configured value for the batch, lets the rules overwrite this
        /// field per entry, and restores it before the next entry.
        /// </summary>
        private String EmailNotification = String.Empty;

        /// <summary>
        /// Incremented at the end of each endPollDirectory call that gets that far without an
        /// exception.
        /// </summary>
        private Int32 count = 0;

        /// <summary>
        /// False until a DirSync response with no entries arrives. While it is false, non-empty
        /// responses only advance the cookie, so the objects already present at start-up are never
        /// audited. Nothing in this class sets it back to false.
        /// </summary>
        private Boolean doAudit = false;
        /// <summary>
        /// Event ID of the account or group event being read in GetEvents. The value 4740 selects
        /// the workstation column.
        /// </summary>
        private int eveCode=0;
        /// <summary>
        /// Security events from the last three minutes, read by GetEvents and matched to directory
        /// changes by their DATETIME text. endPollDirectory copies it and clears its rows, so each
        /// audited batch reads the event log again.
        /// </summary>
        DataTable dtEvents = new DataTable("Events");
        /// <summary>
        /// Workstation of the last matched event, shared across the entries of a batch. The
        /// locked-out log line uses it and then sets it to an empty string.
        /// </summary>
        String workstn_name = String.Empty;
     

        /// <summary>
        /// Returns the event table, filling it from the event log whenever it has no rows. The
        /// columns are added on first use so GetEvents can set fields by name. If GetEvents finds
        /// nothing, the table stays empty and is read again on the next access.
        /// </summary>
        public DataTable ADEvents
        {
            get
            {
                if (dtEvents.Rows.Count == 0)
                {
                    if (dtEvents.Columns.Count == 0)
                    {
                        dtEvents.Columns.Add("EVENT_CODE");
                        dtEvents.Columns.Add("USERNAME");
                        dtEvents.Columns.Add("TYPE");
                        dtEvents.Columns.Add("GPONAME");
                        dtEvents.Columns.Add("DATETIME");
                        dtEvents.Columns.Add("MODIFIED_BY");
                        dtEvents.Columns.Add("WORKSTN_NAME");
                    }

                    GetEvents();
                }

                return dtEvents;
            }
        }

        /// <summary>
        /// Reads settings.xml from the service folder on every access and returns its first table.
        /// Its rows hold OBJECT_NAME and the Y/N switches IS_CRT_ENABLED, IS_MDY_ENABLED and
        /// IS_DEL_ENABLED that AuditSettings reads.
        /// </summary>
        private DataTable Audit_Settings_Xml
        {
            get
            {
                DataSet _dsSettings = new DataSet();
                try
                {
                    _dsSettings.ReadXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"settings.xml"));
                }
                catch (Exception ex)
                {
                    LogError.Publish(ex);

                }
                // After a read error the DataSet has no tables, so this lookup throws to the
                // caller, whose catch abandons that batch's audit.
                return _dsSettings.Tables[0];
            }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Creates both timers with AutoReset so they keep firing. Their intervals and handlers are
        /// set later, in OnStart and ReloadConfig.
        /// </summary>
        public Service1()
        {
            InitializeComponent();
            this._timer = new System.Timers.Timer();
            this._timer.AutoReset = true;
            this.timer1 = new System.Timers.Timer();
            this.timer1.AutoReset = true;
        }

        #endregion Constructor

        #region Component

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.CanPauseAndContinue = true;
            this.CanShutdown = true;
            this.ServiceName = "ADChangeNotification";
        }

        #endregion Component

        #region Methods

        /// <summary>
        /// Starts the upload timer from SqlConfig.xml, where the fourth child of the first SQL
        /// element gives the interval in whole hours. If the file is absent nothing is started. A
        /// decrypt or parse failure is logged and leaves timer1 stopped.
        /// </summary>
        public void ReloadConfig()
        {
            XmlDocument xdoc = null;
            String fileName = String.Empty;
            try
            {
                fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlConfig.xml");
                if (File.Exists(fileName))
                {
                    //Decrypt the XML
                    xdoc = Decrypt(fileName, "CONFIG_KEY_USER", "CONFIG_KEY_PASSWORD");
                    XmlNodeList nodeList = xdoc.DocumentElement.GetElementsByTagName("SQL");
                    string hours = nodeList[0].ChildNodes[3].InnerText;
                    // Hours times 3,600,000 ms, so '6' gives 21,600,000 ms. The product is
                    // computed in Int32, so 597 hours or more overflows before the conversion to
                    // double. Text that is not an integer makes Convert.ToInt32 throw into the
                    // catch.
                    double intervalMilliseconds = Convert.ToDouble(Convert.ToInt32(hours) * (60000 * 60));
                    this.timer1.Elapsed += new System.Timers.ElapsedEventHandler(this.timer1_Elapsed);
                    this.timer1.Interval = intervalMilliseconds;
                    this.timer1.Enabled = true;
                    this.timer1.Start();
                }
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
            finally
            {
                xdoc = null;
            }
        }

        /// <summary>
        /// Fills dtEvents with the last three minutes of Security log events from the configured
        /// server over WMI, one row per event. Each row holds a 12-hour 'hh mm ss' time so that
        /// endPollDirectory can match a directory change to the account that made it. A failure is
        /// logged and leaves the table as it is at that point.
        /// </summary>
        public void GetEvents()
        {
            XmlDocument xdoc = null;
            String fileName = String.Empty;
            ManagementScope scope = null;
            ConnectionOptions options = null;
            ObjectQuery query = null;
            ManagementObjectCollection rccollection = null;
            ManagementObjectSearcher search = null;
           
            XmlNodeList xlist = null;
            try
            {
                fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.xml");
                xdoc = Driver.Decrypt(fileName, "CONFIG_KEY_USER", "CONFIG_KEY_PASSWORD");
                xlist = xdoc.GetElementsByTagName("Server");
                if (xlist != null)
                {
                    // Only the first Server element is read, and only when it has a Name
                    // attribute; otherwise the table is left untouched.
                    if (xlist[0].Attributes["Name"] != null)
                    {
                        Domain = xlist[0].Attributes["Domain"].InnerText;
                        if (Domain.Contains("."))
                        {
                            DomainDC = Domain.Substring(0, Domain.LastIndexOf("."));
                        }
                        String server = xlist[0].Attributes["Name"].InnerText;
                        // A Name other than this machine's, compared case-insensitively, means a
                        // remote WMI connection with the stored credentials, packet privacy and
                        // impersonation. A matching name uses the local namespace under the
                        // service's own identity.
                        if (server.ToUpper() != Environment.MachineName.ToUpper())
                        {
                            options = new ConnectionOptions();
                            options.Username = xlist[0].Attributes["User"].InnerText;
                            options.Password = xlist[0].Attributes["Pass"].Value;
                            options.Authority = "ntlmdomain:DOMAIN";
                            options.Authentication = AuthenticationLevel.PacketPrivacy;
                            options.Impersonation = ImpersonationLevel.Impersonate;

                            scope = new ManagementScope("\\\\" + server + "\\root\\CIMV2", options);
                        }
                        else
                        {
                            scope = new ManagementScope(@"\root\CIMV2");
                        }

                        // WMI datetime text for three minutes ago in UTC; the '-000' suffix is a
                        // zero-minute offset. At 14:05:30 UTC the time part is 140230.000000-000,
                        // so only events generated from 14:02:30 on are returned.
                        String tstr = (DateTime.UtcNow.AddMinutes(-3)).ToString("yyyyMMddHHmmss.000000-000");
                        // Only the Security log and these seven categories are queried. Every one
                        // of them is handled by one of the branches in the loop below.
                        query = new ObjectQuery("SELECT * FROM Win32_NTLogEvent WHERE LogFile = 'Security' AND (CategoryString='Directory Service Changes' OR CategoryString='Account Management' OR CategoryString='User Account Management' OR CategoryString='Directory Service Access' OR CategoryString='Security Group Management' OR CategoryString='Distribution Group Management' OR CategoryString='Computer Account Management') AND (TimeGenerated>='" + tstr + "')");

                        search = new ManagementObjectSearcher(scope, query);
                        // ReturnImmediately lets Get return before all results are gathered, so
                        // they are fetched while the loop enumerates. DirectRead limits the query
                        // to the Win32_NTLogEvent class itself.
                        search.Options.DirectRead = true;
                        search.Options.ReturnImmediately = true;
                        rccollection = search.Get();
                        // Rows from the previous read are dropped only after the query has been
                        // issued, so the table holds just this read's events.
                        dtEvents.Rows.Clear();

                        foreach (ManagementObject mo in rccollection)
                        {
                          
                            // Contains also catches 'User Account Management', 'Computer Account
                            // Management', 'Security Group Management' and 'Distribution Group
                            // Management'. The branches test disjoint categories, so each event
                            // adds at most one row.
                            if ((mo.Properties["CategoryString"].Value.ToString().Contains("Account Management")) || (mo.Properties["CategoryString"].Value.ToString().Contains("Group Management")))
                            {
                                
                                // A failure on one event, such as a missing insertion string or
                                // message label, is swallowed. The row is added last, so only that
                                // event is skipped.
                                try
                                {
                                    object[] rec = (object[])mo["InsertionStrings"];
                                    DataRow _newRow = dtEvents.NewRow();
                                    _newRow["EVENT_CODE"] = mo["EventIdentifier"].ToString();
                                    //INSERTION_STRINGS
                                    eveCode = Convert.ToInt32(mo["EventIdentifier"].ToString());
                                    // The first insertion string is used as the user name unless
                                    // it is empty or '-', in which case the second is used.
                                    if ((String.IsNullOrEmpty(rec[0].ToString())) || (rec[0].ToString() == "-"))
                                    {
                                        _newRow["USERNAME"] = rec[1].ToString();
                                    }
                                    else
                                    {
                                        _newRow["USERNAME"] = rec[0].ToString();
                                    }
                                    // The DATETIME set next is the local generation time as 'hh mm
                                    // ss' on a 12-hour clock without AM/PM, so 09:15:07 and
                                    // 21:15:07 both give '09 15 07'. endPollDirectory matches on
                                    // exactly this text.
                                    _newRow["TYPE"] = "USR";

                                    //Modify Time
                                    _newRow["DATETIME"] = ManagementDateTimeConverter.ToDateTime(mo.Properties["TimeGenerated"].Value.ToString()).ToString("hh mm ss");
                                    // The event's User property is preferred. When it is empty,
                                    // the modifier is cut out of the message text instead.
                                    if (!(string.IsNullOrEmpty(Convert.ToString(mo["User"]))))
                                    {
                                        _newRow["MODIFIED_BY"] = mo["User"].ToString();
                                    }
                                    //For Account Management and Group Management except Account Delete
                                    else
                                    {
                                        string accName = mo["Message"].ToString();
                                        // Starting at the first 'Account Name:' and dropping that
                                        // label, the text is cut before the first 'Account
                                        // Domain:' and trimmed. For example, '...Account
                                        // Name:\t\tadmin1\r\n\tAccount Domain:\tLAB...' yields
                                        // 'admin1'. A message without either label makes Substring
                                        // throw, and the event is skipped.
                                        accName = accName.Substring(accName.IndexOf("Account Name:")).Replace("Account Name:", "");
                                        accName = accName.Substring(0, accName.IndexOf("Account Domain:"));
                                        _newRow["MODIFIED_BY"] = accName.Trim();
                                    }
                                    // For event ID 4740 the second insertion string is stored as
                                    // the workstation. Other events store null, which the DataRow
                                    // keeps as DBNull and which reads back as an empty string.
                                    if (eveCode == 4740)
                                    {
                                        _newRow["WORKSTN_NAME"] = rec[1].ToString();
                                    }
                                    else
                                    {
                                        _newRow["WORKSTN_NAME"] = null;
                                    }
                                    dtEvents.Rows.Add(_newRow);
                                }
                                catch (Exception)
                                { }
                            }

                            // Directory Service Access events are split by whether the message
                            // concerns a groupPolicyContainer object.
                            if (mo.Properties["CategoryString"].Value.ToString() == "Directory Service Access")
                            {
                                if (mo["Message"].ToString().Contains("groupPolicyContainer"))
                                {
                                    /* Get GPO Details */
                                    try
                                    {
                                        // Fixed positions in the colon-split message are read:
                                        // piece 5 holds the acting user, cut at its first carriage
                                        // return, and piece 15 holds the object DN. A message with
                                        // fewer pieces throws, and the event is skipped.
                                        string[] array = mo["Message"].ToString().Split(':');
                                        string user = array[5];
                                        user = user.Trim();
                                        user = user.Substring(0, user.IndexOf('\r'));
                                        string gpoGUID = array[15];
                                        gpoGUID = gpoGUID.Trim();
                                        if (gpoGUID.Contains("\r"))
                                        {
                                            gpoGUID = gpoGUID.Substring(0, gpoGUID.IndexOf('\r'));
                                            // From text such as 'CN={AB12},CN=Policies,...' the
                                            // first comma-separated part keeps only what lies
                                            // between '{' and the last '}', giving 'AB12'. When
                                            // piece 15 has no carriage return it is stored trimmed
                                            // but otherwise as read.
                                            string[] array1 = gpoGUID.Split(',');
                                            gpoGUID = array1[0].Remove(0, (array1[0].IndexOf('{') + 1));
                                            gpoGUID = gpoGUID.Remove((gpoGUID.LastIndexOf('}')));
                                        }

                                        // GPO rows set GPONAME but no DATETIME, so the time
                                        // lookups in endPollDirectory never select them.
                                        DataRow dr = dtEvents.NewRow();
                                        dr["EVENT_CODE"] = mo["EventIdentifier"].ToString();
                                        dr["USERNAME"] = user;
                                        dr["TYPE"] = "USR";
                                        dr["GPONAME"] = gpoGUID;

                                        if (!(string.IsNullOrEmpty(Convert.ToString(mo["User"]))))
                                        {
                                            dr["MODIFIED_BY"] = mo["User"].ToString();
                                        }
                                        else
                                        {
                                            string accName = mo["Message"].ToString();
                                            accName = accName.Substring(accName.IndexOf("Account Name:")).Replace("Account Name:", "");
                                            accName = accName.Substring(0, accName.IndexOf("Account Domain:"));
                                            dr["MODIFIED_BY"] = accName.Trim();
                                        }

                                        dtEvents.Rows.Add(dr);
                                    }
                                    catch (Exception)
                                    {
                                    }

                                }
                                else
                                {
                                    // Other Directory Service Access events get the same fields as
                                    // account events, without the workstation column.
                                    try
                                    {
                                        object[] array = (object[])mo["InsertionStrings"];
                                        DataRow dr = dtEvents.NewRow();
                                        dr["EVENT_CODE"] = mo["EventIdentifier"].ToString();
                                        //INSERTION_STRINGS
                                        Convert.ToInt32(mo["EventIdentifier"].ToString());
                                        if ((String.IsNullOrEmpty(array[0].ToString())) || (array[0].ToString() == "-"))
                                        {
                                            dr["USERNAME"] = array[1].ToString();
                                        }
                                        else
                                        {
                                            dr["USERNAME"] = array[0].ToString();
                                        }
                                        dr["TYPE"] = "USR";
                                        //Modify Time
                                        dr["DATETIME"] = ManagementDateTimeConverter.ToDateTime(mo.Properties["TimeGenerated"].Value.ToString()).ToString("hh mm ss");
                                        if (!(string.IsNullOrEmpty(Convert.ToString(mo["User"]))))
                                        {
                                            dr["MODIFIED_BY"] = mo["User"].ToString();
                                        }
                                        else
                                        {
                                            string accName = mo["Message"].ToString();
                                            accName = accName.Substring(accName.IndexOf("Account Name:")).Replace("Account Name:", "");
                                            accName = accName.Substring(0, accName.IndexOf("Account Domain:"));
                                            dr["MODIFIED_BY"] = accName.Trim();
                                        }
                                        dtEvents.Rows.Add(dr);

                                    }
                                    catch (Exception)
                                    {}
                                }
                            }
                            if (mo.Properties["CategoryString"].Value.ToString() == "Directory Service Changes")
                            {
                                try
                                {
                                    object[] array= (object[])mo["InsertionStrings"];
                                    DataRow dr = dtEvents.NewRow();
                                    dr["EVENT_CODE"] = mo["EventIdentifier"].ToString();
                                    //INSERTION_STRINGS
                                    Convert.ToInt32(mo["EventIdentifier"].ToString());
                                    // The ninth insertion string is a DN, reduced by
                                    // GetCNNameFromDN to the lower-case value of its first RDN. If
                                    // it is empty or '-', the fourth string is used as it stands.
                                    if ((!String.IsNullOrEmpty(array[8].ToString())) && (array[8].ToString() != "-"))
                                    {
                                        dr["USERNAME"] = GetCNNameFromDN(array[8].ToString());
                                    }
                                    else
                                    {
                                        dr["USERNAME"] = array[3].ToString();
                                    }
                                    dr["TYPE"] = "USR";
                                    //Modify Time
                                    dr["DATETIME"] = ManagementDateTimeConverter.ToDateTime(mo.Properties["TimeGenerated"].Value.ToString()).ToString("hh mm ss");
                                    if (!(string.IsNullOrEmpty(Convert.ToString(mo["User"]))))
                                    {
                                        dr["MODIFIED_BY"] = mo["User"].ToString();
                                    }
                                    //For Directory Service Changes
                                    else
                                    {
                                        string accName = mo["Message"].ToString();
                                        accName = accName.Substring(accName.IndexOf("Account Name:")).Replace("Account Name:", "");
                                        accName = accName.Substring(0, accName.IndexOf("Account Domain:"));
                                        dr["MODIFIED_BY"] = accName.Trim();
                                    }
                                    dtEvents.Rows.Add(dr);
                                }
                                catch (Exception)
                                { }
                            }  
                            
                            // Each event object is disposed once it has been read. The searcher
                            // and collection are disposed in the finally.
                            if (mo != null)
                            {
                                mo.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                LogError.Publish(Ex);
            }
            finally
            {
                options = null;
                scope = null;
                query = null;

                if (search != null)
                {
                    search.Dispose();
                }

                if (rccollection != null)
                {
                    rccollection.Dispose();
                }

                xdoc = null;
                // Collect, WaitForPendingFinalizers, Collect runs the finalizers of the released
                // WMI objects before returning and then reclaims what those finalizers freed.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        /// <summary>
        /// Acts only in the minute when local time reads 10:21. It then builds a connection string
        /// from SqlConfig.xml and fills a DataSet with today's ADCN_EVENTS rows; at any other time
        /// it returns at once. The DataSet is released in the finally.
        /// </summary>
        public void DailyReport()
        {
            XmlDocument xdoc = null;
            DataSet ds = null;
            try
            {
                DateTime st = DateTime.Now;
                var currentTime = st.ToString("HH:mm");
                string reportDate = DateTime.Today.ToString("MM/dd/yyyy");
                if (currentTime == "10:21")
                {
                    String strConnStr = "";
                    string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlConfig.xml");
                    if (File.Exists(fileName))
                    {
                        //Decrypt the XML
                        xdoc = Decrypt(fileName, "CONFIG_KEY_USER", "CONFIG_KEY_PASSWORD");
                        XmlNodeList nodeList = xdoc.DocumentElement.GetElementsByTagName("SQL");
                        string server = nodeList[0].ChildNodes[0].InnerText;
                        // Encrypt is called right after the read and writes SqlConfig.xml back
                        // through WriteEncryptedXML, so the file ends up in that form whether or
                        // not it started there.
                        Encrypt(fileName, "CONFIG_KEY_USER", "CONFIG_KEY_PASSWORD");
                        // Child 1 is the SQL user. When it is non-empty, children 1 and 2 supply
                        // user and password for SQL authentication; otherwise Windows
                        // authentication is used. Child 5 picks the database. Any value other than
                        // the two tested leaves the string empty, and opening the connection fails
                        // into the catch.
                        if (nodeList[0].ChildNodes[1].InnerText != "")
                        {
                            if (nodeList[0].ChildNodes[5].InnerText == "ADMPro")
                            {
                                strConnStr = "Data Source=" + server + ";Initial Catalog=TORTATIA_AD_MANAGER_PRO;uid=" + nodeList[0].ChildNodes[1].InnerText + ";pwd=" + nodeList[0].ChildNodes[2].InnerText + ";Integrated Security=false;";
                            }
                            else if (nodeList[0].ChildNodes[5].InnerText == "ADReporter")
                            {
                                strConnStr = "Data Source=" + server + ";Initial Catalog=TORTATIA_AD_REPORTER;uid=" + nodeList[0].ChildNodes[1].InnerText + ";pwd=" + nodeList[0].ChildNodes[2].InnerText + ";Integrated Security=false;";
                            }
                        }
                        else
                        {
                            if (nodeList[0].ChildNodes[5].InnerText == "ADMPro")
                            {
                                strConnStr = "Data Source=" + server + ";Initial Catalog=TORTATIA_AD_MANAGER_PRO;Integrated Security=True";
                            }
                            else if (nodeList[0].ChildNodes[5].InnerText == "ADReporter")
                            {
                                strConnStr = "Data Source=" + server + ";Initial Catalog=TORTATIA_AD_REPORTER;Integrated Security=True";
                            }
                        }

                        SqlConnection con = new SqlConnection(strConnStr);
                        con.Open();
                        ds = new DataSet();
                        // CAST to DATE compares whole days. reportDate is passed as MM/dd/yyyy
                        // text, which the server converts to a date.
                        string query = @"SELECT * FROM ADCN_EVENTS  WHERE CAST(CHANGED_DATE_TIME AS DATE)=@changedDate";
                        // The adapter opens and closes its own connection from the same string.
                        // con is opened and closed separately around it.
                        SqlDataAdapter adapter = new SqlDataAdapter(query, strConnStr);
                        adapter.SelectCommand.Parameters.AddWithValue("@changedDate", reportDate);
                        adapter.Fill(ds);
                        con.Close();
                    }
                }
            }
            catch (Exception Ex)
            {
                LogError.Publish(Ex);
            }
            finally
            {
                xdoc = null;
                ds = null;
            }
        }

        /// <summary>
        /// Performs one poll step. It reloads config.xml into the fields that endPollDirectory
        /// reads, then sends one asynchronous DirSync search and returns without waiting. A config
        /// or connection error is logged and no request is sent, so the cookie is unchanged and the
        /// next tick asks again.
        /// </summary>
        public void run()
        {
            XmlDocument xdoc = null;
            String fileName = String.Empty;
            try
            {
                // TimeSpan text starts 'HH:mm:ss', so the first five characters give hour and
                // minute, for example '23:59'. A tick that lands in that minute uploads the audit
                // files before polling.
                String time = DateTime.Now.TimeOfDay.ToString().Substring(0, 5);
                if (time == "23:59")
                {
                    Save();
                }
                fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.xml");
                xdoc = Driver.Decrypt(fileName, "CONFIG_KEY_USER", "CONFIG_KEY_PASSWORD");
                XmlNodeList xlist = xdoc.GetElementsByTagName("Server");
                XmlNodeList emailNodes = xdoc.GetElementsByTagName("Email");
                // The mail settings go to the static Email class. The subject set below carries
                // the domain name.
                Email.SetupEmail(xdoc.GetElementsByTagName("Email"));
                String server = xlist[0].Attributes["Name"].InnerText;
                strDomainController = server;
                Domain = xlist[0].Attributes["Domain"].InnerText;
                Email.subject = "Mirevo AD Change Notifier - " + Domain + " Objects have changed";
                String sUsername = xlist[0].Attributes["User"].InnerText;
                strUsername = sUsername;
                String sPassword = xlist[0].Attributes["Pass"].InnerText;
                strPassword = sPassword;
                loginUser = xlist[0].Attributes["LogonUser"].InnerText;
                // Fourth child of the first Email element. 'YES' turns on the mail table in
                // endPollDirectory.
                EmailNotification = emailNodes[0].ChildNodes[3].InnerText;
                String defaultNamingContext = xlist[0].Attributes["DefContext"].InnerText;
                DefaultNamingContext = defaultNamingContext;
                if (Domain.Contains("."))
                {
                    DomainDC = Domain.Substring(0, Domain.LastIndexOf("."));
                }
                NetworkCredential ntCred = new NetworkCredential(sUsername, sPassword);

                // Each run sends its request on a connection of its own, handed to endPollDirectory
                // as the request's state; that callback ends the request on it and disposes it, so a
                // run that overlaps a pending request leaves that request alone.
                LdapConnection connect = new LdapConnection(server);
                connect.Credential = ntCred;
                connect.AutoBind = true;

                SearchRequest request = null;

                // objectClass=* matches every object, and the subtree scope covers the whole
                // naming context.
                request = new SearchRequest(defaultNamingContext, "(objectClass=*)", System.DirectoryServices.Protocols.SearchScope.Subtree, null);

                // At most 100,000 entries come back in one response.
                request.SizeLimit = 100000;

                // IncrementalValues makes the server return only the changed values of
                // multi-valued attributes rather than all of them. The cookie, null on the first
                // call, says where the previous sync ended.
                request.Controls.Add(new DirSyncRequestControl(cookie, System.DirectoryServices.Protocols.DirectorySynchronizationOptions.IncrementalValues));

                // With the one-day timeout and NoPartialResultSupport, the callback receives the
                // whole response once. Errors in the request surface from EndSendRequest inside
                // endPollDirectory.
                connect.BeginSendRequest(request, TimeSpan.FromDays(1), PartialResultProcessing.NoPartialResultSupport, new AsyncCallback(this.endPollDirectory), connect);
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
            finally
            {
                xdoc = null;
            }
        }

        /// <summary>
        /// A tick polls only when config.xml exists in the service folder and TrialCheck returns
        /// true; otherwise it does nothing.
        /// </summary>
        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.xml")))
                {
                    if (TrialCheck())
                    {
                        run();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }

        /// <summary>
        /// Uploads the pending audit log files on the interval set from SqlConfig.xml. Errors are
        /// logged so the timer keeps running.
        /// </summary>
        private void timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                Save();
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }

        #region Internal Rule Methods

        /// <summary>
        /// Adds the create, modify and delete switches of the first well-known container whose DN,
        /// followed by the domain root, occurs in strDN. Flags are only ever set to true, so they
        /// combine with those the caller set from the object type. For example, with root
        /// 'DC=lab,DC=local', 'CN=u1,CN=Users,DC=lab,DC=local' contains 'CN=Users,DC=lab,DC=local'
        /// and takes the Users row. A DN under an OU matches none and changes nothing.
        /// </summary>
        private void ConatainerAuditSettings(ref Boolean boolCreate, ref Boolean boolModify, ref Boolean boolDelete, DataTable dtSettings, string strDN)
        {
            DataRow[] _drDomainSettings = null;
            // Containers are tested in this order and the first hit returns. If settings.xml has
            // no row with that OBJECT_NAME, the [0] lookup throws and the caller's catch skips the
            // entry.
            if (strDN.Contains("CN=Builtin," + DefaultNamingContext))
            {
                _drDomainSettings = dtSettings.Select("OBJECT_NAME = 'Builtin'");
                if (_drDomainSettings[0]["IS_CRT_ENABLED"].ToString() == "Y")
                {
                    boolCreate = true;
                }
                if (_drDomainSettings[0]["IS_MDY_ENABLED"].ToString() == "Y")
                {
                    boolModify = true;
                }
                if (_drDomainSettings[0]["IS_DEL_ENABLED"].ToString() == "Y")
                {
                    boolDelete = true;
                }
                return;
            }
            if (strDN.Contains("CN=Computers," + DefaultNamingContext))
            {
                _drDomainSettings = dtSettings.Select("OBJECT_NAME = 'Computers'");
                if (_drDomainSettings[0]["IS_CRT_ENABLED"].ToString() == "Y")
                {
                    boolCreate = true;
                }
                if (_drDomainSettings[0]["IS_MDY_ENABLED"].ToString() == "Y")
                {
                    boolModify = true;
                }
                if (_drDomainSettings[0]["IS_DEL_ENABLED"].ToString() == "Y")
                {
                    boolDelete = true;
                }
                return;
            }
            if (strDN.Contains("CN=ForeginSecurityPrincipals," + DefaultNamingContext))
            {
                _drDomainSettings = dtSettings.Select("OBJECT_NAME = 'ForeginSecurityPrincipals'");
                if (_drDomainSettings[0]["IS_CRT_ENABLED"].ToString() == "Y")
                {
                    boolCreate = true;
                }
                if (_drDomainSettings[0]["IS_MDY_ENABLED"].ToString() == "Y")
                {
                    boolModify = true;
                }
                if (_drDomainSettings[0]["IS_DEL_ENABLED"].ToString() == "Y")
                {
                    boolDelete = true;
                }
                return;
            }
            if (strDN.Contains("CN=LostAndFound," + DefaultNamingContext))
            {
                _drDomainSettings = dtSettings.Select("OBJECT_NAME = 'LostAndFound'");
                if (_drDomainSettings[0]["IS_CRT_ENABLED"].ToString() == "Y")
                {
                    boolCreate = true;
                }
                if (_drDomainSettings[0]["IS_MDY_ENABLED"].ToString() == "Y")
                {
                    boolModify = true;
                }
                if (_drDomainSettings[0]["IS_DEL_ENABLED"].ToString() == "Y")
                {
                    boolDelete = true;
                }
                return;
            }
            if (strDN.Contains("CN=Microsoft Exchange System Objects," + DefaultNamingContext))
            {
                _drDomainSettings = dtSettings.Select("OBJECT_NAME = 'Microsoft Exchange System Objects'");
                if (_drDomainSettings[0]["IS_CRT_ENABLED"].ToString() == "Y")
                {
                    boolCreate = true;
                }
                if (_drDomainSettings[0]["IS_MDY_ENABLED"].ToString() == "Y")
                {
                    boolModify = true;
                }
                if (_drDomainSettings[0]["IS_DEL_ENABLED"].ToString() == "Y")
                {
                    boolDelete = true;
                }
                return;
            }
            if (strDN.Contains("CN=NTDS Quotas," + DefaultNamingContext))
            {
                _drDomainSettings = dtSettings.Select("OBJECT_NAME = 'NTDS Quotas'");
                if (_drDomainSettings[0]["IS_CRT_ENABLED"].ToString() == "Y")
                {
                    boolCreate = true;
                }
                if (_drDomainSettings[0]["IS_MDY_ENABLED"].ToString() == "Y")
                {
                    boolModify = true;
                }
                if (_drDomainSettings[0]["IS_DEL_ENABLED"].ToString() == "Y")
                {
                    boolDelete = true;
                }
                return;
            }
            if (strDN.Contains("CN=Program Data," + DefaultNamingContext))
            {
                _drDomainSettings = dtSettings.Select("OBJECT_NAME = 'Program Data'");
                if (_drDomainSettings[0]["IS_CRT_ENABLED"].ToString() == "Y")
                {
                    boolCreate = true;
                }
                if (_drDomainSettings[0]["IS_MDY_ENABLED"].ToString() == "Y")
                {
                    boolModify = true;
                }
                if (_drDomainSettings[0]["IS_DEL_ENABLED"].ToString() == "Y")
                {
                    boolDelete = true;
                }
                return;
            }
            // Contains also matches objects nested deeper, such as those under
            // CN=Policies,CN=System. AuditSettings does not call this method for
            // groupPolicyContainer.
            if (strDN.Contains("CN=System," + DefaultNamingContext))
            {
                _drDomainSettings = dtSettings.Select("OBJECT_NAME = 'System'");
                if (_drDomainSettings[0]["IS_CRT_ENABLED"].ToString() == "Y")
                {
                    boolCreate = true;
                }
                if (_drDomainSettings[0]["IS_MDY_ENABLED"].ToString() == "Y")
                {
                    boolModify = true;
                }
                if (_drDomainSettings[0]["IS_DEL_ENABLED"].ToString() == "Y")
                {
                    boolDelete = true;
                }
                return;
            }
            if (strDN.Contains("CN=Users," + DefaultNamingContext))
            {
                _drDomainSettings = dtSettings.Select("OBJECT_NAME = 'Users'");
                if (_drDomainSettings[0]["IS_CRT_ENABLED"].ToString() == "Y")
                {
                    boolCreate = true;
                }
                if (_drDomainSettings[0]["IS_MDY_ENABLED"].ToString() == "Y")
                {
                    boolModify = true;
                }
                if (_drDomainSettings[0]["IS_DEL_ENABLED"].ToString() == "Y")
                {
                    boolDelete = true;
                }
                return;
            }
        }

        /// <summary>
        /// Sets the three flags from the settings row for the object class. For each listed class
        /// except groupPolicyContainer it then adds the container switches for strDN. 'container'
        /// uses only the container switches. Any class not listed turns all three flags on, except
        /// dnsNode, which leaves them as passed in; the callers here pass them in as false.
        /// </summary>
        private void AuditSettings(ref Boolean boolCreate, ref Boolean boolModify, ref Boolean boolDelete, String Objectclass, string strDN, DataTable dtSettings)
        {
            DataRow[] _drDomainSettings = null;
            // Class names are compared in lower case, so 'organizationalUnit' becomes
            // 'organizationalunit'. Settings row names differ from class names, for example
            // 'Organisational Unit', 'Shared Folders' and 'Shared Printers'.
            switch (Objectclass.ToLower())
            {
                case "user":

                    _drDomainSettings = dtSettings.Select("OBJECT_NAME = 'User'");

                    if (_drDomainSettings[0]["IS_CRT_ENABLED"].ToString() == "Y")
                    {
                        boolCreate = true;
                    }
                    if (_drDomainSettings[0]["IS_MDY_ENABLED"].ToString() == "Y")
                    {
                        boolModify = true;
                    }
                    if (_drDomainSettings[0]["IS_DEL_ENABLED"].ToString() == "Y")
                    {
                        boolDelete = true;
                    }

                    ConatainerAuditSettings(ref boolCreate, ref boolModify, ref boolDelete, dtSettings, strDN);
                    break;

                case "computer":

                    _drDomainSettings = dtSettings.Select("OBJECT_NAME = 'Computer'");

                    if (_drDomainSettings[0]["IS_CRT_ENABLED"].ToString() == "Y")
                    {
                        boolCreate = true;
                    }
                    if (_drDomainSettings[0]["IS_MDY_ENABLED"].ToString() == "Y")
                    {
                        boolModify = true;
                    }
                    if (_drDomainSettings[0]["IS_DEL_ENABLED"].ToString() == "Y")
                    {
                        boolDelete = true;
                    }

                    ConatainerAuditSettings(ref boolCreate, ref boolModify, ref boolDelete, dtSettings, strDN);
                    break;

                case "group":

                    _drDomainSettings = dtSettings.Select("OBJECT_NAME = 'Group'");

                    if (_drDomainSettings[0]["IS_CRT_ENABLED"].ToString() == "Y")
                    {
                        boolCreate = true;
                    }
                    if (_drDomainSettings[0]["IS_MDY_ENABLED"].ToString() == "Y")
                    {
                        boolModify = true;
                    }
                    if (_drDomainSettings[0]["IS_DEL_ENABLED"].ToString() == "Y")
                    {
                        boolDelete = true;
                    }

                    ConatainerAuditSettings(ref boolCreate, ref boolModify, ref boolDelete, dtSettings, strDN);
                    break;

                case "organizationalunit":

                    _drDomainSettings = dtSettings.Select("OBJECT_NAME = 'Organisational Unit'");

                    if (_drDomainSettings[0]["IS_CRT_ENABLED"].ToString() == "Y")
                    {
                        boolCreate = true;
                    }
                    if (_drDomainSettings[0]["IS_MDY_ENABLED"].ToString() == "Y")
                    {
                        boolModify = true;
                    }
                    if (_drDomainSettings[0]["IS_DEL_ENABLED"].ToString() == "Y")
                    {
                        boolDelete = true;
                    }

                    ConatainerAuditSettings(ref boolCreate, ref boolModify, ref boolDelete, dtSettings, strDN);
                    break;

                case "contact":

                    _drDomainSettings = dtSettings.Select("OBJECT_NAME = 'Contact'");

                    if (_drDomainSettings[0]["IS_CRT_ENABLED"].ToString() == "Y")
                    {
                        boolCreate = true;
                    }
                    if (_drDomainSettings[0]["IS_MDY_ENABLED"].ToString() == "Y")
                    {
                        boolModify = true;
                    }
                    if (_drDomainSettings[0]["IS_DEL_ENABLED"].ToString() == "Y")
                    {
                        boolDelete = true;
                    }

                    ConatainerAuditSettings(ref boolCreate, ref boolModify, ref boolDelete, dtSettings, strDN);
                    break;

                case "container":
                    ConatainerAuditSettings(ref boolCreate, ref boolModify, ref boolDelete, dtSettings, strDN);
                    break;

                case "grouppolicycontainer":

                    _drDomainSettings = dtSettings.Select("OBJECT_NAME = 'GPO'");

                    if (_drDomainSettings[0]["IS_CRT_ENABLED"].ToString() == "Y")
                    {
                        boolCreate = true;
                    }
                    if (_drDomainSettings[0]["IS_MDY_ENABLED"].ToString() == "Y")
                    {
                        boolModify = true;
                    }
                    if (_drDomainSettings[0]["IS_DEL_ENABLED"].ToString() == "Y")
                    {
                        boolDelete = true;
                    }

                    break;

                case "volume":

                    _drDomainSettings = dtSettings.Select("OBJECT_NAME = 'Shared Folders'");

                    if (_drDomainSettings[0]["IS_CRT_ENABLED"].ToString() == "Y")
                    {
                        boolCreate = true;
                    }
                    if (_drDomainSettings[0]["IS_MDY_ENABLED"].ToString() == "Y")
                    {
                        boolModify = true;
                    }
                    if (_drDomainSettings[0]["IS_DEL_ENABLED"].ToString() == "Y")
                    {
                        boolDelete = true;
                    }

                    ConatainerAuditSettings(ref boolCreate, ref boolModify, ref boolDelete, dtSettings, strDN);
                    break;

                case "printqueue":

                    _drDomainSettings = dtSettings.Select("OBJECT_NAME = 'Shared Printers'");

                    if (_drDomainSettings[0]["IS_CRT_ENABLED"].ToString() == "Y")
                    {
                        boolCreate = true;
                    }
                    if (_drDomainSettings[0]["IS_MDY_ENABLED"].ToString() == "Y")
                    {
                        boolModify = true;
                    }
                    if (_drDomainSettings[0]["IS_DEL_ENABLED"].ToString() == "Y")
                    {
                        boolDelete = true;
                    }

                    ConatainerAuditSettings(ref boolCreate, ref boolModify, ref boolDelete, dtSettings, strDN);
                    break;

                default:
                    // With every flag left false, a dnsNode change produces no ADD, MODIFY or
                    // DELETE row.
                    if (Objectclass.ToLower() != "dnsnode")
                    {
                        boolCreate = true;
                        boolModify = true;
                        boolDelete = true;
                    }
                    break;
            }
        }
       
        /// <summary>
        /// Completes one DirSync request and stores the new cookie. While the start-up backlog is
        /// being read it chains another run. Once doAudit is set, it turns each returned entry into
        /// a mail row and an audit log line. The rules file is loaded before the response is ended.
        /// </summary>
        public void endPollDirectory(IAsyncResult asyncResult)
        {
            XmlDocument xdoc = new XmlDocument();
            String path = String.Empty;
            // The connection that run sent this request on.
            LdapConnection connect = (LdapConnection)asyncResult.AsyncState;

            SearchResponse result = null;
            try
            {
                // A null XmlResolver stops Load from fetching any external DTD or entity that the
                // rules file refers to.
                xdoc.XmlResolver = null;
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Rules_Settings.xml");
                xdoc.Load(path);
                // A load error is logged by the catch below and the response is left unread, so
                // the cookie stays and the next poll asks for the same changes.
                Boolean lockAllrules = Convert.ToBoolean(xdoc.SelectSingleNode("/SET_RULES/DOMAIN_RULES/DISABLE_RULES").InnerText);

                result = (SearchResponse)connect.EndSendRequest(asyncResult);

                // The DirSync response control carries the cookie. Storing it before run is called
                // below makes the chained request continue after this batch rather than repeat it.
                foreach (DirectoryControl control in result.Controls)
                {

                    DirSyncResponseControl dirSyncControl = control as DirSyncResponseControl;

                    if (dirSyncControl != null)
                    {
                        cookie = dirSyncControl.Cookie;
                    }
                }

                // An empty response ends the start-up catch-up, and from then on non-empty
                // responses are audited. Before that, a non-empty response calls run at once, so
                // the backlog is paged through without waiting for the timer.
                if (result.Entries.Count == 0)
                {
                    doAudit = true;
                }
                else if (!doAudit)
                {
                    run();
                }

                #region Audit

                if (doAudit && result.Entries.Count > 0)
                {
                    String modifiedby = String.Empty;
                    Boolean changenotification = false;
                    StringBuilder sbMail = null, sbModify = null;
                    DataTable dtEvents = null, dtSettings = null;
                    Boolean boolCreate = false, boolModify = false, boolDelete = false;
                    String action = String.Empty, timefilter = String.Empty;
                    string changeType = string.Empty;
                    DirectoryEntry pUFRoot = null;
                    Utils utils = null;
                    StringBuilder SAddModify = null, sDelete = null;
                    SearchResultCollection collection = null;
                    string defaultName = string.Empty;

                    try
                    {
                        sbMail = new StringBuilder();
                        // The ADEvents getter reads recent events if the table is empty. This
                        // batch matches against the copy, and the field's rows are cleared so the
                        // next batch reads afresh. The local dtEvents hides the field, hence the
                        // this. on the next line.
                        dtEvents = ADEvents.Copy();
                        this.dtEvents.Rows.Clear();
                        // settings.xml is read again for each batch, so edits take effect on the
                        // next response.
                        dtSettings = Audit_Settings_Xml;
                        // Fallback modifier when no event row has a change's time; DomainDC 'lab'
                        // gives 'LAB\System'.
                        defaultName = DomainDC.ToUpper() + "\\System";
                        // The rules decide for each change whether it is mailed; every change
                        // starts from the switch that config.xml gives for the batch.
                        String configuredNotification = EmailNotification;
                        if (EmailNotification == "YES")
                        {
                            // Header row of the seven-column table. Every data row must keep this
                            // order: name, path, type, change type, time, details, modifier.
                            sbMail.Append("<TABLE BORDER='2' ALIGN='CENTER' CELLSPACING='0' STYLE='border: 1px solid #d9e6f7;'>");
                            sbMail.Append("<TR>");
                            sbMail.Append("<td colspan='7' style='background-color: #2983CB; font-family: Verdana, Arial, Helvetica, sans-serif;font-size: 13px; color: #FFFFFF'><strong>Active Directory Change Report</strong><br />Summary:</td>");
                            sbMail.Append("</TR>");
                            sbMail.Append("<TR>");
                            sbMail.Append("<TD ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#E3EDF8' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: bold;color: #314973;' >Object Name");
                            sbMail.Append("</TD>");
                            sbMail.Append("<TD ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#E3EDF8' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: bold;color: #314973;' >Object Path");
                            sbMail.Append("</TD>");
                            sbMail.Append("<TD ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#E3EDF8' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: bold;color: #314973;' >Object Type");
                            sbMail.Append("</TD>");
                            sbMail.Append("<TD ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#E3EDF8' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: bold;color: #314973;' >Change Type");
                            sbMail.Append("</TD>");
                            sbMail.Append("<TD ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#E3EDF8' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: bold;color: #314973;' >Change Date and Time");
                            sbMail.Append("</TD>");
                            sbMail.Append("<TD ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#E3EDF8' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: bold;color: #314973;' >Changed Details");
                            sbMail.Append("</TD>");
                            sbMail.Append("<TD ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#E3EDF8' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: bold;color: #314973;' >Changed By");
                            sbMail.Append("</TD>");
                            sbMail.Append("</TR>");
                        }
                        foreach (SearchResultEntry entry in result.Entries)
                        {
                            // Flags, mail switch and per-entry strings are reset for every entry,
                            // so one entry's rule outcome cannot carry into the next.
                            boolCreate = false; boolModify = false; boolDelete = false;
                            EmailNotification = configuredNotification;
                            action = String.Empty; changeType = string.Empty; timefilter = string.Empty;
                            String propertyName = String.Empty;
                            String gpoDisplayName = String.Empty;
                            Boolean isLockedOut = false;
                            try
                            {
                                utils = new Utils();
                                SAddModify = new StringBuilder();
                                sDelete = new StringBuilder();

                                // Live entries are bound by their own DN on the configured
                                // controller. Deleted ones bind to the Deleted Objects container
                                // of the domain root and are searched for below.
                                if (!entry.Attributes.Contains("isDeleted"))
                                {
                                    pUFRoot = new DirectoryEntry("LDAP://" + strDomainController + "/" + entry.DistinguishedName, DomainDC + "\\" + strUsername, strPassword);
                                }
                                else
                                {
                                    // Secure authenticates with the given credentials, and
                                    // FastBind skips reading the object's class when binding.
                                    pUFRoot = new DirectoryEntry("LDAP://" + strDomainController + "/cn=Deleted Objects," + DefaultNamingContext, DomainDC + "\\" + strUsername, strPassword, AuthenticationTypes.Secure | AuthenticationTypes.FastBind);
                                }

                                if (!entry.Attributes.Contains("isDeleted"))
                                {
                                    // The last objectclass value is taken as the type, so a list
                                    // ending top, person, organizationalPerson, user, computer
                                    // gives 'computer'.
                                    action = pUFRoot.Properties["objectclass"][pUFRoot.Properties["objectclass"].Count - 1].ToString();
                                    if (action == "groupPolicyContainer")
                                    {
                                        /*For Group Policy Editor */
                                        string gpodn = entry.DistinguishedName;
                                        string[] gpoarry = gpodn.Split(',');
                                        string gpo = gpoarry[0];
                                        // For a first RDN 'CN={AB12}' the start index is 3 and the
                                        // length 9 - 3 = 6, giving '{AB12}' with its braces. The
                                        // cn filter below uses that form.
                                        string gpoGUID = gpo.Substring(gpo.IndexOf("=") + 1, gpo.Length - 3);
                                        DirectorySearcher gpoSearcher = new DirectorySearcher(pUFRoot);
                                        gpoSearcher.Filter = "(&(objectClass=groupPolicyContainer)(cn=" + gpoGUID + "))";
                                        gpoSearcher.PropertiesToLoad.AddRange(new string[] { "displayname" });
                                        // If FindOne finds nothing, reading rslt throws and the
                                        // catch skips this entry.
                                        SearchResult rslt = gpoSearcher.FindOne();
                                        foreach (String name_prop in rslt.Properties.PropertyNames)
                                        {
                                            foreach (Object value in rslt.Properties[name_prop])
                                            {
                                                propertyName = name_prop;
                                                if (propertyName == "displayname")
                                                {
                                                    gpoDisplayName = value.ToString();
                                                }
                                            }
                                        }
                                    }

                                    // The flags must be set before the branch below chooses
                                    // between ADD and MODIFY.
                                    AuditSettings(ref boolCreate, ref boolModify, ref boolDelete, action, entry.DistinguishedName, dtSettings);
                                    SAddModify.Append("<TR>");

                                    String objectName = utils.ModifiedPath(pUFRoot.Path);
                                    String changedDetails = utils.ChangedDetails(entry, pUFRoot).ToString();

                                    if (action == "groupPolicyContainer")
                                    {
                                        SAddModify.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'>" + objectName + "<br/><b>GPO Name: </b>" + gpoDisplayName);
                                    }
                                    else
                                    {
                                        SAddModify.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'>" + objectName);
                                    }
                                    SAddModify.Append("</TD>");
                                    SAddModify.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'>" + entry.DistinguishedName);
                                    SAddModify.Append("</TD>");
                                    if (pUFRoot.Properties["objectclass"].Value != null)
                                    {
                                        SAddModify.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'>" + action);
                                        SAddModify.Append("</TD>");
                                    }

                                    DateTime whenchanged = Convert.ToDateTime(pUFRoot.Properties["whenchanged"].Value.ToString());
                                    DateTime mDatetime = whenchanged.ToLocalTime();
                                    whenchanged = Convert.ToDateTime(pUFRoot.Properties["whencreated"].Value.ToString());
                                    DateTime cDatetime = whenchanged.ToLocalTime();
                                    // whenChanged and whenCreated are read through their text
                                    // forms and converted to local time. For example, created
                                    // 10:00:00 and changed 10:00:20 gives 20 s, counted as an add;
                                    // changed 10:05:00 gives 300 s, a modify.
                                    TimeSpan timeDifference = mDatetime - cDatetime;

                                    // The MODIFY branch is the else of this 30-second test, not of
                                    // boolCreate, so an add with the create switch off produces no
                                    // row at all.
                                    if (timeDifference.TotalSeconds <= 30)
                                    {
                                        if (boolCreate)
                                        {
                                            SAddModify.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: Red;'>ADD");
                                            SAddModify.Append("</TD>");
                                            changeType = "ADD";
                                            SAddModify.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'>" + mDatetime.ToString());
                                            SAddModify.Append("</TD>");
                                            SAddModify.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'>" + utils.SpecialCaseAttr(entry, pUFRoot).ToString());
                                            SAddModify.Append("</TD>");

                                            // Every class gets the same DATETIME filter, built
                                            // from the change time in the 12-hour 'hh mm ss' form
                                            // used for event rows.
                                            switch (action.ToUpper())
                                            {
                                                case "GROUPPOLICYCONTAINER":
                                                case "GROUP":
                                                case "USER":
                                                case "COMPUTER":
                                                    timefilter = "DATETIME='" + mDatetime.ToString("hh mm ss") + "'";
                                                    break;
                                                default:
                                                    timefilter = "DATETIME='" + mDatetime.ToString("hh mm ss") + "'";
                                                    break;
                                            }
                                            // The first event row with exactly that time supplies
                                            // the modifier. With no such row, defaultName is used.
                                            DataRow[] _entry = dtEvents.Select(timefilter);
                                            modifiedby = (_entry.Length.ToString() == "0") ? defaultName : _entry[0]["MODIFIED_BY"].ToString();

                                            SAddModify.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'>" + modifiedby);
                                            SAddModify.Append("</TD>");
                                            SAddModify.Append("</TR>");
                                            #region Change Notification Rule
                                            // RULE1 is a comma-separated list of modifiers whose
                                            // changes send no mail.
                                            if (!lockAllrules)
                                            {
                                                // Names are compared exactly, case and spaces
                                                // included. 'LAB\a1, LAB\a2' splits into 'LAB\a1'
                                                // and ' LAB\a2', so a change by 'LAB\a2' is still
                                                // mailed.
                                                String rule1 = xdoc.SelectSingleNode("/SET_RULES/DOMAIN_RULES/RULE1").InnerText;
                                                String[] users = null;
                                                users = rule1.Split(',');
                                                foreach (String user in users)
                                                {
                                                    if (user == modifiedby)
                                                    {
                                                        EmailNotification = "NO";
                                                    }
                                                }
                                            }
                                            #endregion
                                            // A row goes into the mail only if the switch still
                                            // reads 'YES' after the rules, and that marks the
                                            // batch for sending.
                                            if (EmailNotification == "YES")
                                            {
                                                sbMail.Append(SAddModify.ToString());
                                                changenotification = true;
                                            }
                                        }
                                    }
                                    else if (boolModify && !(entry.Attributes.Contains("lastLogonTimeStamp")))
                                    {
                                        SAddModify.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: Green;'>MODIFY");
                                        SAddModify.Append("</TD>");
                                        changeType = "MODIFY";
                                        SAddModify.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'>" + mDatetime.ToString());
                                        SAddModify.Append("</TD>");

                                        timefilter = "DATETIME='" + mDatetime.ToString("hh mm ss") + "'";
                                        DataRow[] _arrUser = dtEvents.Select(timefilter);
                                        // The workstation comes from the first event row with the
                                        // same time. Only 4740 rows carry one.
                                        workstn_name = (_arrUser.Length.ToString() == "0") ? null : _arrUser[0]["WORKSTN_NAME"].ToString();
                                        if (!string.IsNullOrEmpty(workstn_name))
                                        {
                                            SAddModify.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'>" + utils.SpecialCaseAttr(entry, pUFRoot).ToString() + "<br/><b>Work station: </b>" + workstn_name);
                                        }
                                        else
                                        {
                                            SAddModify.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'>" + utils.SpecialCaseAttr(entry, pUFRoot).ToString());
                                        }
                                        SAddModify.Append("</TD>");

                                        switch (action.ToUpper())
                                        {
                                            case "GROUPPOLICYCONTAINER":
                                            case "USER":
                                            case "GROUP":
                                            case "COMPUTER":
                                                timefilter = "DATETIME='" + mDatetime.ToString("hh mm ss") + "'";
                                                break;
                                            default:
                                                timefilter = "DATETIME='" + mDatetime.ToString("hh mm ss") + "'";
                                                break;
                                        }
                                        DataRow[] _entry1 = dtEvents.Select(timefilter);
                                        // Same modifier lookup as for adds, with defaultName when
                                        // no event row has this time.
                                        modifiedby = (_entry1.Length.ToString() == "0") ? defaultName : _entry1[0]["MODIFIED_BY"].ToString();

                                        SAddModify.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'>" + modifiedby);
                                        SAddModify.Append("</TD>");
                                        SAddModify.Append("</TR>");
                                        #region Change Notification Rule
                                        // Rules apply only when DISABLE_RULES is false; otherwise
                                        // the configured switch alone decides.
                                        if (!lockAllrules)
                                        {
                                            // A user change is mailed as configured unless the
                                            // user is locked out, meaning lockoutTime is 1 or
                                            // more. A locked-out user is mailed only when its
                                            // sAMAccountName appears in RULE2. With RULE2 'u1,u2',
                                            // 'u2' gives YES and 'u3' gives NO.
                                            if (action.ToUpper() == "USER")
                                            {
                                                String userName = pUFRoot.Properties["sAMAccountName"].Value.ToString();
                                                DirectorySearcher lockedUsers = new DirectorySearcher(pUFRoot);
                                                lockedUsers.Filter = "(&(&(&(objectCategory=person)(objectClass=user)(lockoutTime>=1)(sAMAccountName=" + userName + "))))";
                                                SearchResultCollection allResults = lockedUsers.FindAll();
                                                if (allResults.Count > 0)
                                                {
                                                    isLockedOut = true;
                                                }
                                                if (isLockedOut)
                                                {
                                                    List<string> matchingNames = new List<string>();
                                                    String rule2 = xdoc.SelectSingleNode("/SET_RULES/DOMAIN_RULES/RULE2").InnerText;
                                                    String[] users1 = null;

                                                    users1 = rule2.Split(',');
                                                    // Each non-matching name sets NO, and any match sets
                                                    // YES after the loop, so the result depends only on
                                                    // whether the name is listed.
                                                    for (int i = 0; i < users1.Length; i++)
                                                    {
                                                        if (users1[i] == userName)
                                                        {
                                                            matchingNames.Add(users1[i]);
                                                        }
                                                        else
                                                        {
                                                            EmailNotification = "NO";
                                                        }

                                                    }
                                                    if (matchingNames.Count > 0)
                                                    {
                                                        EmailNotification = "YES";
                                                    }
                                                }

                                            }
                                            else if (action.ToUpper() == "GROUP")
                                            {
                                                // A group change turns the mail switch on even when
                                                // config.xml has it off. The mail is sent only when
                                                // the batch switch is 'YES', so this matters only
                                                // for those batches. When the static
                                                // Utils.grp_member flag is set, the group's
                                                // sAMAccountName must appear in RULE3 or RULE4 for
                                                // the change to be mailed.
                                                Boolean grpmember = Utils.grp_member;
                                                EmailNotification = "YES";
                                                if (grpmember)
                                                {
                                                    String userName = pUFRoot.Properties["sAMAccountName"].Value.ToString();
                                                    List<string> matchingNames = new List<string>();

                                                    String rule3 = xdoc.SelectSingleNode("/SET_RULES/DOMAIN_RULES/RULE3").InnerText;

                                                    String[] users = null;
                                                    users = rule3.Split(',');
                                                    String rule4 = xdoc.SelectSingleNode("/SET_RULES/DOMAIN_RULES/RULE4").InnerText;
                                                    // The two lists are joined with a comma and searched
                                                    // as one list, so 'g1' and 'g2,g3' give 'g1,g2,g3'.
                                                    String final = rule3 + "," + rule4;
                                                    String[] users1 = null;
                                                    users1 = final.Split(',');
                                                    for (int i = 0; i < users1.Length; i++)
                                                    {
                                                        if (users1[i] == userName)
                                                        {
                                                            matchingNames.Add(users1[i]);

                                                        }
                                                        else
                                                        {
                                                            EmailNotification = "NO";
                                                        }
                                                    }
                                                    if (matchingNames.Count > 0)
                                                    {
                                                        EmailNotification = "YES";
                                                    }
                                                }
                                            }
                                        }
                                        #endregion
                                        if (EmailNotification == "YES")
                                        {
                                            sbMail.Append(SAddModify.ToString());
                                            changenotification = true;
                                        }
                                    }

                                    // An empty changeType means this entry produced no row, so
                                    // nothing is logged.
                                    if (changeType != "")
                                    {

                                        // GPO log lines add the display name to the type. Lock-out
                                        // lines add the workstation to the details and then clear
                                        // workstn_name. All other lines log the type as it is.
                                        if (action == "groupPolicyContainer")
                                        {
                                            AuditLogger.AddLog(mDatetime.ToString(), pUFRoot.Properties["objectclass"][pUFRoot.Properties["objectclass"].Count - 1].ToString() + " GPO Name: " + gpoDisplayName, changeType, objectName, changedDetails, modifiedby);
                                        }
                                        else if (isLockedOut)
                                        {
                                            AuditLogger.AddLog(mDatetime.ToString(), pUFRoot.Properties["objectclass"][pUFRoot.Properties["objectclass"].Count - 1].ToString(), changeType, objectName, changedDetails + "Work station: " + workstn_name, modifiedby);
                                            workstn_name = "";
                                        }
                                        else
                                        {
                                            AuditLogger.AddLog(mDatetime.ToString(), pUFRoot.Properties["objectclass"][pUFRoot.Properties["objectclass"].Count - 1].ToString(), changeType, objectName, changedDetails, modifiedby);
                                        }
                                    }
                                }
                                else
                                {

                                    // For a deleted entry, tombstones directly under Deleted
                                    // Objects are listed with Tombstone set so deleted objects are
                                    // returned. The one whose DN equals the entry's, ignoring
                                    // case, is reported.
                                    using (DirectorySearcher search = new DirectorySearcher(pUFRoot))
                                    {
                                        // Only tombstones changed in the last 60 minutes, measured
                                        // in UTC, are returned. A deletion older than that finds
                                        // no match and is not reported.
                                        search.Filter = "(&(objectClass=*)(isDeleted=TRUE)(whenChanged>=" + utils.ToADDateString(DateTime.UtcNow.AddMinutes(-60)) + "))";

                                        search.PropertiesToLoad.AddRange(new string[] { "objectclass", "whenchanged", "distinguishedname", "lastknownparent", "samaccountname", "Name" });
                                        search.SearchScope = System.DirectoryServices.SearchScope.OneLevel;
                                        search.Tombstone = true;
                                        collection = search.FindAll();
                                        foreach (SearchResult tombstone in search.FindAll())
                                        {
                                            if (tombstone.Properties["distinguishedname"][0].ToString().ToLower() == entry.DistinguishedName.ToLower())
                                            {
                                                DateTime whenchanged = Convert.ToDateTime(tombstone.Properties["whenchanged"][0].ToString());
                                                DateTime mDatetime = whenchanged.ToLocalTime();
                                                action = tombstone.Properties["objectclass"][tombstone.Properties["objectclass"].Count - 1].ToString();

                                                // A tombstone's flags come from its class and its
                                                // lastknownparent, so the container switches of the
                                                // container it was deleted from apply.
                                                AuditSettings(ref boolCreate, ref boolModify, ref boolDelete, action, tombstone.Properties["lastknownparent"][0].ToString(), dtSettings);
                                                // Deletions get no rules. Their mail rows are
                                                // written straight into sbMail when the switch is
                                                // 'YES', and they show ' -- ' as details.
                                                if (boolDelete)
                                                {
                                                    if (EmailNotification == "YES")
                                                    {
                                                        sbMail.Append("<TR>");
                                                    }
                                                    // sDelete collects the name, path, type and DELETE
                                                    // cells. The time, details and modifier cells are
                                                    // appended directly to sbMail.
                                                    sDelete.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'>" + utils.ModifiedPath(tombstone.Properties["adspath"][0].ToString()));
                                                    sDelete.Append("</TD>");
                                                    sDelete.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'>" + tombstone.Properties["distinguishedname"][0].ToString());
                                                    sDelete.Append("</TD>");
                                                    if (tombstone.Properties["objectclass"] != null)
                                                    {
                                                        sDelete.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'>" + action);
                                                        sDelete.Append("</TD>");
                                                    }
                                                    sDelete.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: Red;'>DELETE");
                                                    sDelete.Append("</TD>");

                                                    if (EmailNotification == "YES")
                                                    {
                                                        sbMail.Append(sDelete.ToString());
                                                        sbMail.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'>" + Convert.ToDateTime(tombstone.Properties["whenchanged"][0].ToString()).ToLocalTime().ToString());
                                                        sbMail.Append("</TD>");
                                                        sbMail.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'> -- ");
                                                        sbMail.Append("</TD>");
                                                    }

                                                    switch (action.ToUpper())
                                                    {
                                                        case "GROUPPOLICYCONTAINER":
                                                        case "USER":
                                                        case "GROUP":
                                                        case "COMPUTER":
                                                            timefilter = "DATETIME='" + mDatetime.ToString("hh mm ss") + "'";
                                                            break;
                                                        default:
                                                            timefilter = "DATETIME='" + mDatetime.ToString("hh mm ss") + "'";
                                                            break;
                                                    }
                                                    DataRow[] _entry2 = dtEvents.Select(timefilter);
                                                    modifiedby = (_entry2.Length.ToString() == "0") ? defaultName : _entry2[0]["MODIFIED_BY"].ToString();

                                                    if (EmailNotification == "YES")
                                                    {
                                                        sbMail.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'>" + modifiedby);
                                                        sbMail.Append("</TD>");
                                                    }

                                                    if (EmailNotification == "YES")
                                                    {
                                                        sbMail.Append("</TR>");
                                                        changenotification = true;
                                                    }
                                                    // The log line uses the DN, with backslashes turned
                                                    // into slashes, for both path and details. The break
                                                    // stops at the first matching tombstone.
                                                    AuditLogger.AddLog(mDatetime.ToString(), tombstone.Properties["objectclass"][tombstone.Properties["objectclass"].Count - 1].ToString(), "DELETE", tombstone.Properties["distinguishedname"][0].ToString().Replace("\\", "/"), tombstone.Properties["distinguishedname"][0].ToString().Replace("\\", "/"), modifiedby);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            catch (Exception Ex)
                            {
                                // An error on one entry is logged, and the loop goes on with the
                                // next entry.
                                LogError.Publish(Ex);
                            }
                            finally
                            {
                                utils = null;
                                SAddModify = null;
                                sDelete = null;
                            }
                        }
                        // The closing tag is added when mail is on for the batch. The mail is sent
                        // only if at least one change went into it.
                        if (configuredNotification == "YES")
                        {
                            sbMail.Append("</TABLE>");
                            if (changenotification)
                            {
                                Email.SendMail(sbMail.ToString());
                            }

                        }
                    }
                    catch (Exception Ex)
                    {
                        LogError.Publish(Ex);
                    }
                    finally
                    {
                        if (pUFRoot != null)
                        {
                            pUFRoot.Close();
                            pUFRoot.Dispose();
                        }

                        if (collection != null)
                        {
                            collection.Dispose();
                        }

                        sbMail = null;
                        dtEvents = null;
                        dtSettings = null;
                    }
                }

                #endregion Audit

                count++;
            }
            catch (Exception Ex)
            {
                LogError.Publish(Ex);
            }
            finally
            {
                // The connection is disposed once its response has been handled, audited or
                // not. run creates a new one for the next poll.
                connect.Dispose();
                result = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        #endregion Internal Rule Methods

        /// <summary>
        /// Moves a processed audit file into Completed under the service folder, creating the
        /// folder if needed, and adds the time of day to the name: 'Audit.log' at 23:59 becomes
        /// 'Audit-Time23-59.log'. A name without '.' makes Insert throw. That error, or a failed
        /// move such as an existing target, is logged and the file stays where it was.
        /// </summary>
        public static void moveFile(string filePath)
        {
            try
            {
                if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Completed")))
                {
                    Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Completed"));
                }
                String sResult = Path.GetFileName(filePath);
                sResult = sResult.Insert(sResult.IndexOf('.'), "-Time" + DateTime.Now.TimeOfDay.ToString().Substring(0, 5)).Replace(":", "-");
                String sPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Completed\") + sResult;
                File.Move(filePath, sPath);
            }
            catch (Exception Ex)
            {
                LogError.Publish(Ex);
            }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        /// <summary>
        /// Inserts one audit line into ADCN_EVENTS. Only positions 1, 3 and 5 of values (the
        /// line's tab-separated fields) are used, as change type, object type and path. It returns
        /// the number of rows affected, or 0 on any error.
        /// </summary>
        public static int InsertData(String ChangedDate, System.Collections.ArrayList values, String ChangedDetails, String ModifiedBy, System.Data.SqlClient.SqlConnection con)
        {
            Int32 count = 0;
            SqlCommand cmd = null;
            try
            {
                // The date was written in this machine's culture and is read back in it.
                DateTime dt = Convert.ToDateTime(ChangedDate);
                String str = @"Insert into ADCN_EVENTS(CHANGED_DATE_TIME,CHANGE_TYPE,OBJECT_TYPE,OBJECT_PATH,CHANGED_ATTRIBUTES,MODIFIED_BY) values(@changedDate, @changeType, @objectType, @objectPath, @changedDetails, @modifiedBy)";

                cmd = new SqlCommand(str, con);
                cmd.Parameters.AddWithValue("@changedDate", dt);
                cmd.Parameters.AddWithValue("@changeType", (string)values[1]);
                cmd.Parameters.AddWithValue("@objectType", (string)values[3]);
                cmd.Parameters.AddWithValue("@objectPath", (string)values[5]);
                cmd.Parameters.AddWithValue("@changedDetails", ChangedDetails);
                cmd.Parameters.AddWithValue("@modifiedBy", ModifiedBy);

                // One row is inserted per call. On any exception the error is logged and count
                // stays 0.
                count = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
            finally
            {
                cmd = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            return count;
        }

        /// <summary>
        /// Reads one audit file line by line and inserts each record line through InsertData on the
        /// caller's open connection. An exception stops reading the rest of the file. moveFile is
        /// called whether or not the file existed or its lines were stored.
        /// </summary>
        public static void inserting(String filePath, SqlConnection con)
        {
            String line = "", dateTime = "";
            if (File.Exists(filePath))
            {
                StreamReader reader = null;
                try
                {
                    int i = 0;
                    reader = new StreamReader(filePath);
                    while ((line = reader.ReadLine()) != null)
                    {
                        i++;
                        // Only lines after the third are read as records.
                        if (i > 3)
                        {
                            // AuditLogger writes the fields separated by tabs: date, change
                            // type, "", object type, "", path, changed details, modifier.
                            ArrayList values = new ArrayList(line.Split('\t'));
                            dateTime = (string)values[0];
                            String ChangedDetails = (string)values[6];
                            String ModifiedBy = (string)values[7];

                            // The return value is not checked, so after a failed insert the next
                            // line is still tried.
                            InsertData(dateTime, values, ChangedDetails, ModifiedBy, con);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogError.Publish(ex);
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
            moveFile(filePath);
        }

        /// <summary>
        /// Uploads every file in the AuditLog folder over one connection, provided the fifth child
        /// of the SQL element reads 'True'. Without the folder, the config file or that flag,
        /// nothing is uploaded. The connection is closed and disposed in the finally.
        /// </summary>
        protected void Save()
        {
            String strConnStr = "";
            String folderName = "", filename = "";
            XmlDocument xdoc = null;
            SqlConnection con = null;
            try
            {
                if (Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AuditLog")))
                {
                    // The file list is taken before the connection opens, so files written after
                    // this point wait for the next Save.
                    String[] files = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"AuditLog"));
                    string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlConfig.xml");
                    if (File.Exists(fileName))
                    {
                        //Decrypt the XML
                        xdoc = Decrypt(fileName, "CONFIG_KEY_USER", "CONFIG_KEY_PASSWORD");
                        XmlNodeList nodeList = xdoc.DocumentElement.GetElementsByTagName("SQL");
                        string server = nodeList[0].ChildNodes[0].InnerText;
                        Encrypt(fileName, "CONFIG_KEY_USER", "CONFIG_KEY_PASSWORD");
                        if (nodeList[0].ChildNodes[1].InnerText != "")
                        {
                            if (nodeList[0].ChildNodes[5].InnerText == "ADMPro")
                            {
                                strConnStr = "Data Source=" + server + ";Initial Catalog=TORTATIA_AD_MANAGER_PRO;uid=" + nodeList[0].ChildNodes[1].InnerText + ";pwd=" + nodeList[0].ChildNodes[2].InnerText + ";Integrated Security=false;";
                            }
                            else if (nodeList[0].ChildNodes[5].InnerText == "ADReporter")
                            {
                                strConnStr = "Data Source=" + server + ";Initial Catalog=TORTATIA_AD_REPORTER;uid=" + nodeList[0].ChildNodes[1].InnerText + ";pwd=" + nodeList[0].ChildNodes[2].InnerText + ";Integrated Security=false;";
                            }
                        }
                        else
                        {
                            if (nodeList[0].ChildNodes[5].InnerText == "ADMPro")
                            {
                                strConnStr = "Data Source=" + server + ";Initial Catalog=TORTATIA_AD_MANAGER_PRO;Integrated Security=True";
                            }
                            else if (nodeList[0].ChildNodes[5].InnerText == "ADReporter")
                            {
                                strConnStr = "Data Source=" + server + ";Initial Catalog=TORTATIA_AD_REPORTER;Integrated Security=True";
                            }
                        }
                        con = new SqlConnection(strConnStr);
                        con.Open();
                        // The flag must read exactly 'True'; any other text skips the upload even
                        // though the connection was opened.
                        if (nodeList[0].ChildNodes[4].InnerText == "True")
                        {
                            for (int i = 0; i < files.Length; i++)
                            {

                                if (files.Length > 0)
                                {
                                    filename = files[i];
                                    if (File.Exists(filename))
                                    {
                                        inserting(filename, con);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                LogError.Publish(Ex);
            }
            finally
            {
                xdoc = null;
                if (con != null && con.State == System.Data.ConnectionState.Open)
                {
                    con.Close();
                }

                if (con != null)
                {
                    con.Dispose();
                    con = null;
                }
            }
        }

        /// <summary>
        /// Reads the XML file, plain or already encrypted, into a DataSet and writes it back over
        /// the same path through XMLEncryptor. Errors are logged and the file is left as it was.
        /// </summary>
        public static void Encrypt(String xmlFilePath, String user, String pass)
        {
            DataSet dsResult = null;
            XMLEncryptor objXMLEncryptor = null;
            try
            {
                objXMLEncryptor = new XMLEncryptor(user, pass);
                dsResult = new DataSet();
                dsResult.ReadXml(new XmlNodeReader(objXMLEncryptor.ReadEncryptedXML(xmlFilePath)));
                objXMLEncryptor.WriteEncryptedXML(dsResult, xmlFilePath);
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
            finally
            {
                if (dsResult != null)
                {
                    dsResult.Dispose();
                    dsResult = null;
                }

                objXMLEncryptor = null;
            }
        }

        /// <summary>
        /// Returns the decrypted document, or null after logging an error. The callers here then
        /// fail on the null inside their own try and log a second time.
        /// </summary>
        public static XmlDocument Decrypt(String xmlFilePath, String user, String pass)
        {
            XMLEncryptor objXMLEncryptor = null;
            XmlDocument returnValue = null;
            try
            {
                objXMLEncryptor = new XMLEncryptor(user, pass);
                returnValue = objXMLEncryptor.ReadEncryptedXML(xmlFilePath);
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
            finally
            {
                objXMLEncryptor = null;
            }
            return returnValue;
        }

        #region Service Methods

        /// <summary>
        /// Starts the one-minute poll, then the upload timer. Neither call waits for a poll, so
        /// startup returns at once. A failure is logged together with its inner exception.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                this._timer.Elapsed += new System.Timers.ElapsedEventHandler(this._timer_Elapsed);
                // 60,000 ms means one poll attempt per minute. run's 23:59 check relies on a tick
                // landing in that minute.
                this._timer.Interval = 60000;
                this._timer.Enabled = true;
                this._timer.Start();
                ReloadConfig();
            }
            catch (Exception ex)
            {
                String errorMessage = ex.Message + "\n";
                if (ex.InnerException != null)
                {
                    errorMessage += ex.InnerException.ToString();
                }
                LogError.Publish(errorMessage);
            }
        }

        protected override void OnStop()
        {
        }

        #endregion Service Methods

        #endregion Methods

        #region Trail Check

        /// <summary>
        /// Reads a date from an XML file under the system directory and returns false once the
        /// current local time is past it. Any read or parse error is logged, and the method then
        /// returns true.
        /// </summary>
        public static Boolean TrialCheck()
        {
            Boolean returnValue = true;
            DataSet ds = null;
            try
            {
                ds = new DataSet();

                string RegistrySubKey = Environment.SystemDirectory.ToString();
                ds.ReadXml(RegistrySubKey + @"\cjm450\ccn2");

                // Uses the first cell of the first table, parsed with the current culture.
                DateTime expiryDate = Convert.ToDateTime(ds.Tables[0].Rows[0][0].ToString());
                if (System.DateTime.Now.CompareTo(expiryDate) > 0)
                {
                    returnValue = false;
                }
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
            finally
            {
                if (ds != null)
                {
                    ds.Dispose();
                }
            }

            return returnValue;
        }

        #endregion Trail Check

        /// <summary>
        /// Returns the value of the first RDN in lower case. 'CN=Test
        /// User,OU=Staff,DC=lab,DC=local' is upper-cased, and each CN=, OU= and DC= becomes a '♥'
        /// marker. Splitting gives 'TEST USER,' first; backslash escapes are removed and the
        /// trailing comma dropped, giving 'test user'. Input without 'CN' anywhere is returned
        /// unchanged.
        /// </summary>
        public string GetCNNameFromDN(string distinguishedName)
        {
            if (distinguishedName.ToUpper().Contains("CN"))
            {
                distinguishedName = distinguishedName.ToUpper().Replace("CN=", "♥").Replace("OU=", "♥").Replace("DC=", "♥");
                string[] n;
                n = distinguishedName.Split(new string[] { "♥" }, StringSplitOptions.RemoveEmptyEntries);
                string name = n[0].Replace(@"\", "");
                return name.Substring(0, name.Length - 1).ToLower();
            }
            return distinguishedName;
        }
    }
}
