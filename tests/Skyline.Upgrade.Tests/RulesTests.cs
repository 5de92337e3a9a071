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
        }
    }
}
