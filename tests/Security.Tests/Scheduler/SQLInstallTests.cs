/*
 * Drives the installer's SQL Server dialog without a user. Private fields and handlers are reached
 * by reflection, and the text boxes are filled in as a user would. Each button handler runs while
 * a WinForms timer finds the message box it opens, records its text and closes it. Every test gets
 * a new dialog whose load handler has run against an existing database. An X display must be
 * present before any form is created, so one is found or started once per process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ADReporterScheduler;
using TortatiaMSIConfigurator;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The installer's SQL Server dialog driven through its own handlers against the SQL Server
    /// stand-in; its message boxes are read and closed as they open. WinForms needs an X display:
    /// without DISPLAY the tests start their own Xvfb.
    /// </summary>
    public class SQLInstallTests : IDisposable
    {
        /// <summary>
        /// Static so one Xvfb serves every test in the process. It is killed on process exit.
        /// </summary>
        private static Process xvfb;
        private readonly SQLInstall dialog;

        public SQLInstallTests()
        {
            EnsureDisplay();
            Database.EnsureCreated();
            dialog = new SQLInstall();
            Handler("SQLInstall_Load");
        }

        public void Dispose()
        {
            dialog.Dispose();
        }

        private static void EnsureDisplay()
        {
            if (xvfb != null || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                return;
            }
            // Display numbers are tried upward from 90. The first one without a socket file is
            // taken, so a running server is not clashed with.
            int display = 90;
            while (File.Exists("/tmp/.X11-unix/X" + display))
            {
                display++;
            }
            xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":" + display + " -screen 0 1024x768x24 -nolisten tcp") { UseShellExecute = false, RedirectStandardError = true });
            AppDomain.CurrentDomain.ProcessExit += (s, e) => xvfb.Kill();
            // DISPLAY is set once the socket file exists or the wait gives up, so later forms
            // connect to this server.
            TestPaths.WaitFor(() => File.Exists("/tmp/.X11-unix/X" + display), 10);
            Environment.SetEnvironmentVariable("DISPLAY", ":" + display);
        }

        private T Field<T>(string name)
        {
            return (T)typeof(SQLInstall).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
        }

        private void Handler(string name)
        {
            typeof(SQLInstall).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// Clicks the button through its handler and returns the text of the message box it shows
        /// (closing it), or null when it shows none.
        /// </summary>
        private string Click(string handler)
        {
            string message = null;
            // A WinForms timer ticks on the UI thread. The message loop of a modal box keeps
            // running it, so it can close the box while Handler is still blocked inside it.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form.GetType().Name == "MessageBoxForm")
                        {
                            // The box's text is read from its private msgbox_text field. Only the
                            // first box found is closed on each tick.
                            message = (string)form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                            form.Close();
                            return;
                        }
                    }
                };
                timer.Start();
                Handler(handler);
            }
            // Stays null when the handler returns without opening a box, as Next does on success.
            return message;
        }

        private void Enter(string server, string password)
        {
            Field<TextBox>("txtServer").Text = server;
            Field<TextBox>("txtUserId").Text = "sa";
            Field<TextBox>("txtPwd").Text = password;
        }

        [Fact]
        public void WithoutAServerNameBothButtonsAskForIt()
        {
            Assert.Equal("Enter Server Name.", Click("btnTestConn_Click"));
            Assert.Equal("Enter Server Name.", Click("brnNext_Click"));
            Assert.Equal(DialogResult.None, dialog.DialogResult);
        }

        [Fact]
        public void TestConnectionFindsTheConfiguredDatabaseOrReportsItMissing()
        {
            Enter("127.0.0.1", "Passw0rd!Test");

            Assert.Equal("Connected Successfully.", Click("btnTestConn_Click"));
            // A random database name cannot exist. The same connection then produces the
            // missing-database message.
            Field<ConfigParams>("objConfig").ConfigurationParameters.DatabaseName = "MISSING_" + Guid.NewGuid().ToString("N");
            Assert.Equal("Database " + Field<ConfigParams>("objConfig").ConfigurationParameters.DatabaseName + " does not exist.", Click("btnTestConn_Click"));
            Assert.Equal("127.0.0.1", dialog.serverName);
            Assert.Equal(1, dialog.authType);
        }

        [Fact]
        public void NextKeepsTheExistingDatabaseWithAWorkingLoginOnly()
        {
            Enter("127.0.0.1", "wrong");
            // A wrong password shows the server's login failure and leaves DialogResult at None,
            // so the dialog stays open.
            Assert.Contains("Login failed", Click("brnNext_Click"));
            Assert.Equal(DialogResult.None, dialog.DialogResult);

            Enter("127.0.0.1", "Passw0rd!Test");
            // With the right login, Next opens no box and closes with OK. It fills the public
            // fields read below, including the default port 1433.
            Assert.Null(Click("brnNext_Click"));
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
            Assert.True(dialog.isDBExist);
            Assert.Equal("1433", dialog.portno);
            Assert.Equal("Passw0rd!Test", dialog.passwrod);
        }
    }
}
