using System;
using System.Security.Cryptography;
using System.Text;

namespace Skyline.Upgrade.Classes
{
    class EncryptionHelper
    {
        /// <summary>
        /// Returns the upgrade PIN issued for a machine: a one-way hash of its name, so the PIN of
        /// one server cannot be worked back from another's.
        /// </summary>
        /// <param name="machineName"></param>
        /// <returns></returns>
        public static string ValidatePin(string machineName)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(machineName.ToUpperInvariant()));
                return (BitConverter.ToUInt32(hash, 0) % 1000000).ToString("D6");
            }
        }
    }
}
