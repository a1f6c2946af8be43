/*
 * Shows a SQL Server setup dialog for an installer. It collects the server name, port,
 * authentication mode, login and password, and turns them into a connection string through
 * DatabaseInstaller, which is configured from ConfigParams. Test Connection only reports the
 * outcome in message boxes. Next runs the same checks and sets DialogResult to OK only when they
 * pass, and the public fields then hold the user's choices. The login and password boxes share one
 * KeyDown/KeyPress flag that rejects spaces.
 */
namespace ADReporterScheduler
{
    using System;
    using System.Windows.Forms;
    using TortatiaMSIConfigurator;
    using System.Diagnostics;
    using System.Configuration;
    using System.Drawing;

    public class SQLInstall : Form
    {
        private System.ComponentModel.IContainer components;
        private Label label2;
        private Button brnNext;
        private Label label3;
        private RadioButton rbtnExistDB;
        private TextBox txtPortNo;
        private RadioButton rbtnNewDB;
        private ComboBox cmboAuth;
        private Button btnSqlSrvrHelp;
        private Label label4;
        private Button btnTestConn;
        private Panel pnlSQLExist;
        private GroupBox groupBox1;
        private Label lblServer;
        private Label lblUserId;
        private Label lblPwd;
        private TextBox txtPwd;
        private TextBox txtServer;
        private TextBox txtUserId;
        private Button bntCancel;
        private Label label1;

        /// <summary>
        /// Holds the combo box SelectedIndex unchanged: 0 is Windows Authentication and 1 is SQL
        /// Server Authentication, passed as is to PrepareConnectionString.
        /// </summary>
        public int authType;
        /// <summary>
        /// Starts true; brnNext_Click sets it false when "Create New Database" is chosen, and true
        /// again when an existing database is found.
        /// </summary>
        public bool isDBExist = true;
        public string instance = string.Empty;
        public string serverName = string.Empty;
        public string userId = string.Empty;
        public string passwrod = string.Empty;
        /// <summary>
        /// Shared by the login and password boxes: KeyDown in either sets it, and the next KeyPress
        /// consumes it.
        /// </summary>
        private bool isSpaceEntered;
        public string portno = string.Empty;
        private string connectionString = string.Empty;
        /// <summary>
        /// Copied into the login and password boxes when Windows Authentication is chosen; this
        /// form never assigns them, so they stay empty unless set from outside.
        /// </summary>
        public string appContextUsrName = string.Empty;
        public string appContextPwd = string.Empty;

        /// <summary>
        /// Supplies the ConfigurationParameters for DatabaseInstaller, including the DatabaseName
        /// that the existence checks look for.
        /// </summary>
        private ConfigParams objConfig = new ConfigParams();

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

