// Stand-in for the licensing library behind License.Status, which no registry serves here.
// It holds no key and so can verify no licence file: whatever file it is given, Licensed stays
// false and the file yields no licence data.
using System;
using System.Collections;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace License
{
    public static class Status
    {
        public static bool Licensed => false;

        public static bool Expired => false;

        public static bool HardwareNotMatched => false;

        public static bool Hardware_Lock_Enabled => false;

        public static DateTime Expiration_Date => DateTime.MinValue;

        public static Hashtable KeyValueList { get; } = new Hashtable();

        /// <summary>
        /// Without the key the licence file's signature can't be checked, so nothing in it is
        /// taken: the licence stays unlicensed and empty.
        /// </summary>
        public static void LoadLicense(string licenseFile)
        {
        }

        /// <summary>
        /// A hash of the parts of this machine that the flags choose: machine name, processor
        /// count, operating system and user name.
        /// </summary>
        public static string GetHardwareID(bool machine, bool processors, bool operatingSystem, bool user)
        {
            var parts = new[]
            {
                machine ? Environment.MachineName : null,
                processors ? Environment.ProcessorCount.ToString() : null,
                operatingSystem ? Environment.OSVersion.VersionString : null,
                user ? Environment.UserName : null
            };
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("|", parts.Where(p => p != null))));
            return Convert.ToHexString(hash, 0, 10);
        }
    }
}
