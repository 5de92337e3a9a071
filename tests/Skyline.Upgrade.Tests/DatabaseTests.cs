using System.IO;
using Telerik.WinControls.UI;
using Xunit;

namespace Skyline.Upgrade.Tests
{
    public class DatabaseTests
    {
        /// <summary>Behind the PIN with a 7.1 site on the stand-in, Check Version done.</summary>
        private static void CheckSite(Ui ui, Server server, string password = Server.Password, string version = "7.1.3")
        {
            var site = Disk.NewSite(version, server.ConnectionString("Skyline", password), server.ConnectionString("SkylineMembership", password));
            ui.BehindPin();
            ui.Folders.Enqueue(site);
            ui.Click("btnBrowse2");
            ui.Click("uxButtonCheckVersion");
        }

        private static bool UpgradeEnabled(Ui ui)
        {
            return ui.Wizard.NextButton.Enabled && ui.Wizard.NextButton.Visibility == Telerik.WinControls.ElementVisibility.Visible;
        }

        [Fact]
        public void TestSqlLoginFindsBothDatabasesAndEnablesUpgrade()
        {
            using (var server = new Server())
            {
                server.CreateSkylineDatabases();
                Ui.Run(ui =>
                {
                    CheckSite(ui, server);
                    ui.Click("UxButtonTestSql");
                    Assert.NotNull(ui.Message("Select a folder for the website backup"));
                    Assert.False(UpgradeEnabled(ui));

                    ui.Folders.Enqueue(Disk.NewFolder());
                    ui.Click("btnBrowse");
                    ui.Click("UxButtonTestSql");
                    Assert.NotNull(ui.Message("Login success connecting to the SQL database: Skyline"));
                    Assert.NotNull(ui.Message("Login success connecting to the SQL server database: SkylineMembership"));
                    Assert.True(UpgradeEnabled(ui));

                    CheckSite(ui, server, version: "7.0.5");
                    Assert.False(UpgradeEnabled(ui));
                    ui.Click("UxButtonTestSql");
                    Assert.False(UpgradeEnabled(ui));
                });
            }
        }

        [Fact]
        public void TestSqlLoginReportsEachFailure()
        {
            using (var server = new Server())
            {
                server.CreateSkylineDatabases(membership: false);
                Ui.Run(ui =>
                {
                    CheckSite(ui, server, "Wrong1");
                    ui.Folders.Enqueue(Path.Combine(Disk.NewFolder(), "missing"));
                    ui.Click("btnBrowse");
                    ui.Click("UxButtonTestSql");
                    Assert.NotNull(ui.Message("Could not find the selected folder for the website backup"));

                    ui.Folders.Enqueue(Disk.NewFolder());
                    ui.Click("btnBrowse");
                    ui.Click("UxButtonTestSql");
                    Assert.NotNull(ui.Message("Login failed connecting to the SQL database: Skyline\n\nLogin failed for user 'skyline'."));
                    Assert.False(UpgradeEnabled(ui));

                    ui.Find<RadTextBox>("UxSqlPassword").Text = Server.Password;
                    ui.Click("UxButtonTestSql");
                    Assert.NotNull(ui.Message("Could not find Skyline database on SQL server instance: " + server.Instance));
                    Assert.False(UpgradeEnabled(ui));
                });
            }
        }

        [Fact]
        public void EmailErrorsNeedValidAddressesBeforeTheUpgradeStarts()
        {
            using (var server = new Server())
            {
                server.CreateSkylineDatabases();
                var backup = Disk.NewFolder();
                Ui.Run(ui =>
                {
                    CheckSite(ui, server);
                    ui.Folders.Enqueue(backup);
                    ui.Click("btnBrowse");
                    ui.Click("UxButtonTestSql");
                    ui.Find<RadCheckBox>("UxCheckBoxEmailErrors").Checked = true;

                    ui.Wizard.NextButton.PerformClick();
                    ui.Pump(() => false, 300);
                    Assert.NotNull(ui.Message("Please enter one or more email addresses that with be sent any errors"));

                    ui.Find<RadTextBox>("UxTextBoxEmailAddresses").Text = "a@b.com,bad";
                    ui.Wizard.NextButton.PerformClick();
                    ui.Pump(() => false, 300);
                    Assert.NotNull(ui.Message("Invalid email address: bad"));
                    Assert.Same(ui.Wizard.Pages[1], ui.Wizard.SelectedPage);
                    Assert.False(File.Exists(Path.Combine(backup, "SkylineUpgrade.txt")));
                });
            }
        }
    }
}
