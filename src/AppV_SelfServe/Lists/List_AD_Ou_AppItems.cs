/*
 * Splits the AD objects in adu.MyAppObjects into groups assigned to the current user or machine
 * and groups not assigned, recording each as an AD_Ou_AppItem with the group's cn and two flags.
 * For every object the user is tested by direct membership, then through each group in the user's
 * Windows token; the machine is tested directly, then through
 * MainWindow.MachinesGroupsPrincipalList. All lookups share one domain PrincipalContext built from
 * the user's name. An error on one object is logged and that object lands in neither list.
 */
using AppV_SelfServe.Classes;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;

namespace AppV_SelfServe.Lists
{
	public class List_AD_Ou_AppItems
	{
		public List<AD_Ou_AppItem> itemsAssigned = new List<AD_Ou_AppItem>();

		public List<AD_Ou_AppItem> itemsNotAssigned = new List<AD_Ou_AppItem>();

		public List_AD_Ou_AppItems(AD.ADUtils adu, ComputerPrincipal CurrentMachineWindowsIdentity, WindowsIdentity CurrentUserWindowsIdentity, int DebugLevel)
		{
			itemsAssigned.Clear();
			itemsNotAssigned.Clear();
			if (adu.MyAppObjects != null && adu.MyAppObjects.Count > 0)
			{
				MainWindow.DumpToEventlog(7, "BACKGROUNDAD: APPITEMS start");
				string domainName = CurrentUserWindowsIdentity.Name.Substring(0, CurrentUserWindowsIdentity.Name.IndexOf('\\'));
				using PrincipalContext pContext = new PrincipalContext(ContextType.Domain, domainName);
				MainWindow.DumpToEventlog(7, "BACKGROUNDAD: APPITEMS PrincipalContext");
				using UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(pContext, CurrentUserWindowsIdentity.Name);
				MainWindow.DumpToEventlog(7, "BACKGROUNDAD: APPITEMS UserPrincipal");
				for (int i = 0; i < adu.MyAppObjects.Count; i++)
				{
					try
					{
						MainWindow.DumpToEventlog(7, "Check1");
						using DirectoryEntry groupEntry = adu.MyAppObjects[i].GetDirectoryEntry();
						MainWindow.DumpToEventlog(7, "Check2");
						object groupName = groupEntry.InvokeGet("cn");
						MainWindow.DumpToEventlog(8, "Checking AD Group " + groupName.ToString());
						byte[] sid = (byte[])groupEntry.InvokeGet("objectsid");
						// The SID string only feeds the miss-log messages below.
						string groupSid = adu.AsSidString(sid);
						bool assignedToUser = false;
						bool assignedToMachine = false;
						// With no user principal found, the user flag stays false and only the
						// machine checks decide.
						if (userPrincipal != null)
						{
							if (userPrincipal.IsMemberOf(pContext, IdentityType.Name, groupName.ToString()))
							{
								MainWindow.DumpToEventlog(8, "Direct Match on User");
								assignedToUser = true;
							}
							else
							{
								// Checks each token group SID one level up: a token group that is
								// itself a member of the target group counts, and lookup errors
								// for a single SID are skipped.
								for (int j = 0; j < CurrentUserWindowsIdentity.Groups.Count; j++)
								{
									try
									{
										using GroupPrincipal groupPrincipal = GroupPrincipal.FindByIdentity(pContext, IdentityType.Sid, CurrentUserWindowsIdentity.Groups[j].ToString());
										if (groupPrincipal != null)
										{
											if (groupPrincipal.IsMemberOf(pContext, IdentityType.Name, groupName.ToString()))
											{
												MainWindow.DumpToEventlog(8, "InDirect match on User");
												assignedToUser = true;
												break;
											}
											MainWindow.DumpToEventlog(58, "Not InDirect match on User: " + groupSid + " vs " + CurrentUserWindowsIdentity.Groups[j] + " = " + groupPrincipal.Name);
										}
										else
										{
											MainWindow.DumpToEventlog(58, "Not InDirect match on User: " + groupSid + " vs " + CurrentUserWindowsIdentity.Groups[j]);
										}
									}
									catch
									{
									}
								}
							}
						}
						if (CurrentMachineWindowsIdentity.IsMemberOf(pContext, IdentityType.Name, groupName.ToString()))
						{
							MainWindow.DumpToEventlog(8, "Direct match on machine");
							assignedToMachine = true;
						}
						else
						{
							foreach (Principal machinesGroupsPrincipal in MainWindow.MachinesGroupsPrincipalList)
							{
								if (machinesGroupsPrincipal.IsMemberOf(pContext, IdentityType.Name, groupName.ToString()))
								{
									MainWindow.DumpToEventlog(8, "InDirect match on machine");
									assignedToMachine = true;
									break;
								}
								MainWindow.DumpToEventlog(58, "Not InDirect match on machine: " + groupSid + " vs " + machinesGroupsPrincipal.Name);
							}
						}
						// Assigned means either flag is true; both flags are stored so callers can
						// tell user from machine assignment.
						if (!(assignedToUser || assignedToMachine))
						{
							itemsNotAssigned.Add(new AD_Ou_AppItem(groupName.ToString(), assignedToUser, assignedToMachine));
						}
						else
						{
							itemsAssigned.Add(new AD_Ou_AppItem(groupName.ToString(), assignedToUser, assignedToMachine));
						}
					}
					catch (Exception ex)
					{
						// Any failure, such as a missing cn or objectsid, drops this object from
						// both lists and the loop moves on.
						MainWindow.DumpToEventlog(1, "AD error: " + ex.Message);
					}
				}
			}
		}
	}
}
