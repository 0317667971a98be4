/*
 * Builds the package store lists and the client package list for the process's own session, then
 * prints each one. The single argument is passed unchanged to both store lists. The client list
 * takes only the session id, so it shows what the App-V client holds whatever the store contains.
 * The exit code is 2 for a wrong argument count and 0 otherwise.
 */
using System;
using System.Diagnostics;
using AppV_SelfService;

// Fills the session structures of AppV_SelfService for this process's own session and prints what each list holds.
// usage: SessionLists CONTENT_URI   (the package store: a web folder or a \\server\share)
namespace SessionLists
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Any count other than one prints the usage and builds no list.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: SessionLists CONTENT_URI");
                return 2;
            }

            LogonData logon = new LogonData();
            // The lists are built for the session that this program itself runs in.
            logon.SessionId = Process.GetCurrentProcess().SessionId;

            UserStructures session = new UserStructures();
            // EventLogLevel starts at StateDumps (1), so unless it is changed only messages of
            // level 1 or lower reach the event log.
            session.UNC_Packages = new List_UNC_Packages(logon.SessionId, args[0], AppVSelfService.EventLogLevel);
            session.UNC_ConnGroups = new List_UNC_ConnGroups(logon.SessionId, args[0], AppVSelfService.EventLogLevel);
            session.Client_Packages = new List_Client_Pkgs(logon.SessionId);

            Console.WriteLine(AppVSelfService.PrintSessionId(logon.SessionId) + " package store " + args[0]);
            Console.WriteLine("Package store: " + session.UNC_Packages.pList.Count.ToString() + " packages");
            foreach (PkgItemUNC u in session.UNC_Packages.pList)
            {
                Console.WriteLine("  " + u.PkgInternal_Name + " " + u.PkgInternal_Version + " " + u.UNC_Folder + "/" + u.AppV_Filename
                    + (u.DepCfg_Filename != null ? " +" + u.DepCfg_Filename : "") + (u.UserCfg_Filename != null ? " +" + u.UserCfg_Filename : "")
                    + (u.prerequisites_SequencedOnX64 ? " (x64)" : ""));
            }
            Console.WriteLine("Package store: " + session.UNC_ConnGroups.pList.Count.ToString() + " connection groups");
            // The group type lives in AppV_SelfServe, which is not among the usings, so it is
            // written with its namespace.
            foreach (AppV_SelfServe.ConnGroupUNC g in session.UNC_ConnGroups.pList)
            {
                Console.WriteLine("  " + g.DisplayName + " priority " + g.Priority + ", " + g.Packages.Count.ToString() + " packages");
            }
            // TheResult holds a count line such as "2 Packages returned." when collection
            // succeeds, or text naming the failing command when it fails.
            Console.WriteLine("Client: " + session.Client_Packages.TheCommand + ": " + session.Client_Packages.TheResult);
            foreach (PkgItem c in session.Client_Packages.pList)
            {
                // PubState has two characters, "U" or a space for user publishing and "G" or a
                // space for global publishing, so "U " means published to the user only.
                Console.WriteLine("  [" + c.PubState + "] " + c.Name + " " + c.Version);
            }
            return 0;
        }
    }
}
