/*
 * Runs a three-page wizard that upgrades a Skyline installation on the local server. The first
 * page asks for a PIN, the second page collects details, and the third page reports completion. On
 * the details page the user picks the website root, checks its version, picks a backup folder and
 * tests SQL access. When the user presses Upgrade on that page, the Next handler cancels the
 * normal page move and starts a BackgroundWorker. Its DoWork takes the site offline, backs up its
 * files, applies database snapshots, replaces the website files, prunes theme folders, restores
 * web.config and brings the site back online. Progress goes back as DisplayItem values whose Tag
 * picks a row in the lbOutput task list, and each report is also written to the log in the backup
 * folder. SkylineWebsite, _skylineDb, _membershipDb, _skylineVersion and VersionLevel are filled
 * by the details-page handlers and are read by DoWork, so those handlers must have run before the
 * upgrade starts.
 */
namespace Skyline.Upgrade.Ui
{
    using Zalrivex.Skyline.Upgrade.Properties;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.Common;
    using System.Data.Entity.Core.EntityClient;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.DirectoryServices;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net.Configuration;
    using Zalrivex.Skyline.Upgrade;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Telerik.WinControls;
    using Telerik.WinControls.UI.Data;
    using Telerik.WinControls.Themes;
    using Telerik.WinControls.UI;
    using Microsoft.Win32;
    using Skyline.Upgrade.Classes;

    public class FormMain : RadForm
    {
        /// <summary>
        /// Set to true only as the very last step of BWorkerDoWork, so any early return leaves it
        /// false. BWorkerRunWorkerCompleted uses it to choose between the error label and the two
        /// completion labels.
        /// </summary>
        public bool backGroundTaskOK = false;
        #region Private Fields

        private const string newVersion = "?.?.?";
        /// <summary>
        /// Static so the BackupNotSelected dialog shown from DoWork can reach it. When it is true
        /// after that dialog closes, DoWork requests cancellation and exits the application before
        /// any offline, backup, database or file step runs.
        /// </summary>
        public static bool Abort = false; 
        /// <summary>
        /// Folder handed to every FileHelper log call. It is set from the backup folder box when
        /// Upgrade is pressed, so it holds null for anything logged before that.
        /// </summary>
        public static string LogPath;
        /// <summary>
        /// Set to the same backup folder as LogPath when the worker is started.
        /// </summary>
        public static string ErrorPath;
        private const string DefaultBackupPath = @"C:\Skyline\Upgrade\Backup";
        private readonly string _machineName;
        /// <summary>
        /// Starts as the chosen backup folder. When the website step runs, DoWork replaces it with
        /// the versioned subfolder the site files are copied into, and the later web.config step
        /// reads the old web.config from that subfolder.
        /// </summary>
        private string _backupPath;
        /// <summary>
        /// Static website description that BrowseForRoot fills with the chosen folder as both Name
        /// and Path and with an empty AppPool. Every IIS, backup, delete and copy step of the
        /// upgrade works on this one object.
        /// </summary>
        private static WebSite SkylineWebsite = new WebSite();
        /// <summary>
        /// Created on first use in GetSqlDetails and refilled on each later call. DoWork builds its
        /// test connection and entity context from this object's Server, DatabaseName,
        /// Authentication and credentials.
        /// </summary>
        private SqlDatabase _skylineDb;
        /// <summary>
        /// Filled alongside _skylineDb. The snapshot update uses only its DatabaseName, paired with
        /// the server taken from _skylineDb.
        /// </summary>
        private SqlDatabase _membershipDb;
        /// <summary>
        /// Assembly version read from the chosen site by uxButtonCheckVersion_Click. It becomes the
        /// backup folder suffix and the web.config rename argument, and it is the left side of the
        /// VersionLevel comparison.
        /// </summary>
        private string _skylineVersion;
        private string _skylineDbSize;
        private BackgroundWorker _bWorker;
        private bool _okToProceed;
        private bool _websitesFound;
        /// <summary>
        /// Raised by the delete, copy, web.config and bring-online steps of DoWork. When it is true
        /// at completion, the wizard stays on the details page with Next disabled instead of moving
        /// to the completion page.
        /// </summary>
        public bool _errors;
        /// <summary>
        /// Holds the result of Version.CompareTo between the installed version and 6.8.1, so it is
        /// positive when the installed version is newer, zero when equal and negative when older.
        /// For example, 7.0.0 gives 1 and 6.8.0 gives -1. It stays 0 when no version could be read.
        /// </summary>
        public int VersionLevel = 0;
        /// <summary>
        /// Read after the SqlLogin dialog closes, as the credentials for the retried Skyline
        /// snapshot update. If either this or SQLpassword is non-empty, the membership update also
        /// uses them in place of the text boxes.
        /// </summary>
        public static String SQLusername;
        public static String SQLpassword;
        #endregion

        #region Ctor

        /// <summary>
        /// Wires the wizard's Next, Cancel, page-change, Finish and Help events here in the
        /// constructor, then fills the .NET and IIS labels and builds the task list. It also
        /// replaces the {Server} placeholder in the intro text with the machine name in bold. The
        /// Next button is relabelled Upgrade because the details page is the only page its handler
        /// acts on.
        /// </summary>
        public FormMain()
        {
            InitializeComponent();

            // Hiding Back keeps the user from returning to the PIN page. Forward movement happens
            // only through BtnValidateClick, the Next handler and the completion handler.
            radWizard1.BackButton.Visibility = ElementVisibility.Hidden;
            radWizard1.HelpButton.Visibility = ElementVisibility.Visible;
            _machineName = Environment.MachineName;
            radWizard1.NextButton.Text = "Upgrade";
            radWizard1.Next += RadWizard1Next;
            radWizard1.Cancel += radWizard1_Cancel;
            radWizard1.SelectedPageChanged += RadWizard1SelectedPageChanged;
            radWizard1.Finish += radWizard1_Finish;
            radWizard1.Help += radWizard1_Help;
            ThemeResolutionService.ApplicationThemeName = "Fluent";
            // The label text set here is what BtnValidateClick later compares against to refuse an
            // upgrade.
            string dotNetVersion = GetDotNetVersion();
            labelDotNet.Text = dotNetVersion;
            // Must run before any SetItemDetails call, because rows are found by their Tag and a
            // report for a tag with no row is dropped without notice.
            CreateTaskList();
            uxLabelIISSversion.Text = IISsHelper.GetIisVersion().ToString();
            lbIntro.Text = lbIntro.Text.Replace("{Server}", "<b>" + _machineName + "</b>");
            // Runs after CreateTaskList, so the visibility it sets on the details page is the
            // starting state the user sees.
            BindWebsites();
        }
        /// <summary>
        /// Reads the Release value under the v4 Full key in the 32-bit view of HKLM and maps it to
        /// a label through CheckFor45DotVersion. If the value is missing, Convert.ToInt32 of null
        /// gives 0, which maps to the upgrade-required label.
        /// </summary>
        private static string GetDotNetVersion()
        {
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                int releaseKey = Convert.ToInt32(ndpKey.GetValue("Release"));

                return CheckFor45DotVersion(releaseKey);
            }
        }

        // Checking the version using >= will enable forward compatibility,  
        // however you should always compile your code on newer versions of 
        // the framework to ensure your app works the same. 
        private static string CheckFor45DotVersion(int releaseKey)
        {
            // Thresholds are tested from highest to lowest and the first match wins. A key of
            // 461900 returns 4.7.2 or later, 394900 returns 4.6.2 or later, and 394300 falls past
            // 394802 to return 4.6.1 or later.
            if (releaseKey >= 461808)
            {
                return "4.7.2 or later";
            }
            if (releaseKey >= 461308)
            {
                return "4.7.1 or later";
            }
            if (releaseKey >= 460798)
            {
                return "4.7 or later";
            }
            if (releaseKey >= 394802)
            {
                return "4.6.2 or later";
            }
            if (releaseKey >= 394254)
            {
                return "4.6.1 or later";
            }
            // Every key below 394254, including 0, ends in the same upgrade-required text,
            // whichever branch it lands in.
            if (releaseKey >= 393295)
            {
                return ".NET Upgrade required";
            }
            if ((releaseKey >= 393273))
            {
                return ".NET Upgrade required";
            }
            if ((releaseKey >= 379893))
            {
                return ".NET Upgrade required";
            }
            if ((releaseKey >= 378675))
            {
                return ".NET Upgrade required";
            }
            if ((releaseKey >= 378389))
            {
                return ".NET Upgrade required";
            }
            // This line should never execute. A non-null release key should mean 
            // that 4.5 or later is installed. 
            return ".NET Upgrade required";
        }
        #endregion

        #region Public Methods
        #endregion

        #region Private Methods

