using System.Linq;
using Skyline.Upgrade.Classes;
using Xunit;

namespace Skyline.Upgrade.Tests
{
    public class RulesTests
    {
        [Fact]
        public void FormatBytesPicksTheLargestWholeUnit()
        {
            Assert.Equal("5 GB", (5L * 1024 * 1024 * 1024).FormatBytes());
            Assert.Equal("1.25 MB", (1280L * 1024).FormatBytes());
            Assert.Equal("1.5 KB", 1536L.FormatBytes());
            Assert.Equal("512 Bytes", 512L.FormatBytes());
            Assert.Equal("0 Bytes", 0L.FormatBytes());
        }

        [Fact]
        public void OnlyVersionsFrom71CanBeUpgraded()
        {
            Assert.True(FileHelper.SkylineVersionOk("7.1.3.0"));
            Assert.True(FileHelper.SkylineVersionOk("8.0.0.0"));
            foreach (var version in new[] { "6.5.2.0", "6.7.0.0", "6.8.1.0", "6.9.4.0", "7.0.5.0" })
                Assert.False(FileHelper.SkylineVersionOk(version));
        }

        [Fact]
        public void LoginDetailsComeFromTheSiteConnectionStrings()
        {
            var site = new WebSite
            {
                Path = Disk.NewSite("7.1.3", "Data Source=db01\\SQL;Initial Catalog=Skyline7;User ID=web;Password=pw",
                    "Data Source=db02;Initial Catalog=Members;Integrated Security=True")
            };

            var skyline = SqlHelper.GetDatabaseLoginDetails("Skyline", site, new SqlDatabase());
            Assert.Equal(new[] { "db01\\SQL", "Skyline7", "web", "pw", "SQL" },
                new[] { skyline.Server, skyline.DatabaseName, skyline.Username, skyline.Password, skyline.Authentication });

            var membership = SqlHelper.GetDatabaseLoginDetails("SkylineMembership", site, new SqlDatabase());
            Assert.Equal(new[] { "db02", "Members", null, "Windows" },
                new[] { membership.Server, membership.DatabaseName, membership.Username, membership.Authentication });

            var missing = SqlHelper.GetDatabaseLoginDetails("Other", site, new SqlDatabase());
            Assert.Null(missing.Server);

            site.Path = Disk.NewSite("7.1.3", "Server=db03; Database=Skyline7; Integrated Security=False; UID=web; PWD=pw", "");
            skyline = SqlHelper.GetDatabaseLoginDetails("Skyline", site, new SqlDatabase());
            Assert.Equal(new[] { "db03", "Skyline7", "web", "pw", "SQL" },
                new[] { skyline.Server, skyline.DatabaseName, skyline.Username, skyline.Password, skyline.Authentication });
        }
    

        private static string Config(string appSettings, string systemWeb)
        {
            var path = System.IO.Path.Combine(Disk.NewFolder(), "web.config");
            System.IO.File.WriteAllText(path, "<configuration><connectionStrings><add name=\"Skyline\" connectionString=\"old\" /></connectionStrings>"
                + "<appSettings>" + appSettings + "</appSettings><system.web>" + systemWeb + "</system.web></configuration>");
            return path;
        }

        [Fact]
        public void WebConfigMergeCarriesOldSettingsAndStopsAtAMissingSection()
        {
            const string newWeb = "<authentication mode=\"Forms\" /><authorization><deny users=\"?\" /><allow users=\"*\" /></authorization><membership defaultProvider=\"New\" />";
            var target = Config("<add key=\"New\" value=\"1\" />", newWeb);
            var log = Disk.NewFolder();
            Assert.True(FileHelper.UpdateWebConfig(Config("<add key=\"AzureAdAuthentication\" value=\"True\" /><add key=\"SmtpPort\" value=\"25\" />", "<membership defaultProvider=\"Old\" />"),
                target, "True", "a@b.com", log));
            var merged = System.Xml.Linq.XDocument.Load(target);
            System.Func<string, string> setting = key => (string)merged.Descendants("add").SingleOrDefault(e => (string)e.Attribute("key") == key)?.Attribute("value");
            Assert.Equal(new[] { "Old", "None", null, "25", "True", "a@b.com", "<smtp-server>" },
                new[] { (string)merged.Descendants("membership").Single().Attribute("defaultProvider"), (string)merged.Descendants("authentication").Single().Attribute("mode"),
                    setting("New"), setting("SmtpPort"), setting("SmtpServerEnabled"), setting("ToEmailAddresses"), setting("SmtpServer") });
            Assert.Empty(merged.Descendants("authorization"));

            target = Config("<add key=\"New\" value=\"1\" />", newWeb);
            Assert.False(FileHelper.UpdateWebConfig(Config("<add key=\"Old\" value=\"1\" />", ""), target, "False", "", log));
            Assert.Equal("1", (string)System.Xml.Linq.XDocument.Load(target).Descendants("add").Single(e => (string)e.Attribute("key") == "New").Attribute("value"));
        }

        [Fact]
        public void DeletingOldFilesKeepsTheSiteContentFolders()
        {
            var site = Disk.NewFolder();
            foreach (var file in new[] { "app_offline.htm", "web.config", "web.config.bak", "Default.aspx" })
                System.IO.File.WriteAllText(System.IO.Path.Combine(site, file), "");
            var kept = new[] { "MyAccounts", "App_Themes", "App_Data", "images", "PortalImages", "Skins", "Products", "Automate" };
            foreach (var folder in kept.Concat(new[] { "bin", "Scripts" }))
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(site, folder, "sub"));

            Assert.True(FileHelper.DeleteExistingFilesAndFolders(site));
            Assert.Equal(new[] { "app_offline.htm", "web.config", "web.config.bak" }, System.IO.Directory.GetFiles(site).Select(System.IO.Path.GetFileName).OrderBy(f => f));
            Assert.Equal(kept.OrderBy(f => f), System.IO.Directory.GetDirectories(site).Select(System.IO.Path.GetFileName).OrderBy(f => f));
        }
    }
}