        private void InitializeComponent()
        {
            this.label2 = new Label();
            this.brnNext = new Button();
            this.label3 = new Label();
            this.rbtnExistDB = new RadioButton();
            this.txtPortNo = new TextBox();
            this.rbtnNewDB = new RadioButton();
            this.cmboAuth = new ComboBox();
            this.btnSqlSrvrHelp = new Button();
            this.label4 = new Label();
            this.btnTestConn = new Button();
            this.pnlSQLExist = new Panel();
            this.groupBox1 = new GroupBox();
            this.lblServer = new Label();
            this.lblUserId = new Label();
            this.lblPwd = new Label();
            this.txtPwd = new TextBox();
            this.txtServer = new TextBox();
            this.txtUserId = new TextBox();
            this.bntCancel = new Button();
            this.label1 = new Label();
            this.pnlSQLExist.SuspendLayout();
            this.groupBox1.SuspendLayout();
            base.SuspendLayout();
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(0x12, 0x3e);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0x45, 13);
            this.label2.TabIndex = 20;
            this.label2.Text = "Port Number:";
            this.brnNext.Location = new System.Drawing.Point(0x114, 0x177);
            this.brnNext.Name = "brnNext";
            this.brnNext.Size = new System.Drawing.Size(0x4b, 0x17);
            this.brnNext.TabIndex = 0x11;
            this.brnNext.Text = "Next";
            this.brnNext.UseVisualStyleBackColor = true;
            this.brnNext.Click += new EventHandler(this.brnNext_Click);
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label3.Location = new System.Drawing.Point(0x10f, 0x3d);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(0x69, 13);
            this.label3.TabIndex = 0x16;
            this.label3.Text = "Default 1433 for TCP";
            this.rbtnExistDB.AutoSize = true;
            this.rbtnExistDB.Checked = true;
            this.rbtnExistDB.Location = new System.Drawing.Point(0x33, 0x39);
            this.rbtnExistDB.Name = "rbtnExistDB";
            this.rbtnExistDB.Size = new System.Drawing.Size(0x84, 0x11);
            this.rbtnExistDB.TabIndex = 20;
            this.rbtnExistDB.TabStop = true;
            this.rbtnExistDB.Text = "Use Existing Database";
            this.rbtnExistDB.UseVisualStyleBackColor = true;
            this.txtPortNo.Location = new System.Drawing.Point(0x60, 0x39);
            this.txtPortNo.Name = "txtPortNo";
            this.txtPortNo.Size = new System.Drawing.Size(0xac, 20);
            this.txtPortNo.TabIndex = 0x15;
            this.txtPortNo.Text = "1433";
            this.rbtnNewDB.AutoSize = true;
            this.rbtnNewDB.Location = new System.Drawing.Point(0x33, 80);
            this.rbtnNewDB.Name = "rbtnNewDB";
            this.rbtnNewDB.Size = new System.Drawing.Size(130, 0x11);
            this.rbtnNewDB.TabIndex = 0x15;
            this.rbtnNewDB.Text = "Create New Database";
            this.rbtnNewDB.UseVisualStyleBackColor = true;
            this.cmboAuth.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmboAuth.FormattingEnabled = true;
            this.cmboAuth.Items.AddRange(new object[] { "Windows Authentication", "SQL Server Authentication" });
            this.cmboAuth.Location = new System.Drawing.Point(0x5e, 0x54);
            this.cmboAuth.Name = "cmboAuth";
            this.cmboAuth.Size = new System.Drawing.Size(0xac, 0x15);
            this.cmboAuth.TabIndex = 10;
            this.cmboAuth.SelectedIndexChanged += new EventHandler(this.cmboAuth_SelectedIndexChanged);
            this.btnSqlSrvrHelp.Location = new System.Drawing.Point(0x163, 0x36);
            this.btnSqlSrvrHelp.Name = "btnSqlSrvrHelp";
            this.btnSqlSrvrHelp.Size = new System.Drawing.Size(0x53, 0x2e);
            this.btnSqlSrvrHelp.TabIndex = 0x16;
            this.btnSqlSrvrHelp.Text = "SQL Server Help";
            this.btnSqlSrvrHelp.UseVisualStyleBackColor = true;
            this.btnSqlSrvrHelp.Click += new EventHandler(this.btnSqlSrvrHelp_Click);
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 0x57);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(0x4e, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Authentication:";
            this.btnTestConn.Location = new System.Drawing.Point(0x99, 0xb2);
            this.btnTestConn.Name = "btnTestConn";
            this.btnTestConn.Size = new System.Drawing.Size(0x71, 0x17);
            this.btnTestConn.TabIndex = 0;
            this.btnTestConn.Text = "Test Connection";
            this.btnTestConn.UseVisualStyleBackColor = true;
            this.btnTestConn.Click += new EventHandler(this.btnTestConn_Click);
            this.pnlSQLExist.Controls.Add(this.groupBox1);
            this.pnlSQLExist.Location = new System.Drawing.Point(26, 0x74);
            this.pnlSQLExist.Name = "pnlSQLExist";
            this.pnlSQLExist.Size = new System.Drawing.Size(0x19c, 0xfd);
            this.pnlSQLExist.TabIndex = 0x13;
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.txtPortNo);
            this.groupBox1.Controls.Add(this.cmboAuth);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.btnTestConn);
            this.groupBox1.Controls.Add(this.lblServer);
            this.groupBox1.Controls.Add(this.lblUserId);
            this.groupBox1.Controls.Add(this.lblPwd);
            this.groupBox1.Controls.Add(this.txtPwd);
            this.groupBox1.Controls.Add(this.txtServer);
            this.groupBox1.Controls.Add(this.txtUserId);
            this.groupBox1.Location = new System.Drawing.Point(20, 14);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(0x185, 0xde);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Provide Configuration Details";
            this.lblServer.AutoSize = true;
            this.lblServer.Location = new System.Drawing.Point(13, 0x24);
            this.lblServer.Name = "lblServer";
            this.lblServer.Size = new System.Drawing.Size(0x48, 13);
            this.lblServer.TabIndex = 2;
            this.lblServer.Text = "Server Name:";
            this.lblUserId.AutoSize = true;
            this.lblUserId.Location = new System.Drawing.Point(0x31, 0x73);
            this.lblUserId.Name = "lblUserId";
            this.lblUserId.Size = new System.Drawing.Size(0x24, 13);
            this.lblUserId.TabIndex = 3;
            this.lblUserId.Text = "Login:";
            this.lblPwd.AutoSize = true;
            this.lblPwd.Location = new System.Drawing.Point(0x1d, 0x8e);
            this.lblPwd.Name = "lblPwd";
            this.lblPwd.Size = new System.Drawing.Size(0x38, 13);
            this.lblPwd.TabIndex = 4;
            this.lblPwd.Text = "Password:";
            this.txtPwd.Location = new System.Drawing.Point(0x5e, 0x89);
            this.txtPwd.Name = "txtPwd";
            this.txtPwd.PasswordChar = '*';
            this.txtPwd.Size = new System.Drawing.Size(0xac, 20);
            this.txtPwd.TabIndex = 7;
            this.txtPwd.KeyDown += new KeyEventHandler(this.txtPwd_KeyDown);
            this.txtPwd.KeyPress += new KeyPressEventHandler(this.txtPwd_KeyPress);
            this.txtServer.Location = new System.Drawing.Point(0x5e, 0x1f);
            this.txtServer.Name = "txtServer";
            this.txtServer.Size = new System.Drawing.Size(0xac, 20);
            this.txtServer.TabIndex = 5;
            this.txtUserId.Location = new System.Drawing.Point(0x5e, 0x6f);
            this.txtUserId.Name = "txtUserId";
            this.txtUserId.Size = new System.Drawing.Size(0xac, 20);
            this.txtUserId.TabIndex = 6;
            this.txtUserId.KeyDown += new KeyEventHandler(this.txtUserId_KeyDown);
            this.txtUserId.KeyPress += new KeyPressEventHandler(this.txtUserId_KeyPress);
            this.bntCancel.Location = new System.Drawing.Point(0x16b, 0x177);
            this.bntCancel.Name = "bntCancel";
            this.bntCancel.Size = new System.Drawing.Size(0x4b, 0x17);
            this.bntCancel.TabIndex = 0x12;
            this.bntCancel.Text = "Cancel";
            this.bntCancel.UseVisualStyleBackColor = true;
            this.bntCancel.Click += new EventHandler(this.bntCancel_Click);
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0x24, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0x17a, 0x1a);
            this.label1.TabIndex = 0x17;
            this.label1.Text = "Please make sure you have the following in place before continuing the install. \r\n  - Access to SQL database, user name and password.";
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(0x1d1, 0x19c);
            base.Controls.Add(this.brnNext);
            base.Controls.Add(this.rbtnExistDB);
            base.Controls.Add(this.rbtnNewDB);
            base.Controls.Add(this.btnSqlSrvrHelp);
            base.Controls.Add(this.pnlSQLExist);
            base.Controls.Add(this.bntCancel);
            base.Controls.Add(this.label1);
            base.Name = "SQLInstall";
            this.Text = "SQL Server Configuration";
            base.Load += new EventHandler(this.SQLInstall_Load);
            this.pnlSQLExist.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public SQLInstall()
        {
            this.InitializeComponent();
        }


        private void SQLInstall_Load(object sender, System.EventArgs e)
        {
            // Setting index 1 raises SelectedIndexChanged, which enables and clears the login
            // fields, so the dialog opens in SQL Server Authentication mode.
            cmboAuth.SelectedIndex = 1;
        }

        private void bntCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }


        /// <summary>
        /// Reports only and never sets DialogResult. It still stores the entered values in the
        /// public fields.
        /// </summary>
        private void btnTestConn_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(txtServer.Text))
                {
                    MessageBox.Show("Enter Server Name.");
                }
                else
                {
                    DatabaseInstaller objDbInstaller = new DatabaseInstaller(objConfig.ConfigurationParameters);

                    serverName = txtServer.Text;
                    authType = cmboAuth.SelectedIndex;
                    userId = txtUserId.Text;
                    passwrod = txtPwd.Text;
                    portno = txtPortNo.Text;

                    connectionString = objDbInstaller.PrepareConnectionString(serverName, authType, userId, passwrod, portno);

                    bool connStatus = objDbInstaller.TestConnection(connectionString);

                    // A false result from TestConnection shows no message at all.
                    if (connStatus)
                    {
                        if (rbtnExistDB.Checked)
                        {
                            // The existence check runs only for "Use Existing Database"; the
                            // new-database option reports success on connectivity alone.
                            if (objDbInstaller.CheckDatabaseExistence(connectionString, objConfig.ConfigurationParameters.DatabaseName) == false)
                            {
                                MessageBox.Show("Database " + objConfig.ConfigurationParameters.DatabaseName + " does not exist.");
                            }
                            else
                            {
                                MessageBox.Show("Connected Successfully.");
                            }
                        }
                        else
                        {
                            MessageBox.Show("Connected Successfully.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Unlike Test Connection, this checks the database's existence before testing
        /// connectivity. Setting DialogResult to OK is what closes the modal dialog with
        /// acceptance.
        /// </summary>
        private void brnNext_Click(object sender, System.EventArgs e)
        {
            bool connStatus = false;
            string tmpConnString = string.Empty;

            try
            {
                DatabaseInstaller objDbInstaller = new DatabaseInstaller(objConfig.ConfigurationParameters);

                if (string.IsNullOrEmpty(txtServer.Text))
                {
                    MessageBox.Show("Enter Server Name.");
                }
                else
                {
                    serverName = txtServer.Text;
                    userId = txtUserId.Text;
                    passwrod = txtPwd.Text;
                    authType = cmboAuth.SelectedIndex;
                    portno = txtPortNo.Text;

                    tmpConnString = objDbInstaller.PrepareConnectionString(serverName, authType, userId, passwrod, portno);

                    // For an existing database, connStatus becomes true only if DatabaseName is
                    // found. Otherwise a message is shown and the dialog stays open.
                    if (rbtnExistDB.Checked)
                    {
                        if (objDbInstaller.CheckDatabaseExistence(tmpConnString, objConfig.ConfigurationParameters.DatabaseName) == true)
                        {
                            isDBExist = true;
                            connStatus = true;
                        }
                        else
                        {
                            MessageBox.Show("Database " + objConfig.ConfigurationParameters.DatabaseName + " does not exist.");
                        }
                    }
                    else
                    {
                        // A new database skips the existence check, because it is created later.
                        connStatus = true;
                        isDBExist = false;
                    }

                    if (connStatus == true)
                    {
                        // If the connection test fails, DialogResult is left unset, so the dialog
                        // stays open with no message.
                        if (objDbInstaller.TestConnection(tmpConnString) == true)
                        {
                            this.DialogResult = DialogResult.OK;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cmboAuth_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // For Windows Authentication, the credentials boxes are locked and filled from the
            // app-context fields instead of typed input.
            if (this.cmboAuth.SelectedIndex == 0)
            {
                this.txtUserId.Enabled = false;
                this.txtPwd.Enabled = false;

                this.txtUserId.Text = appContextUsrName;
                this.txtPwd.Text = appContextPwd;
            }
            else
            {
                this.txtUserId.Enabled = true;
                this.txtPwd.Enabled = true;
                // Switching to SQL Server Authentication clears the boxes, so app-context values
                // never carry over into typed credentials.
                this.txtUserId.Text = "";
                this.txtPwd.Text = "";
            }
        }

        private void txtUserId_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // KeyDown runs before KeyPress for the same keystroke. The flag lets KeyPress
            // recognise the Space key.
            if (e.KeyCode == Keys.Space)
            {
                isSpaceEntered = true;
            }
        }

        private void txtUserId_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (isSpaceEntered == true)
            {
                MessageBox.Show("No Space Allowed.");
                // Marking the event handled drops the space character. Resetting the flag lets the
                // next keystrokes through.
                e.Handled = true;
                isSpaceEntered = false;
            }
        }

        private void txtPwd_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space)
            {
                isSpaceEntered = true;
            }
        }

        private void txtPwd_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (isSpaceEntered == true)
            {
                MessageBox.Show("No Space Allowed.");
                e.Handled = true;
                isSpaceEntered = false;
            }
        }

        private void btnSqlSrvrHelp_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The path is built from ProjectInstaller.targetDirectory. Any failure from
                // Process.Start, such as a missing file, is swallowed with no feedback.
                string helpFile = ProjectInstaller.targetDirectory + "\\Help\\SQL_Server_2005_Installation.rtf";
                System.Diagnostics.Process.Start(helpFile);
            }
            catch
            {
            }
        }
    }
}
