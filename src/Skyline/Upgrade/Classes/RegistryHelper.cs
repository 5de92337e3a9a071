/*
 * Sets a per-user Windows attachment policy so that downloaded files are not marked with their
 * zone of origin; if the registry write fails, it logs the error and returns false.
 */
using Microsoft.Win32;
using System;
using Skyline.Upgrade.Ui;

namespace Skyline.Upgrade.Classes
{
    class RegistryHelper
    {
        /// <summary>
        /// Saves the need to right click the report downloaed and clicking unblock
        /// </summary>
        /// <returns></returns>
        public static bool EnableZoneInfo()
        {
            try
            {
                RegistryKey currentUserKey = Registry.CurrentUser;

                // CreateSubKey opens the policy key or creates it if absent; setting
                // SaveZoneInformation to 1 means zone information is not saved.
                using (var registryKey = currentUserKey.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\Attachments"))
                {
                    if (registryKey != null)
                        registryKey.SetValue("SaveZoneInformation", 1, RegistryValueKind.DWord);
                }
                return true;
            }
            catch (Exception ex)
            {
                FileHelper.LogErrorMessage(DateTime.Now + " " + ex.Message, FormMain.ErrorPath);
                return false;
            }
        }
    }
}
