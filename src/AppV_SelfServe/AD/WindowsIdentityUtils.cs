/*
 * Captures the Windows identity of the running process in a public field, leaving it null if
 * GetCurrent throws.
 */
using System.Security.Principal;

namespace AppV_SelfServe.AD
{
    public class WindowsIdentityUtils
    {
        public WindowsIdentity UserIdentity;
        public WindowsIdentityUtils()
        {
            try
            {
                UserIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
            }
            catch { }
        }
    }
}
