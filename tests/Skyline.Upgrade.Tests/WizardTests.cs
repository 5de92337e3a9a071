/*
 * Tests of the wizard's first pages, each run through Ui.Run without starting an upgrade. They
 * cover the welcome text, the exit when the package is missing, the PIN check, reading a site's
 * version and connection settings, and choosing a backup folder. The sites are built from
 * SqlConnection strings whose server, database and login the version check must copy onto the
 * page.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Xunit;

namespace Skyline.Upgrade.Tests
{
    public class WizardTests
    {
        private static string SqlConnection(string database)
        {
            // The Data Source must appear in radLabelDatabase, and the user and password must
            // appear in the SQL login fields after Check Version.
            return "Data Source=127.0.0.1,1;Initial Catalog=" + database + ";User ID=skyline;Password=Secret1";
        }

        [Fact]
        public void StartShowsThePackageVersionAndThisServer()
        {
            Ui.Run(ui =>
            {
                // No site has been chosen yet, so the version in the title comes from the package.
                Assert.Equal("Upgrade Skyline to version 7.2.0", ui.Wizard.WelcomePage.Title);
                Assert.Equal("10.0", ui.Find<Label>("uxLabelIISSversion").Text);
                Assert.Equal("4.7.2 or later", ui.Find<Label>("labelDotNet").Text);
                Assert.Contains("<b>" + Environment.MachineName + "</b>", ui.Find<RadLabel>("lbIntro").Text);
                // Cancel on the welcome page must close the program.
                ui.Wizard.CancelButton.PerformClick();
                Assert.True(ui.Pump(() => !ui.Form.Visible, 5000));
            });
        }

        [Fact]
        public void StartWithoutThePackageSaysSoAndExits()
        {
            var files = Path.Combine(Application.StartupPath, "Files");
            // Files is renamed rather than deleted so the finally block can restore it for the
            // other tests; at startup the wizard must report the folder missing and close.
            Directory.Move(files, files + ".hidden");
            try
            {
                Ui.Run(ui =>
                {
                    Assert.NotNull(ui.Message("Upgrade files are missing from " + Application.StartupPath));
                    Assert.True(ui.Pump(() => !ui.Form.Visible, 5000));
                });
            }
            finally
            {
                Directory.Move(files + ".hidden", files);
            }
        }

        [Fact]
        public void PinPageRefusesAnEmptyOrWrongPin()
        {
            Ui.Run(ui =>
            {
                // An empty PIN and a wrong PIN each give their own message, and the wizard stays
                // on Pages[0].
                ui.Click("btnValidate");
                Assert.True(ui.Pump(() => ui.Message("Please enter a PIN number.") != null, 5000));
                ui.Find<RadTextBox>("tbPinNumber").Text = "wrong";
                ui.Click("btnValidate");
                Assert.True(ui.Pump(() => ui.Message("Incorrect PIN number. Please enter correct PIN.") != null, 5000));
                Assert.Same(ui.Wizard.Pages[0], ui.Wizard.SelectedPage);
            });
        }

        [Fact]
        public void CheckVersionReadsTheSiteAndItsDatabases()
        {
            var site = Disk.NewSite("7.1.3", SqlConnection("Skyline"), SqlConnection("SkylineMembership"));
            Ui.Run(ui =>
            {
                ui.BehindPin();
                ui.Folders.Enqueue(site);
                ui.Click("btnBrowse2");
                Assert.Equal(site, ui.Find<RadTextBoxControl>("UxTextBoxRoot").Text);
                Assert.True(ui.Find<RadButton>("uxButtonCheckVersion").Visible);
                ui.Click("uxButtonCheckVersion");
                // The site's version 7.1.3 is shown in four parts, as 7.1.3.0.
                Assert.Equal("2- The current version of Skyline is: 7.1.3.0", ui.Find<RadLabel>("radLabel7").Text);
                Assert.Contains("Skyline version 7.1.3.0 can be upgraded OK", ui.Tasks);
                Assert.Equal("127.0.0.1,1", ui.Find<RadLabel>("radLabelDatabase").Text);
                Assert.Equal("Skyline", ui.Find<RadLabel>("UxLabelSkylineName").Text);
                Assert.Equal("SkylineMembership", ui.Find<RadLabel>("UxLabelSkylineMembershipName").Text);
                Assert.Equal("skyline", ui.Find<RadTextBox>("UxSqlUsername").Text);
                Assert.Equal("Secret1", ui.Find<RadTextBox>("UxSqlPassword").Text);
                Assert.True(ui.Find<RadButton>("UxButtonTestSql").Visible);
            });
        }

        [Fact]
        public void CheckVersionRefusesOldVersionsAndOtherFolders()
        {
            var oldSite = Disk.NewSite("7.0.5", SqlConnection("Skyline"), SqlConnection("SkylineMembership"));
            // A null version builds a folder with no Skyline version, which must be refused as not
            // a valid installation.
            var notSkyline = Disk.NewSite(null, SqlConnection("Skyline"), SqlConnection("SkylineMembership"));
            Ui.Run(ui =>
            {
                ui.BehindPin();
                ui.Folders.Enqueue(oldSite);
                ui.Click("btnBrowse2");
                ui.Click("uxButtonCheckVersion");
                // A 7.0.5 site is refused, while the 7.1.3 site in the test above is accepted.
                Assert.Contains("This version of Skyline 7.0.5.0 cannot be upgraded", ui.Tasks);

                ui.Folders.Enqueue(notSkyline);
                ui.Click("btnBrowse2");
                ui.Click("uxButtonCheckVersion");
                Assert.True(ui.Pump(() => ui.Message("does not appear to be a valid installation of Skyline") != null, 5000));
                Assert.Equal("2- Unable to find the Skyline version number", ui.Find<RadLabel>("radLabel7").Text);
            });
        }

        [Fact]
        public void BackupFolderShowsItsFreeSpaceOrAWarning()
        {
            var site = Disk.NewSite("7.1.3", SqlConnection("Skyline"), SqlConnection("SkylineMembership"));
            Ui.Run(ui =>
            {
                ui.BehindPin();
                ui.Folders.Enqueue(site);
                ui.Click("btnBrowse2");
                ui.Click("uxButtonCheckVersion");
                ui.Folders.Enqueue(Disk.NewFolder());
                ui.Click("btnBrowse");
                // The unit after the number can be GB, MB, KB or Bytes, so the pattern accepts any
                // of them.
                Assert.Contains(ui.Tasks, t => Regex.IsMatch(t, @"^Free space on drive selected for backup [\d.]+ (GB|MB|KB|Bytes)$"));

                // A folder that does not exist gives the choose-a-folder prompt, which ends with a
                // space, and shows the warning icon.
                ui.Folders.Enqueue(Path.Combine(site, "missing"));
                ui.Click("btnBrowse");
                Assert.Contains("Please select a folder to backup the Skyline website files ", ui.Tasks);
                Assert.True(ui.Find<PictureBox>("pbFolderWarning").Visible);
            });
        }
    }
}
