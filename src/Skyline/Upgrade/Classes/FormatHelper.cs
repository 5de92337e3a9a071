/*
 * Formats a byte count as a short size string, stepping down from GB to MB, KB and Bytes; any
 * exception is logged to the error file and yields "0 Bytes".
 */
using System;
using Skyline.Upgrade.Ui;

namespace Skyline.Upgrade.Classes
{
    static class FormatHelper
    {
        /// <summary>
        /// Return a number of bytes as a descriptive string
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string FormatBytes(this long bytes)
        {
            try
            {
                string[] Suffix = { "GB", "MB", "KB", "Bytes" };
                // Starts at 1024^3 and divides by 1024 on each pass, so 1536 fails the GB and MB
                // tests and then gives 1536/1024 = "1.5 KB".
                long PowerOf1024 = (long)Math.Pow(1024, Suffix.Length - 1);

                foreach (string s in Suffix)
                {
                    if (bytes >= PowerOf1024)
                        return string.Format("{0:##.##} {1}", decimal.Divide(bytes, PowerOf1024), s);
                    PowerOf1024 /= 1024;
                }

                // Reached only for zero or negative counts.
                return "0 Bytes";
            }
            catch (Exception ex)
            {
                FileHelper.LogErrorMessage(DateTime.Now + " " + ex.Message, FormMain.ErrorPath);
                return "0 Bytes";
            }
        }
    }
}
