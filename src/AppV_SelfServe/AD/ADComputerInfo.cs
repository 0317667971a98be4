/*
 * Copies a fixed set of attributes of a directory computer entry into strings at construction and
 * exposes each through a getter method. Every attribute is read in its own try block. A missing
 * attribute has a null Value, which throws on ToString, so only that field keeps its empty-string
 * default while the others still load. The objectSid byte array is turned into its S-1-... text
 * form through SecurityIdentifier. The entry is read only in the constructor, so later changes to
 * it are not seen.
 */
using System;
using System.DirectoryServices;
using System.Security.Principal;

namespace AppV_SelfServe.AD
{
    public class ADComputerInfo
    {
        private String _samAccountName = "";
        private String _displayName = "";
        private String _name = "";
        private String _dNSHostName = "";
        private String _operatingSystem = "";
        private String _operatingSystemServicePack = "";
        private String _sid = "";

        public ADComputerInfo(DirectoryEntry objUserEntry)
        {

            // samAccountName
            try
            {

                _samAccountName = objUserEntry.Properties["samAccountName"].Value.ToString();

            }
            catch { }

            // displayName
            try
            {

                _displayName = objUserEntry.Properties["displayName"].Value.ToString();
            }
            catch { }

            // dNSHostName
            try
            {

                _dNSHostName = objUserEntry.Properties["dNSHostName"].Value.ToString();
            }
            catch { }

            try
            {

                _name = objUserEntry.Properties["name"].Value.ToString();
            }
            catch { }

            try
            {

                _operatingSystem = objUserEntry.Properties["operatingSystem"].Value.ToString();
            }
            catch { }

            try
            {

                // The attribute name is spelled with a capital O here, but directory attribute
                // names match case-insensitively, so this reads the same attribute as
                // operatingSystemServicePack.
                _operatingSystemServicePack = objUserEntry.Properties["OperatingSystemServicePack"].Value.ToString();
            }
            catch { }

            try
            {

                _sid = new SecurityIdentifier((byte[])objUserEntry.Properties["objectSid"].Value, 0).ToString();
            }
            catch { }

        }
        public String SamAccountName()
        {
            return _samAccountName;
        }

        public String DisplayName()
        {
            return _displayName;
        }

        public String dNSHostName()
        {
            return _dNSHostName;
        }

        public String name()
        {
            return _name;
        }

        public String OperatingSystem()
        {
            return _operatingSystem;
        }
        public String OperatingSystemServicePack()
        {
            return _operatingSystemServicePack;
        }
        public String Sid()
        {
            return _sid;
        }
    }
}