        /// <summary>
        /// Finish ends the whole process rather than only closing this form.
        /// </summary>
        private void radWizard1_Finish(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Hands the help address to the shell, which opens it with the system's default handler
        /// for that kind of address.
        /// </summary>
        private void radWizard1_Help(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://help.example/index.html?8_startupgrade.htm");
        }

        /// <summary>
        /// Hides Next from the start. UxButtonTestSql_Click is the only place shown that makes it
        /// visible again, so the SQL test is required before any upgrade.
        /// </summary>
        private void FormMainLoad(object sender, EventArgs e)
        {
            radWizard1.NextButton.Visibility = ElementVisibility.Hidden;
            // Check that upgrade files exist
            if (!FileHelper.CheckForUPgradeFiles())
            {
                MissingFiles();
            }

            // This is the version of the upgrade package as reported by FileHelper, not the
            // installed site. When it is empty, the welcome page keeps a generic title.
            var skylineVersion = FileHelper.GetSkylineVersion();
            if (!string.IsNullOrEmpty(skylineVersion))
            {
                radWizard1.WelcomePage.Title = "Upgrade Skyline to version " + skylineVersion;
            }
            else
            {
                radWizard1.WelcomePage.Title = "Skyline Upgrade";
            }

        }

        /// <summary>
        /// Only requests cancellation of a busy worker. Closing is not held back while the worker
        /// winds down, and a worker that was never started is skipped by the null check.
        /// </summary>
        private void FormMainFormClosing(object sender, FormClosingEventArgs e)
        {
            if (_bWorker != null)
            {
                if (_bWorker.IsBusy)
                {
                    _bWorker.CancelAsync();
                }
            }
        }

        /// <summary>
        /// Shows the startup folder in the message so the user can see where the files were looked
        /// for.
        /// </summary>
        private void MissingFiles()
        {
            RadMessageBox.Show("Upgrade files are missing from " + Application.StartupPath, "Error", MessageBoxButtons.OK, RadMessageIcon.Error);
            Application.Exit();
        }

        /// <summary>
        /// Gate for the details page. It refuses when the .NET label shows the upgrade-required
        /// text or the PIN box is empty. It then accepts either the fixed PIN written in the code
        /// or the PIN that EncryptionHelper derives from the machine name. The fixed PIN also
        /// matters later, because uxButtonCheckVersion_Click shows the website, database and
        /// record-date check boxes only when it was entered.
        /// </summary>
        private void BtnValidateClick(object sender, EventArgs e)
        {
            // Compares against the exact string returned by CheckFor45DotVersion, so the two texts
            // must be changed together.
            if (labelDotNet.Text == ".NET Upgrade required")
            {
                RadMessageBox.Show("Microsoft .NET needs to be upgraded to version 4.6.2 or later", "Error", MessageBoxButtons.OK, RadMessageIcon.Exclamation);
                return;
            }

            if (string.IsNullOrEmpty(tbPinNumber.Text))
            {
                RadMessageBox.Show("Please enter a PIN number.", "Error", MessageBoxButtons.OK, RadMessageIcon.Exclamation);
                return;
            }
            // Jumps straight to the details page without asking EncryptionHelper.
            if (tbPinNumber.Text == "<MASTER_PIN>")
            {
                radWizard1.SelectedPage = radWizard1.Pages[1];
                return;
            }
            // ValidatePin returns the expected PIN for this machine name. The box must match it by
            // ordinal, case-sensitive string equality, with no trimming.
            var encryptionHelper = EncryptionHelper.ValidatePin(_machineName);
            if (encryptionHelper != tbPinNumber.Text)
            {
                RadMessageBox.Show("Incorrect PIN number. Please enter correct PIN.", "Error", MessageBoxButtons.OK, RadMessageIcon.Exclamation);
            }
            else
                radWizard1.SelectedPage = radWizard1.Pages[1];
        }

        /// <summary>
        /// Key value 13 is Enter, so pressing Enter in the PIN box runs the same validation as the
        /// button. The KeyEventArgs is passed on as the handler's EventArgs.
        /// </summary>
        private void TbPinNumberKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyValue == 13)
            {
                BtnValidateClick(sender, e);
            }
        }

        private void RadWizard1Next(object sender, WizardCancelEventArgs e)
        {
            if (radWizard1.SelectedPage == radWizard1.Pages[1])
            {
                if (UxCheckBoxEmailErrors.Checked)
                {
                    var emailAddress = UxTextBoxEmailAddresses.Text;
                    if (string.IsNullOrEmpty(emailAddress))
                    {
                        MessageBox.Show("Please enter one or more email addresses that with be sent any errors", "Email Address missing", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.Cancel = true;
                        radWizard1.SelectedPage = radWizard1.Pages[1];
                        radWizard1.NextButton.Enabled = true;
                        UxTextBoxEmailAddresses.Focus();
                        return;
                    }
                    if (emailAddress.Contains(","))
                    {
                        var emails = emailAddress.Split(',');
                        foreach (var email in emails)
                        {
                            if (!IsValidEmail(email))
                            {
                                MessageBox.Show("Invalid email address: " + email, "Invalid Email", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                e.Cancel = true;
                                radWizard1.SelectedPage = radWizard1.Pages[1];
                                radWizard1.NextButton.Enabled = true;
                                UxTextBoxEmailAddresses.Focus();
                                return;
                            }
                        }
                    }
                    else
                    {
                        if (!IsValidEmail(emailAddress))
                        {
                            MessageBox.Show("Invalid email address: " + emailAddress, "Invalid Email", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            e.Cancel = true;
                            radWizard1.SelectedPage = radWizard1.Pages[1];
                            radWizard1.NextButton.Enabled = true;
                            UxTextBoxEmailAddresses.Focus();
                            return;
                        }
                    }
                }


                // Even on success the move is cancelled. The worker then runs while the details
                // page stays visible, so lbOutput can show progress, and BWorkerRunWorkerCompleted
                // makes the page change when the work ends.
                e.Cancel = true;
                radWizard1.SelectedPage = radWizard1.Pages[1];
                // Disabling Next stops a second press from starting another worker while one is
                // running.
                radWizard1.NextButton.Enabled = false;
                // LogPath must be set before these log calls and before StartUpgrade, because the
                // progress handler logs every report to it.
                LogPath = tbBackupFolder.Text;
                FileHelper.LogMessage(" ", LogPath);
                FileHelper.LogMessage("******************************************", LogPath);
                FileHelper.LogMessage(" ", LogPath);
                FileHelper.LogMessage(@"Starting Backup " + System.DateTime.Now.ToLongTimeString() + " " + System.DateTime.Now.ToLongDateString(), LogPath);
                FileHelper.LogMessage("IIS version: " + uxLabelIISSversion.Text, LogPath);
                StartUpgrade();
            }
        }

        private bool IsValidEmail(string email)
        {
            var trimmedEmail = email.Trim();

            if (trimmedEmail.EndsWith("."))
            {
                return false;
            }
            var pattern = @"^[a-zA-Z0-9_.+-]+@[a-zA-Z0-9-]+\.[a-zA-Z0-9-.]+$";
            // A new Regex is built on each call, and IsMatch anchors to the whole trimmed string
            // through ^ and $.
            var regex = new Regex(pattern);
            return regex.IsMatch(trimmedEmail);
        }

        /// <summary>
        /// Each arrival on the details page disables Next again. Only UxButtonTestSql_Click and the
        /// validation-failure paths of the Next handler turn it back on.
        /// </summary>
        private void RadWizard1SelectedPageChanged(object sender, SelectedPageChangedEventArgs e)
        {
            if (radWizard1.SelectedPage == radWizard1.Pages[1])
            {
                radWizard1.NextButton.Enabled = false;
            }
        }

        /// <summary>
        /// Cancel ends the application at any point, including while a worker is running.
        /// </summary>
        private void radWizard1_Cancel(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Sets the details page up for choosing the site root by hand. Only the Browse button is
        /// shown, and the version label and Check Version button stay hidden until BrowseForRoot
        /// gets a folder.
        /// </summary>
        private void BindWebsites()
        {


            IISsHelper.GetWebSiteList();
            _websitesFound = false;
            btnBrowse2.Visible = true;
            radLabel7.Visible = false;
            uxButtonCheckVersion.Visible = false;
            radLabel4.Text = "1- Browse to the Skyline Website root folder";
        }
        /// <summary>
        /// Finds the first row whose Tag equals the given tag. Empty text or a null image leaves
        /// that part unchanged, which lets a report change only the icon, as the tag 29 and 30
        /// reports do. The matched row is selected and scrolled into view. A tag with no row, such
        /// as 1, 4 or 22, which CreateTaskList never adds, changes nothing.
        /// </summary>
        private void SetItemDetails(int tag, string text, Image image)
        {
            foreach (var item in lbOutput.Items)
            {
                // The unboxing cast needs every row's Tag to be a boxed int, which AddItemToList
                // guarantees for every row it adds.
                if ((int)item.Tag == tag)
                {

                    if (!string.IsNullOrEmpty(text))
                    {
                        item.Text = text;
                    }
                    if (image != null)
                    {
                        item.Image = image;
                    }
                    // Selecting the item and then its row by index keeps the list's highlighted
                    // row in step with the latest report.
                    lbOutput.SelectedItem = item;
                    int index = lbOutput.SelectedItem.RowIndex;
                    lbOutput.Items[index].Selected = true;

                    lbOutput.ScrollToItem(item);

                    
                    break;
                }
            }
        }

        /// <summary>
        /// Rows appear in the order added here, not in tag order. Each tag is the key that DoWork
        /// and the check handlers report against.
        /// </summary>
        private void CreateTaskList()
        {
            AddItemToList("Check Skyline Version", 2);
            AddItemToList("Check Free space on drive selected for backup ", 9);
            AddItemToList("Skyline SQL Server", 5);
            AddItemToList("Take Skyline offline ", 13);
            AddItemToList("Backup Website Files", 3);
            AddItemToList("Update Skyline Database ", 20);
            AddItemToList("Update SkylineMembership Database ", 21);
            AddItemToList("Delete old Website files ", 23);
            AddItemToList("Copy new Website files ", 24);
            AddItemToList("Remove obsolete CSS files ", 26);
            AddItemToList("Bring Website back online ", 29);
            AddItemToList("Register IIS with .NET 4 ", 25);
            AddItemToList("Complete ", 30);
        }

        /// <summary>
        /// Each new row starts with the Gear image and its initial text until a report replaces
        /// them.
        /// </summary>
        private void AddItemToList(string name, int id)
        {
            var item = new RadListDataItem(name);
            item.Tag = id;
            item.Image = Resources.Gear;
            item.TextImageRelation = TextImageRelation.ImageBeforeText;
            lbOutput.Items.Add(item);
        }

        private void SetItemEnabled(int tag, bool enabled)
        {
            foreach (var item in lbOutput.Items)
            {
                if ((int)item.Tag == tag)
                {

                    item.Enabled = enabled;

                    break;
                }
            }
        }


        private void DdlWebsitesSelectedIndexChanged(object sender, PositionChangedEventArgs e)
        {
        }

        /// <summary>
        /// The folder check runs even when the dialog is cancelled, so it re-checks whatever the
        /// read-only box already holds, which is empty on first use.
        /// </summary>
        private void BtnBrowseClick(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    tbBackupFolder.Text = dialog.SelectedPath;
                }
            }

            CheckBackupFolderPath();
        }

        /// <summary>
        /// For an existing folder, it hides the warning icon and reports the free space on that
        /// folder's drive in row 9 through FormatBytes. Otherwise it shows the warning and disables
        /// Next. A good folder does not enable Next here; that is left to the SQL test.
        /// </summary>
        private void CheckBackupFolderPath()
        {
            bool exists = FileHelper.DoesFolderExist(tbBackupFolder.Text);
            if (exists)
            {
                pbFolderWarning.Visible = false;
                var free = FileHelper.GetFreeSpace(tbBackupFolder.Text);
                SetItemDetails(9, "Free space on drive selected for backup " + free.FormatBytes(), Resources.Tick);
            }
            else
            {
                pbFolderWarning.Visible = true;
                SetItemDetails(9, "Please select a folder to backup the Skyline website files ", Resources.Warning);
                radWizard1.NextButton.Enabled = false;
            }
        }
        
        private void TbBackupFolderKeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// A new BackgroundWorker is created for each start with both cancellation and progress
        /// reporting on. Because RunWorkerAsync is called from the UI thread, the ProgressChanged
        /// and RunWorkerCompleted handlers run on that thread.
        /// </summary>
        private void StartUpgrade()
        {
            _backupPath = tbBackupFolder.Text;
            ErrorPath = tbBackupFolder.Text;
            _bWorker = new BackgroundWorker();
            _bWorker.WorkerSupportsCancellation = true;
            _bWorker.WorkerReportsProgress = true;
            _bWorker.DoWork += BWorkerDoWork;
            _bWorker.ProgressChanged += BWorkerProgressChanged;
            _bWorker.RunWorkerCompleted += BWorkerRunWorkerCompleted;
            _bWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs the upgrade steps in a fixed order. SQL discovery and a confirmation dialog come
        /// first, then a test connection. Then, as the check boxes allow, the site is taken offline
        /// and backed up, the database snapshots are applied, the website files are deleted and
        /// copied, the themes are cleaned, web.config is restored, the site is brought online, and
        /// the upgrade date is recorded. Each fatal failure shows a message, logs, requests
        /// cancellation, calls Application.Exit and returns, leaving backGroundTaskOK false.
        /// </summary>
        private void BWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            //Check for SQL server instance
            _bWorker.ReportProgress(1, new DisplayItem() { Text = "Looking for SQL Server", Tag = 4, Image = Resources.Busy });
            // Reads the connection details again from the site chosen on the details page, so the
            // values used here match that site.
            bool result = GetSqlDetails(SkylineWebsite);
            // The summary dialog of server and database names is shown whether or not discovery
            // succeeded. Closing it with Abort set stops the upgrade before anything changes.
            var frm = new BackupNotSelected();
            if (result)
            {
                _bWorker.ReportProgress(1, new DisplayItem() { Text = "Skyline SQL Server found", Tag = 4, Image = Resources.Tick });
                _bWorker.ReportProgress(1, new DisplayItem() { Text = "The SQL Server name is " + _skylineDb.Server, Tag = 5, Image = Resources.Tick });
                frm.SetSQLserverName("SQL Server name: " + _skylineDb.Server);
                frm.SetLabelSkyline("Skyline Database name: " + _skylineDb.DatabaseName);
                frm.SetLabelSkylineMembership("SkylineMembership Database name: " + _membershipDb.DatabaseName);
                
                
            }


            else
            {
                _bWorker.ReportProgress(1, new DisplayItem() { Text = "Skyline SQL Server not found", Tag = 4, Image = Resources.Error });
                frm.SetSQLserverName("Skyline Database not found");
                frm.SetLabelSkylineMembership("SkylineMemebership Database not found");
            }
            frm.ShowDialog();
           
            if (Abort)
            {
                
                _bWorker.CancelAsync();

                System.Windows.Forms.Application.Exit();
                return;
            }

            // Evaluate a Connection String
            var sqlProvider = "System.Data.SqlClient";
            // Both the test connection and the entity context use the values GetSqlDetails stored,
            // not the username and password boxes.
            var sqlInstance = _skylineDb.Server;
            var sqlDbName = _skylineDb.DatabaseName;
            var innerConnectionString = new SqlConnectionStringBuilder();
            innerConnectionString.DataSource = sqlInstance;
            innerConnectionString.InitialCatalog = sqlDbName;

            // Authentication is matched on the exact strings Windows and SQL. Any other value adds
            // no credentials to the connection string.
            if (_skylineDb.Authentication == "Windows")
            {
                innerConnectionString.IntegratedSecurity = true;
            }

            if (_skylineDb.Authentication == "SQL")
            {
                innerConnectionString.UserID = _skylineDb.Username;
                innerConnectionString.Password = _skylineDb.Password;

            }

            // This plain SQL string becomes the provider connection inside the entity connection
            // string built next.
            string sqlConnectionString = innerConnectionString.ToString();

            
            var entityConnectionStringBuilder = new EntityConnectionStringBuilder();

            entityConnectionStringBuilder.Provider = sqlProvider;
            entityConnectionStringBuilder.ProviderConnectionString = sqlConnectionString;
            entityConnectionStringBuilder.Metadata = "res://*/EntityFrameworkModel.csdl|res://*/EntityFrameworkModel.ssdl|res://*/EntityFrameworkModel.msl";


            //Test entity connection
            var loggedConnectionString = new SqlConnectionStringBuilder(sqlConnectionString);
            // A copy is logged with its password replaced by asterisks, so the log receives the
            // masked copy rather than the real string.
            if (!string.IsNullOrEmpty(loggedConnectionString.Password))
            {
                loggedConnectionString.Password = "*****";
            }
            FileHelper.LogMessage(loggedConnectionString.ToString(), LogPath);
            // Opening checks both the model metadata and the SQL login. A failure throws out of
            // DoWork, and the worker passes that exception to BWorkerRunWorkerCompleted as
            // e.Error, where it is logged.
            using (var conn = new EntityConnection(entityConnectionStringBuilder.ToString()))
            {
                // Test whether the connection is successful or not
                conn.Open();
                // If the connection is successful
                FileHelper.LogMessage("Just testing the connection.", LogPath);
                conn.Close();
            }

            
            //Update EF Connection string
            sqlConnectionString = entityConnectionStringBuilder.ToString();
            // The entity context is created here but used only at the end, to record the upgrade
            // date.
            var skylineEntities = new SkylineEntities(sqlConnectionString);


            //Backup the Skyline website file
            if (UxCheckBoxUpgradeWebsite.Checked)
            {
                _bWorker.ReportProgress(1, new DisplayItem(){Text = "Taking Skyline Website offline",Tag =13,Image=Resources.Busy});
                // The bundled offline resource is handed to IISsHelper along with the site, which
                // decides how the site is taken offline.
                bool websiteOfflineOk = IISsHelper.TakeWebsiteOffline(SkylineWebsite, Resources.OfflineFile);
                if (websiteOfflineOk)
                {
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Skyline Website offline", Tag = 13, Image = Resources.Tick });
                }
                else
                {
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Unable to take Website offline", Tag = 13, Image = Resources.Error });
                    // Yes continues the upgrade with the site still online. Any other answer ends
                    // it before a backup is made or anything is changed.
                    var dialogResult = RadMessageBox.Show("Unable to take Website offline", "Backup Error", MessageBoxButtons.YesNo,RadMessageIcon.Error);
                    if (dialogResult != DialogResult.Yes)
                    {
                        FileHelper.LogErrorMessage(DateTime.Now.ToString() + "Unable to take Website offline", LogPath);
                        _bWorker.CancelAsync();// Set BackgroundWorker.CancelAsync to cancel the process.
                        RadMessageBox.Show("Unable to take the website offline", "Fatal Error", MessageBoxButtons.OK, RadMessageIcon.Error);
                        
                        Application.Exit();
                        return;
                    }

                }

                _bWorker.ReportProgress(1, new DisplayItem() { Text = "Backing up website", Tag = 3, Image = Resources.Busy });
            

                // The backup subfolder takes the last segment of the root path plus an underscore
                // and the installed version. A root ending in Skyline with version 6.9.0 gives
                // Skyline_6.9.0 under the backup folder.
                string folderName = new System.IO.DirectoryInfo(this.UxTextBoxRoot.Text).Name;
                var basePath = System.IO.Path.Combine(_backupPath, folderName) + "_" + _skylineVersion;
                // If that name is taken, _1, _2 and so on are appended to the base until a free
                // name is found. With Skyline_6.9.0 and Skyline_6.9.0_1 both present, the loop
                // tries _1 and then _2, so the backup goes to Skyline_6.9.0_2.
                if (System.IO.Directory.Exists(basePath))
                {
                    int count = 1;

                    var  fileNameToFindDuplicates = basePath;

                    while (System.IO.Directory.Exists(fileNameToFindDuplicates))
                    {
                        string tempFileName = "_" + count.ToString();
                        fileNameToFindDuplicates = basePath + tempFileName;
                        count++;
                    }

                    _backupPath = fileNameToFindDuplicates;
                }
                else
                {
                    _backupPath = basePath;
                }

                
                // Access for Everyone is added to the backup subfolder before any file is copied
                // into it.
                FileHelper.AddEveryoneToFolder(_backupPath);
                // Copies from the live site path into the backup subfolder. A false result ends
                // the upgrade with the site still offline.
                bool backupOk = FileHelper.BackupWebsiteFiles(SkylineWebsite.Path, _backupPath);
                if (backupOk)
                {
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Website files backed up", Tag = 3, Image = Resources.Tick });
                }
                else
                {
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Error backing up website files", Tag = 3, Image = Resources.Error });
                    RadMessageBox.Show("Error backing up website files", "Fatal Error", MessageBoxButtons.OK, RadMessageIcon.Error);
                    FileHelper.LogErrorMessage(DateTime.Now.ToString() + "Error backing up website files", LogPath);
                    _bWorker.CancelAsync();// Set BackgroundWorker.CancelAsync to cancel the process.
                    Application.Exit();
                    return;
                }
            }

            // Updates run only when Upgrade databases is checked. That box is shown only after the
            // fixed PIN, but it is checked by default.
            if (UxCheckBoxUpgradeDatabases.Checked)
            {
                //Update the Skyline database
                _bWorker.ReportProgress(1, new DisplayItem() { Text = "Connecting the SQL server " + _skylineDb.Server, Tag = 20, Image = Resources.Busy });
                
                int pErrorCode = 0;
                _bWorker.ReportProgress(1, new DisplayItem() { Text = "Updating Skyline Database Tables and Stored Procedures", Tag = 20, Image = Resources.Busy });
                // Applies the bundled Skyline snapshot using the username and password boxes. The
                // error code is checked first. Then the return value is read: above 0 means
                // changes were applied, -1 means failure, and anything else means nothing needed
                // updating.
                int updateResult = RedgateHelper.UpdateDbFromSnapShot(System.IO.Path.Combine(Application.StartupPath, @"Files\Skyline.snp"), _skylineDb.Server, _skylineDb.DatabaseName, this.UxSqlUsername.Text, this.UxSqlPassword.Text, LogPath,out pErrorCode);
                // Error code 1 opens SqlLogin and retries with the credentials left in SQLusername
                // and SQLpassword. This repeats as long as the code stays 1, and any other
                // non-zero code ends the upgrade.
                while (pErrorCode != 0)
                {
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Error " +pErrorCode.ToString()+ " updating Skyline Database Tables and Stored Procedures", Tag = 20, Image = Resources.Busy });
                    if (pErrorCode == 1)
                    {
                        using (SqlLogin logIn = new SqlLogin())
                        {
                            logIn.ShowDialog();
                        }
                        updateResult = RedgateHelper.UpdateDbFromSnapShot(System.IO.Path.Combine(Application.StartupPath, @"Files\Skyline.snp"), _skylineDb.Server, _skylineDb.DatabaseName, SQLusername, SQLpassword, LogPath,out pErrorCode);
                    }
                    else
                    {
                        RadMessageBox.Show("Error " + pErrorCode.ToString() + " updating Skyline Database Tables and Stored Procedures", "Fatal Error", MessageBoxButtons.OK, RadMessageIcon.Error);
                        FileHelper.LogErrorMessage(DateTime.Now.ToString() + "Error " + pErrorCode.ToString()+ " updating Skyline Database Tables and Stored Procedures", LogPath);
                        Application.Exit();
                        return;
                    }
                }

                // Resources.Sql runs against the Skyline database only when the snapshot changed
                // something. The row text takes its count from Global.UpdatesRequired.
                if (updateResult > 0)
                {
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = Global.UpdatesRequired.ToString() +" changes applied to the Skyline Database Tables", Tag = 20, Image = Resources.Tick });
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Runing SQL Commands", Tag = 22, Image = Resources.Busy });
                    SqlHelper.RunSqlCommand(_skylineDb, Resources.Sql);
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "SQL Commands complete", Tag = 22, Image = Resources.Tick });
                }
                else if (updateResult == -1)
                {
                    FileHelper.LogErrorMessage(DateTime.Now.ToString() + "Error modifying Skyline Database Tables and Stored Procedures", LogPath);
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Error updating Skyline Database Tables and Stored Procedures", Tag = 20, Image = Resources.Error });
                    RadMessageBox.Show("Error updating Skyline Database Tables and Stored Procedures", "Fatal Error", MessageBoxButtons.OK, RadMessageIcon.Error);
                    FileHelper.LogErrorMessage(DateTime.Now.ToString() + "Error updating Skyline Database Tables and Stored Procedures", LogPath);
                    _bWorker.CancelAsync();// Set BackgroundWorker.CancelAsync to cancel the process.

                    Application.Exit();
                    return;
                }
                else
                {
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Skyline Database Tables and Stored Procedures did not need updating", Tag = 20, Image = Resources.Tick });
                }

                _bWorker.ReportProgress(1, new DisplayItem() { Text = "Updating SkylineMembership Database Tables and Stored Procedures", Tag = 21, Image = Resources.Busy });

                // The code is reset so the membership result is not mixed with the Skyline result.
                pErrorCode = 0;
                // Uses the text boxes unless SqlLogin left credentials in the static fields, in
                // which case those take over.
                if (string.IsNullOrEmpty(SQLusername) && string.IsNullOrEmpty(SQLpassword))
                {
                    updateResult = RedgateHelper.UpdateDbFromSnapShot(System.IO.Path.Combine(Application.StartupPath, @"Files\SkylineMembership.snp"), _skylineDb.Server, _membershipDb.DatabaseName, this.UxSqlUsername.Text, this.UxSqlPassword.Text, LogPath,out pErrorCode);
                }
                else
                {
                    updateResult = RedgateHelper.UpdateDbFromSnapShot(System.IO.Path.Combine(Application.StartupPath, @"Files\SkylineMembership.snp"), _skylineDb.Server, _membershipDb.DatabaseName, SQLusername, SQLpassword, LogPath, out pErrorCode);
                }

                // Unlike the Skyline update, a non-zero code here gets no retry and ends the
                // upgrade at once.
                if (pErrorCode == 0)
                {
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Updated SkylineMembership Database Tables and Stored Procedures", Tag = 21, Image = Resources.Busy });
                }
                else
                {
                    
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Error " + pErrorCode.ToString() + "updating SkylineMembership Database Tables and Stored Procedures", Tag = 21, Image = Resources.Error });
                    RadMessageBox.Show("Error " + pErrorCode.ToString() + "updating SkylineMembership Database Tables and Stored Procedures", "Fatal Error", MessageBoxButtons.OK, RadMessageIcon.Error);
                    FileHelper.LogErrorMessage(DateTime.Now.ToString() + "Error " + pErrorCode.ToString() + "updating SkylineMembership Database Tables and Stored Procedures", LogPath);
                    _bWorker.CancelAsync();
                    Application.Exit();
                    return;
                }

                if (updateResult > 0)
                {
                    // This count is taken from Global.SkylineDiff rather than from updateResult.
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = Global.SkylineDiff.Count.ToString() + "changes applied to the SkylineMembership Database", Tag = 21, Image = Resources.Tick });
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "SkylineMembership Database Tables and Stored Procedures modified", Tag = 21, Image = Resources.Tick });
                    // Progress code 2 makes the UI thread log the table name of each entry in
                    // Global.SkylineDiff.
                    _bWorker.ReportProgress(2, null);
                }
                else if (updateResult == -1)
                {
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Error modifying SkylineMembership Database Tables and Stored Procedures", Tag = 21, Image = Resources.Error });
                    RadMessageBox.Show("Error modifying SkylineMembership Database Tables and Stored Procedures", "Fatal Error", MessageBoxButtons.OK, RadMessageIcon.Error);
                    FileHelper.LogErrorMessage(DateTime.Now.ToString() + "Error modifying SkylineMembership Database Tables and Stored Procedures", LogPath);
                    _bWorker.CancelAsync();// Set BackgroundWorker.CancelAsync to cancel the process.
                    Application.Exit();
                    return;
                }
                else
                {
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "SkylineMembership Database Tables and Stored Procedures did not need updating", Tag = 21, Image = Resources.Tick });
                }

            }
            //Delete existing website files
            if (UxCheckBoxUpgradeWebsite.Checked)
            {
                _bWorker.ReportProgress(1, new DisplayItem() { Text = "Deleting existing website files", Tag = 23, Image = Resources.Busy });
                if (!FileHelper.DeleteExistingFilesAndFolders(SkylineWebsite.Path))
                {
                    FileHelper.LogErrorMessage(DateTime.Now.ToString() + "Error deleting existing website files", LogPath);
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Error deleting existing website files", Tag = 23, Image = Resources.Error });
                    _errors = true;
                }
                // The images subfolder is cleared in a separate call after the site root.
                if (!FileHelper.DeleteExistingFilesAndFolders(SkylineWebsite.Path + "\\images"))
                {
                    FileHelper.LogErrorMessage(DateTime.Now.ToString() + "Error Deleting images", LogPath);
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Error deleting images", Tag = 23, Image = Resources.Error });
                    _errors = true;
                }

                _bWorker.ReportProgress(1, new DisplayItem() { Text = "Renaming web config", Tag = 23, Image = Resources.Busy });
                // Renames the live web.config with the installed version as its argument. A false
                // result is logged and counted as an error.
                if (!FileHelper.RenameWebConfig(SkylineWebsite, _skylineVersion))
                {
                    FileHelper.LogErrorMessage(DateTime.Now.ToString() + "Error renaming web config", LogPath);
                    _errors = true;
                }


                // Any failure from the three steps above shows one message and ends the upgrade
                // before new files are copied.
                if (!_errors)
                {
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Deleted existing website files OK", Tag = 23, Image = Resources.Tick });
                }
                else
                {
                    RadMessageBox.Show("Error deleting existing website files", "Fatal Error", MessageBoxButtons.OK, RadMessageIcon.Error);
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Error existing website files", Tag = 23, Image = Resources.Error });

                    _bWorker.CancelAsync();// Set BackgroundWorker.CancelAsync to cancel the process.
                    Application.Exit();
                    return;
                }
            }

            if (UxCheckBoxUpgradeWebsite.Checked)
            {


                bool copyOk = false;
                _bWorker.ReportProgress(1, new DisplayItem() { Text = "Copying new website files", Tag = 24, Image = Resources.Busy });
                try
                {
                    // New site files come from Files\wwwroot beside the executable.
                    var newFilesPath = System.IO.Path.Combine(Application.StartupPath, @"Files\wwwroot");
                    // A false result, or an exception, ends the upgrade.
                    copyOk = FileHelper.CopyAllFiles(newFilesPath, SkylineWebsite.Path);
                }
                catch (Exception exception)
                {
                    FileHelper.LogErrorMessage(DateTime.Now.ToString() + "Unexpected error copying website files: " + exception.Message, LogPath);
                    // The message box shows the whole exception, while the log gets only its
                    // Message.
                    RadMessageBox.Show("Unexpected error copying the website files: " + exception, "Fatal Error", MessageBoxButtons.OK, RadMessageIcon.Error);
                    _bWorker.CancelAsync();// Set BackgroundWorker.CancelAsync to cancel the process.
                    Application.Exit();
                    return;
                }

                if (copyOk)
                {
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Website files copied OK", Tag = 24, Image = Resources.Tick });
                }
                else
                {
                    FileHelper.LogErrorMessage(DateTime.Now.ToString() + "Error copying website files", LogPath);
                    _errors = true;
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Error copying website files", Tag = 24, Image = Resources.Error });
                    RadMessageBox.Show("Error copying the website files", "Fatal Error", MessageBoxButtons.OK, RadMessageIcon.Error);
                    _bWorker.CancelAsync();//Set BackgroundWorker.CancelAsync to cancel the process.
                    Application.Exit();
                    return;
                }
            }

            // Runs when Clean up CSS files is checked, whether or not the website step ran. That
            // box is revealed after the version check and is checked by default.
            if (radCheckBoxThemes.Checked)
            {
                _bWorker.ReportProgress(1, new DisplayItem() { Text = "Deleting redundant CSS files and folders", Tag = 26, Image = Resources.Busy });
                // Theme cleanup under App_Themes. Folders whose names start with "white" are left
                // untouched. In every other theme, files at the top level are deleted except those
                // whose names contain "advanced.css" or "toolbar.default.css". Subfolders whose
                // path contains "images", "toolbar" or "tabs" are kept; every other subfolder, and
                // each folder below it, is emptied of files and removed.
                string themesPath = System.IO.Path.Combine(SkylineWebsite.Path, @"App_Themes");
                // Directory.GetDirectories throws when App_Themes does not exist, and the
                // exception reaches BWorkerRunWorkerCompleted as e.Error.
                var themeDirs = System.IO.Directory.GetDirectories(themesPath);

                foreach (var dir in themeDirs)
                {
                    // A case-insensitive prefix test on the folder name alone, so White, WhiteBlue
                    // and whitetheme are all skipped.
                    if (System.IO.Path.GetFileName(dir).ToLower().StartsWith("white"))
                    {
                        _bWorker.ReportProgress(1, new DisplayItem() { Text = "Skipping CSS files in folder " + dir, Tag = 26, Image = Resources.Busy });
                        continue; //Skip White Theme
                    }

                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Deleting redundant CSS files in folder " + dir, Tag = 26, Image = Resources.Busy });

                    System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(dir);
                    foreach (System.IO.FileInfo file in di.GetFiles())
                    {
                        // Uses Contains rather than equality, so any file whose name includes
                        // advanced.css, such as print.advanced.css, is kept.
                        if (file.Name.ToLower().Contains("advanced.css"))
                        {
                            continue;
                        }

                        if (file.Name.ToLower().Contains("toolbar.default.css"))
                        {
                            continue;
                        }
                        file.Delete();
                    }

                    var subdirs = System.IO.Directory.GetDirectories(dir);

                    foreach (var subdir in subdirs)
                    {
                        // These tests look at the whole path, not just the folder name. A path
                        // that contains images, toolbar or tabs anywhere, including in the site or
                        // theme folder, keeps all of that theme's subfolders.
                        if (subdir.ToLower().Contains("images"))
                        {
                            continue;
                        }

                        if (subdir.ToLower().Contains("toolbar"))
                        {
                            continue;
                        }

                        if (subdir.ToLower().Contains("tabs"))
                        {
                            continue;
                        }


                        // Second-level folders are emptied and then deleted recursively, which
                        // also removes anything deeper. This leaves the subfolder with no folders
                        // of its own.
                        var subDir2 = System.IO.Directory.GetDirectories(subdir);
                        if (subDir2 != null)
                        {
                            foreach (var d in subDir2)
                            {
                                this._bWorker.ReportProgress(1, new DisplayItem() { Text = "Deleting redundant files in folder " + d, Tag = 26, Image = Resources.Busy });
                                //First Get List of Files
                                System.IO.DirectoryInfo diLocal = new System.IO.DirectoryInfo(d);
                                foreach (System.IO.FileInfo file in diLocal.GetFiles())
                                {
                                    file.Delete();
                                }
                                // The files were already removed above, so this recursive delete
                                // clears only deeper folders and the folder itself.
                                _bWorker.ReportProgress(1, new DisplayItem() { Text = "Deleting redundant CSS folder " + d, Tag = 26, Image = Resources.Busy });
                                // Deleted with any deeper folders it holds.
                                System.IO.Directory.Delete(d, true);
                            }
                        }

                        _bWorker.ReportProgress(1, new DisplayItem() { Text = "Deleting redundant files in folder " + subdir, Tag = 26, Image = Resources.Busy });
                        System.IO.DirectoryInfo di2 = new System.IO.DirectoryInfo(subdir);
                        foreach (System.IO.FileInfo file in di2.GetFiles())
                        {
                            file.Delete();
                        }
                        _bWorker.ReportProgress(1, new DisplayItem() { Text = "Deleting redundant CSS folder " + subdir, Tag = 26, Image = Resources.Busy });
                        // A non-recursive delete, which succeeds because the loops above have
                        // removed every file and folder inside.
                        System.IO.Directory.Delete(subdir);
                    }


                }
                _bWorker.ReportProgress(1, new DisplayItem() { Text = "Redundant CSS files and folders deleted OK", Tag = 26, Image = Resources.Tick });

            }

            // Runs only with the website step, so _backupPath is by now the versioned backup
            // subfolder that holds the old web.config.
            if (UxCheckBoxUpgradeWebsite.Checked)
            {

                _bWorker.ReportProgress(1, new DisplayItem() { Text = "Updating web config", Tag = 24, Image = Resources.Busy });
                var oldWebConfig = System.IO.Path.Combine(_backupPath, "web.config");
                // A missing old file is logged and flagged, but UpdateWebConfig is still called
                // with that path.
                if (!System.IO.File.Exists(oldWebConfig))
                {
                    FileHelper.LogErrorMessage(DateTime.Now.ToString() + "Web.config file not found at " + oldWebConfig, LogPath);
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Error updating web config", Tag = 24, Image = Resources.Error });
                    _errors = true;
                }
            
                // The check box state is passed as the text True or False.
                var emailErrors = this.UxCheckBoxEmailErrors.Checked.ToString();
                var emailAddress = this.UxTextBoxEmailAddresses.Text;
                var newWebConfig = System.IO.Path.Combine(SkylineWebsite.Path, "web.config");
                if (!FileHelper.UpdateWebConfig(oldWebConfig, newWebConfig, emailErrors, emailAddress, LogPath))
                {
                    _bWorker.ReportProgress(1, new DisplayItem() { Text = "Error updating web config", Tag = 24, Image = Resources.Error });
                    _errors = true;
                }

                _bWorker.ReportProgress(1, new DisplayItem() { Text = "Bringing website online", Tag = 29, Image = Resources.Busy });
                // Tag 30 is ticked in both branches, so only row 29 shows whether the site came
                // back online.
                if (!IISsHelper.BringWebSiteOnline(SkylineWebsite))
                {
                    FileHelper.LogErrorMessage(DateTime.Now.ToString() + "Error bringing website online", LogPath);
                    _errors = true;
                    _bWorker.ReportProgress(1, new DisplayItem() { Tag = 29, Image = Resources.Error });
                    _bWorker.ReportProgress(1, new DisplayItem() { Tag = 30, Image = Resources.Tick });
                }
                else
                {
                    _bWorker.ReportProgress(1, new DisplayItem() { Tag = 29, Image = Resources.Tick });
                    _bWorker.ReportProgress(1, new DisplayItem() { Tag = 30, Image = Resources.Tick });
                }

                // One message covers the web.config and bring-online failures flagged in this
                // block, since earlier failures have already ended the upgrade.
                if (_errors)
                {
                    RadMessageBox.Show("Error updating Web.config", "Fatal Error", MessageBoxButtons.OK, RadMessageIcon.Error);
                }

            }

            // Updates the LastUpgradeDate row of the Configurations table with the current date in
            // the pattern yyyy MMMM dd, which gives the year, then the full month name, then the
            // day.
            if (UxCheckBoxRecordUpdate.Checked)
            {
                var detail = skylineEntities.Configurations.Where(c => c.Key == "LastUpgradeDate").FirstOrDefault();

                detail.Value = DateTime.Now.ToString("yyyy MMMM dd");
                skylineEntities.SaveChanges();
            }
            _bWorker.ReportProgress(1, new DisplayItem() { Text = "Upgrade Complete", Tag = 30, Image = Resources.Tick });
            // Reached only when no step returned early or threw. This is what turns the completion
            // page from the error label to one of the success labels.
            backGroundTaskOK = true;

        }

        /// <summary>
        /// Runs on the UI thread. Code 1 updates a task row and logs its text, code 2 logs the
        /// changed table names, and codes 3 to 5 and any others do nothing.
        /// </summary>
        private void BWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            switch (e.ProgressPercentage)
            {
                case 1:
                    {
                        var displayItem = (DisplayItem)e.UserState;
                        SetItemDetails(displayItem.Tag, displayItem.Text, displayItem.Image);
                        FileHelper.LogMessage(displayItem.Text, LogPath);
                        // Holds the UI thread for 50 ms after each row update.
                        System.Threading.Thread.Sleep(50);
                        break;
                    }
                case 2:
                    {
                        FileHelper.LogMessage("The following tables were upgraded:", LogPath);
                        foreach (var diff in Global.SkylineDiff)
                        {
                            FileHelper.LogMessage(diff.TableName, LogPath);
                        }

                        break;
                    }
                case 3:
                    return;

                case 4:
                    return;

                case 5:
                    return;
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends. An exception that ended DoWork is logged. The
        /// completion page is shown only when _errors is false, with the error label unless DoWork
        /// reached its end. VersionLevel decides the label of a run that did: if the installed
        /// version was newer than 6.8.1 the complete label is shown, otherwise the not-complete label.
        /// </summary>
        private void BWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Error is set when DoWork threw, for example when the test connection could not
            // open. Only its message is logged.
            if (e.Error != null)
            {
                FileHelper.LogErrorMessage(DateTime.Now.ToString() + " " + e.Error.Message, LogPath);
            }

            // These two lines set a first pass that the VersionLevel branch below partly
            // overrides. A run that finished with VersionLevel 1 ends with the complete label
            // shown and the other two hidden. A run that returned early shows only the error
            // label.
            UxLabelNotComplete.Visible = backGroundTaskOK;
            UxLabelError.Visible = !backGroundTaskOK;
            radWizard1.NextButton.Text = "Finish";
            if (!_errors)
            {
                // Page index 2 is the completion page, the third page added in
                // InitializeComponent.
                radWizard1.SelectedPage = radWizard1.Pages[2];
            }
            else
            {
                // With errors, the wizard stays on the details page with Next disabled, leaving
                // Cancel to close the application.
                radWizard1.NextButton.Enabled = false;
            }

            if (VersionLevel > 0)
            {
                UxLabelNotComplete.Visible = false;
                UxLabelComplete.Visible = backGroundTaskOK;
            }
            else
            {
                UxLabelNotComplete.Visible = backGroundTaskOK;
                UxLabelComplete.Visible = false;
            }
        }
        /// <summary>
        /// Fills both database objects from the site's configuration through SqlHelper. It reports
        /// success only when both have a non-empty server name; database names and credentials are
        /// not checked here.
        /// </summary>
        private bool GetSqlDetails(WebSite webSite)
        {
            if (_skylineDb == null)
            {
                _skylineDb = new SqlDatabase();
            }

            if (_membershipDb == null)
            {
                _membershipDb = new SqlDatabase();
            }

            SqlHelper.GetDatabaseLoginDetails("Skyline", webSite, _skylineDb);
            SqlHelper.GetDatabaseLoginDetails("SkylineMembership", webSite, _membershipDb);

            return (!string.IsNullOrEmpty(_skylineDb.Server) && !string.IsNullOrEmpty(_membershipDb.Server));
        }
        #endregion





        private void uxButtonCheckVersion_Click(object sender, EventArgs e)
        {
            // Row 1 is not in the task list, so this report changes no visible row.
            SetItemDetails(1, string.Empty, (IISsHelper.IsSkylineSite(SkylineWebsite)) ? Resources.Tick : Resources.Error);

            // An empty result means no Skyline assembly version could be read from the chosen
            // folder.
            _skylineVersion = FileHelper.GetAssembyVersion(SkylineWebsite);

            // On failure the backup folder controls are hidden again. The version check below
            // still runs with the empty version.
            if (string.IsNullOrEmpty(_skylineVersion))
            {
                RadMessageBox.Show("The selected website does not appear to be a valid installation of Skyline", "Invalid website selected", MessageBoxButtons.OK, RadMessageIcon.Error);
                radLabel7.Text = "2- Unable to find the Skyline version number";
                tbBackupFolder.Visible = false;
                btnBrowse.Visible = false;
            }
            else
            {
                radLabel7.Text = "2- The current version of Skyline is: " + _skylineVersion;
                radLabel5.Visible = true;
                tbBackupFolder.Visible = true;
                btnBrowse.Visible = true;
                radLabel8.Visible = true;
                radCheckBoxThemes.Visible = true;
                // All SQL controls are hidden first, and the two branches below reveal those that
                // fit the detected authentication.
                UxLabelSqlUsername.Visible = false;
                UxLabelSqlPassword.Visible = false;
                UxSqlUsername.Visible = false;
                UxSqlPassword.Visible = false;
                UxButtonTestSql.Visible = false;
                UxLabelDatabase.Visible = false;
                UxLabelSkylineName.Visible = false;
                UxLabelSkylineMembershipName.Visible = false;
                UxCheckBoxEmailErrors.Visible = true;
                UxLabelEmailAddresses.Visible = true;
                UxTextBoxEmailAddresses.Visible = true;

                // The server label shows not found when either database lacks a server name.
                bool sqlResult = GetSqlDetails(SkylineWebsite);
                radLabelDatabase.Text = sqlResult ? _skylineDb.Server : "not found";
                // For SQL logins, the username and password read from the site's configuration
                // prefill the boxes. Both the SQL test and the snapshot updates later read these
                // box values.
                if (sqlResult && _skylineDb.Authentication == "SQL")
                {

                    UxLabelSqlUsername.Visible = true;
                    UxLabelSqlPassword.Visible = true;
                    UxSqlUsername.Visible = true;
                    UxSqlPassword.Visible = true;
                    UxButtonTestSql.Visible = true;
                    UxLabelDatabase.Visible = true;
                    UxLabelSkylineName.Visible = true;
                    UxLabelSkylineMembershipName.Visible = true;

                    UxSqlUsername.Text = _skylineDb.Username;
                    UxSqlPassword.Text = _skylineDb.Password;
                }
                // For Windows logins only the username label is reused to show the mode. The boxes
                // stay hidden and keep any text they already held.
                if (sqlResult && _skylineDb.Authentication == "Windows")
                {
                    UxLabelSqlUsername.Visible = true;
                    UxLabelSqlPassword.Visible = false;
                    UxSqlUsername.Visible = false;
                    UxSqlPassword.Visible = false;
                    UxButtonTestSql.Visible = true;
                    UxLabelDatabase.Visible = true;
                    UxLabelSkylineName.Visible = true;
                    UxLabelSkylineMembershipName.Visible = true;

                    UxLabelSqlUsername.Text = "Windows Authentication";
                }

                UxLabelSkylineName.Text = _skylineDb.DatabaseName;
                UxLabelSkylineMembershipName.Text = _membershipDb.DatabaseName;
                // Only the fixed PIN reveals these three check boxes. Otherwise they stay hidden
                // but keep their designer default of checked, so all of those steps run.
                if (tbPinNumber.Text == "<MASTER_PIN>")
                {
                    UxCheckBoxUpgradeWebsite.Visible = true;
                    UxCheckBoxUpgradeDatabases.Visible = true;
                    UxCheckBoxRecordUpdate.Visible = true;
                }
            }



            // A version that SkylineVersionOk refuses hides the SQL test button, which is the only
            // control that enables Next, so the upgrade cannot start.
            var versionOk = FileHelper.SkylineVersionOk(_skylineVersion);
            if (versionOk)
            {
                SetItemDetails(2, "Skyline version " + FileHelper.GetAssembyVersion(SkylineWebsite) + " can be upgraded OK", Resources.Tick);
            }
            else
            {
                SetItemDetails(2, "This version of Skyline " + FileHelper.GetAssembyVersion(SkylineWebsite) + " cannot be upgraded", Resources.Error);
                UxButtonTestSql.Visible = false;
                radWizard1.NextButton.Enabled = false;
            }

            
                // System.Version needs two to four numeric parts and throws on other text.
                // Comparing 6.9.0 with 6.8.1 gives 1, and 6.8.0 gives -1.
                if (!string.IsNullOrEmpty(_skylineVersion))
            {
                Version sVersion = new Version(_skylineVersion);
                Version upgradeVersion = new Version("6.8.1");
                VersionLevel = sVersion.CompareTo(upgradeVersion);
            }

        }

        /// <summary>
        /// Both the Browse button and a click in the read-only root box open the same folder
        /// picker.
        /// </summary>
        private void btnBrowse2_Click(object sender, EventArgs e)
        {
            BrowseForRoot();
        }

        private void UxTextBoxRoot_Click(object sender, EventArgs e)
        {
            BrowseForRoot();
        }

        /// <summary>
        /// A cancelled dialog changes nothing. On OK the same folder becomes both Name and Path,
        /// and the version label and button appear for the next step.
        /// </summary>
        private void BrowseForRoot()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    SkylineWebsite.Name = dialog.SelectedPath;
                    SkylineWebsite.Path = dialog.SelectedPath;
                    SkylineWebsite.AppPool = string.Empty;
                    UxTextBoxRoot.Text = SkylineWebsite.Name;
                    uxButtonCheckVersion.Visible = true;
                    radLabel7.Visible = true;
                }
            }
        }

        private List<String> GetDotNetVersions()
        {
            var versions = new List<String>();
            using (RegistryKey ndpKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "").OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    if (versionKeyName.StartsWith("v"))
                    {

                        RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
                        string name = (string)versionKey.GetValue("Version", "");
                        string sp = versionKey.GetValue("SP", "").ToString();
                        string install = versionKey.GetValue("Install", "").ToString();
                        if (install == "") //no install info, must be later.
                            FileHelper.LogMessage(versionKeyName + "  " + name, LogPath);
                        else
                        {
                            if (sp != "" && install == "1")
                            {
                                versions.Add(versionKeyName + "  " + name + "  SP" + sp);
                            }
                        }
                        if (name != "")
                        {
                            continue;
                        }
                        foreach (string subKeyName in versionKey.GetSubKeyNames())
                        {
                            RegistryKey subKey = versionKey.OpenSubKey(subKeyName);
                            name = (string)subKey.GetValue("Version", "");
                            if (name != "")
                                sp = subKey.GetValue("SP", "").ToString();
                            install = subKey.GetValue("Install", "").ToString();
                            if (install == "") //no install info, must be later.
                            {
                                versions.Add(versionKeyName + "  " + name);
                            }
                            else
                            {
                                if (sp != "" && install == "1")
                                {
                                    versions.Add("  " + subKeyName + "  " + name + "  SP" + sp);
                                }
                                else if (install == "1")
                                {
                                    versions.Add("  " + subKeyName + "  " + name);
                                }
                            }

                        }
                    }
                }
            }
            return versions;
        }

        /// <summary>
        /// Last gate before Next. It needs an existing backup folder, then connects to master on
        /// the server named in radLabelDatabase with the detected authentication and checks that
        /// each of the two databases exists. Next is enabled and shown only when neither check
        /// returns LoginFailed or DatabaseNotExists.
        /// </summary>
        private void UxButtonTestSql_Click(object sender, EventArgs e)
        {

            if (string.IsNullOrWhiteSpace(tbBackupFolder.Text))
            {
                MessageBox.Show("Select a folder for the website backup", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var basePath = tbBackupFolder.Text;
                // Directory.Exists is false for an empty or invalid path, so a box that holds no
                // folder is refused here.
                if (!Directory.Exists(basePath))
                {
                    MessageBox.Show("Could not find the selected folder for the website backup", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

            SqlConnection sqlConnection;
            string connectionString = string.Empty;

            //Test login to Skyline and membership Databases
            if (this._skylineDb.Authentication == "SQL")
            {
                // The server comes from radLabelDatabase, which was filled from _skylineDb.Server,
                // and the credentials come from the boxes, so any edits the user made are what get
                // tested.
                var connectionBuilder = new SqlConnectionStringBuilder
                {
                    DataSource = radLabelDatabase.Text,
                    InitialCatalog = "master",
                    PersistSecurityInfo = true,
                    UserID = UxSqlUsername.Text,
                    Password = UxSqlPassword.Text
                };
                connectionString = connectionBuilder.ToString();
                sqlConnection = new SqlConnection(connectionString);
            }
            else if (this._skylineDb.Authentication == "Windows")
            {
                var connectionBuilder = new SqlConnectionStringBuilder
                {
                    DataSource = radLabelDatabase.Text,
                    InitialCatalog = "master",
                    PersistSecurityInfo = true,
                    IntegratedSecurity = true
                };
                connectionString = connectionBuilder.ToString();
                sqlConnection = new SqlConnection(connectionString);
            }
            else
            {
                // An authentication value other than SQL or Windows disables Next and stops here,
                // before any connection is attempted.
                MessageBox.Show("Unable to determine the authentication method to connect to the SQL database: " + radLabelDatabase.Text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                radWizard1.NextButton.Enabled = false;
                return;
            }

            
            var skylineDatabase = UxLabelSkylineName.Text;
            var errorResult = string.Empty;
            // CheckDatabaseExists returns one of the DbOperation results and passes back error
            // text through errorResult for the failure messages.
            var result = DatabaseHelper.CheckDatabaseExists(sqlConnection, skylineDatabase, out errorResult);
            switch (result)
            {
                case DatabaseHelper.DbOperation.LoginFailed:
                    {
                        MessageBox.Show("Login failed connecting to the SQL database: " + skylineDatabase + "\n\n" + errorResult, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }


                case DatabaseHelper.DbOperation.DatabaseNotExists:
                    {
                        MessageBox.Show("Could not find Skyline database on SQL server instance: " + radLabelDatabase.Text + "\n\n" + errorResult, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                case DatabaseHelper.DbOperation.DatabaseExists:
                    {
                        MessageBox.Show("Login success connecting to the SQL database: " + skylineDatabase, "Login success", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        break;
                    }
            }


            skylineDatabase = UxLabelSkylineMembershipName.Text;
            // A second connection from the same string is used for the membership database check.
            var sqlConnection2 = new SqlConnection(connectionString);
            result = DatabaseHelper.CheckDatabaseExists(sqlConnection2, skylineDatabase, out errorResult);

            switch (result)
            {
                case DatabaseHelper.DbOperation.LoginFailed:
                    {
                        MessageBox.Show("Login failed connecting to the SQL database: " + skylineDatabase + "\n\n" + errorResult, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }


                case DatabaseHelper.DbOperation.DatabaseNotExists:
                    {
                        MessageBox.Show("Could not find Skyline database on SQL server instance: " + radLabelDatabase.Text + "\n\n" + errorResult, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                case DatabaseHelper.DbOperation.DatabaseExists:
                    {
                        MessageBox.Show("Login success connecting to the SQL server database: " + skylineDatabase, "Login success", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        break;
                    }
            }

            
            // Both properties are needed, because FormMainLoad hid the button and page changes
            // disable it.
            radWizard1.NextButton.Enabled = true;
            radWizard1.NextButton.Visibility = ElementVisibility.Visible;
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Pages are indexed 0 to 2 in the order InitializeComponent adds them, and the code
        /// selects pages by those indexes.
        /// </summary>
        private Telerik.WinControls.UI.RadWizard radWizard1;
        private Telerik.WinControls.UI.WizardCompletionPage wizardCompletionPage1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel1;
        private Telerik.WinControls.UI.RadLabel radLabel2;
        private Telerik.WinControls.UI.RadButton btnValidate;
        private Telerik.WinControls.UI.RadTextBox tbPinNumber;
        private Telerik.WinControls.UI.RadLabel radLabel1;
        private System.Windows.Forms.Panel panel2;
        private Telerik.WinControls.UI.WizardWelcomePage wizardWelcomePage1;
        private Telerik.WinControls.UI.WizardPage wizardPage1;
        /// <summary>
        /// Task list on the details page. Each row's Tag is the int key that progress reports use
        /// to find it.
        /// </summary>
        private Telerik.WinControls.UI.RadListControl lbOutput;
        private Telerik.WinControls.UI.RadTextBox tbBackupFolder;
        private Telerik.WinControls.UI.RadLabel radLabel5;
        private Telerik.WinControls.UI.RadLabel radLabel4;
        private Telerik.WinControls.UI.RadButton btnBrowse;
        private Telerik.WinControls.UI.RadLabel lbIntro;
        private System.Windows.Forms.PictureBox pbFolderWarning;
        private Telerik.WinControls.UI.RadLabel UxLabelNotComplete;
        private System.Windows.Forms.Label uxLabelIISSversion;
        private System.Windows.Forms.Label uxLabelIIS;
        private Telerik.WinControls.UI.RadLabel radLabel7;
        private Telerik.WinControls.UI.RadButton uxButtonCheckVersion;
        private Telerik.WinControls.UI.RadButton btnBrowse2;
        private Telerik.WinControls.UI.RadCheckBox UxCheckBoxUpgradeWebsite;
        private Telerik.WinControls.UI.RadLabel radLabelDatabase;
        private Telerik.WinControls.UI.RadLabel radLabel8;
        private Telerik.WinControls.UI.RadCheckBox UxCheckBoxUpgradeDatabases;
        private System.Windows.Forms.Label labelDotNet;
        private System.Windows.Forms.Label label1;
        private Telerik.WinControls.UI.RadTextBoxControl UxTextBoxRoot;
        private System.Windows.Forms.Label UxLabelError;
        private Telerik.WinControls.UI.RadCheckBox radCheckBoxThemes;
        private Telerik.WinControls.UI.RadLabel UxLabelComplete;
        private Telerik.WinControls.UI.RadLabel UxLabelSqlPassword;
        private Telerik.WinControls.UI.RadLabel UxLabelSqlUsername;
        private Telerik.WinControls.UI.RadTextBox UxSqlPassword;
        private Telerik.WinControls.UI.RadTextBox UxSqlUsername;
        private Telerik.WinControls.UI.RadButton UxButtonTestSql;
        private Telerik.WinControls.UI.RadLabel UxLabelSkylineName;
        private Telerik.WinControls.UI.RadLabel UxLabelDatabase;
        private Telerik.WinControls.UI.RadLabel UxLabelSkylineMembershipName;
        private Telerik.WinControls.UI.RadCheckBox UxCheckBoxRecordUpdate;
        private Telerik.WinControls.UI.RadLabel UxLabelEmailAddresses;
        private Telerik.WinControls.UI.RadTextBox UxTextBoxEmailAddresses;
        private Telerik.WinControls.UI.RadCheckBox UxCheckBoxEmailErrors;

        /// <summary>
        /// Disposes the designer's component container before the base form releases its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. Page 0 uses panel1 for the PIN and environment labels, page 1 uses
        /// panel2 for the details controls and the task list, and page 2 uses panel3 for the three
        /// completion labels. The four option check boxes start checked, and most details controls
        /// start hidden until uxButtonCheckVersion_Click reveals them.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.radWizard1 = new Telerik.WinControls.UI.RadWizard();
            this.wizardCompletionPage1 = new Telerik.WinControls.UI.WizardCompletionPage();
            this.panel3 = new System.Windows.Forms.Panel();
            this.UxLabelComplete = new Telerik.WinControls.UI.RadLabel();
            this.UxLabelError = new System.Windows.Forms.Label();
            this.UxLabelNotComplete = new Telerik.WinControls.UI.RadLabel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labelDotNet = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.uxLabelIISSversion = new System.Windows.Forms.Label();
            this.lbIntro = new Telerik.WinControls.UI.RadLabel();
            this.uxLabelIIS = new System.Windows.Forms.Label();
            this.radLabel2 = new Telerik.WinControls.UI.RadLabel();
            this.btnValidate = new Telerik.WinControls.UI.RadButton();
            this.tbPinNumber = new Telerik.WinControls.UI.RadTextBox();
            this.radLabel1 = new Telerik.WinControls.UI.RadLabel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.UxButtonTestSql = new Telerik.WinControls.UI.RadButton();
            this.btnBrowse = new Telerik.WinControls.UI.RadButton();
            this.UxCheckBoxRecordUpdate = new Telerik.WinControls.UI.RadCheckBox();
            this.UxLabelSkylineMembershipName = new Telerik.WinControls.UI.RadLabel();
            this.UxLabelSkylineName = new Telerik.WinControls.UI.RadLabel();
            this.UxLabelDatabase = new Telerik.WinControls.UI.RadLabel();
            this.btnBrowse2 = new Telerik.WinControls.UI.RadButton();
            this.UxLabelSqlPassword = new Telerik.WinControls.UI.RadLabel();
            this.UxLabelSqlUsername = new Telerik.WinControls.UI.RadLabel();
            this.UxSqlPassword = new Telerik.WinControls.UI.RadTextBox();
            this.UxSqlUsername = new Telerik.WinControls.UI.RadTextBox();
            this.radCheckBoxThemes = new Telerik.WinControls.UI.RadCheckBox();
            this.UxTextBoxRoot = new Telerik.WinControls.UI.RadTextBoxControl();
            this.UxCheckBoxUpgradeDatabases = new Telerik.WinControls.UI.RadCheckBox();
            this.radLabelDatabase = new Telerik.WinControls.UI.RadLabel();
            this.radLabel8 = new Telerik.WinControls.UI.RadLabel();
            this.UxCheckBoxUpgradeWebsite = new Telerik.WinControls.UI.RadCheckBox();
            this.uxButtonCheckVersion = new Telerik.WinControls.UI.RadButton();
            this.radLabel7 = new Telerik.WinControls.UI.RadLabel();
            this.pbFolderWarning = new System.Windows.Forms.PictureBox();
            this.tbBackupFolder = new Telerik.WinControls.UI.RadTextBox();
            this.radLabel5 = new Telerik.WinControls.UI.RadLabel();
            this.radLabel4 = new Telerik.WinControls.UI.RadLabel();
            this.lbOutput = new Telerik.WinControls.UI.RadListControl();
            this.wizardWelcomePage1 = new Telerik.WinControls.UI.WizardWelcomePage();
            this.wizardPage1 = new Telerik.WinControls.UI.WizardPage();
            this.UxCheckBoxEmailErrors = new Telerik.WinControls.UI.RadCheckBox();
            this.UxTextBoxEmailAddresses = new Telerik.WinControls.UI.RadTextBox();
            this.UxLabelEmailAddresses = new Telerik.WinControls.UI.RadLabel();
            ((System.ComponentModel.ISupportInitialize)(this.radWizard1)).BeginInit();
            this.radWizard1.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UxLabelComplete)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxLabelNotComplete)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lbIntro)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnValidate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbPinNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).BeginInit();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UxButtonTestSql)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnBrowse)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxCheckBoxRecordUpdate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxLabelSkylineMembershipName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxLabelSkylineName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxLabelDatabase)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnBrowse2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxLabelSqlPassword)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxLabelSqlUsername)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxSqlPassword)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxSqlUsername)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radCheckBoxThemes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxTextBoxRoot)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxCheckBoxUpgradeDatabases)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabelDatabase)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxCheckBoxUpgradeWebsite)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.uxButtonCheckVersion)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbFolderWarning)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbBackupFolder)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lbOutput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxCheckBoxEmailErrors)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxTextBoxEmailAddresses)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxLabelEmailAddresses)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // radWizard1
            // 
            this.radWizard1.CompletionPage = this.wizardCompletionPage1;
            this.radWizard1.Controls.Add(this.panel1);
            this.radWizard1.Controls.Add(this.panel2);
            this.radWizard1.Controls.Add(this.panel3);
            this.radWizard1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radWizard1.HideWelcomeImage = true;
            this.radWizard1.Location = new System.Drawing.Point(0, 0);
            this.radWizard1.Name = "radWizard1";
            this.radWizard1.PageHeaderIcon = null;
            this.radWizard1.Pages.Add(this.wizardWelcomePage1);
            this.radWizard1.Pages.Add(this.wizardPage1);
            this.radWizard1.Pages.Add(this.wizardCompletionPage1);
            this.radWizard1.Size = new System.Drawing.Size(775, 585);
            this.radWizard1.TabIndex = 0;
            this.radWizard1.ThemeName = "Fluent";
            this.radWizard1.WelcomePage = this.wizardWelcomePage1;
            // 
            // wizardCompletionPage1
            // 
            this.wizardCompletionPage1.ContentArea = this.panel3;
            this.wizardCompletionPage1.Header = "";
            this.wizardCompletionPage1.Name = "wizardCompletionPage1";
            this.wizardCompletionPage1.Title = "Complete";
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.White;
            this.panel3.Controls.Add(this.UxLabelComplete);
            this.panel3.Controls.Add(this.UxLabelError);
            this.panel3.Controls.Add(this.UxLabelNotComplete);
            this.panel3.Location = new System.Drawing.Point(150, 32);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(625, 521);
            this.panel3.TabIndex = 2;
            // 
            // UxLabelComplete
            // 
            this.UxLabelComplete.Location = new System.Drawing.Point(12, 218);
            this.UxLabelComplete.Name = "UxLabelComplete";
            this.UxLabelComplete.Size = new System.Drawing.Size(240, 24);
            this.UxLabelComplete.TabIndex = 8;
            this.UxLabelComplete.Text = "<html><span style=\"font-size: 12pt\">The Skyline upgrade is complete.</span></html>";
            // 
            // UxLabelError
            // 
            this.UxLabelError.Location = new System.Drawing.Point(9, 245);
            this.UxLabelError.Name = "UxLabelError";
            this.UxLabelError.Size = new System.Drawing.Size(591, 55);
            this.UxLabelError.TabIndex = 7;
            this.UxLabelError.Text = "An error occured during the Skyline upgrade. Please check the log file in the selected backup folder for details.\r\n";
            // 
            // UxLabelNotComplete
            // 
            this.UxLabelNotComplete.AutoSize = false;
            this.UxLabelNotComplete.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UxLabelNotComplete.Location = new System.Drawing.Point(12, 88);
            this.UxLabelNotComplete.Name = "UxLabelNotComplete";
            this.UxLabelNotComplete.Size = new System.Drawing.Size(610, 132);
            this.UxLabelNotComplete.TabIndex = 6;
            this.UxLabelNotComplete.Text = resources.GetString("UxLabelNotComplete.Text");
            // 
            // panel1
            // 
            this.panel1.AutoSize = true;
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BackgroundImage = global::Zalrivex.Skyline.Upgrade.Properties.Resources.skyline_upgrade2;
            this.panel1.Controls.Add(this.labelDotNet);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.uxLabelIISSversion);
            this.panel1.Controls.Add(this.lbIntro);
            this.panel1.Controls.Add(this.uxLabelIIS);
            this.panel1.Controls.Add(this.radLabel2);
            this.panel1.Controls.Add(this.btnValidate);
            this.panel1.Controls.Add(this.tbPinNumber);
            this.panel1.Controls.Add(this.radLabel1);
            this.panel1.Location = new System.Drawing.Point(0, 32);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(775, 521);
            this.panel1.TabIndex = 0;
            // 
            // labelDotNet
            // 
            this.labelDotNet.AutoSize = true;
            this.labelDotNet.BackColor = System.Drawing.Color.Transparent;
            this.labelDotNet.Location = new System.Drawing.Point(567, 40);
            this.labelDotNet.Name = "labelDotNet";
            this.labelDotNet.Size = new System.Drawing.Size(60, 13);
            this.labelDotNet.TabIndex = 18;
            this.labelDotNet.Text = "not found";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(485, 40);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(71, 13);
            this.label1.TabIndex = 17;
            this.label1.Text = ".NET Version";
            // 
            // uxLabelIISSversion
            // 
            this.uxLabelIISSversion.AutoSize = true;
            this.uxLabelIISSversion.BackColor = System.Drawing.Color.Transparent;
            this.uxLabelIISSversion.Location = new System.Drawing.Point(567, 23);
            this.uxLabelIISSversion.Name = "uxLabelIISSversion";
            this.uxLabelIISSversion.Size = new System.Drawing.Size(60, 13);
            this.uxLabelIISSversion.TabIndex = 13;
            this.uxLabelIISSversion.Text = "not found";
            // 
            // lbIntro
            // 
            this.lbIntro.AutoSize = false;
            this.lbIntro.BackColor = System.Drawing.Color.White;
            this.lbIntro.Font = new System.Drawing.Font("Segoe UI", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbIntro.Location = new System.Drawing.Point(29, 73);
            this.lbIntro.Name = "lbIntro";
            this.lbIntro.Padding = new System.Windows.Forms.Padding(10);
            this.lbIntro.Size = new System.Drawing.Size(714, 287);
            this.lbIntro.TabIndex = 4;
            this.lbIntro.Text = resources.GetString("lbIntro.Text");
            // 
            // uxLabelIIS
            // 
            this.uxLabelIIS.AutoSize = true;
            this.uxLabelIIS.BackColor = System.Drawing.Color.Transparent;
            this.uxLabelIIS.Location = new System.Drawing.Point(488, 23);
            this.uxLabelIIS.Name = "uxLabelIIS";
            this.uxLabelIIS.Size = new System.Drawing.Size(59, 13);
            this.uxLabelIIS.TabIndex = 12;
            this.uxLabelIIS.Text = "IIS version";
            // 
            // radLabel2
            // 
            this.radLabel2.Location = new System.Drawing.Point(36, 366);
            this.radLabel2.Name = "radLabel2";
            this.radLabel2.Size = new System.Drawing.Size(115, 18);
            this.radLabel2.TabIndex = 3;
            this.radLabel2.Text = "Upgrade PIN Number";
            // 
            // btnValidate
            // 
            this.btnValidate.Location = new System.Drawing.Point(251, 364);
            this.btnValidate.Name = "btnValidate";
            this.btnValidate.Size = new System.Drawing.Size(87, 20);
            this.btnValidate.TabIndex = 2;
            this.btnValidate.Text = "Validate";
            this.btnValidate.ThemeName = "Fluent";
            this.btnValidate.Click += new System.EventHandler(this.BtnValidateClick);
            // 
            // tbPinNumber
            // 
            this.tbPinNumber.Location = new System.Drawing.Point(157, 365);
            this.tbPinNumber.Name = "tbPinNumber";
            this.tbPinNumber.PasswordChar = '*';
            this.tbPinNumber.Size = new System.Drawing.Size(80, 24);
            this.tbPinNumber.TabIndex = 1;
            this.tbPinNumber.TabStop = false;
            this.tbPinNumber.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TbPinNumberKeyUp);
            // 
            // radLabel1
            // 
            this.radLabel1.BackColor = System.Drawing.Color.Transparent;
            this.radLabel1.Font = new System.Drawing.Font("Segoe UI", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radLabel1.Location = new System.Drawing.Point(29, 34);
            this.radLabel1.Name = "radLabel1";
            this.radLabel1.Size = new System.Drawing.Size(309, 22);
            this.radLabel1.TabIndex = 0;
            this.radLabel1.Text = "This utility must be run on the Skyline server. ";
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.White;
            this.panel2.Controls.Add(this.UxLabelEmailAddresses);
            this.panel2.Controls.Add(this.UxTextBoxEmailAddresses);
            this.panel2.Controls.Add(this.UxCheckBoxEmailErrors);
            this.panel2.Controls.Add(this.UxButtonTestSql);
            this.panel2.Controls.Add(this.btnBrowse);
            this.panel2.Controls.Add(this.UxCheckBoxRecordUpdate);
            this.panel2.Controls.Add(this.UxLabelSkylineMembershipName);
            this.panel2.Controls.Add(this.UxLabelSkylineName);
            this.panel2.Controls.Add(this.UxLabelDatabase);
            this.panel2.Controls.Add(this.btnBrowse2);
            this.panel2.Controls.Add(this.UxLabelSqlPassword);
            this.panel2.Controls.Add(this.UxLabelSqlUsername);
            this.panel2.Controls.Add(this.UxSqlPassword);
            this.panel2.Controls.Add(this.UxSqlUsername);
            this.panel2.Controls.Add(this.radCheckBoxThemes);
            this.panel2.Controls.Add(this.UxTextBoxRoot);
            this.panel2.Controls.Add(this.UxCheckBoxUpgradeDatabases);
            this.panel2.Controls.Add(this.radLabelDatabase);
            this.panel2.Controls.Add(this.radLabel8);
            this.panel2.Controls.Add(this.UxCheckBoxUpgradeWebsite);
            this.panel2.Controls.Add(this.uxButtonCheckVersion);
            this.panel2.Controls.Add(this.radLabel7);
            this.panel2.Controls.Add(this.pbFolderWarning);
            this.panel2.Controls.Add(this.tbBackupFolder);
            this.panel2.Controls.Add(this.radLabel5);
            this.panel2.Controls.Add(this.radLabel4);
            this.panel2.Controls.Add(this.lbOutput);
            this.panel2.Location = new System.Drawing.Point(0, 32);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(775, 521);
            this.panel2.TabIndex = 1;
            // 
            // UxButtonTestSql
            // 
            this.UxButtonTestSql.Location = new System.Drawing.Point(654, 145);
            this.UxButtonTestSql.Name = "UxButtonTestSql";
            this.UxButtonTestSql.Size = new System.Drawing.Size(109, 20);
            this.UxButtonTestSql.TabIndex = 33;
            this.UxButtonTestSql.Text = "Test SQL Login";
            this.UxButtonTestSql.Visible = false;
            this.UxButtonTestSql.Click += new System.EventHandler(this.UxButtonTestSql_Click);
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(242, 97);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(66, 20);
            this.btnBrowse.TabIndex = 7;
            this.btnBrowse.Text = "Browse";
            this.btnBrowse.Visible = false;
            this.btnBrowse.Click += new System.EventHandler(this.BtnBrowseClick);
            // 
            // UxCheckBoxRecordUpdate
            // 
            this.UxCheckBoxRecordUpdate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.UxCheckBoxRecordUpdate.Location = new System.Drawing.Point(501, 111);
            this.UxCheckBoxRecordUpdate.Name = "UxCheckBoxRecordUpdate";
            this.UxCheckBoxRecordUpdate.Size = new System.Drawing.Size(148, 18);
            this.UxCheckBoxRecordUpdate.TabIndex = 28;
            this.UxCheckBoxRecordUpdate.Text = "Record the upgrade date";
            this.UxCheckBoxRecordUpdate.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
            this.UxCheckBoxRecordUpdate.ToggleState = Telerik.WinControls.Enumerations.ToggleState.On;
            this.UxCheckBoxRecordUpdate.Visible = false;
            // 
            // UxLabelSkylineMembershipName
            // 
            this.UxLabelSkylineMembershipName.Location = new System.Drawing.Point(97, 165);
            this.UxLabelSkylineMembershipName.Name = "UxLabelSkylineMembershipName";
            this.UxLabelSkylineMembershipName.Size = new System.Drawing.Size(9, 18);
            this.UxLabelSkylineMembershipName.TabIndex = 24;
            this.UxLabelSkylineMembershipName.Text = ".";
            this.UxLabelSkylineMembershipName.Visible = false;
            // 
            // UxLabelSkylineName
            // 
            this.UxLabelSkylineName.Location = new System.Drawing.Point(97, 146);
            this.UxLabelSkylineName.Name = "UxLabelSkylineName";
            this.UxLabelSkylineName.Size = new System.Drawing.Size(9, 18);
            this.UxLabelSkylineName.TabIndex = 23;
            this.UxLabelSkylineName.Text = ".";
            this.UxLabelSkylineName.Visible = false;
            // 
            // UxLabelDatabase
            // 
            this.UxLabelDatabase.Location = new System.Drawing.Point(12, 146);
            this.UxLabelDatabase.Name = "UxLabelDatabase";
            this.UxLabelDatabase.Size = new System.Drawing.Size(57, 18);
            this.UxLabelDatabase.TabIndex = 22;
            this.UxLabelDatabase.Text = "Databases";
            this.UxLabelDatabase.Visible = false;
            // 
            // btnBrowse2
            // 
            this.btnBrowse2.Location = new System.Drawing.Point(242, 38);
            this.btnBrowse2.Name = "btnBrowse2";
            this.btnBrowse2.Size = new System.Drawing.Size(66, 20);
            this.btnBrowse2.TabIndex = 15;
            this.btnBrowse2.Text = "Browse";
            this.btnBrowse2.Click += new System.EventHandler(this.btnBrowse2_Click);
            // 
            // UxLabelSqlPassword
            // 
            this.UxLabelSqlPassword.Location = new System.Drawing.Point(428, 145);
            this.UxLabelSqlPassword.Name = "UxLabelSqlPassword";
            this.UxLabelSqlPassword.Size = new System.Drawing.Size(76, 18);
            this.UxLabelSqlPassword.TabIndex = 32;
            this.UxLabelSqlPassword.Text = "SQL Password";
            this.UxLabelSqlPassword.Visible = false;
            // 
            // UxLabelSqlUsername
            // 
            this.UxLabelSqlUsername.Location = new System.Drawing.Point(217, 146);
            this.UxLabelSqlUsername.Name = "UxLabelSqlUsername";
            this.UxLabelSqlUsername.Size = new System.Drawing.Size(79, 18);
            this.UxLabelSqlUsername.TabIndex = 31;
            this.UxLabelSqlUsername.Text = "SQL Username";
            this.UxLabelSqlUsername.Visible = false;
            // 
            // UxSqlPassword
            // 
            this.UxSqlPassword.Location = new System.Drawing.Point(529, 141);
            this.UxSqlPassword.Name = "UxSqlPassword";
            this.UxSqlPassword.PasswordChar = '*';
            this.UxSqlPassword.Size = new System.Drawing.Size(100, 24);
            this.UxSqlPassword.TabIndex = 30;
            this.UxSqlPassword.Visible = false;
            // 
            // UxSqlUsername
            // 
            this.UxSqlUsername.Location = new System.Drawing.Point(322, 144);
            this.UxSqlUsername.Name = "UxSqlUsername";
            this.UxSqlUsername.Size = new System.Drawing.Size(100, 24);
            this.UxSqlUsername.TabIndex = 29;
            this.UxSqlUsername.Visible = false;
            // 
            // radCheckBoxThemes
            // 
            this.radCheckBoxThemes.CheckState = System.Windows.Forms.CheckState.Checked;
            this.radCheckBoxThemes.Location = new System.Drawing.Point(343, 111);
            this.radCheckBoxThemes.Name = "radCheckBoxThemes";
            this.radCheckBoxThemes.Size = new System.Drawing.Size(112, 18);
            this.radCheckBoxThemes.TabIndex = 28;
            this.radCheckBoxThemes.Text = "Clean up CSS files";
            this.radCheckBoxThemes.ToggleState = Telerik.WinControls.Enumerations.ToggleState.On;
            this.radCheckBoxThemes.Visible = false;
            // 
            // UxTextBoxRoot
            // 
            this.UxTextBoxRoot.IsReadOnly = true;
            this.UxTextBoxRoot.Location = new System.Drawing.Point(12, 38);
            this.UxTextBoxRoot.Name = "UxTextBoxRoot";
            this.UxTextBoxRoot.Size = new System.Drawing.Size(220, 20);
            this.UxTextBoxRoot.TabIndex = 25;
            this.UxTextBoxRoot.Click += new System.EventHandler(this.UxTextBoxRoot_Click);
            // 
            // UxCheckBoxUpgradeDatabases
            // 
            this.UxCheckBoxUpgradeDatabases.CheckState = System.Windows.Forms.CheckState.Checked;
            this.UxCheckBoxUpgradeDatabases.Location = new System.Drawing.Point(343, 64);
            this.UxCheckBoxUpgradeDatabases.Name = "UxCheckBoxUpgradeDatabases";
            this.UxCheckBoxUpgradeDatabases.Size = new System.Drawing.Size(120, 18);
            this.UxCheckBoxUpgradeDatabases.TabIndex = 22;
            this.UxCheckBoxUpgradeDatabases.Text = "Upgrade databases";
            this.UxCheckBoxUpgradeDatabases.ToggleState = Telerik.WinControls.Enumerations.ToggleState.On;
            this.UxCheckBoxUpgradeDatabases.Visible = false;
            // 
            // radLabelDatabase
            // 
            this.radLabelDatabase.Location = new System.Drawing.Point(97, 123);
            this.radLabelDatabase.Name = "radLabelDatabase";
            this.radLabelDatabase.Size = new System.Drawing.Size(9, 18);
            this.radLabelDatabase.TabIndex = 21;
            this.radLabelDatabase.Text = ".";
            // 
            // radLabel8
            // 
            this.radLabel8.Location = new System.Drawing.Point(12, 123);
            this.radLabel8.Name = "radLabel8";
            this.radLabel8.Size = new System.Drawing.Size(71, 18);
            this.radLabel8.TabIndex = 20;
            this.radLabel8.Text = "SQL Instance";
            this.radLabel8.Visible = false;
            // 
            // UxCheckBoxUpgradeWebsite
            // 
            this.UxCheckBoxUpgradeWebsite.CheckState = System.Windows.Forms.CheckState.Checked;
            this.UxCheckBoxUpgradeWebsite.Location = new System.Drawing.Point(343, 88);
            this.UxCheckBoxUpgradeWebsite.Name = "UxCheckBoxUpgradeWebsite";
            this.UxCheckBoxUpgradeWebsite.Size = new System.Drawing.Size(110, 18);
            this.UxCheckBoxUpgradeWebsite.TabIndex = 17;
            this.UxCheckBoxUpgradeWebsite.Text = "Upgrade Website";
            this.UxCheckBoxUpgradeWebsite.ToggleState = Telerik.WinControls.Enumerations.ToggleState.On;
            this.UxCheckBoxUpgradeWebsite.Visible = false;
            // 
            // uxButtonCheckVersion
            // 
            this.uxButtonCheckVersion.Location = new System.Drawing.Point(343, 38);
            this.uxButtonCheckVersion.Name = "uxButtonCheckVersion";
            this.uxButtonCheckVersion.Size = new System.Drawing.Size(110, 20);
            this.uxButtonCheckVersion.TabIndex = 10;
            this.uxButtonCheckVersion.Text = "Check Version";
            this.uxButtonCheckVersion.Click += new System.EventHandler(this.uxButtonCheckVersion_Click);
            // 
            // radLabel7
            // 
            this.radLabel7.Font = new System.Drawing.Font("Segoe UI", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radLabel7.Location = new System.Drawing.Point(343, 15);
            this.radLabel7.Name = "radLabel7";
            this.radLabel7.Size = new System.Drawing.Size(171, 17);
            this.radLabel7.TabIndex = 11;
            this.radLabel7.Text = "2- Check Skyline version number";
            // 
            // pbFolderWarning
            // 
            this.pbFolderWarning.Image = global::Zalrivex.Skyline.Upgrade.Properties.Resources.Warning;
            this.pbFolderWarning.Location = new System.Drawing.Point(284, 67);
            this.pbFolderWarning.Name = "pbFolderWarning";
            this.pbFolderWarning.Size = new System.Drawing.Size(24, 24);
            this.pbFolderWarning.TabIndex = 6;
            this.pbFolderWarning.TabStop = false;
            this.pbFolderWarning.Visible = false;
            // 
            // tbBackupFolder
            // 
            this.tbBackupFolder.Location = new System.Drawing.Point(12, 97);
            this.tbBackupFolder.Name = "tbBackupFolder";
            this.tbBackupFolder.ReadOnly = true;
            this.tbBackupFolder.Size = new System.Drawing.Size(220, 24);
            this.tbBackupFolder.TabIndex = 4;
            this.tbBackupFolder.TabStop = false;
            this.tbBackupFolder.Visible = false;
            this.tbBackupFolder.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TbBackupFolderKeyUp);
            // 
            // radLabel5
            // 
            this.radLabel5.Font = new System.Drawing.Font("Segoe UI", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radLabel5.Location = new System.Drawing.Point(12, 72);
            this.radLabel5.Name = "radLabel5";
            this.radLabel5.Size = new System.Drawing.Size(210, 17);
            this.radLabel5.TabIndex = 3;
            this.radLabel5.Text = "3- Select a folder for the website backup";
            this.radLabel5.Visible = false;
            // 
            // radLabel4
            // 
            this.radLabel4.Font = new System.Drawing.Font("Segoe UI", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radLabel4.Location = new System.Drawing.Point(12, 14);
            this.radLabel4.Name = "radLabel4";
            this.radLabel4.Size = new System.Drawing.Size(55, 17);
            this.radLabel4.TabIndex = 2;
            this.radLabel4.Text = "radLabel4";
            // 
            // lbOutput
            // 
            this.lbOutput.AutoScroll = true;
            this.lbOutput.AutoSizeItems = true;
            this.lbOutput.ItemHeight = 24;
            this.lbOutput.Location = new System.Drawing.Point(12, 230);
            this.lbOutput.Name = "lbOutput";
            this.lbOutput.Size = new System.Drawing.Size(751, 223);
            this.lbOutput.TabIndex = 0;
            // 
            // wizardWelcomePage1
            // 
            this.wizardWelcomePage1.ContentArea = this.panel1;
            this.wizardWelcomePage1.Header = "Page header";
            this.wizardWelcomePage1.Icon = null;
            this.wizardWelcomePage1.ImageAlignment = System.Drawing.ContentAlignment.TopLeft;
            this.wizardWelcomePage1.Name = "wizardWelcomePage1";
            this.wizardWelcomePage1.Title = "Skyline Upgrade";
            // 
            // wizardPage1
            // 
            this.wizardPage1.ContentArea = this.panel2;
            this.wizardPage1.Header = "Please enter your backup options";
            this.wizardPage1.Name = "wizardPage1";
            this.wizardPage1.Title = "Skyline details";
            // 
            // UxCheckBoxEmailErrors
            // 
            this.UxCheckBoxEmailErrors.Location = new System.Drawing.Point(12, 191);
            this.UxCheckBoxEmailErrors.Name = "UxCheckBoxEmailErrors";
            this.UxCheckBoxEmailErrors.Size = new System.Drawing.Size(82, 18);
            this.UxCheckBoxEmailErrors.TabIndex = 34;
            this.UxCheckBoxEmailErrors.Text = "Email errors";
            this.UxCheckBoxEmailErrors.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
            this.UxCheckBoxEmailErrors.Visible = false;
            // 
            // UxTextBoxEmailAddresses
            // 
            this.UxTextBoxEmailAddresses.Location = new System.Drawing.Point(322, 188);
            this.UxTextBoxEmailAddresses.Name = "UxTextBoxEmailAddresses";
            this.UxTextBoxEmailAddresses.NullText = "comma seperated email addresses";
            this.UxTextBoxEmailAddresses.Size = new System.Drawing.Size(441, 24);
            this.UxTextBoxEmailAddresses.TabIndex = 35;
            this.UxTextBoxEmailAddresses.Visible = false;
            // 
            // UxLabelEmailAddresses
            // 
            this.UxLabelEmailAddresses.Location = new System.Drawing.Point(217, 191);
            this.UxLabelEmailAddresses.Name = "UxLabelEmailAddresses";
            this.UxLabelEmailAddresses.Size = new System.Drawing.Size(102, 18);
            this.UxLabelEmailAddresses.TabIndex = 36;
            this.UxLabelEmailAddresses.Text = "Email any errors to:";
            this.UxLabelEmailAddresses.Visible = false;
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(775, 585);
            this.Controls.Add(this.radWizard1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = " Skyline Upgrade Utility";
            this.ThemeName = "Fluent";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMainFormClosing);
            this.Load += new System.EventHandler(this.FormMainLoad);
            ((System.ComponentModel.ISupportInitialize)(this.radWizard1)).EndInit();
            this.radWizard1.ResumeLayout(false);
            this.radWizard1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UxLabelComplete)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxLabelNotComplete)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lbIntro)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnValidate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbPinNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UxButtonTestSql)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnBrowse)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxCheckBoxRecordUpdate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxLabelSkylineMembershipName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxLabelSkylineName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxLabelDatabase)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnBrowse2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxLabelSqlPassword)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxLabelSqlUsername)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxSqlPassword)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxSqlUsername)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radCheckBoxThemes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxTextBoxRoot)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxCheckBoxUpgradeDatabases)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabelDatabase)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxCheckBoxUpgradeWebsite)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.uxButtonCheckVersion)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbFolderWarning)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbBackupFolder)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lbOutput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxCheckBoxEmailErrors)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxTextBoxEmailAddresses)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.UxLabelEmailAddresses)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
