/*
 * Pairs a session number with a directory computer account as plain fields.
 */
using System.DirectoryServices.AccountManagement;

namespace AppV_SelfService {
    public class LogonData {
        public int SessionId;
        public ComputerPrincipal CurrentMachineWindowsIdentity;
    }
}
