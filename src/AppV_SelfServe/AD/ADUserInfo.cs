/*
 * Holds a user's account name, display name, objectGUID bytes and primary group ID, and renders
 * the GUID in several forms. The values come either from a directory entry or directly from the
 * caller. The directory constructor reads each attribute in its own try block, so a missing one
 * leaves its field at the default: an empty string, 0, or a null GUID. The second constructor
 * leaves the primary group ID at 0. All the GUID methods read the same stored array. Only
 * GuidLDAPStringForm copes with a null array; the others need the 16-byte value.
 */
using System;
using System.DirectoryServices;
using System.Text;

namespace AppV_SelfServe.AD
{
    public class ADUserInfo
    {
        private byte[] _objectGuid;
        private int _primarygroupid = 0;
        private String _samAccountName = "";
        private String _displayName = "" ;

        public ADUserInfo(DirectoryEntry objUserEntry)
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

            // objectGUID
            try
            {

                _objectGuid = (byte[])objUserEntry.Properties["objectGUID"].Value;
            }
            catch { }

            // primaryGroupID
            try
            {

                // The cast needs a boxed int; any other stored type throws and is swallowed, which
                // keeps 0.
                _primarygroupid = (int)objUserEntry.Properties["primaryGroupID"].Value;
            }
            catch { }

        }
        public ADUserInfo(String SamAccountName, String DisplayName, byte[] ObjectGuid)
        {
            _samAccountName = SamAccountName;
            if (DisplayName != null) { _displayName = DisplayName; } else { _displayName = ""; }
            _objectGuid = ObjectGuid;

        }

        public String SamAccountName()
        {
            return _samAccountName;
        }

        public String DisplayName()
        {
            return _displayName;
        }

        // ByteArray corrected: the objectGUID as an array of bytes for comparison
        public Byte[] GuidLdapByteForm()
        {
            return _objectGuid;
        }

        // ByteArray corrected: the objectGUID as a printable hex string
        // Use this if the client does the parsing
        public String GuidLDAPStringForm()
        {
            StringBuilder strGuidStringBit = new StringBuilder();
            // A null GUID throws on Length and is caught here, so the result is an empty string.
            try
            {
                for (int i = 0; i < _objectGuid.Length; i++)
                {
                    // Each byte becomes a backslash and two uppercase hex digits, e.g. bytes
                    // 0x0A,0xFF give \0A\FF, which is the escaped form used to match a binary
                    // value in an LDAP filter.
                    strGuidStringBit.AppendFormat(@"\{0}", _objectGuid[i].ToString("X2"));
                }
            }
            catch { }

            return strGuidStringBit.ToString();
        }


        // ByteArray for SystemGuid like to have in Streaming Guide converted: the objectGUID as an array of bytes for comparison
        public Byte[] GuidSgByteForm()
        {
            Byte[] byteGuidStringBit = new byte[16];

            // Reverses bytes 0-3 and swaps bytes 4-5 and 6-7, leaving bytes 8-15 as they are. For
            // example, stored 00 01 02 03 04 05 06 07 08.. becomes 03 02 01 00 05 04 07 06 08...
            // This turns the little-endian first three fields of a GUID's binary form into its
            // text order. The fixed indexes need at least 8 bytes, and the 16-byte result allows
            // no more than 16.
            byteGuidStringBit[0] = _objectGuid[3];
            byteGuidStringBit[1] = _objectGuid[2];
            byteGuidStringBit[2] = _objectGuid[1];
            byteGuidStringBit[3] = _objectGuid[0];
            byteGuidStringBit[4] = _objectGuid[5];
            byteGuidStringBit[5] = _objectGuid[4];
            byteGuidStringBit[6] = _objectGuid[7];
            byteGuidStringBit[7] = _objectGuid[6];
            for (int i = 8; i < _objectGuid.Length; i++)
            {
                byteGuidStringBit[i] = _objectGuid[i];
            }

            return byteGuidStringBit;
        }

           // ByteArray corrected: the objectGUID as a printable hex string for a SystemGuid
        // Use this if the client does the parsing
        public String GuidSgStringForm()
        {
            StringBuilder strGuidStringBit = new StringBuilder();

            // Applies the same reordering as GuidSgByteForm, written in the backslash-hex form of
            // GuidLDAPStringForm; there is no try block, so a null GUID throws to the caller.
            strGuidStringBit.AppendFormat(@"\{0}", _objectGuid[3].ToString("X2"));
            strGuidStringBit.AppendFormat(@"\{0}", _objectGuid[2].ToString("X2"));
            strGuidStringBit.AppendFormat(@"\{0}", _objectGuid[1].ToString("X2"));
            strGuidStringBit.AppendFormat(@"\{0}", _objectGuid[0].ToString("X2"));

            strGuidStringBit.AppendFormat(@"\{0}", _objectGuid[5].ToString("X2"));
            strGuidStringBit.AppendFormat(@"\{0}", _objectGuid[4].ToString("X2"));

            strGuidStringBit.AppendFormat(@"\{0}", _objectGuid[7].ToString("X2"));
            strGuidStringBit.AppendFormat(@"\{0}", _objectGuid[6].ToString("X2"));

            for (int i = 8; i < _objectGuid.Length; i++)
            {
                strGuidStringBit.AppendFormat(@"\{0}", _objectGuid[i].ToString("X2"));
            }
            return strGuidStringBit.ToString();
        }

        public int PrimaryGroupID()
        {
            return _primarygroupid;
        }
             

    }


}
