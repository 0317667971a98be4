using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Principal;
using AppV_SelfServe.AD;
using AppV_SelfServe.Classes;

//
//  AD_Items - a fast and loose way to enumerate AD OU objects
//
namespace AppV_SelfService
{
    /// <summary>
    /// Sorts the application groups found in AD into those the current user or machine belongs to
    /// and those it does not.
    /// </summary>
    public class List_AD_Ou_AppItems
    {
        public List<AD_Ou_AppItem> itemsAssigned = new List<AD_Ou_AppItem>();
        public List<AD_Ou_AppItem> itemsNotAssigned = new List<AD_Ou_AppItem>();

        //
        //  Constructor to get the list.
        //
        // First section is debug, the rest are temporary values being passed in to set up the
        // system to do the work.
        public List_AD_Ou_AppItems(int SessionId, ADUtils adu,
                                                ComputerPrincipal CurrentMachineWindowsIdentity,
                                                WindowsIdentity CurrentUserWindowsIdentity,
                                                  int DebugLevel)
        {
            itemsAssigned.Clear();
            itemsNotAssigned.Clear();

            // With no ADUtils or no groups found, both lists stay empty.
            if (adu != null && adu.MyAppObjects != null && adu.MyAppObjects.Count > 0)
            {
                // pull all the current user identities once per pass to speed up tests for multiple apps.
                string UserDomainName = null;
                PrincipalContext SubscriberPrincipalContext = null;
                UserPrincipal CurrentUserPrincipal = null;
                // The user lookups are done once and reused for every group. With no user
                // identity, only machine membership can grant access.
                if (CurrentUserWindowsIdentity != null)
                {
                    UserDomainName = CurrentUserWindowsIdentity.Name.Substring(0, CurrentUserWindowsIdentity.Name.IndexOf('\\'));
                    SubscriberPrincipalContext = new PrincipalContext(ContextType.Domain, UserDomainName);
                    CurrentUserPrincipal = UserPrincipal.FindByIdentity(SubscriberPrincipalContext, CurrentUserWindowsIdentity.Name);
                }

                AppVSelfService.DumpToEventLog(5, AppVSelfService.PrintSessionId(SessionId) + " " + adu.MyAppObjects.Count.ToString() + " Package Groups found in AD to process.");
                if (CurrentUserWindowsIdentity != null)
                {
                    AppVSelfService.DumpToEventLog(5, AppVSelfService.PrintSessionId(SessionId) + " User is member of " + CurrentUserWindowsIdentity.Groups.Count.ToString() + " Groups.");
                }
                AppVSelfService.DumpToEventLog(5, AppVSelfService.PrintSessionId(SessionId) + " Machine is member of " + AppVSelfService.MachinesGroupsPrincipalList.Count<Principal>().ToString() + " Groups.");

                // Each group is checked on its own. An error on one group is logged and that group
                // goes into neither list.
                for (int i = 0; i < adu.MyAppObjects.Count; i++)
                {
                    // this is very heavy examination managed code routine, but is much better than the original.

                    bool UserAccess = false;
                    bool MachineAccess = false;
                    
                    try
                    {
                        AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.fun_with_fentavel, AppVSelfService.PrintSessionId(SessionId) + " object " + i.ToString() + " to be checked."); 

                        using DirectoryEntry groupEntry = adu.MyAppObjects[i].GetDirectoryEntry();

                        // this will be the only place we have a direct cross referenec for the GUID
                        // since we don't have much in the way of 4.5, we do this by hand.
                        object theName = groupEntry.InvokeGet("cn");
                        // The SID is read as bytes and turned into its string form so it can be
                        // compared with the token and machine group SIDs.
                        byte[] TheSidBytes = (byte[])groupEntry.InvokeGet("objectsid");
                       
                        // so we can reference it 
                        string theSID = adu.AsSidString(TheSidBytes);

                        //  Most important thing here isn't the direct name we force to match,  we have to match up the GUID group.
                        if (CurrentUserPrincipal != null)
                        {
                            AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.fun_with_fentavel, AppVSelfService.PrintSessionId(SessionId) + " check against user");

                            // The group name is tried first. Only if that fails are the user's
                            // token group SIDs searched.
                            if (CurrentUserPrincipal.IsMemberOf(SubscriberPrincipalContext, IdentityType.Name, theName.ToString()))
                            {
                                AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.fun_with_fentavel, AppVSelfService.PrintSessionId(SessionId) + " Direct Match on User ");

                                UserAccess = true;
                            }
                            else
                            {
                                //We have to match the GUID for a group to verify the user is assigned - just like the machines test
                                for (int j = 0; j < CurrentUserWindowsIdentity.Groups.Count; j++)
                                {
                                    // allow other type of validations to work here since we are able to do a specificatiion for computer or groups now in fixed test.
                                    if (theSID.Equals(CurrentUserWindowsIdentity.Groups[j].ToString()))
                                    {
                                        AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.fun_with_fentavel, AppVSelfService.PrintSessionId(SessionId) + " InDirect match on User");

                                        UserAccess = true;
                                        break;
                                    }
                                }
                            }
                        }

                        AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.fun_with_fentavel, AppVSelfService.PrintSessionId(SessionId) + " check against machine");

                        using PrincipalContext MachinePrincipalContext = new PrincipalContext(ContextType.Domain, adu.CurrentDomainName);

                        // The machine check always runs, even after a user match, so the item
                        // records both flags.
                        if (CurrentMachineWindowsIdentity.IsMemberOf(MachinePrincipalContext, IdentityType.Name, theName.ToString()))
                        {
                            AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.fun_with_fentavel, AppVSelfService.PrintSessionId(SessionId) + " Direct match on machine");
                            MachineAccess = true;
                        }
                        else
                        {
                            // there are often direclty the on the machine already.
                            foreach(Principal x in AppVSelfService.MachinesGroupsPrincipalList)
                            {
                                // This compares against the machine group list kept by
                                // AppVSelfService rather than querying AD again.
                                string currentSID = x.Sid.ToString();

                                if (theSID.Equals(currentSID))
                                {
                                    AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.fun_with_fentavel, AppVSelfService.PrintSessionId(SessionId) + " InDirect match on machine");

                                    MachineAccess = true;
                                    break;
                                }
                            }
                        }

                        if (UserAccess | MachineAccess)
                        {
                            // Either kind of membership makes the group assigned. Both flags are
                            // stored so callers can tell which one matched.
                            itemsAssigned.Add(new AD_Ou_AppItem(theName.ToString(), UserAccess, MachineAccess));
                        }
                        else
                        {
                            itemsNotAssigned.Add(new AD_Ou_AppItem(theName.ToString(), UserAccess, MachineAccess));
                        }
                    }
                    catch (System.Exception e)
                    {
                        AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.StateDumps, AppVSelfService.PrintSessionId(SessionId) + " AD error: " + e.Message);
                    }
                }
                // These are created once before the loop, so they are disposed only after every
                // group is checked.
                CurrentUserPrincipal?.Dispose();
                SubscriberPrincipalContext?.Dispose();
            }
        }
    }
    //namespace END
}
