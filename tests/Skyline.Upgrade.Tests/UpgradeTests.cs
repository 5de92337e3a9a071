/*
 * End-to-end tests that drive the upgrade wizard through its UI against the Server fixture's
 * Skyline and SkylineMembership databases and a temporary site folder, then inspect the site, the
 * backup folder, web.config and both databases. NewSite builds a 7.1.3 site whose Skyline schema
 * differs from the packaged snapshot. StartUpgrade walks the pages in the order the wizard needs
 * before pressing Next. Each test scripts its dialog answers through ui.Reply. The happy path
 * checks what every stage leaves behind; the rest abort, break or refuse a step and check what the
 * wizard reports and what it left in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Skyline.Upgrade.Ui;
using Telerik.WinControls.UI;
using Xunit;

namespace Skyline.Upgrade.Tests
{
    public class UpgradeTests
    {
        /// <summary>
        /// A 7.1 site with kept and deleted folders and themes, its databases on the stand-in:
        /// live Skyline lacks the snapshot's Product table and Product_GetByPortal procedure and
        /// holds an OldReport table the snapshot lacks.
        /// </summary>
        private static string NewSite(Server server)
        {
            server.CreateSkylineDatabases();
            // OldReport exists only in the live database, giving the upgrade an object to remove;
            // the happy path expects it gone, and the abort and failure paths expect it kept.
            server.Execute("Skyline", "CREATE TABLE [dbo].[OldReport] ([ReportId] int NOT NULL)");
            var site = Disk.NewSite("7.1.3", server.ConnectionString("Skyline"), server.ConnectionString("SkylineMembership"));
            // Each file holds "old " plus its relative path, so old.aspx holds "old old.aspx"; a
            // test can then tell a backed-up original from a file the upgrade wrote. The nested
            // Blue theme gives the upgrade a deep folder tree to prune.
            foreach (var file in new[] { "Default.aspx", "old.aspx", "images/logo.png", "Account/Login.aspx", "Scripts/old.js",
                "App_Themes/White/White.css", "App_Themes/Blue/Blue.css", "App_Themes/Blue/Blue.advanced.css",
                "App_Themes/Blue/Images/bg.png", "App_Themes/Blue/Grid/Grid.css", "App_Themes/Blue/Grid/Menu/Menu.css", "App_Themes/Blue/Grid/Menu/Icons/Icon.css" })
            {
                // File.WriteAllText does not create folders, so the parent is created first; for a
                // root-level file this is the site folder, which already exists, so nothing
                // changes.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(site, file)));
                File.WriteAllText(Path.Combine(site, file), "old " + file);
            }
            return site;
        }

        /// <summary>Site chosen, versions checked, backup folder chosen, SQL login tested, Upgrade clicked.</summary>
        private static void StartUpgrade(Ui ui, string site, string backup, Action beforeUpgrade = null)
        {
            // The order follows the wizard: pass the PIN page, pick the site folder, check its
            // version, pick the backup folder, then test the SQL login.
            ui.BehindPin();
            // Each folder path is queued just before the browse click that consumes it.
            ui.Folders.Enqueue(site);
            ui.Click("btnBrowse2");
            ui.Click("uxButtonCheckVersion");
            ui.Folders.Enqueue(backup);
            ui.Click("btnBrowse");
            ui.Click("UxButtonTestSql");
            // The hook runs after the SQL test but before Next, so a test can change the database
            // or the login fields at the last moment.
            beforeUpgrade?.Invoke();
            // Next starts the upgrade; callers then pump the message loop until the wizard reaches
            // Pages[2] or the form closes.
            ui.Wizard.NextButton.PerformClick();
        }

        private static bool Exists(string site, string path)
        {
            // Checks for either a file or a folder, so one call covers both kinds; the path is
            // relative to the site folder.
            return File.Exists(Path.Combine(site, path)) || Directory.Exists(Path.Combine(site, path));
        }

        [Fact]
        public void UpgradeRunsEveryStage()
        {
            using (var server = new Server())
            {
                var site = NewSite(server);
                // Live SkylineMembership holds every object of the snapshot, one table without its Description column.
                var snapshot = File.ReadAllText(Path.Combine(System.Windows.Forms.Application.StartupPath, "Files", "SkylineMembership.snp"));
                // RegexOptions.Multiline makes ^ and $ match at each line, so every line holding
                // only GO splits the script into batches that are sent one at a time; batches
                // without CREATE are skipped.
                foreach (var block in System.Text.RegularExpressions.Regex.Split(snapshot, @"^GO\s*$", System.Text.RegularExpressions.RegexOptions.Multiline).Where(b => b.Contains("CREATE")))
                    server.Execute("SkylineMembership", block.Replace(",\n    [Description] nvarchar(256) NULL", ""));
                var backup = Disk.NewFolder();
                Ui.Run(ui =>
                {
                    // Only the BackupNotSelected dialog is answered, with Continue; every other
                    // dialog gets null.
                    ui.Reply = dialog => dialog is BackupNotSelected ? "Continue" : null;
                    StartUpgrade(ui, site, backup);
                    // The 120000 ms timeout is two minutes; if it runs out, the task and message
                    // lists are joined into the failure text.
                    Assert.True(ui.Pump(() => ui.Wizard.SelectedPage == ui.Wizard.Pages[2], 120000), string.Join("\n", ui.Tasks.Concat(ui.Messages)));
                    Assert.Contains("Upgrade Complete", ui.Tasks);
                    Assert.True(ui.Find<RadLabel>("UxLabelComplete").Visible);
                    ui.Wizard.FinishButton.PerformClick();
                    // Finish must close the form; the file and database checks below run after
                    // Ui.Run returns.
                    Assert.True(ui.Pump(() => !ui.Form.Visible, 5000));
                });
                var log = File.ReadAllText(Path.Combine(backup, "SkylineUpgrade.txt"));

                // The backup copy is named from the site folder's name plus the four-part version,
                // so a site folder named X is copied to X_7.1.3.0.
                var old = Path.Combine(backup, Path.GetFileName(site) + "_7.1.3.0");
                Assert.Equal("old old.aspx", File.ReadAllText(Path.Combine(old, "old.aspx")));
                Assert.True(File.Exists(Path.Combine(old, "web.config")));

                Assert.Contains("Skyline 7.2.0", File.ReadAllText(Path.Combine(site, "Default.aspx")));
                Assert.True(Exists(site, "Bin/Zalrivex.Skyline.Library.dll"));
                // images/logo.png must go while the images folder itself stays, so removal works
                // file by file rather than by whole folders.
                Assert.False(Exists(site, "old.aspx") || Exists(site, "Scripts") || Exists(site, "images/logo.png") || Exists(site, "app_offline.htm"));
                Assert.True(Exists(site, "images") && Exists(site, "Account/Login.aspx") && Exists(site, "web7.1.3.0.config"));
                // Within App_Themes, White, Blue.advanced.css and Blue/Images survive while
                // Blue.css and the whole Grid subtree are removed, so a theme is pruned in part
                // rather than dropped whole.
                Assert.True(Exists(site, "App_Themes/White/White.css") && Exists(site, "App_Themes/Blue/Blue.advanced.css") && Exists(site, "App_Themes/Blue/Images/bg.png"));
                Assert.False(Exists(site, "App_Themes/Blue/Blue.css") || Exists(site, "App_Themes/Blue/Grid"));

                // The new web.config must carry the old site's connection string, membership
                // provider and appSettings values rather than the package's.
                var config = XDocument.Load(Path.Combine(site, "web.config"));
                // Reads the value attribute of the add element with the given key; Single throws,
                // and so fails the test, if the key is missing or repeated.
                Func<string, string> setting = key => (string)config.Descendants("add").Single(e => (string)e.Attribute("key") == key).Attribute("value");
                Assert.Equal(server.ConnectionString("Skyline"), (string)config.Descendants("add").Single(e => (string)e.Attribute("name") == "Skyline").Attribute("connectionString"));
                Assert.Equal("OldProvider", (string)config.Descendants("membership").Single().Attribute("defaultProvider"));
                // The empty last value checks that an empty setting is carried across as empty
                // rather than dropped.
                Assert.Equal(new[] { "Old site", "mail.old.example", "587", "False", "" },
                    new[] { setting("SiteName"), setting("SmtpServer"), setting("SmtpPort"), setting("SmtpServerEnabled"), setting("ToEmailAddresses") });

                // Product and Product_GetByPortal, missing before, must now exist, and OldReport,
                // present only in the live database, must be dropped, so the Skyline stage matches
                // the snapshot in both directions.
                Assert.Equal(1L, Convert.ToInt64(server.Scalar("Skyline", "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'Product'")));
                Assert.Equal(0L, Convert.ToInt64(server.Scalar("Skyline", "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'OldReport'")));
                Assert.Equal(1L, Convert.ToInt64(server.Scalar("Skyline", "SELECT COUNT(*) FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME = 'Product_GetByPortal'")));
                // The Description column removed before the run must have been added back by the
                // membership stage.
                Assert.Equal(1L, Convert.ToInt64(server.Scalar("SkylineMembership", "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'aspnet_Applications' AND COLUMN_NAME = 'Description'")));
                Assert.Contains("changes applied to the SkylineMembership Database", log);
                Assert.Contains("changes applied to the Skyline Database Tables", log);
                Assert.Contains("SQL Commands complete", log);
                // The Configuration row must hold the run's date in the yyyy MMMM dd format.
                Assert.Equal(DateTime.Now.ToString("yyyy MMMM dd"), server.Scalar("Skyline", "SELECT [Value] FROM [dbo].[Configuration] WHERE [Key] = N'LastUpgradeDate'"));
            }
        }
    

        [Fact]
        public void AbortEndsTheProgramWithNothingChanged()
        {
            using (var server = new Server())
            {
                var site = NewSite(server);
                var backup = Disk.NewFolder();
                Ui.Run(ui =>
                {
                    // Abort on the not-backed-up warning must end the program before any stage
                    // changes anything.
                    ui.Reply = dialog => dialog is BackupNotSelected ? "Abort" : null;
                    StartUpgrade(ui, site, backup);
                    Assert.True(ui.Pump(() => !ui.Form.Visible, 30000));
                    Assert.NotNull(ui.Message("not backed up by this utility"));
                });
                // Only the log may be in the backup folder, so no copy of the website was made.
                Assert.Equal(new[] { "SkylineUpgrade.txt" }, Directory.GetFileSystemEntries(backup).Select(Path.GetFileName));
                Assert.True(Exists(site, "old.aspx") && Exists(site, "web.config") && Exists(site, "App_Themes/Blue/Blue.css"));
                Assert.False(Exists(site, "app_offline.htm") || Exists(site, "web7.1.3.0.config"));
                Assert.Equal(1L, Convert.ToInt64(server.Scalar("Skyline", "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'OldReport'")));
                // LastUpgradeDate must still hold the value it had when the databases were
                // created.
                Assert.Equal("2020 January 01", server.Scalar("Skyline", "SELECT [Value] FROM [dbo].[Configuration] WHERE [Key] = N'LastUpgradeDate'"));
            }
        }

        [Fact]
        public void AFileInUseThatCannotBeBackedUpStopsTheUpgrade()
        {
            using (var server = new Server())
            {
                var site = NewSite(server);
                // FileShare.None holds an exclusive lock on Scripts/old.js for the whole run, so
                // the file backup cannot read it.
                using (new FileStream(Path.Combine(site, "Scripts/old.js"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    Ui.Run(ui =>
                    {
                        ui.Reply = dialog => dialog is BackupNotSelected ? "Continue" : null;
                        StartUpgrade(ui, site, Disk.NewFolder());
                        Assert.True(ui.Pump(() => !ui.Form.Visible, 60000));
                        Assert.NotNull(ui.Message("Error backing up website files"));
                    });
                // The failed backup leaves every old file and the database schema as they were.
                Assert.True(Exists(site, "old.aspx") && Exists(site, "Scripts/old.js") && Exists(site, "web.config"));
                Assert.Equal(1L, Convert.ToInt64(server.Scalar("Skyline", "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'OldReport'")));
            }
        }

        [Fact]
        public void AMembershipUpdateThatFailsStopsBeforeTheWebsiteFiles()
        {
            using (var server = new Server())
            {
                var site = NewSite(server);
                Ui.Run(ui =>
                {
                    ui.Reply = dialog => dialog is BackupNotSelected ? "Continue" : null;
                    // Dropping SkylineMembership after the login test has passed makes the
                    // membership stage fail during the run rather than at validation.
                    StartUpgrade(ui, site, Disk.NewFolder(), () => server.Execute("master", "DROP DATABASE [SkylineMembership]"));
                    Assert.True(ui.Pump(() => !ui.Form.Visible, 60000));
                    Assert.NotNull(ui.Message("updating SkylineMembership Database Tables and Stored Procedures"));
                });
                // The site is untouched and web.config is never renamed, so the website-file stage
                // must not run once the membership stage fails.
                Assert.True(Exists(site, "old.aspx") && Exists(site, "web.config") && Exists(site, "App_Themes/Blue/Blue.css"));
                Assert.False(Exists(site, "web7.1.3.0.config"));
            }
        }

        [Fact]
        public void AnUpgradeThatFailsPartWayDoesNotSayItIsComplete()
        {
            using (var server = new Server())
            {
                var site = NewSite(server);
                // The site's web.config holds an old password; the right one is typed on the page.
                var webConfig = Path.Combine(site, "web.config");
                File.WriteAllText(webConfig, File.ReadAllText(webConfig).Replace("Password=" + Server.Password, "Password=Old1"));
                var backup = Disk.NewFolder();
                Ui.Run(ui =>
                {
                    ui.Reply = dialog => dialog is BackupNotSelected ? "Continue" : null;
                    StartUpgrade(ui, site, backup, () =>
                    {
                        // The correct password is typed and tested again, after StartUpgrade's
                        // first test used the old password read from web.config.
                        ui.Find<RadTextBox>("UxSqlPassword").Text = Server.Password;
                        ui.Click("UxButtonTestSql");
                    });
                    Assert.True(ui.Pump(() => ui.Wizard.SelectedPage == ui.Wizard.Pages[2], 60000), string.Join("\n", ui.Tasks.Concat(ui.Messages)));
                    // The run reaches the last page but must show UxLabelError instead of
                    // UxLabelComplete and write a non-empty Error.txt to the backup folder.
                    Assert.False(ui.Find<RadLabel>("UxLabelComplete").Visible);
                    Assert.True(ui.Find<System.Windows.Forms.Label>("UxLabelError").Visible);
                });
                Assert.NotEmpty(File.ReadAllText(Path.Combine(backup, "Error.txt")));
            }
        }

        [Fact]
        public void AWrongSqlPasswordAsksForTheLoginAgain()
        {
            using (var server = new Server())
            {
                var site = NewSite(server);
                Ui.Run(ui =>
                {
                    // The SqlLogin dialog is filled with the correct user and password and
                    // answered Login, so the upgrade can go on after the first failed login.
                    ui.Reply = dialog =>
                    {
                        if (dialog is BackupNotSelected)
                            return "Continue";
                        if (!(dialog is SqlLogin))
                            return null;
                        dialog.Controls.Find("UxSqlUsername", true)[0].Text = Server.User;
                        dialog.Controls.Find("UxSqlPassword", true)[0].Text = Server.Password;
                        return "Login";
                    };
                    ui.BehindPin();
                    ui.Folders.Enqueue(site);
                    ui.Click("btnBrowse2");
                    ui.Click("uxButtonCheckVersion");
                    // The wrong password is typed after Check Version, which fills the login
                    // fields from the site; the SQL test is skipped, so Next has to be enabled by
                    // hand.
                    ui.Find<RadTextBox>("UxSqlPassword").Text = "Wrong1";
                    ui.Folders.Enqueue(Disk.NewFolder());
                    ui.Click("btnBrowse");
                    ui.Wizard.NextButton.Enabled = true;
                    ui.Wizard.NextButton.PerformClick();
                    Assert.True(ui.Pump(() => ui.Wizard.SelectedPage == ui.Wizard.Pages[2], 120000), string.Join("\n", ui.Tasks.Concat(ui.Messages)));
                    Assert.NotNull(ui.Message("Error 1\nLogin failed for user 'skyline'."));
                    Assert.NotNull(ui.Message("Please enter the SQL Server login"));
                });
                // Product existing afterwards shows the upgrade went on with the login entered in
                // the dialog.
                Assert.Equal(1L, Convert.ToInt64(server.Scalar("Skyline", "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'Product'")));
            }
        }
    

        [Fact]
        public void DifferencesAreShownInTheirColoursAndCancelLeavesTheDatabase()
        {
            using (var server = new Server())
            {
                var site = NewSite(server);
                // ProductControlItem exists only in the live database, and the Reports view
                // depends on OldReport; the test pins the colour shown for each of these objects.
                server.Execute("Skyline", "CREATE TABLE [dbo].[ProductControlItem] ([ControlItemId] uniqueidentifier NOT NULL PRIMARY KEY, [Name] nvarchar(100) NULL)");
                server.Execute("Skyline", "CREATE VIEW [dbo].[Reports] AS SELECT [ReportId] FROM [dbo].[OldReport]");
                var shown = new List<string>();
                Ui.Run(ui =>
                {
                    ui.Reply = dialog =>
                    {
                        if (dialog is BackupNotSelected)
                        {
                            ((RadCheckBox)dialog.Controls.Find("UxCheckBoxShowDifferences", true)[0]).Checked = true;
                            return "Continue";
                        }
                        if (!(dialog is Differences))
                            return null;
                        // Each item is recorded as its text, a space and its colour name, e.g.
                        // "[dbo].[Product] Red"; answering Cancel means the differences are not
                        // applied.
                        shown.AddRange(((RadListControl)dialog.Controls.Find("UxListDifferences", true)[0]).Items.Select(i => i.Text + " " + i.ForeColor.Name));
                        return "Cancel";
                    };
                    StartUpgrade(ui, site, Disk.NewFolder());
                    Assert.True(ui.Pump(() => !ui.Form.Visible, 60000));
                    // Cancelling is reported as error 6 of the Skyline stage, and the program then
                    // closes.
                    Assert.NotNull(ui.Message("Error 6 updating Skyline Database Tables and Stored Procedures"));
                });
                Assert.Contains("[dbo].[OldReport] Red", shown);
                Assert.Contains("[dbo].[Product] Red", shown);
                Assert.Contains("[dbo].[Product_GetByPortal] Red", shown);
                Assert.Contains("[dbo].[ProductControlItem] Black", shown);
                Assert.Contains("[dbo].[Reports] Gray", shown);
                // OldReport still present and Product still absent show that the cancel left the
                // Skyline schema as it was.
                Assert.Equal(1L, Convert.ToInt64(server.Scalar("Skyline", "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'OldReport'")));
                Assert.Equal(0L, Convert.ToInt64(server.Scalar("Skyline", "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'Product'")));
            }
        }
    }
}
