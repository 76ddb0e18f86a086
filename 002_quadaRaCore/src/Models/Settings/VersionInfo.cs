/*
 * Records a build version string and a store version string, compares them by value and parses the
 * store string into a System.Version.
 */
using System;
namespace quadaRa.Core.Models.Settings
{
    public class VersionInfo
    {
        public VersionInfo()
		{
		}

		public VersionInfo(string buildVersion, string storeVersion)
        {
            BuildVersion = buildVersion;
            StoreVersion = storeVersion;
        }

        public string BuildVersion { get; set; }
        public string StoreVersion { get; set; }

        public Version GetVersion()
        {
            // Parses strings such as "2.1.0"; a null or badly formed StoreVersion makes the
            // Version constructor throw.
            return new Version(StoreVersion);
        }

        public override bool Equals(object obj)
        {
            var vObj = obj as VersionInfo;
            if (vObj != null)
            {
                return BuildVersion == vObj.BuildVersion && StoreVersion == vObj.StoreVersion;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Equal instances join to the same string, so their hashes agree with Equals.
            return (BuildVersion + StoreVersion).GetHashCode();
        }
    }
}
