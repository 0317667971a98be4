using System;
using System.Collections.Generic;
using System.Management.Automation.Runspaces;

//  Lets us do a fast turn around using the AppV 5.1 shell and values available on the client 
//  Its a trivial check for is this package globally deployed or internally, is it there, if so see
//  if there is a matching appv file next to it.  If there is a matching dynamic config file.
//  With that and the premise that one virtual machine is created, we can detect many
//  package details
//
namespace AppV_SelfService
{
    /// <summary>
    /// Packages known to the local App-V client, read with Get-AppvClientPackage -All in a fresh
    /// PowerShell runspace.
    /// </summary>
    public class List_Client_Pkgs
    {
        public List<PkgItem> pList = new List<PkgItem>();

        public string TheCommand = "";
        public string TheResult = "";

        //
        //  Constructor to get the list.
        //
        // First section is debug, the rest are temporary values being passed in to set up the
        // system to do the work.
        public List_Client_Pkgs(int SessionId)
        {
            // The success flag is not kept here. TheResult carries either the package count or the
            // error message.
            GetCollection(SessionId);
        }

        //  Should only be called once during initial Get-AppVClientPackage -all
        //  call.
        //  
        public bool GetCollection(int SessionId)
        {
            bool bRetVal = true;

            // assume failures or something new to record.
            pList.Clear();

            // pList was cleared above, so after a failure it holds only items read before the
            // exception, never entries from an earlier call.
            try
            {
                AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.ComplexDebugging, AppVSelfService.PrintSessionId(SessionId) + " Begin Client Collection");
                using Runspace space = System.Management.Automation.Runspaces.RunspaceFactory.CreateRunspace();
                space.Open();

                using System.Management.Automation.Runspaces.Pipeline pipeline1 = space.CreatePipeline();

                Command cmd = new Command("Get-AppvClientPackage");
                // Parameters[0] below relies on this being the first and only parameter.
                cmd.Parameters.Add("-All");
                pipeline1.Commands.Add(cmd);

                // for User Interface Updates
                TheCommand = "" + cmd.CommandText + " " + cmd.Parameters[0].Name;

                AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.verbose_commandprogress, AppVSelfService.PrintSessionId(SessionId) + " run " + TheCommand);

                System.Collections.ObjectModel.Collection<System.Management.Automation.PSObject> output1 = pipeline1.Invoke();

                AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.ComplexDebugging, AppVSelfService.PrintSessionId(SessionId) + " DetermineIfPkgDeployed_ViaPS:  num results=" + output1.Count.ToString());

                TheResult = output1.Count.ToString() + " Packages returned.";

                foreach (System.Management.Automation.PSObject packageInfo1 in output1)
                {
                    AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.verbose_commandprogress, AppVSelfService.PrintSessionId(SessionId) + " Client Pkg Item read");

                    // The four members read next have no inner try. If one is missing or null, the
                    // loop ends in the outer catch and the remaining packages are not read.
                    PkgItem item = new PkgItem();

                    // these are always available on all AppV versions 5.x

                    item.Name = (packageInfo1.Members["Name"].Value).ToString();
                    item.PackageId = (packageInfo1.Members["PackageId"].Value).ToString();
                    item.VersionId = (packageInfo1.Members["VersionId"].Value).ToString();
                    item.Version = (packageInfo1.Members["Version"].Value).ToString();

                    //  as of AppV 5.1 we MIGHT have these, so we have to include the option they may not be there at all

                    try
                    {
                        // Each optional member has its own try, so a missing one only leaves that
                        // field at its default (false or 0) and the rest still load.
                        item.IsPublishedToUser = Convert.ToBoolean(packageInfo1.Members["IsPublishedToUser"].Value);
                    }
                    catch { }

                    try
                    {
                        item.IsPublishedGlobally = Convert.ToBoolean(packageInfo1.Members["IsPublishedGlobally"].Value);
                    }
                    catch { }
                    try
                    {
                        item.InUse = Convert.ToBoolean(packageInfo1.Members["InUse"].Value);
                    }
                    catch { }

                    try
                    {
                        // Convert.ToUInt32 throws for negative values or values over 4294967295.
                        // PackageSize then stays 0.
                        item.PackageSize = Convert.ToUInt32(packageInfo1.Members["PackageSize"].Value);
                    }
                    catch { }

                    try
                    {
                        item.PercentLoaded = Convert.ToUInt32(packageInfo1.Members["PercentLoaded"].Value);
                    }
                    catch { }

                    try
                    {
                        item.IsLoading = Convert.ToBoolean(packageInfo1.Members["IsLoading"].Value);
                    }
                    catch { }

                    try
                    {
                        item.HasAssetIntelligence = Convert.ToBoolean(packageInfo1.Members["HasAssetIntelligence"].Value);
                    }
                    catch { }

                    try
                    {
                        item.UNCPath = (packageInfo1.Members["Path"].Value).ToString();
                    }
                    catch 
                    {
                        // An absent Path member gives an empty string rather than null.
                        item.UNCPath = "";
                    }

                    // if the above values were not available we can compute a few ourselves.

                    string state;
                    // PubState is always two characters: "U" or a space, then "G" or a space. User
                    // only gives "U ", global only " G", and neither gives two spaces.
                    if (item.IsPublishedToUser)
                    {
                        state = "U";
                    }
                    else
                    {
                        state = " ";
                    }
                    if (item.IsPublishedGlobally)
                    {
                        state += "G";
                    }
                    else
                    {
                        state += " ";
                    }
                    item.PubState = state;

                    // well known locations of AppV config or AppG files do exist so these are always available if needed
                    try
                    {
                        object commandoutput = packageInfo1.Methods["GetDynamicDeploymentConfigurationPath"].Invoke();
                        item.Cached_DeploymentCfgFileName = commandoutput.ToString();
                    }
                    catch { }
                    try
                    {
                        // The true call fills the _Global field and the false call the _User
                        // field. If either call fails, that path stays unset.
                        object commandoutput = packageInfo1.Methods["GetDynamicUserConfigurationPath"].Invoke(true);
                        item.Cached_UserCfgFileName_Global = commandoutput.ToString();
                    }
                    catch { }
                    try
                    {
                        object commandoutput = packageInfo1.Methods["GetDynamicUserConfigurationPath"].Invoke(false);
                        item.Cached_UserCfgFileName_User = commandoutput.ToString();
                    }
                    catch { }

                    item.IsAtClient = true;
                    // Content store and connection group membership cannot be known from the
                    // client query, so both stay false here.
                    item.IsInContentStore = false;      // calculated per UNC share scan only.
                    item.IsInAnyConnGroup = false;      // We may not know this but what the heck.     Leave false!

                    // we pickup even packages with foreign filenames.
                    pList.Add(item);

                    // Level 5 is hard-coded between Debugging and comparelogic, so this is written
                    // only when EventLogLevel is 5 or higher.
                    AppVSelfService.DumpToEventLog(5, "Client  Pkg Item added to list " + item.Name + " Version " + item.Version);
                }
            }
            catch (Exception e)
            {
                // The count message is replaced by the error text, so the caller sees why the list
                // is short.
                AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.StateDumps, "ClientPkg ERROR = " + e.Message);
                TheResult = e.Message;
                bRetVal = false;
            }

            return bRetVal;
        }
    }
}
