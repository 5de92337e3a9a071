/*
 * Carries out the file-system and configuration work of upgrading an installed web site. It checks
 * the packaged upgrade files and their version, backs up and clears the site folder while keeping
 * content folders, copies new files in, and carries sections of one web.config into another. Most
 * methods catch their own exceptions, log the message and report failure as false, an empty string
 * or zero, so callers must test results. Progress goes to SkylineUpgrade.txt under
 * FormMain.LogPath and errors to Error.txt under FormMain.ErrorPath. The methods keep no state of
 * their own and share only those two paths and the files on disk, so one method's disk changes
 * affect the next. For example, after RenameWebConfig moves web.config away, anything that loads
 * web.config from the site root fails until a copy is put back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Skyline.Upgrade.Ui;

namespace Skyline.Upgrade.Classes
{
    /// <summary>
    /// Static helpers only; no instance state. Exceptions are mostly turned into return values plus
    /// a log line, but GetSkylineVersion and ClearFileReadOnly let exceptions propagate.
    /// </summary>
    class FileHelper
    {
        /// <summary>
        /// Moves the site's web.config aside under a versioned name, for example version "7.1"
        /// gives &lt;site&gt;\web7.1.config. This is a move, not a copy, despite the log text, so
        /// on success the site root has no web.config until one is copied back.
        /// </summary>
        public static bool RenameWebConfig(WebSite webSite,string version)
        {
            string NewWebConfigName = webSite.Path + @"\web" + version + ".config";
            try
            {
                // File.Move throws if the destination exists, so an earlier file with the same
                // versioned name is deleted first and the latest web.config wins.
                if (File.Exists(NewWebConfigName))
                {
                    LogMessage("   Deleting existing file: " + NewWebConfigName, FormMain.LogPath);
                    File.Delete(NewWebConfigName);
                }
                LogMessage("   Copying web.config to: " + NewWebConfigName, FormMain.LogPath);
                File.Move(webSite.Path + @"\web.config", NewWebConfigName);
                return true;
            }
            catch (Exception ex)
            {
                // A missing web.config or a locked file ends up here and yields false; the earlier
                // delete may already have happened.
                LogErrorMessage(DateTime.Now.ToString() + " " + ex.Message, FormMain.ErrorPath);
                return false;
            }
        }
        /// <summary>
        /// Empties the folder but keeps the folder itself. Read-only flags are cleared only for
        /// files at the top level; nested content is removed through the recursive directory
        /// delete.
        /// </summary>
        public static bool DeleteAllFilesAndFolders(string path)
        {
            try
            {
                DirectoryInfo d = new DirectoryInfo(path);
                foreach (FileInfo fi in d.GetFiles())
                {
                    // FileInfo.Delete fails on read-only files, so the flag is cleared first.
                    if(fi.IsReadOnly)
                    {
                        fi.IsReadOnly =false;
                    }
                    fi.Delete();
                }
                foreach (DirectoryInfo di in d.GetDirectories())
                {
                    di.Delete(true);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogErrorMessage(DateTime.Now.ToString() + " " + ex.Message, FormMain.ErrorPath);
                return false;
            }
        }

        /// <summary>
        /// Clears a site folder for new files while keeping app_offline, web.config and content
        /// folders. All matches are case-insensitive substring tests on the name. The first delete
        /// that fails stops the run and returns false, which leaves a partly cleared folder.
        /// </summary>
        public static bool DeleteExistingFilesAndFolders(string path)
        {
            try
            {
                DirectoryInfo d = new DirectoryInfo(path);
                // The count is only logged; the loop below enumerates the folder again.
                var num = d.GetFiles().Count();
                LogMessage("   File count: " + num, FormMain.LogPath);
                foreach (FileInfo fi in d.GetFiles())
                {
                    // The flag is cleared before the keep checks, so files that are kept also lose
                    // read-only.
                    if (fi.IsReadOnly)
                    {
                        fi.IsReadOnly = false;
                    }
                    // FileInfo.ToString gives the path as it was enumerated, so the test sees the
                    // full path, not only the name. "App_Offline.htm" matches after lowering and
                    // is kept.
                    if(fi.ToString().ToLower().Contains("app_offline"))
                    {
                        LogMessage("   Not deleting file app_offline", FormMain.LogPath);
                        continue;
                    }
                    if (fi.ToString().ToLower().Contains("web.config"))
                    {
                        LogMessage("   Not deleting file web.config", FormMain.LogPath);
                        continue;
                    }
                    try
                    {
                        fi.Delete();
                    }
                    catch (Exception ex)
                    {
                        LogErrorMessage(DateTime.Now.ToString() + " " + ex.Message, FormMain.ErrorPath);
                        return false;
                    }
                }
                // Directory names are checked against a fixed keep list by substring, so
                // "Accounts" or "MyAccount" also match "account".
                foreach (DirectoryInfo di in d.GetDirectories())
                {
                    if(di.Name.ToLower().Contains("account"))
                    {
                        LogMessage("   Not deleting directory: " + di.Name, FormMain.LogPath);
                        continue;
                    }
                    if(di.Name.ToLower().Contains("app_theme"))
                    { 
                        LogMessage("   Not deleting directory: " + di.Name, FormMain.LogPath);
                        continue;
                    }
                    if(di.Name.ToLower().Contains("app_data"))
                    { 
                        LogMessage("   Not deleting directory: " + di.Name, FormMain.LogPath);
                       continue;
                    }
                    // Any name containing "images", such as "PortalImages", is kept by this test
                    // already.
                    if(di.Name.ToLower().Contains("images"))
                    { 
                        LogMessage("   Not deleting directory: " + di.Name, FormMain.LogPath);
                       continue;
                    }
                    if(di.Name.ToLower().Contains("portalimages"))
                    { 
                        LogMessage("   Not deleting directory: " + di.Name, FormMain.LogPath);
                       continue;
                    }
                    if(di.Name.ToLower().Contains("skins"))
                    { 
                        LogMessage("   Not deleting directory skins", FormMain.LogPath);
                       continue;
                    }
                    if(di.Name.ToLower().Contains("products"))
                    { 
                        LogMessage("   Not deleting directory: " + di.Name, FormMain.LogPath);
                        continue;
                    }
                    if(di.Name.ToLower().Contains("automate"))
                    { 
                        LogMessage("   Not deleting directory: " + di.Name, FormMain.LogPath);
                        continue;
                    }
                    try
                    {
                        // A recursive delete removes the whole subtree of a folder not on the keep
                        // list.
                        di.Delete(true);
                    }
                    catch (Exception ex)
                    {
                        LogErrorMessage(DateTime.Now.ToString() + " Error deleting directory " + di.ToString() +" " + ex.Message, FormMain.ErrorPath);
                        return false;
                    }  
                }
                return true;
            }
            catch (Exception ex)
            {
                LogErrorMessage(DateTime.Now.ToString() + " " + ex.Message, FormMain.ErrorPath);
                return false;
            }
        }
        /// <summary>
        /// Recursively copies sourceFolder into destFolder, creating folders as needed and
        /// overwriting files. A failure in any subfolder is logged by that nested call and makes
        /// every caller up the chain return false at once, so the backup may be partial.
        /// </summary>
        public static bool BackupWebsiteFiles(string sourceFolder, string destFolder)
        {
            try
            {
                if (!Directory.Exists(destFolder)) Directory.CreateDirectory(destFolder);

                string[] files = Directory.GetFiles(sourceFolder);
                foreach (string file in files)
                {
                    string name = Path.GetFileName(file);
                    string dest = Path.Combine(destFolder, name);
                    // Overwriting a read-only destination with File.Copy throws, so an existing
                    // target from an earlier backup is made writable first.
                    if (File.Exists(dest))
                        ClearFileReadOnly(dest);
                    File.Copy(file, dest, true);
                }

                string[] folders = Directory.GetDirectories(sourceFolder);
                foreach (string folder in folders)
                {
                    string name = Path.GetFileName(folder);
                    string dest = Path.Combine(destFolder, name);
                    // The recursion depth follows the folder depth, and each level returns on its
                    // first failure.
                    if (!BackupWebsiteFiles(folder, dest))
                        return false;
                }
                return true;
            }
            catch(Exception ex)
            {
                LogErrorMessage(DateTime.Now.ToString() + " " + ex.Message, FormMain.ErrorPath);
                return false;
            }
            
        }

        /// <summary>
        /// Throws if the path is invalid or access is denied, because nothing here catches
        /// exceptions.
        /// </summary>
        public static void ClearFileReadOnly(string FileName)
        {
            FileInfo fileInfo = new FileInfo(FileName);
            if (fileInfo.IsReadOnly)
            {
                fileInfo.IsReadOnly = false;
            }
        }
        public static bool DoesFileExist(string path)
        {
            return File.Exists(path);
        }

        public static bool DoesFolderExist(string path)
        {
            return Directory.Exists(path);
        }
        /// <summary>
        /// Reports whether the upgrade package beside the executable is usable. Files\wwwroot must
        /// exist and hold at least one file directly inside it, since subfolders alone do not
        /// count. The two .snp files under Files must also be present.
        /// </summary>
        public static bool CheckForUPgradeFiles()
        {
            string path = Path.Combine(Application.StartupPath, @"Files\wwwroot");
            if (!Directory.Exists(path))
                return false;

            string[] files = Directory.GetFiles(path);
            if (!files.Any())
                return false;

            if (!DoesFileExist(Path.Combine(Application.StartupPath, @"Files\Skyline.snp")))
                return false;

            if (!DoesFileExist(Path.Combine(Application.StartupPath, @"Files\SkylineMembership.snp")))
                return false;

            return true;
        }
        /// <summary>
        /// Returns true for a folder that already exists; otherwise it creates the full path,
        /// including missing parents.
        /// </summary>
        public static bool CreateDirectory(string path)
        {
            if (Directory.Exists(path))
                return true;

            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception ex)
            {
                LogErrorMessage(DateTime.Now.ToString() + " " + ex.Message, FormMain.ErrorPath);
                return false;
            }
        }
        public static string GetAssembyVersion(WebSite site)
        {
            if (!File.Exists(site.Path + @"\bin\Zalrivex.Skyline.Library.dll"))
            {
                return string.Empty;
            }
            try
            {
                var fileContent = File.ReadAllBytes(site.Path + @"\bin\Zalrivex.Skyline.Library.dll");
                // Loading from a byte array means the loaded assembly is not tied to the file
                // path, so the DLL is not held open by this load.
                var assembly = Assembly.Load(fileContent);
                return assembly.GetName().Version.ToString();
            }
            catch (Exception ex)
            {
                LogErrorMessage(DateTime.Now.ToString() + " " + ex.Message, FormMain.ErrorPath);
                return string.Empty;
            }
        }
        /// <summary>
        /// Rejects versions whose string starts with one of five listed prefixes. For example,
        /// "6.9.3" and "7.0.1" return false and "7.1.0" returns true. A null version throws,
        /// because StartsWith is called on it without a check.
        /// </summary>
        public static bool SkylineVersionOk(string version)
        {
            // These are plain prefix tests, so "6.50" matches "6.5" as well.
            if (version.StartsWith("6.5")) 
            { 
                return false; 
            }
            if (version.StartsWith("6.7"))
            {
                return false;
            }
            if (version.StartsWith("6.8"))
            {
                return false;
            }
            if (version.StartsWith("6.9"))
            {
                return false;
            }
            if (version.StartsWith("7.0"))
            {
                return false;
            }
            return true;
        }
        public static bool AddEveryoneToFolder(string folder)
        {
            try
            {
                SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                NTAccount everyoneAcct = everyone.Translate(typeof(NTAccount)) as NTAccount;
                string everyonePrincipalName = everyoneAcct.ToString();
                FileSystemAccessRule everyoneFileSystemAccessRule =
                    new FileSystemAccessRule(everyonePrincipalName, FileSystemRights.FullControl, AccessControlType.Allow);

                DirectorySecurity ds = Directory.GetAccessControl(folder);
                ds.AddAccessRule(everyoneFileSystemAccessRule);
                Directory.SetAccessControl(folder, ds);
                return true;
            }
            catch (Exception ex)
            {
                LogErrorMessage(DateTime.Now.ToString() + " " + ex.Message, FormMain.ErrorPath);
                return false;
            }
        }
        /// <summary>
        /// Returns the free bytes available to the current user on the drive named by the first
        /// character of path. For example, "D:\inetpub\site" checks drive D.
        /// </summary>
        public static long GetFreeSpace(string path)
        {
            try
            {
                // A path that does not start with a drive letter, such as a UNC path starting with
                // a backslash, gives an invalid drive name and ends in the catch.
                DriveInfo drive = new DriveInfo(path.Substring(0, 1));
                return drive.AvailableFreeSpace;
            }
            catch (Exception ex)
            {
                LogErrorMessage(DateTime.Now.ToString() + " " + ex.Message, FormMain.ErrorPath);
                // Zero stands for failure as well as for a full disk, and callers cannot tell the
                // two apart.
                return 0;
            }
        }
        /// <summary>
        /// Mirrors the whole tree under sourcePath into destinationPath, overwriting existing
        /// files. All directories are created first so that every file copy has a folder to land
        /// in.
        /// </summary>
        public static bool CopyAllFiles(string sourcePath, string destinationPath)
        {
            try
            {
                LogMessage("   Creating all of the directories", FormMain.LogPath);

                foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
                {
                    // The target path is built by plain text replacement. For example, with source
                    // C:\pkg and destination D:\site, C:\pkg\bin becomes D:\site\bin. Every
                    // occurrence of the source text is replaced, and the match is case-sensitive.
                    String newDirectory = dirPath.Replace(sourcePath, destinationPath);
                    Directory.CreateDirectory(newDirectory);
                }

                LogMessage("   Copy all the files & Replaces any files with the same name", FormMain.LogPath);

                foreach (string file in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
                {
                    String newFile = file.Replace(sourcePath, destinationPath);
                    // Thumbs.db files are skipped wherever they appear, matched case-insensitively
                    // on the target path.
                    if (newFile.ToLower().Contains("thumbs.db"))
                    { 
                        continue;
                    }
                    File.Copy(file, newFile, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Unlike most methods here, this one logs to the progress log under
                // FormMain.LogPath, and copying stops at the first failing file.
                LogMessage("!!! Error copying file: " + ex.Message, FormMain.LogPath);
                return false;
            }
        }
        /// <summary>
        /// Forwards to UpdateDbConnections, using skylineDb's DatabaseName to pick the entry to
        /// replace with node.
        /// </summary>
        public static bool UpdateWebConfig(WebSite webSite, SqlDatabase skylineDb, SqlDatabase membershipDb, XmlNode node)
        {
            return UpdateDbConnections(webSite, skylineDb, node);
        }
        /// <summary>
        /// Returns the first connectionStrings element found anywhere in the site's web.config. It
        /// returns null when none exists or the file cannot be loaded.
        /// </summary>
        public static XmlNode GetDbConnNodes(WebSite webSite)
        {
            try
            {
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.Load(webSite.Path + @"\web.config");
                // The node still belongs to this XmlDataDocument, so any other document must
                // import it, as UpdateDbConnections does with ImportNode, before it can be
                // inserted.
                return xmldoc.SelectSingleNode("//connectionStrings");
            }
            catch(Exception ex)
            {
                LogErrorMessage(DateTime.Now.ToString() + " " + ex.Message, FormMain.ErrorPath);
            }
            return null;
        }

        /// <summary>
        /// Loads the site's web.config, finds the connection entry whose name attribute equals
        /// sql.DatabaseName and puts an imported copy of conNode in its place, then saves the file.
        /// It returns false after logging on any failure, and the file is not written in that case.
        /// </summary>
        public static bool UpdateDbConnections(WebSite webSite, SqlDatabase sql, XmlNode conNode)
        {
            try
            {
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.Load(webSite.Path + @"\web.config");

                // This relative path is evaluated from the document node, so it only matches when
                // connectionStrings is the root element. A database name containing an apostrophe
                // makes the XPath invalid and ends in the catch.
                XmlNode xmlnode = xmldoc.SelectSingleNode("connectionStrings/add[@name='" +sql.DatabaseName + "']");
                if (xmlnode == null)
                {
                    // In the fallback, every connectionStrings element anywhere in the document is
                    // searched.
                    XmlNodeList connNodeList = xmldoc.GetElementsByTagName("connectionStrings");
                    foreach (XmlNode node in connNodeList)
                    {
                        foreach (XmlNode node2 in node.ChildNodes)
                        {
                            // The element is matched on its name attribute, wherever that stands.
                            if (node2.Attributes?["name"]?.Value == sql.DatabaseName)
                            {
                                xmlnode = node2;
                                // The break leaves only the inner loop, so if several
                                // connectionStrings elements hold a match, the match in the last
                                // one is used.
                                break;
                            }
                        }
                    }
                }
                // When no entry matched, xmlnode is still null here. The resulting exception is
                // logged and the method returns false without saving.
                xmlnode.ParentNode.ReplaceChild(xmldoc.ImportNode(conNode, true), xmlnode);
                xmldoc.Save(webSite.Path + @"\web.config");

                return true;
            }
            catch (Exception ex)
            {
                LogErrorMessage(DateTime.Now.ToString() + " " + ex.Message, FormMain.ErrorPath);
            }
            return false;
        }

        /// <summary>
        /// Strips namespace declarations from raw XML text. For example, &lt;a xmlns="urn:x"
        /// b="1"&gt; becomes &lt;a b="1"&gt;. Namespace prefixes on element or attribute names stay
        /// in the text.
        /// </summary>
        public static string RemoveAllXmlNamespace(string xmlData)
        {
            try
            {
                // The pattern matches leading whitespace, xmlns with an optional :prefix, and a
                // double-quoted value. Declarations with single quotes do not match.
                string xmlnsPattern = "\\s+xmlns\\s*(:\\w+)?\\s*=\\s*\\\"(?<url>[^\\\"]*)\\\"";
                MatchCollection matchCol = Regex.Matches(xmlData, xmlnsPattern);
                foreach (Match ns in matchCol)
                {
                    // Replace removes every copy of identical declaration text at once, so later
                    // matches with the same text find nothing left to replace.
                    xmlData = xmlData.Replace(ns.ToString(), "");
                }

                return xmlData;
            }
            catch (Exception ex)
            {
                LogErrorMessage(DateTime.Now.ToString() + " " + ex.Message, FormMain.ErrorPath);
                return xmlData;
            }
        }
        /// <summary>
        /// Copies the connectionStrings, system.web membership and appSettings sections from
        /// sourceFilePath into targetFilePath. It can then turn off forms authentication, ensure
        /// SMTP keys exist and set the email settings. Each stage runs only if every earlier stage
        /// succeeded. The target is saved after each change, so a failing stage leaves the earlier
        /// changes on disk. Messages go to files under logPath, not FormMain's paths.
        /// </summary>
        public static bool UpdateWebConfig(string sourceFilePath, string targetFilePath, string emailErrors, string emailAddresses, string logPath)
        {
            bool retVal = false;
            try
            {
                // Load the XML document
                XDocument sourceDoc = XDocument.Load(sourceFilePath);
                // A file that is missing or not well-formed throws from Load and ends in the
                // catch, which returns false.
                XDocument targetDoc = XDocument.Load(targetFilePath);

                // Find the <connectionStrings> node
                XElement sourceConnectionStrings = sourceDoc.Descendants("connectionStrings").FirstOrDefault();
                XElement targetConnectionStrings = targetDoc.Descendants("connectionStrings").FirstOrDefault();

                // Check for null to avoid NullReferenceException
                if (sourceConnectionStrings != null && targetConnectionStrings != null)
                {
                    // ReplaceWith clones an element that already has a parent, so sourceDoc keeps
                    // its own section and can be read again below.
                    targetConnectionStrings.ReplaceWith(sourceConnectionStrings);

                    // Save the updated file
                    targetDoc.Save(targetFilePath);
                    LogMessage(DateTime.Now.ToString() + "connectionStrings replacement completed successfully.", logPath);
                    retVal = true;
                }
                else
                {
                    LogErrorMessage(DateTime.Now.ToString() + "!!! Error: connectionStrings node not found in one or both files.", logPath);
                }
                if (retVal)
                {
                    // Membership section
                    XElement sourceMembership = sourceDoc.Descendants("system.web").Descendants("membership").FirstOrDefault();
                    // Only membership elements below system.web are taken, and the first of each
                    // document is used.
                    XElement targetMembership = targetDoc.Descendants("system.web").Descendants("membership").FirstOrDefault();

                    if (sourceMembership != null && targetMembership != null)
                    {
                        targetMembership.ReplaceWith(sourceMembership);
                        targetDoc.Save(targetFilePath);
                        LogMessage(DateTime.Now.ToString() + "membership replacement completed successfully.", logPath);
                    }
                    else
                    {
                        LogErrorMessage(DateTime.Now.ToString() + "!!! Error: membership node not found in one or both files.", logPath);
                        retVal = false;
                    }
                }
                // After this stage the target's appSettings is a copy of the source's. The SMTP
                // stage below therefore adds keys only when the source lacked them.
                if (retVal)
                {
                    // Copy app settings
                    XElement sourceAppSettings = sourceDoc.Descendants("appSettings").FirstOrDefault();
                    XElement targetAppSettings = targetDoc.Descendants("appSettings").FirstOrDefault();
                    if (sourceAppSettings != null && targetAppSettings != null)
                    {
                        targetAppSettings.ReplaceWith(sourceAppSettings);
                        targetDoc.Save(targetFilePath);
                        LogMessage(DateTime.Now.ToString() + "appSettings replacement completed successfully.", logPath);
                    }
                    else
                    {
                        LogErrorMessage(DateTime.Now.ToString() + "!!! Error: appSettings node not found in one or both files.", logPath);
                        retVal = false;
                    }
                }
                if (retVal)
                {
                    // This lookup cannot return null here, because the appSettings stage above
                    // only succeeds when the source has appSettings.
                    XElement sourceAppSettings = sourceDoc.Descendants("appSettings").FirstOrDefault();
                    XElement azureAd = sourceAppSettings.Elements("add")
                        .FirstOrDefault(e => (string)e.Attribute("key") == "AzureAdAuthentication");
                    
                    if (azureAd != null)
                    {
                        string value = (string)azureAd.Attribute("value");
                        // The flag counts as on only when its value is "true", compared
                        // case-insensitively. A missing or empty value leaves authentication as it
                        // is.
                        if (!string.IsNullOrEmpty(value) && value.ToLower() == "true")
                        {
                            // changing authentication
                            XElement auth = targetDoc.Descendants("authentication").FirstOrDefault();
                            // Only the first authentication element gets mode="None"; a missing
                            // one is logged and does not fail the stage.
                            if (auth != null)
                            {
                                auth.SetAttributeValue("mode", "None");
                                LogMessage(DateTime.Now.ToString() + "Authentication mode changed to None.", logPath);
                            }
                            else
                            {
                                LogMessage(DateTime.Now.ToString() + "<authentication> node not found in the target file.", logPath);
                            }
                            // changing authorization
                            XElement authzTargetFile = targetDoc.Descendants("authorization")
                                .FirstOrDefault(node => node.Elements("deny").Any() && node.Elements("allow").Any());
                            // Only the first authorization element that has both deny and allow
                            // children is replaced by the comment. Other authorization elements
                            // are left in place.
                            if (authzTargetFile != null)
                            {
                                // Comment out the matching <authorization> section
                                XComment commentedOutAuthorization = new XComment(" Commented out <authorization> section\n<!--\n  <authorization>\n    <deny users=\"?\" />\n    <allow users=\"*\" />\n  </authorization>\n-->");
                                authzTargetFile.ReplaceWith(commentedOutAuthorization);

                                LogMessage(DateTime.Now.ToString() + "Authorization section commented out successfully.", logPath);
                            }
                            else
                            {
                                LogMessage(DateTime.Now.ToString() + "Authorization section to comment out not found", logPath);
                            }
                            // Save runs whether or not either element was found, and this stage
                            // never sets retVal to false.
                            targetDoc.Save(targetFilePath);
                            LogMessage(DateTime.Now.ToString() + "<authentication> node saved successfully", logPath);
                        }
                    }
                }
                if(retVal)
                { 
                // Add Smtp settings
                XElement appSettings = targetDoc.Descendants("appSettings").FirstOrDefault();
                    // The target's appSettings is looked up again because it was replaced earlier.
                    // A missing one sets retVal to false.
                    if (appSettings != null)
                    {
                        XElement add = appSettings.Elements("add")
                            .FirstOrDefault(e => (string)e.Attribute("key") == "SmtpServerEnabled");
                        // Each SMTP key is added with a default value only if no add element with
                        // that key exists, so values already carried over from the source are
                        // kept.
                        if (add == null)
                        {
                            appSettings.Add(new XElement("add",
                                new XAttribute("key", "SmtpServerEnabled"),
                                new XAttribute("value", "true")));
                            targetDoc.Save(targetFilePath);
                            LogMessage(DateTime.Now.ToString() + "appSettings Key SmtpServerEnabled added successfully.", logPath);
                        }
                        XElement addSmtp = appSettings.Elements("add")
                            .FirstOrDefault(e => (string)e.Attribute("key") == "SmtpServerEnabled");
                        if (addSmtp != null)
                        {
                            // Check whether the SMTP settings comment is already present
                            var smtpCommentPresent = appSettings.Nodes()
                                .OfType<XComment>()
                                .Any(comment => comment.Value == " SMTP server settings for emailing errors ");
                            // The comment is added once, just before the SmtpServerEnabled entry,
                            // and only if appSettings has no comment with exactly this text.
                            if (!smtpCommentPresent)
                            {
                                XComment smtpcomment = new XComment(" SMTP server settings for emailing errors ");
                                addSmtp.AddBeforeSelf(smtpcomment);
                                targetDoc.Save(targetFilePath);
                                LogMessage(DateTime.Now.ToString() + "appSettings Comment added successfully.", logPath);
                            }
                        }
                            // The add variable is reused for each key lookup that follows; each
                            // lookup runs again against the current appSettings.
                            add = appSettings.Elements("add")
                            .FirstOrDefault(e => (string)e.Attribute("key") == "SmtpServer");
                        if (add == null)
                        {
                            appSettings.Add(new XElement("add",
                                new XAttribute("key", "SmtpServer"),
                                new XAttribute("value", "<smtp-server>")));
                            targetDoc.Save(targetFilePath);
                            LogMessage(DateTime.Now.ToString() + "appSettings Key SmtpServer added successfully.", logPath);
                        }
                        add = appSettings.Elements("add")
                            .FirstOrDefault(e => (string)e.Attribute("key") == "SmtpPort");
                        if (add == null)
                        {
                            appSettings.Add(new XElement("add",
                                new XAttribute("key", "SmtpPort"),
                                new XAttribute("value", "587")));
                            targetDoc.Save(targetFilePath);
                            LogMessage(DateTime.Now.ToString() + "appSettings Key SmtpPort added successfully.", logPath);
                        }
                        add = appSettings.Elements("add")
                            .FirstOrDefault(e => (string)e.Attribute("key") == "SmtpEnableSsl");
                        if (add == null)
                        {
                            appSettings.Add(new XElement("add",
                                new XAttribute("key", "SmtpEnableSsl"),
                                new XAttribute("value", "true")));
                            targetDoc.Save(targetFilePath);
                            LogMessage(DateTime.Now.ToString() + "appSettings Key SmtpEnableSsl added successfully.", logPath);
                        }
                        add = appSettings.Elements("add")
                            .FirstOrDefault(e => (string)e.Attribute("key") == "SmtpUsername");
                        if (add == null)
                        {
                            appSettings.Add(new XElement("add",
                                new XAttribute("key", "SmtpUsername"),
                                new XAttribute("value", "support")));
                            targetDoc.Save(targetFilePath);
                            LogMessage(DateTime.Now.ToString() + "appSettings Key SmtpUsername added successfully.", logPath);
                        }
                        add = appSettings.Elements("add")
                            .FirstOrDefault(e => (string)e.Attribute("key") == "SmtpPassword");
                        if (add == null)
                        {
                            appSettings.Add(new XElement("add",
                                new XAttribute("key", "SmtpPassword"),
                                new XAttribute("value", "<smtp-password>")));
                            targetDoc.Save(targetFilePath);
                            LogMessage(DateTime.Now.ToString() + "appSettings Key SmtpPassword added successfully.", logPath);
                        }
                        add = appSettings.Elements("add")
                            .FirstOrDefault(e => (string)e.Attribute("key") == "ToEmailAddresses");
                        if (add == null)
                        {
                            appSettings.Add(new XElement("add",
                                new XAttribute("key", "ToEmailAddresses"),
                                new XAttribute("value", "")));
                            targetDoc.Save(targetFilePath);
                            LogMessage(DateTime.Now.ToString() + "appSettings Key ToEmailAddresses added successfully.", logPath);
                        }

                        // The SmtpServerEnabled entry was ensured above, so this normally finds
                        // it.
                        XElement smtpEnabledElement = appSettings.Elements("add")
                            .FirstOrDefault(e => (string)e.Attribute("key") == "SmtpServerEnabled");
                        if (smtpEnabledElement != null)
                        {
                            // emailErrors is written as given, for example "true" or "false", and
                            // replaces the default added above.
                            smtpEnabledElement.SetAttributeValue("value", emailErrors);
                            targetDoc.Save(targetFilePath);
                            LogMessage(DateTime.Now.ToString() + "SmtpServerEnabled replacement completed successfully.", logPath);
                        }
                        else
                        {
                            LogErrorMessage(DateTime.Now.ToString() + "!!! Error: <add> element with key 'SmtpServerEnabled' not found under appSettings.", logPath);
                            retVal = false;
                        }

                        XElement toEmailAddressesElement = appSettings.Elements("add")
                        .FirstOrDefault(e => (string)e.Attribute("key") == "ToEmailAddresses");
                        if (toEmailAddressesElement != null)
                        {
                            // The caller's email addresses replace the value, including the empty
                            // default added above.
                            toEmailAddressesElement.SetAttributeValue("value", emailAddresses);
                            targetDoc.Save(targetFilePath);
                            LogMessage(DateTime.Now.ToString() + "ToEmailAddresses value updated successfully.", logPath);
                        }
                        else
                        {
                            LogErrorMessage(DateTime.Now.ToString() + "!!! Error: <add> element with key 'ToEmailAddresses' not found under appSettings.", logPath);
                            retVal = false;
                        }
                    }

                    else
                    {
                        LogErrorMessage(DateTime.Now.ToString() +  "!!! Error: appSettings node not found in the target file.", logPath);
                        retVal = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed save part way through, ends here. Earlier
                // saves stay on disk.
                LogErrorMessage(DateTime.Now.ToString() + "!!! Unexpected Error: " + ex.Message, logPath);
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Logs a message on a seperate row
        /// </summary>
        public static void LogMessage(string message, string path)
        {
            try
            {
                // Appends one line to SkylineUpgrade.txt inside the folder path; the folder must
                // already exist. If writing fails, the error is sent to LogErrorMessage with
                // FormMain.ErrorPath rather than being thrown.
                using (StreamWriter w = File.AppendText(Path.Combine(path, "SkylineUpgrade.txt")))
                {
                    Log(message, w);
                    w.Close();
                }
            }
            catch(Exception ex)
            {
                LogErrorMessage(DateTime.Now.ToString() + " " + ex.Message, FormMain.ErrorPath);
            }
        }

        /// <summary>
        /// Appends one line to Error.txt inside the folder path. Its own failures are swallowed, so
        /// logging never throws and never calls itself again.
        /// </summary>
        public static void LogErrorMessage(string message, string path)
        {
            try
            {
                using (StreamWriter w = File.AppendText(Path.Combine(path, "Error.txt")))
                {
                    Log(message, w);
                    w.Close();
                }
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Writes the message as a single line and flushes it, so the text reaches the file even if
        /// the process stops before the writer is disposed.
        /// </summary>
        private static void Log(string logMessage, TextWriter w)
        {
            w.WriteLine("{0}", logMessage);
            w.Flush();
        }
        /// <summary>
        /// Reads the version of the library DLL in the upgrade package beside the executable. It
        /// returns an empty string when the folder or DLL is missing. Load errors are not caught
        /// and reach the caller.
        /// </summary>
        public static string GetSkylineVersion()
        {
            string path = Path.Combine(Application.StartupPath, @"Files\wwwroot\Bin");
            if (!Directory.Exists(path))
                return string.Empty;

            string dllPath = Path.Combine(path, "Zalrivex.Skyline.Library.dll");
            if (!File.Exists(dllPath))
                return string.Empty;

            // LoadFrom loads the assembly by path into the running process.
            Assembly assembly = Assembly.LoadFrom(dllPath);
            Version version = assembly.GetName().Version;

            return version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString();
        }
        /// <summary>
        /// Copies the file at backupPath to the file path skylineWebsitePath, overwriting it.
        /// Failures return false without any log entry.
        /// </summary>
        public static bool CopyWebConfig(string backupPath, string skylineWebsitePath)
        {
            try
            {
                File.Copy(backupPath, skylineWebsitePath, true);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static bool RemoveRedundantTelerikRefs(string webConfig)
        {
            return true;
        }
    }
}
