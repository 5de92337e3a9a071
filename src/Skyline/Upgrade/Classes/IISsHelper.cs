/*
 * Finds IIS websites and manages them during an upgrade. The IIS major version, read from the
 * registry, chooses how sites are listed: the ADSI metabase for version 6 and ServerManager for 7
 * and 8. A site counts as a Skyline site when a given library DLL sits in its bin folder. It is
 * taken offline by creating app_offline.htm in its root folder and brought back online by removing
 * that file. Each method logs exceptions to FormMain.ErrorPath and returns a default value or
 * false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Microsoft.Web.Administration;
using System.DirectoryServices;
using System.IO;
using Skyline.Upgrade.Ui;

namespace Skyline.Upgrade.Classes
{
    /// <summary>
    /// Describes one site: its display name, the physical path of its root folder and, for IIS 7
    /// and 8 only, its application pool.
    /// </summary>
    public class WebSite
    {
        public string Name;
        public string Path;
        public string AppPool;
    }

    public class IISsHelper
    {
        /// <summary>
        /// Return the version of IIS
        /// </summary>
        /// <returns></returns>
        public static Version GetIisVersion()
        {
            try
            {
                // Opens the key read-only; a missing key gives null and falls through to version
                // 0.0.
                using (RegistryKey componentsKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp", false))
                {
                    if (componentsKey != null)
                    {
                        // The casts assume DWORD values; a value of another type throws, is
                        // logged, and also yields 0.0.
                        int majorVersion = (int)componentsKey.GetValue("MajorVersion", -1);
                        int minorVersion = (int)componentsKey.GetValue("MinorVersion", -1);

                        if (majorVersion != -1 && minorVersion != -1)
                        {
                            return new Version(majorVersion, minorVersion);
                        }
                    }
                    // A version of 0.0 means IIS was not detected, and GetWebSiteList then returns
                    // an empty list.
                    return new Version(0, 0);
                }
            }
            catch (Exception ex)
            {
                FileHelper.LogErrorMessage(DateTime.Now + " " + ex.Message, FormMain.ErrorPath);
                return new Version(0, 0);
            }
        }
        
        /// <summary>
        /// Return a list of all the websites on IIS
        /// </summary>
        /// <returns></returns>
        public static List<WebSite> GetWebSiteList()
        {
            List<WebSite> webSites = new List<WebSite>();
            try
            {
                var version = GetIisVersion();

                // Any major version other than 6, 7 or 8, including 0 when IIS was not found,
                // leaves the list empty.
                switch (version.Major)
                {
                    case 6:
                        using (var site = new DirectoryEntry(@"IIS://localhost/w3svc"))
                        {
                            foreach (DirectoryEntry child in site.Children)
                            {
                                // Only children of the IIsWebServer class become sites; other
                                // children are skipped.
                                if (child.SchemaClassName == "IIsWebServer")
                                {
                                    WebSite webSite = new WebSite();
                                    // ServerComment supplies the display name, and the physical
                                    // path is read from the site's root virtual directory; no app
                                    // pool is set for IIS 6.
                                    webSite.Name = child.Properties["ServerComment"][0].ToString();
                                    string entPath = String.Format(@"IIS://Localhost/W3SVC/{0}/root", child.Name);
                                    using (DirectoryEntry ent = new DirectoryEntry(entPath))
                                    {
                                        PropertyValueCollection rootPath = ent.Properties["Path"];
                                        webSite.Path = rootPath.Value.ToString();
                                    }
                                    webSites.Add(webSite);
                                }
                            }
                        }
                        break;
                    case 7:
                        using (var serverManager7 = new ServerManager())
                        {
                            var siteCollection7 = serverManager7.Sites;
                            // With no sites, null is returned instead of an empty list, so callers
                            // must check for both.
                            if (siteCollection7.Count == 0)
                            {
                                return null;
                            }
                            foreach (var s in siteCollection7)
                            {
                                // Single throws unless there is exactly one root application and
                                // exactly one root virtual directory; the exception is logged and
                                // the sites gathered so far are returned.
                                var app = s.Applications.Where(a => a.Path == "/").Single();
                                var vd = app.VirtualDirectories.Where(v => v.Path == "/").Single();
                                var webSite = new WebSite();
                                webSite.Name = s.Name;
                                webSite.Path = vd.PhysicalPath;
                                webSite.AppPool = app.ApplicationPoolName;
                                webSites.Add(webSite);
                            }
                        }
                        break;
                    case 8:
                        // Works the same as the IIS 7 case, except that the configuration file is
                        // named explicitly.
                        using (var serverManager8 = new ServerManager(@"C:\Windows\System32\inetsrv\config\applicationhost.config"))
                        {
                            var siteCollection8 = serverManager8.Sites;
                            if (siteCollection8.Count == 0)
                            {
                                return null;
                            }
                            foreach (var s in siteCollection8)
                            {
                                var app = s.Applications.Where(a => a.Path == "/").Single();
                                var vd = app.VirtualDirectories.Where(v => v.Path == "/").Single();
                                var webSite = new WebSite();
                                webSite.Name = s.Name;
                                webSite.Path = vd.PhysicalPath;
                                webSite.AppPool = app.ApplicationPoolName;
                                webSites.Add(webSite);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                FileHelper.LogErrorMessage(DateTime.Now + " " + ex.Message, FormMain.ErrorPath);
            }
            // Holds whatever was collected before any exception, so a failure partway through the
            // loop returns a partial list.
            return webSites;
        }

        /// <summary>
        /// Check if this is a valid skyline site
        /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        public static bool IsSkylineSite(WebSite site)
        {
            // A site counts as a Skyline site only if the library DLL exists in its bin folder.
            return FileHelper.DoesFileExist(site.Path + "\\bin\\Zalrivex.Skyline.Library.dll");
        }

        /// <summary>
        /// Create a app_offline page and display it on the website
        /// </summary>
        /// <param name="web"></param>
        /// <param name="offlineString"></param>
        /// <returns></returns>
        public static bool TakeWebsiteOffline(WebSite web, string offlineString)
        {
            try
            {
                // An existing app_offline.htm is left as it is, so offlineString is ignored and
                // the call still succeeds.
                if (File.Exists(web.Path + "\\app_offline.htm"))
                {
                    return true;
                }
                // A page set aside as app_offline.htm_rename is restored in preference to writing
                // offlineString.
                if (File.Exists(web.Path + "\\app_offline.htm_rename"))
                {
                    File.Move(web.Path + "\\app_offline.htm_rename", web.Path + "\\app_offline.htm");
                }
                else
                {
                    // Otherwise the page is written fresh from offlineString.
                    using (StreamWriter writer = new StreamWriter(web.Path + "\\app_offline.htm"))
                    {
                        writer.Write(offlineString);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                FileHelper.LogErrorMessage(DateTime.Now + " " + ex.Message, FormMain.ErrorPath);
                return false;
            }
        }

        /// <summary>
        /// Remove the the app_offline page
        /// </summary>
        /// <param name="web"></param>
        /// <returns></returns>
        public static bool BringWebSiteOnline(WebSite web)
        {
            try
            {
                // Deleting only when the file is present makes the call succeed whether or not the
                // site was offline; a leftover app_offline.htm_rename is not touched.
                if (File.Exists(web.Path + "\\app_offline.htm"))
                {
                    File.Delete(web.Path + "\\app_offline.htm");
                }
                return true;
            }
            catch (Exception ex)
            {
                FileHelper.LogErrorMessage(DateTime.Now + " " + ex.Message, FormMain.ErrorPath);
                return false;
            }
        }

        /// <summary>
        /// Stop/Start a website
        /// </summary>
        /// <param name="website"></param>
        /// <returns></returns>
        public static bool StopStartWebSite(WebSite website)
        {
            try
            {
                var version = GetIisVersion();
                // For IIS 6 nothing is done and true is still returned.
                if (version.Major == 6)
                {
                }
                else
                {
                    using (ServerManager serverManager = new ServerManager())
                    {                    
                        // Stops and then starts the site looked up by name; a failure in either
                        // step is logged and returns false.
                        serverManager.Sites[website.Name].Stop();
                        serverManager.Sites[website.Name].Start();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                FileHelper.LogErrorMessage(DateTime.Now + " " + ex.Message, FormMain.ErrorPath);
                return false;
            }
        }

        static DirectoryEntry GetDirectoryEntry(string path)
        {
            return new DirectoryEntry(path);
        }
    }
}
