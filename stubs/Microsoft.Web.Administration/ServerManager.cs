// Stand-in for IIS's Microsoft.Web.Administration (not the real product): a plain reader of the
// sites in an applicationHost.config file, with only the members the upgrade utility calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class ServerManager : IDisposable
    {
        public ServerManager()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"inetsrv\config\applicationHost.config"))
        {
        }

        public ServerManager(string applicationHostConfigurationPath)
        {
            Sites = new SiteCollection();
            if (!File.Exists(applicationHostConfigurationPath))
                return;
            foreach (var site in XDocument.Load(applicationHostConfigurationPath).Descendants("site"))
            {
                Sites.Add(new Site
                {
                    Name = (string)site.Attribute("name"),
                    Applications = site.Elements("application").Select(a => new Application
                    {
                        Path = (string)a.Attribute("path"),
                        ApplicationPoolName = (string)a.Attribute("applicationPool"),
                        VirtualDirectories = a.Elements("virtualDirectory").Select(v => new VirtualDirectory
                        {
                            Path = (string)v.Attribute("path"),
                            PhysicalPath = (string)v.Attribute("physicalPath")
                        }).ToList()
                    }).ToList()
                });
            }
        }

        public SiteCollection Sites { get; private set; }

        public void Dispose()
        {
        }
    }

    public class SiteCollection : List<Site>
    {
        public Site this[string name]
        {
            get { return this.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    public enum ObjectState
    {
        Started,
        Stopped
    }

    public class Site
    {
        public string Name { get; set; }
        public List<Application> Applications { get; set; }
        /// <summary>
        /// State lives only in this object and starts as Started, the enum's first value, whereas
        /// the IIS ServerManager reports the site's actual running state.
        /// </summary>
        public ObjectState State { get; private set; }

        /// <summary>
        /// Stop and Start only change State here, whereas in IIS they stop and start the running
        /// site.
        /// </summary>
        public ObjectState Stop()
        {
            return State = ObjectState.Stopped;
        }

        public ObjectState Start()
        {
            return State = ObjectState.Started;
        }
    }

    public class Application
    {
        public string Path { get; set; }
        public string ApplicationPoolName { get; set; }
        public List<VirtualDirectory> VirtualDirectories { get; set; }
    }

    public class VirtualDirectory
    {
        public string Path { get; set; }
        public string PhysicalPath { get; set; }
    }
}
