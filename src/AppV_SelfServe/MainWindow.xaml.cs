/*
 * Drives a WPF self-service window that shows App-V packages and connection groups for the current
 * user and machine, and lets the user add, upgrade, unpublish or remove them. Each refresh pass
 * starts three background loaders: AD authorization, package store content and client state. Each
 * loader sets one of three ManualResetEvents when it finishes. A fourth worker waits on all three,
 * merges the results into package families with a bucket per version, groups connection group
 * versions, and then swaps the results into shared fields. Its completion rebinds the status
 * lists, and an icon worker then reads icons from the package files and rebuilds the two tree
 * views. Changes run as in-process PowerShell pipelines when R_AutoApply is set, and are otherwise
 * sent as caret-separated messages over a local named pipe, after which a new pass refreshes
 * everything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Security;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using System.Windows.Shapes;
using System.IO;
using System.Reflection;


using ICSharpCode.SharpZipLib.Zip;
using System.ComponentModel;
using System.IO.Pipes;






namespace AppV_SelfServe
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Machine group principals kept in a static list. BGAD_DoWork fills it only while it is
        /// empty, so once a lookup returns groups, later passes reuse the same list instead of
        /// querying AD again.
        /// </summary>
        static public List<Principal> MachinesGroupsPrincipalList = new List<Principal>();

        /// <summary>
        /// Becomes true once InitializeEventLogs has run, whether or not the source could be
        /// created, and is never set back to false. The source check is therefore attempted only
        /// once per process.
        /// </summary>
        private static bool EventLogCreationState = false;
        /// <summary>
        /// Source name used for every entry that DumpToEventlog writes.
        /// </summary>
        private static string eSource = "AppV-SelfServe";
        /// <summary>
        /// Name of the log that the source above is registered under when it has to be created.
        /// </summary>
        private static string eLog = "LorroTia";
        /// <summary>
        /// Built from the source and log names the first time the source is checked.
        /// </summary>
        private static EventSourceCreationData mySourceData;

        /// <summary>
        /// One worker per stage. Each RunBackground_ method creates a new instance unless the
        /// current worker is still busy, in which case the request is dropped without queuing.
        /// </summary>
        private BackgroundWorker BGIcon_BackgroundWorker;
        private BackgroundWorker BGRationalize_BackgroundWorker;
        private BackgroundWorker BGClient_BackgroundWorker;
        private BackgroundWorker BGAD_BackgroundWorker;
        private BackgroundWorker BGContent_BackgroundWorker;

        /// <summary>
        /// Static because the static DumpToEventlog reads R_EventLogLevel from it.
        /// InitializeFromRegistry must assign it before any logging call, since the level check
        /// sits outside DumpToEventlog's try block and would throw on null.
        /// </summary>
        public static Classes.ToolConfig M_Configuration;

        /// <summary>
        /// Identity of the signed-in user, set by InitialzeIdentity and passed to the AD item
        /// lookup in BGAD_DoWork.
        /// </summary>
        private System.Security.Principal.WindowsIdentity M_CurrentUserWindowsIdentity;
        /// <summary>
        /// The machine's AD principal. It is fetched by BGAD_DoWork only when R_UseAD is on and is
        /// used to look up machine group membership.
        /// </summary>
        private ComputerPrincipal M_CurrentMachineWindowsIdentity;
        /// <summary>
        /// Static copy of Environment.MachineName, set by InitialzeIdentity before the AD worker
        /// needs it.
        /// </summary>
        public static string M_CurrentMachineName;

        /// <summary>
        /// Records which of the three views the menu last selected. The view handlers set it
        /// together with grid visibility.
        /// </summary>
        private ViewModes ViewMode = ViewModes.ByStatus;

        /// <summary>
        /// AD helper, recreated on every AD pass for the configured OU. BGAD_RunWorkerCompleted
        /// reads its domain name and entry object for logging and label state.
        /// </summary>
        private AD.ADUtils M_adu;
        /// <summary>
        /// AD authorization items for the OU. BGAD_DoWork assigns them only when R_UseAD is on, so
        /// this stays null until such a pass has run, and RationalizeForByName checks for that.
        /// </summary>
        private Lists.List_AD_Ou_AppItems M_AD_Ou_AppItems;
        /// <summary>
        /// Store and client lists. The loader workers replace each of them with a fresh object on
        /// every pass, and the rationalize worker reads them only after all three loader events are
        /// set.
        /// </summary>
        private Lists.List_UNC_Packages M_UNC_Packages;
        private Lists.List_UNC_ConnGroups M_UNC_ConnGroups;
        private Lists.List_Client_Pkgs M_Client_Packages;
        private Lists.List_ClientConnGroups M_Client_ConnGroups;

        /// <summary>
        /// Layout state for the five status sections: a minimized flag and the current height.
        /// UpdateComponentHeights reads these, and they map in order to rows 0 to 4 of
        /// GridViewByStatus.
        /// </summary>
        private DisplayComponentSize Sz_Available = new DisplayComponentSize();
        private DisplayComponentSize Sz_Upgrade = new DisplayComponentSize();
        private DisplayComponentSize Sz_Current = new DisplayComponentSize();
        private DisplayComponentSize Sz_Unauthorized = new DisplayComponentSize();
        private DisplayComponentSize Sz_UnAvailable = new DisplayComponentSize();

        // if we are running on an x64 platform
        public bool IsThisAnX64OS = false;

        private Mutex Mutex_Rationalize = new Mutex();

        /// <summary>
        /// Package families and connection group families from the last completed rationalize pass.
        /// BGRationalize_DoWork replaces these references whole rather than editing them in place.
        /// </summary>
        Classes.SortedPkgFamilies M_PkgsSortedByName = new Classes.SortedPkgFamilies();
        Classes.SortedConnectionGroupFamilies M_ConnectionGroupsSortedByName = new Classes.SortedConnectionGroupFamilies();

        /// <summary>
        /// Bucketed display items, one collection per status list. Each pass replaces them with new
        /// collection instances, so the list controls must be rebound to them (see
        /// RationalizeDisplayByStatus); change notifications on the old instances would not reach
        /// them.
        /// </summary>
        public ObservableCollection<Classes.PkgFamilyDisplayItem> M_fAvailablePackages = new ObservableCollection<Classes.PkgFamilyDisplayItem>();
        public ObservableCollection<Classes.PkgFamilyDisplayItem> M_fUpgradablePackages = new ObservableCollection<Classes.PkgFamilyDisplayItem>();
        public ObservableCollection<Classes.PkgFamilyDisplayItem> M_fCurrentPackages = new ObservableCollection<Classes.PkgFamilyDisplayItem>();
        public ObservableCollection<Classes.PkgFamilyDisplayItem> M_fUnauthorizedPackages = new ObservableCollection<Classes.PkgFamilyDisplayItem>();
        public ObservableCollection<Classes.PkgFamilyDisplayItem> M_fUnavailablePackages = new ObservableCollection<Classes.PkgFamilyDisplayItem>();

        /// <summary>
        /// Read-only accessors that return whichever collection instance is current. The rebinding
        /// code reads them after every pass to pick up the new instances.
        /// </summary>
        public ObservableCollection<Classes.PkgFamilyDisplayItem> _fAvailablePackages
        {
            get { return M_fAvailablePackages; }
        }
        public ObservableCollection<Classes.PkgFamilyDisplayItem> _fUpgradablePackages
        {
            get { return M_fUpgradablePackages; }
        }
        public ObservableCollection<Classes.PkgFamilyDisplayItem> _fCurrentPackages
        {
            get { return M_fCurrentPackages; }
        }
        public ObservableCollection<Classes.PkgFamilyDisplayItem> _fUnauthorizedPackages
        {
            get { return M_fUnauthorizedPackages; }
        }
        public ObservableCollection<Classes.PkgFamilyDisplayItem> _fUnavailablePackages
        {
            get { return M_fUnavailablePackages; }
        }

        /// <summary>
        /// Completion signals for the three loaders. Index 0 is set by the AD worker, 1 by the
        /// package store worker and 2 by the client worker. RunAPass resets all three, and
        /// BGRationalize_DoWork blocks until every one is set.
        /// </summary>
        public ManualResetEvent[] RemediationWaitFors = { new ManualResetEvent(false), new ManualResetEvent(false), new ManualResetEvent(false) };

        /// <summary>
        /// Adds and enables, or only enables, a connection group in the global or user scope. With
        /// R_AutoApply set it runs the App-V cmdlets in a local runspace; otherwise it passes the
        /// request to the service through ProcessPipeCommunication. Any exception is logged at
        /// level 1 and swallowed, so the caller gets no signal that the group was not applied.
        /// </summary>
        private void AddConnGroup(string SharePath, bool enableonly, string GroupID, string GroupVersionId, bool asGlobal)
        {
            string cmd1 = "";
            string cmd2 = "";
            string estr = "";
            try
            {
                // In-process route. The using declarations below dispose the runspace and pipeline
                // when this if block ends, after the results have been read.
                if (M_Configuration.R_AutoApply)
                {
                  
                    using Runspace rspace = RunspaceFactory.CreateRunspace();
                    rspace.Open();

                    using Pipeline pipeline = rspace.CreatePipeline();

                    Command cmdPs1;
                    // A group that only needs enabling is looked up with -All by GroupId and
                    // VersionId, so its object can be piped into the enable step. Otherwise the
                    // group is added from its file path, and the newly added group object flows on
                    // to the next command instead.
                    if (!enableonly)
                    {
                        cmdPs1 = new Command("Add-AppvClientConnectionGroup");
                        cmdPs1.Parameters.Add("Path", SharePath);
                    }
                    else
                    {
                        cmdPs1 = new Command("Get-AppVClientConnectionGroup");
                        cmdPs1.Parameters.Add("All");
                        cmdPs1.Parameters.Add("GroupId", GroupID);
                        cmdPs1.Parameters.Add("VersionId", GroupVersionId);

                    }

                    pipeline.Commands.Add(cmdPs1);
                    // cmd1 is only a readable copy of the command for the log and is never
                    // executed. Each parameter is appended as a dash, its name, a space and its
                    // value.
                    cmd1 = cmdPs1.CommandText;


                    foreach (CommandParameter cp in cmdPs1.Parameters)
                    {
                        cmd1 += " -" + cp.Name + " " + cp.Value;
                    }

                    // Enable connection group
                    DumpToEventlog(5, "cmd1 created " + cmd1);
                    // Enable-AppvClientConnectionGroup receives the group object from the previous
                    // command through the pipeline, so it takes no id parameters. -Global is the
                    // only scope switch passed here.
                    Command cmdPs2 = new Command("enable-AppvClientConnectionGroup");
                    if (asGlobal)
                    {
                        cmdPs2.Parameters.Add("Global");
                    }
                    pipeline.Commands.Add(cmdPs2);
                    cmd2 = cmdPs2.CommandText;
                    // The logged text is built by hand, so it must be kept in step with the
                    // parameters added just above.
                    if (asGlobal)
                    {
                        cmd2 += " -Global";
                    }
                    DumpToEventlog(5, "cmd2 created " + cmd2);

                    // Return the output from the command(s) to the monitor.
                    Command cmdPs3 = new Command("out-default");
                    // Merge the error stream with the output stream
                    // so error messages will also be displayed by Out-Default
                    cmdPs3.MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
                    // Out-Default closes the pipeline. Because the error stream is merged into
                    // output, error records from the earlier cmdlets pass through it as well.
                    pipeline.Commands.Add(cmdPs3);

                    // Invoke everything we've assembled in the pipeline
                    Collection<PSObject> results = pipeline.Invoke();

                    DumpToEventlog(5, "DetermineIfAddEnabled_Worked_ViaPS:  num results=" + results.Count.ToString());
                    // HadErrors chooses between two kinds of logging. Either the error reader is
                    // drained until EndOfPipeline and each record is logged at level 1, or each
                    // result object is logged at level 6. Only one of the two is written.
                    if (pipeline.HadErrors)
                    {
                        while (pipeline.Error.EndOfPipeline == false)
                        {
                            PSObject test = pipeline.Error.Read() as PSObject;
                            if (test != null)
                            {
                                DumpToEventlog(1, "AddConnGroup Error Result=" + test.ToString());
                            }
                        }
                    }
                    else
                    {
                        foreach (PSObject st in results)
                        {
                            DumpToEventlog(6, "Result=" + st.ToString());
                        }
                    }
                }
                else
                {
                    // Service route. The message is a verb, then M when asGlobal or U otherwise,
                    // then caret-separated fields. For example, a global request for file F with
                    // ids G and V gives CGADDM^F^G^V. ProcessPipeCommunication adds the session id
                    // in front later.
                    string x = "CGADD";
                    if (asGlobal)
                    {
                        x += "M^";
                    }
                    else
                    {
                        x += "U^";
                    }
                    string messageS = x + SharePath + "^" + GroupID + "^" + GroupVersionId;
                    // The optional fifth field tells the service to enable a group already present
                    // instead of adding it, mirroring the enableonly branch of the in-process
                    // route.
                    if (enableonly)
                    {
                        messageS += "^ENABLEONLY";
                    }
                    ProcessPipeCommunication(messageS);
                }
            }
            catch (Exception e)
            {
                // The message text is logged and the exception goes no further; the caller
                // continues as if the call had completed.
                estr = "ERROR in AddConnGroup: " + e.Message;
                DumpToEventlog(1, estr);
            }
        }

        /// <summary>
        /// Adds a package file from a store folder to the client and publishes it, either globally
        /// or to the current user. It uses the same two routes as AddConnGroup: an in-process
        /// cmdlet pipeline when R_AutoApply is set, or a pipe message to the service. PackageId and
        /// VersionId are used only in the pipe message. Exceptions are logged and swallowed.
        /// </summary>
        private void AddPackage(string Folder, string AppVFile, string PackageId, string VersionId, string DepConfigFile, string UserConfigFile, bool asGlobal)
        {

            string cmd1 = "";
            string cmd2 = "";
            string estr = "";


            try
            {


                if (M_Configuration.R_AutoApply)
                {

                    using Runspace rspace = RunspaceFactory.CreateRunspace();
                    rspace.Open();

                    using Pipeline pipeline = rspace.CreatePipeline();
                    

                    DumpToEventlog(5, "Pipeline created for " + Folder + "\\" + AppVFile);

                    Command cmdPs1 = new Command("Add-AppvClientPackage");
                    cmdPs1.Parameters.Add("Path", Folder + "\\" + AppVFile);
                    // The dynamic deployment configuration is optional, and a null or empty
                    // DepConfigFile leaves it out. Every path here is the folder and the file name
                    // joined with a backslash.
                    if (DepConfigFile != null && DepConfigFile.Length > 0) // we do have a dependency config
                    {
                        cmdPs1.Parameters.Add("DynamicDeploymentConfiguration", Folder + "\\" + DepConfigFile);

                    }

                    pipeline.Commands.Add(cmdPs1);
                    // This is the text form of the command for the log only. It repeats the
                    // optional configuration test so that the text matches what was actually
                    // added.
                    cmd1 = cmdPs1.CommandText + " -Path " + Folder + "\\" + AppVFile;
                    if (DepConfigFile != null && DepConfigFile.Length > 0) // we do have a dependency config
                    {
                        cmd1 = cmd1 + " -DynamicDeploymentConfiguration "+ Folder + "\\" + DepConfigFile;

                    }


                    DumpToEventlog(5, "cmd1 created " + cmd1);


                    // Publish-AppvClientPackage receives the package object produced by
                    // Add-AppvClientPackage through the pipeline. -Global and the user
                    // configuration path never both apply: a global publish skips UserConfigFile
                    // even when one is given.
                    Command cmdPs2 = new Command("Publish-AppvClientPackage");
                    if (asGlobal)
                    {
                        cmdPs2.Parameters.Add("Global");
                    }
                    else if (UserConfigFile != null && UserConfigFile.Length > 0)
                    {
                        cmdPs2.Parameters.Add("DynamicUserConfigurationPath", Folder + "\\" + UserConfigFile);
                    }
                    pipeline.Commands.Add(cmdPs2);
                    cmd2 = cmdPs2.CommandText;
                    if (asGlobal)
                    {
                        cmd2 += " -Global";
                    }
                    else if (UserConfigFile != null && UserConfigFile.Length > 0)
                    {
                        cmd2 = cmd2 + " -DynamicUserConfigurationPath " + Folder + "\\" + UserConfigFile;

                    }
                    DumpToEventlog(5, "cmd2 created " + cmd2);

                    // Return the output from the command(s) to the monitor.
                    Command cmdPs3 = new Command("out-default");
                    // Merge the error stream with the output stream
                    cmdPs3.MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
                    pipeline.Commands.Add(cmdPs3);

                    // Invoke everything we've assembled in the pipeline
                    Collection<PSObject> results = pipeline.Invoke();

                    DumpToEventlog(5, "DetermineIfAddPublish_Worked_ViaPS:  num results=" + results.Count.ToString());
                    // Same reporting as AddConnGroup: either errors at level 1 or each result at
                    // level 6, never both.
                    if (pipeline.HadErrors)
                    {
                        while (pipeline.Error.EndOfPipeline == false)
                        {
                            PSObject test = pipeline.Error.Read() as PSObject;
                            if (test != null)
                            {
                                DumpToEventlog(1, "AddPackage Error Result=" + test.ToString());
                            }
                        }
                    }
                    else
                    {
                        foreach (PSObject st in results)
                        {
                            DumpToEventlog(6, "Result=" + st.ToString());
                        }
                    }

                }
                else
                {
                    // Message layout: ADD plus M or U, then folder, file, package id, version id,
                    // deployment config and user config, separated by carets. A null file name
                    // concatenates as an empty string, so the field count stays the same. For
                    // example, a user add with no configs ends in two carets with nothing after
                    // them.
                    string x = "ADD";
                    if (asGlobal)
                    {
                        x += "M^";
                    }
                    else
                    {
                        x += "U^";
                    }
                    string messageS = x + Folder + "^" + AppVFile + "^" + PackageId + "^" + VersionId + "^" + DepConfigFile + "^" + UserConfigFile;
                    ProcessPipeCommunication(messageS);
                }



            }
            catch (Exception e)
            {
                estr = "ERROR in AddPackage: " + e.Message;
                DumpToEventlog(1, estr);
            }


        }

        /// <summary>
        /// Puts one double quote before and one after the input; any quotes already inside the
        /// input are left as they are.
        /// </summary>
        public string EncaseInQuotes(string input)
        {
            return "\"" + input + "\"";
        }

        /// <summary>
        /// Starts the icon worker unless one is already running. It is started from
        /// BGRationalize_RunWorkerCompleted, so it always sees the families and lists of the pass
        /// that just finished. It reports progress once, with 100, to a handler that does nothing
        /// with it.
        /// </summary>
        private void RunBackground_Icon()
        {
            if (BGIcon_BackgroundWorker == null)
            {
                BGIcon_BackgroundWorker = new BackgroundWorker();
            }
            else
            {
                if (BGIcon_BackgroundWorker.IsBusy == true)
                {
                    return;
                }
            }
                
            BGIcon_BackgroundWorker = new BackgroundWorker();
            BGIcon_BackgroundWorker.WorkerSupportsCancellation = false;
            BGIcon_BackgroundWorker.WorkerReportsProgress = true;

            BGIcon_BackgroundWorker.DoWork += new DoWorkEventHandler(BGIcon_DoWork);
            BGIcon_BackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(BGIcon_ProgressChanged);
            BGIcon_BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BGIcon_RunWorkerCompleted);

            BGIcon_BackgroundWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Runs off the UI thread and only sets IconImageSource on families, display items and
        /// store items. The list controls are refreshed afterwards in BGIcon_RunWorkerCompleted.
        /// </summary>
        private void BGIcon_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            foreach (Classes.PkgFamily pFamily in M_PkgsSortedByName.PkgFamiles)
            {
                if (pFamily.IconImageSource != null) continue;
                // Versions are scanned from the last entry backwards, so a later version's icon is
                // preferred. The first version that yields an icon gives it to the version, its
                // store item and the whole family, and the scan of that family stops.
                for (int i = pFamily.PkgVersions.Count - 1; i >= 0; i--)
                {
                    Classes.PkgFamilyDisplayItem dspItem = pFamily.PkgVersions[i];
                    if (dspItem.IconImageSource != null) continue;
                    // Only versions that are in the package store and have a store item can be
                    // opened for an icon; client-only versions are skipped.
                    if (!dspItem.isInPackageStore) continue;
                    if (dspItem.uItem == null) continue;
                    ImageSource ICON = GetIconFromUNC(dspItem.uItem);
                    if (ICON != null)
                    {
                        dspItem.uItem.IconImageSource = ICON;
                        dspItem.IconImageSource = ICON;
                        pFamily.IconImageSource = ICON;
                        break;
                    }
                }
            }

            // Items in the status lists then get icons by display name through GetUncIcon. The
            // unauthorized list is not visited by these loops.
            foreach (Classes.PkgFamilyDisplayItem dspItem in M_fAvailablePackages)
            {
                GetUncIcon(dspItem);
            }
            foreach (Classes.PkgFamilyDisplayItem dspItem in M_fUpgradablePackages)
            {
                GetUncIcon(dspItem);
            }
            foreach (Classes.PkgFamilyDisplayItem dspItem in M_fCurrentPackages)
            {
                GetUncIcon(dspItem);
            }
            foreach (Classes.PkgFamilyDisplayItem dspItem in M_fUnavailablePackages)
            {
                GetUncIcon(dspItem);
            }
            // The single progress report; the family and list loops above have all finished by
            // this point.
            worker.ReportProgress(100);
        }


        /// <summary>
        /// Gives a display item an icon. It first tries the newest store item with the same name,
        /// and otherwise borrows the icon of a family with that name that already has one. A
        /// missing store item is harmless, because GetIconFromUNC returns null for a null argument.
        /// </summary>
        private void GetUncIcon(Classes.PkgFamilyDisplayItem dspItem)
        {
            if (dspItem.IconImageSource != null) return;
            Classes.PkgItemUNC UNC_item = FindNewest_UncItemByName(dspItem.DisplayName);
            ImageSource ICON = GetIconFromUNC(UNC_item);
            if (ICON != null)
            {
                UNC_item.IconImageSource = ICON;
                dspItem.IconImageSource =ICON;
                return;
            }

            // Fallback to family icons. Every matching family with an icon overwrites the item's
            // icon, so if names repeat, the last match wins.
            foreach (Classes.PkgFamily pFamily in M_PkgsSortedByName.PkgFamiles)
            {
                if (pFamily.IconImageSource != null && pFamily.PkgName.Equals(dspItem.DisplayName))
                {
                    dspItem.IconImageSource = pFamily.IconImageSource;
                }
            }
        }


        /// <summary>
        /// Returns the store item's cached icon, or decodes one from the package file, which is
        /// opened as a zip archive, reading the entry named by the first element of Icons. Any
        /// failure (missing file, missing entry or an icon that cannot be decoded) is swallowed and
        /// yields null, so callers simply try another source.
        /// </summary>
        public ImageSource GetIconFromUNC(Classes.PkgItemUNC uncItem)
        {
            ImageSource tImageSource = null;
            try
            {
                if (uncItem != null)
                {
                    // A cached icon is reused as it is. The archive is opened only when no icon is
                    // cached and the item lists at least one icon entry.
                    if (uncItem.IconImageSource == null)
                    {
                        //try to go and get icon here
                        if (uncItem.Icons.Count > 0)
                        {
                            using (ZipFile zipFile = new ZipFile(uncItem.UNC_Folder + "\\" + uncItem.AppV_Filename))
                            {
                                try
                                {
                                    ZipEntry manifest = zipFile.GetEntry(uncItem.Icons[0]);
                                    // An entry stored with a compression method the library cannot
                                    // read is skipped, and the result stays null.
                                    if (manifest.IsCompressionMethodSupported())
                                    {
                                        using (var stream = zipFile.GetInputStream(manifest))
                                        {
                                            // BitmapCacheOption.OnLoad reads the whole image while
                                            // the stream is still open, so the chosen frame stays
                                            // usable after the stream and archive are disposed.
                                            IconBitmapDecoder decoder = new IconBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);

                                            // find nifty icon location


                                            int theFrame = 0;
                                            // Keeps the tallest frame that is no higher than 48
                                            // pixels. For frames of heights 16, 32, 48 and 256 it
                                            // picks index 2, the 48-pixel frame. If every frame is
                                            // taller than 48, frameHeight stays 0 and frame 0 is
                                            // used.
                                            double frameHeight = 0;

                                            for (int i = 0; i < decoder.Frames.Count; i++)
                                            {
                                                double t_frameHeight = decoder.Frames[i].Height;
                                                if (t_frameHeight > frameHeight && t_frameHeight <= 48)
                                                {
                                                    frameHeight = t_frameHeight;
                                                    theFrame = i;
                                                }
                                            }

                                            tImageSource = decoder.Frames[theFrame];
                                        }
                                    }
                                }

                                catch
                                {
                                }
                            }
                        }
                    }
                    else
                    {
                        tImageSource = uncItem.IconImageSource;

                    }
                }
            }
            catch
            {
            }
            return tImageSource;
        }
        private void BGIcon_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {


        }
        /// <summary>
        /// Runs on the UI thread once icons are loaded. It rebinds and redraws four of the status
        /// lists so the icons appear, then builds both tree views. The trees are built after the
        /// icon work because they copy IconImageSource into new Image controls at build time and
        /// would otherwise show no icons.
        /// </summary>
        private void BGIcon_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            AvailablePackages.ItemsSource = _fAvailablePackages;
            AvailablePackages.Items.Refresh();
            AvailablePackages.InvalidateVisual();
            UpgradePackages.ItemsSource = _fUpgradablePackages;
            UpgradePackages.Items.Refresh();
            UpgradePackages.InvalidateVisual();
            UnavailablePackages.ItemsSource = _fUnavailablePackages;
            UnavailablePackages.Items.Refresh();
            UnavailablePackages.InvalidateVisual();
            CurrentPackages.ItemsSource = _fCurrentPackages;
            CurrentPackages.Items.Refresh();
            CurrentPackages.InvalidateVisual();

            // Both tree builders read M_PkgsSortedByName and M_ConnectionGroupsSortedByName, which
            // the rationalize worker has already replaced for this pass.
            RationalizeDisplayByName();
            RationalizeDisplayByConnGroup();
        }
        /// <summary>
        /// Starts the merge worker unless one is still busy; a busy worker means this request
        /// starts nothing new.
        /// </summary>
        private void RunBackground_Rationalize()
        {
            if (BGRationalize_BackgroundWorker != null)
            {
                if (BGRationalize_BackgroundWorker.IsBusy == true)
                {
                    return;
                }
            }
            BGRationalize_BackgroundWorker = new BackgroundWorker();
            BGRationalize_BackgroundWorker.WorkerSupportsCancellation = false;
            BGRationalize_BackgroundWorker.WorkerReportsProgress = false;

            BGRationalize_BackgroundWorker.DoWork += new DoWorkEventHandler(BGRationalize_DoWork);
            BGRationalize_BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BGRationalize_RunWorkerCompleted);

            BGRationalize_BackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Builds every result into fresh local objects and assigns them to the shared fields only
        /// at the end, so the display code run from BGRationalize_RunWorkerCompleted reads one
        /// complete set. The order matters: versions must be bucketed by name before
        /// RationalizeForByState sorts them and before RationalizeForConnGroups copies their
        /// buckets.
        /// </summary>
        private void BGRationalize_DoWork(object sender, DoWorkEventArgs e)
        {
            ObservableCollection<Classes.PkgFamilyDisplayItem> t_fAvailablePackages = new ObservableCollection<Classes.PkgFamilyDisplayItem>();
            ObservableCollection<Classes.PkgFamilyDisplayItem> t_fUpgradablePackages = new ObservableCollection<Classes.PkgFamilyDisplayItem>();
            ObservableCollection<Classes.PkgFamilyDisplayItem> t_fCurrentPackages = new ObservableCollection<Classes.PkgFamilyDisplayItem>();
            ObservableCollection<Classes.PkgFamilyDisplayItem> t_fUnauthorizedPackages = new ObservableCollection<Classes.PkgFamilyDisplayItem>();
            ObservableCollection<Classes.PkgFamilyDisplayItem> t_fUnavailablePackages = new ObservableCollection<Classes.PkgFamilyDisplayItem>();

            // make sure the lists are populated first
            WaitHandle.WaitAll(RemediationWaitFors);

            // Package families are rebuilt from scratch on every pass, so no bucket or display
            // text carries over from the previous pass.
            Classes.SortedPkgFamilies t_pkgsSortedByName = new Classes.SortedPkgFamilies();
            RationalizeForByName(t_pkgsSortedByName);
            RationalizeForByState(t_pkgsSortedByName, t_fCurrentPackages, t_fUpgradablePackages, t_fAvailablePackages, t_fUnauthorizedPackages, t_fUnavailablePackages);

            Classes.SortedConnectionGroupFamilies t_ConnectionGroupsSortByName = new Classes.SortedConnectionGroupFamilies();
            RationalizeForConnGroups(t_pkgsSortedByName, M_UNC_ConnGroups, M_Client_ConnGroups, t_ConnectionGroupsSortByName);

            // The shared references are swapped only after all the builders have returned.
            M_PkgsSortedByName = t_pkgsSortedByName;
            M_fAvailablePackages = t_fAvailablePackages;
            M_fUpgradablePackages = t_fUpgradablePackages;
            M_fCurrentPackages = t_fCurrentPackages;
            M_fUnauthorizedPackages = t_fUnauthorizedPackages;
            M_fUnavailablePackages = t_fUnavailablePackages;

            M_ConnectionGroupsSortedByName = t_ConnectionGroupsSortByName;

        }


        /// <summary>
        /// Feeds every source into the family collection in this order: AD items (assigned, then
        /// not assigned), store items, client items. It then sets the buckets. The merging of
        /// entries into families by name and version happens inside SortedPkgFamilies.Add.
        /// </summary>
        private void RationalizeForByName(Classes.SortedPkgFamilies t_PkgsSortedByName)
        {

            // Without AD data only store and client entries are added, and the families then carry
            // whatever authorization the other Add overloads give them.
            if (M_AD_Ou_AppItems != null)
            {
                foreach (Classes.AD_Ou_AppItem ad_item in M_AD_Ou_AppItems.itemsAssigned)
                {

                    t_PkgsSortedByName.Add(ad_item.Name, true, ad_item.IsUserAuthorized, ad_item.IsMachineAuthorized);

                }
                foreach (Classes.AD_Ou_AppItem ad_item in M_AD_Ou_AppItems.itemsNotAssigned)
                {

                    t_PkgsSortedByName.Add(ad_item.Name, true, ad_item.IsUserAuthorized, ad_item.IsMachineAuthorized);

                }
            }
            // Store and client lists are read without a null check; the loader events guarantee
            // that they have been built for this pass.
            foreach (Classes.PkgItemUNC u_item in M_UNC_Packages.pList)
            {
                t_PkgsSortedByName.Add(u_item);
            }
            foreach (Classes.PkgItem c_item in M_Client_Packages.pList)
            {
                t_PkgsSortedByName.Add(c_item);
            }

            RationalizeByNamesBucketList(t_PkgsSortedByName);
        }

        /// <summary>
        /// Sets SuitableDisplayText and FamilyBucket on each version of each family. Families with
        /// a version published globally or to this user are handled first and skip the rest of the
        /// loop. Other families mark only their last version as Available or Unavailable and every
        /// earlier one as Obsolete, which treats the last entry of PkgVersions as the newest. A
        /// family that throws is logged, and the loop moves on to the next family.
        /// </summary>
        private void RationalizeByNamesBucketList(Classes.SortedPkgFamilies t_PkgsSortedByName)
        {
            foreach (Classes.PkgFamily pFamily in t_PkgsSortedByName.PkgFamiles)
            {
                try
                {


                    // Published branch, with authorization: published versions go to Current,
                    // unpublished versions go to Upgrade, or to Obsolete when an even newer
                    // version is available. Example: version 1 is published and version 2 is not,
                    // with nothing newer than 2; version 1 lands in Current and version 2 in
                    // Upgrade.
                    if (pFamily.IsAVersionPublishedGloballyOrToThisUser())
                    {

                        if (pFamily.IsAuthorized)
                        {
                            foreach (Classes.PkgFamilyDisplayItem pfdi in pFamily.PkgVersions)
                            {
                                if (pfdi.isPublishedGloballyOrToThisUser)
                                {
                                    // The Current text depends on whether this version has a newer
                                    // one; the bucket is Current either way.
                                    if (pfdi.isNewerVersionAvailable)
                                    {
                                        pfdi.SuitableDisplayText = "A newer version is available.";

                                    }
                                    else
                                    {
                                        pfdi.SuitableDisplayText = "The latest available version is in use.";
                                    }



                                    pfdi.FamilyBucket = Classes.FamilyBuckets.Current;

                                }
                                else
                                {
                                    // make sure it is not newer
                                    if (!pfdi.isNewerVersionAvailable)
                                    {
                                        pfdi.SuitableDisplayText = "Available to upgrade current version.";

                                        pfdi.FamilyBucket = Classes.FamilyBuckets.Upgrade;
                                    }
                                    else
                                    {
                                        pfdi.SuitableDisplayText = "Obsolete version";

                                        pfdi.FamilyBucket = Classes.FamilyBuckets.Obsolete;
                                    }

                                }
                            }
                        }
                        else
                        {
                            // FamilyIsPublishedToUser  && !FamilyIsInAuthorized
                            foreach (Classes.PkgFamilyDisplayItem pfdi in pFamily.PkgVersions)
                            {
                                // Without authorization only published versions are moved, into
                                // Unauthorized. Unpublished versions of such a family keep
                                // whatever bucket they already had.
                                if (pfdi.isPublishedGloballyOrToThisUser)
                                {
                                    pfdi.SuitableDisplayText = "This package is no longer authorized for use.";
                                    pfdi.FamilyBucket = Classes.FamilyBuckets.Unauthorized;
                                }
                            }
                        }
                    // continue skips the unpublished-family handling below. The surrounding try
                    // covers both branches, so one bad family does not stop the others.
                    continue;
                }





                // A version of the package has NOT been published to the local user
                // So, now deal with the other packages and versions

                if (pFamily.IsAuthorized)
                {
                    // Unpublished and authorized: the last version is the one offered. It goes to
                    // Unavailable only when it came from the store, was sequenced on x64 and this
                    // OS is not x64; otherwise it is Available.
                    if (pFamily.PkgVersions.Count > 0)
                    {
                        // A null uItem means the last version was found only at the client. It is
                        // offered as Available with a different text, and the x64 check is
                        // skipped.
                        if (pFamily.PkgVersions[pFamily.PkgVersions.Count - 1].uItem != null)
                        {
                            if (pFamily.PkgVersions[pFamily.PkgVersions.Count - 1].uItem.prerequisites_SequencedOnX64 && !IsThisAnX64OS)
                            {
                                pFamily.PkgVersions[pFamily.PkgVersions.Count - 1].SuitableDisplayText = "Package unavailable.";
                                pFamily.PkgVersions[pFamily.PkgVersions.Count - 1].ReasonUnavailable = "Package requires 64-bit OS.";
                                pFamily.PkgVersions[pFamily.PkgVersions.Count - 1].FamilyBucket = Classes.FamilyBuckets.Unavailable;
                            }
                            else
                            {
                                pFamily.PkgVersions[pFamily.PkgVersions.Count - 1].SuitableDisplayText = "Latest available version at Package Store.";
                                pFamily.PkgVersions[pFamily.PkgVersions.Count - 1].FamilyBucket = Classes.FamilyBuckets.Available;
                            }
                        }
                        else
                        {
                            pFamily.PkgVersions[pFamily.PkgVersions.Count - 1].SuitableDisplayText = "Latest available version, already at client, but not published.";
                            pFamily.PkgVersions[pFamily.PkgVersions.Count - 1].FamilyBucket = Classes.FamilyBuckets.Available;
                        }

                        // all older versions get an obsolete display text

                        for (int i = 0; i < pFamily.PkgVersions.Count - 1; i++)
                        {
                            // Every version before the last becomes Obsolete, and
                            // RationalizeForByState leaves Obsolete versions out of all lists.
                            pFamily.PkgVersions[i].SuitableDisplayText = "Obsolete";
                            pFamily.PkgVersions[i].FamilyBucket = Classes.FamilyBuckets.Obsolete;
                        }
                    }
                    else
                    {
                        // A family known only from AD has no versions. A placeholder version with
                        // version Unknown is added, carrying the family's assignment flags, so
                        // that the family can still appear in the Unavailable list with a reason.
                        Classes.PkgFamilyDisplayItem dspItem = new Classes.PkgFamilyDisplayItem(pFamily.PkgName);
                        dspItem.isAssignedToUser = pFamily.IsAuthorizedAsUser;
                        dspItem.isAssignedToMachine = pFamily.IsAuthorizedAsMachine;
                        dspItem.isAssignedSomehow = pFamily.IsAuthorized;
                        dspItem.didAdGroupExist = pFamily.DidAdGroupExist;
                        dspItem.Version = "Unknown";
                        dspItem.SuitableDisplayText = "Package unavailable.";
                        dspItem.ReasonUnavailable = "Exists in AD and is authorized, but matching package not found in package store.";
                        dspItem.FamilyBucket = Classes.FamilyBuckets.Unavailable;
                        pFamily.AddVersion(dspItem);
                    }
                }
                else
                {
                    // Unpublished and not authorized: the last version is Unavailable, and earlier
                    // versions become Obsolete.
                    if (pFamily.PkgVersions.Count > 0)
                    {
                        pFamily.PkgVersions[pFamily.PkgVersions.Count - 1].SuitableDisplayText = "Package unavailable";
                        if (pFamily.DidAdGroupExist)
                        {
                            pFamily.PkgVersions[pFamily.PkgVersions.Count - 1].ReasonUnavailable = "Exists in AD but not authorized, package does exist.";
                        }
                        else
                        {
                            // The reason depends on two things: whether the AD group exists, and,
                            // when it does not, whether the last version has a client item or only
                            // a store item.
                            if (pFamily.PkgVersions[pFamily.PkgVersions.Count - 1].cItem != null)
                            {
                                pFamily.PkgVersions[pFamily.PkgVersions.Count - 1].ReasonUnavailable = "No AD record, is at client but not published for you.";
                            }
                            else
                            {
                                pFamily.PkgVersions[pFamily.PkgVersions.Count - 1].ReasonUnavailable = "No AD record, package does exist at package store.";
                            }
                        }
                        pFamily.PkgVersions[pFamily.PkgVersions.Count - 1].FamilyBucket = Classes.FamilyBuckets.Unavailable;

                        for (int i = 0; i < pFamily.PkgVersions.Count - 1; i++)
                        {
                            pFamily.PkgVersions[i].SuitableDisplayText = "Obsolete";
                            pFamily.PkgVersions[i].FamilyBucket = Classes.FamilyBuckets.Obsolete;
                        }
                    }
                    else
                    {
                        // Same placeholder as in the authorized case, with a reason that says the
                        // family is not authorized.
                        Classes.PkgFamilyDisplayItem dspItem = new Classes.PkgFamilyDisplayItem(pFamily.PkgName);

                        dspItem.isAssignedToUser = pFamily.IsAuthorizedAsUser;
                        dspItem.isAssignedToMachine = pFamily.IsAuthorizedAsMachine;
                        dspItem.isAssignedSomehow = pFamily.IsAuthorized;
                        dspItem.didAdGroupExist = pFamily.DidAdGroupExist;
                        dspItem.Version = "Unknown";
                        dspItem.SuitableDisplayText = "Package unavailable.";
                        dspItem.ReasonUnavailable = "Exists in AD but is not authorized and matching package not found in package store.";
                        dspItem.FamilyBucket = Classes.FamilyBuckets.Unavailable;
                        pFamily.AddVersion(dspItem);
                    }
                }

                } 
                catch (Exception e)
                {
                    // Only the failing family is skipped; families already processed keep their
                    // buckets.
                    DumpToEventlog(1, "RationalizeByNamesBucketList error: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Copies each version into the list that matches its bucket. Obsolete versions are left
        /// out of every list. A bucket with no case of its own reaches the default branch and is
        /// logged at level 1. The per-item and outer try blocks keep one failure from ending the
        /// pass.
        /// </summary>
        private void RationalizeForByState(Classes.SortedPkgFamilies t_PkgsSortedByName, ObservableCollection<Classes.PkgFamilyDisplayItem> t_fCurrentPackages, ObservableCollection<Classes.PkgFamilyDisplayItem> t_fUpgradablePackages, ObservableCollection<Classes.PkgFamilyDisplayItem> t_fAvailablePackages, ObservableCollection<Classes.PkgFamilyDisplayItem> t_fUnauthorizedPackages, ObservableCollection<Classes.PkgFamilyDisplayItem> t_fUnavailablePackages)
        {
            try
            {
                foreach (Classes.PkgFamily pFamily in t_PkgsSortedByName.PkgFamiles)
                {
                    foreach (Classes.PkgFamilyDisplayItem pfdi in pFamily.PkgVersions)
                    {
                        try
                        {
                            switch (pfdi.FamilyBucket)
                            {
                                case Classes.FamilyBuckets.Available:
                                    t_fAvailablePackages.Add(pfdi);
                                    break;
                                case Classes.FamilyBuckets.Current:
                                    t_fCurrentPackages.Add(pfdi);
                                    break;
                                case Classes.FamilyBuckets.Unauthorized:
                                    t_fUnauthorizedPackages.Add(pfdi);
                                    break;
                                case Classes.FamilyBuckets.Unavailable:
                                    t_fUnavailablePackages.Add(pfdi);
                                    break;
                                case Classes.FamilyBuckets.Upgrade:
                                    t_fUpgradablePackages.Add(pfdi);
                                    break;
                                // Obsolete is listed explicitly so that it is dropped quietly
                                // instead of being logged as unknown.
                                case Classes.FamilyBuckets.Obsolete:
                                    break;

                                default:
                                    DumpToEventlog(1, "RationalizeForByState Unknown FamilyBucket ");
                                    break;
                            }

                        }
                        catch (Exception e)
                        {
                            DumpToEventlog(1, "RationalizeForByState Error: " + e.Message);
                        }
                    }
                   

                }
            }
            catch (Exception e)
            {
                DumpToEventlog(1, "RationalizeForByState error: " + e.Message);
            }
        }
        /// <summary>
        /// Builds connection group families keyed by display name, with one member per group
        /// version, from the store's group files and the client's groups. It then links each
        /// member's packages to the bucketed package families and gives each member a
        /// ConnGroupBuckets value. It must run after RationalizeByNamesBucketList because it copies
        /// package buckets. Trace logging uses levels 8 and 9 through tval.
        /// </summary>
        private void RationalizeForConnGroups(Classes.SortedPkgFamilies t_PkgsSortedByName, Lists.List_UNC_ConnGroups UncConnGroups, Lists.List_ClientConnGroups ClientConnGroups, Classes.SortedConnectionGroupFamilies t_ConnectionGroupsSortedByName)
        {

            // step 1 - look at unc connection groups, 
            // add new family and new members

            int tval = 8;

            DumpToEventlog(tval, "START RationalizeforConnGroups");

            DumpToEventlog(tval, "RationalizeforConnGroups: Look at UNC Groups");

            // Step 1, store groups. A member's package list is copied only when the member is
            // first created, so if the same version appears twice, it keeps the first package
            // list.
            foreach (ConnGroupUNC u in UncConnGroups.pList)
            {
                try
                {
                    Classes.ConnectionGroupFamily F_ConnectionGroup = t_ConnectionGroupsSortedByName.FindFamilyByName(u.DisplayName);
                    if (F_ConnectionGroup == null)
                    {
                        DumpToEventlog(tval + 1, "RationalizeforConnGroups: New Group Family " + u.DisplayName);
                        F_ConnectionGroup = new Classes.ConnectionGroupFamily(u.DisplayName, u.AppConnectionGroupId);
                        t_ConnectionGroupsSortedByName.Add(F_ConnectionGroup);
                    }
                    // Members are matched by VersionId inside a family, and families by display
                    // name, so two groups that share a display name end up in one family.
                    Classes.ConnectionGroupFamilyMember F_ConnectionGroupMember = F_ConnectionGroup.FindMemberByVersionId(u.VersionId);
                    if (F_ConnectionGroupMember == null)
                    {
                        DumpToEventlog(tval + 1, "RationalizeforConnGroups: New Group Family Member" + u.VersionId);

                        F_ConnectionGroupMember = new Classes.ConnectionGroupFamilyMember();
                        F_ConnectionGroup.Members.Add(F_ConnectionGroupMember);

                        // populate details of the Group MEMBER
                        F_ConnectionGroupMember.ConnectionGroupName = u.DisplayName;
                        F_ConnectionGroupMember.ConnectionGroupId = u.AppConnectionGroupId;
                        F_ConnectionGroupMember.GroupVersionId = u.VersionId;
                        F_ConnectionGroupMember.GroupPriority = u.Priority;

                        foreach (CGItem cgi in u.Packages)
                        {
                            Classes.ConnectionGroupFamilyMemberPackage F_ConnectionGroupMemberPackage = new Classes.ConnectionGroupFamilyMemberPackage();

                            // populate the details of the CG Package
                            F_ConnectionGroupMemberPackage.DisplayName = cgi.DisplayName;
                            F_ConnectionGroupMemberPackage.PackageId = cgi.PackageId;
                            F_ConnectionGroupMemberPackage.VersionId = cgi.VersionId;
                            F_ConnectionGroupMemberPackage.IsOptionalPackage = cgi.IsOptionalPackage;
                            F_ConnectionGroupMemberPackage.IsOptionalPackageVersion = cgi.IsOptionalPackageVersion;
                            F_ConnectionGroupMember.Packages.Add(F_ConnectionGroupMemberPackage);
                        }

                    }

                    // Every member found in the store is marked as in the share and gets the file
                    // path that AddConnGroup later uses to add it.
                    F_ConnectionGroupMember.GroupIsInShare = true;

                    // A folder that starts with two backslashes is treated as a UNC path and
                    // joined with a backslash; any other folder is joined with a forward slash.
                    if (u.FolderName.StartsWith(@"\\"))
                    {
                        F_ConnectionGroupMember.SharePath = u.FolderName + @"\" + u.Filename;
                    }
                    else
                    {
                        F_ConnectionGroupMember.SharePath = u.FolderName + "/" + u.Filename;
                    }

                }
                catch (Exception e)
                {
                    DumpToEventlog(1, "RationalizeforConnGroups Error on UNC Group " + u.Filename + ": " + e.Message);
                }
            }




            // step 2 - look at client connection groups, 
            // add new family and new members
            DumpToEventlog(tval, "RationalizeforConnGroups: Look at Client Groups");

            // Step 2, client groups. A member created here gets no packages, because the client
            // entry's packages are not copied. An existing member only gains the client and
            // enablement flags.
            foreach (Classes.ClientConnGroup c in ClientConnGroups.ccgList)
            {
                try
                {
                    Classes.ConnectionGroupFamily F_ConnectionGroup = t_ConnectionGroupsSortedByName.FindFamilyByName(c.DisplayName);
                    if (F_ConnectionGroup == null)
                    {
                        DumpToEventlog(tval + 1, "RationalizeforConnGroups: New Group Family " + c.DisplayName);
                        F_ConnectionGroup = new Classes.ConnectionGroupFamily(c.DisplayName, c.AppConnectionGroupId);
                        t_ConnectionGroupsSortedByName.Add(F_ConnectionGroup);
                    }
                    Classes.ConnectionGroupFamilyMember F_ConnectionGroupMember = F_ConnectionGroup.FindMemberByVersionId(c.VersionId);
                    if (F_ConnectionGroupMember == null)
                    {
                        DumpToEventlog(tval + 1, "RationalizeforConnGroups: New Group Family Member" + c.VersionId);

                        F_ConnectionGroupMember = new Classes.ConnectionGroupFamilyMember();
                        F_ConnectionGroup.Members.Add(F_ConnectionGroupMember);

                        // populate details of the Group MEMBER
                        F_ConnectionGroupMember.ConnectionGroupName = c.DisplayName;
                        F_ConnectionGroupMember.ConnectionGroupId = c.AppConnectionGroupId;
                        F_ConnectionGroupMember.GroupVersionId = c.VersionId;
                        F_ConnectionGroupMember.GroupPriority = c.Priority;
                    }
                    else
                    {
                        DumpToEventlog(tval + 1, "RationalizeforConnGroups: Existing Group Family Member" + c.VersionId);
                    }

                    // These flags drive the bucket rules in step 4 and the Current bucket in
                    // particular.
                    F_ConnectionGroupMember.GroupIsAtClient = true;
                    F_ConnectionGroupMember.GroupIsEnabledGlobally = c.IsEnabledGlobally;
                    F_ConnectionGroupMember.GroupIsEnabledToUser = c.IsEnabledToUser;



                }
                catch (Exception e)
                {
                    DumpToEventlog(1, "RationalizeforConnGroups Error on Client Group " + c.DisplayName + ": " + e.Message);
                }
            }

            
            DumpToEventlog(tval, "RationalizeforConnGroups: Look at UNC Packages");

            // Step 3: each member package is matched to a package family by PackageId, then to a
            // version by VersionId, and takes that version's status and bucket. Any exception for
            // a single package is ignored, and the loop continues.
            foreach (Classes.ConnectionGroupFamily F_ConnectionGroup in t_ConnectionGroupsSortedByName.Families)
            {

                foreach (Classes.ConnectionGroupFamilyMember F_ConnectionGroupMember in F_ConnectionGroup.Members)
                {
                    foreach (Classes.ConnectionGroupFamilyMemberPackage F_ConnectionGroupMemberPackage in F_ConnectionGroupMember.Packages)
                    {

                        try
                        {
                            DumpToEventlog(tval + 1, "RationalizeforConnGroups: Check " + F_ConnectionGroup.ConnectionGroupName + " " + F_ConnectionGroupMember.GroupVersionId + " " + F_ConnectionGroupMemberPackage.DisplayName + " " + F_ConnectionGroupMemberPackage.VersionId);
                            // determine package at client and/or is in share
                            Classes.PkgFamily pFamily = t_PkgsSortedByName.FindFamilyByPackageId(F_ConnectionGroupMemberPackage.PackageId);
                            // A found family only proves that the package is known; the assignment
                            // flags come from the family even when the exact version is missing.
                            if (pFamily != null)
                            {
                                DumpToEventlog(tval, "RationalizeforConnGroups: Found " + F_ConnectionGroupMemberPackage.DisplayName);
                                // family exists
                                F_ConnectionGroupMemberPackage.IsPackageKnown = true;

                                F_ConnectionGroupMemberPackage.IsPackageAssignedToUser = pFamily.IsAuthorizedAsUser;
                                F_ConnectionGroupMemberPackage.IsPackageAssignedToMachine = pFamily.IsAuthorizedAsMachine;
                                F_ConnectionGroupMemberPackage.IsPackageAssignedAnyway = pFamily.IsAuthorized;

                                    // look for specific version
                                    Classes.PkgFamilyDisplayItem pfdi = pFamily.FindPFDI_byVersionId(F_ConnectionGroupMemberPackage.VersionId);
                                    if (pfdi != null)
                                    {
                                        DumpToEventlog(tval, "RationalizeforConnGroups: Found PFDI, AtClient? " + pfdi.isAtClient);
                                        // version exists
                                        F_ConnectionGroupMemberPackage.IsPackageVersionKnown = true;
                                            F_ConnectionGroupMemberPackage.IsPackageVersionAtClient = pfdi.isAtClient;
                                            F_ConnectionGroupMemberPackage.IsPackageVersionPublishedGloballyOrToThisUser = pfdi.isPublishedGloballyOrToThisUser;
                                            F_ConnectionGroupMemberPackage.IsPackageVersionPublishedToMachine = pfdi.isPublishedGlobally;
                                            F_ConnectionGroupMemberPackage.IsPackageVersionPublishedToUser = pfdi.isPublishedToThisUser;
                                            F_ConnectionGroupMemberPackage.PackageBucket = pfdi.FamilyBucket;
                                    }
                                    else if (F_ConnectionGroupMemberPackage.IsOptionalPackageVersion || F_ConnectionGroupMemberPackage.IsOptionalPackage)
                                    {
                                        // When the exact version is unknown, an optional package
                                        // or optional version becomes NotRequired; a required one
                                        // keeps the bucket it had.
                                        F_ConnectionGroupMemberPackage.PackageBucket = Classes.FamilyBuckets.NotRequired;

                                    }
                            }
                            else
                            {
                                // When there is no family at all, only IsOptionalPackage, and not
                                // IsOptionalPackageVersion, makes the package NotRequired.
                                if (F_ConnectionGroupMemberPackage.IsOptionalPackage)
                                {
                                    F_ConnectionGroupMemberPackage.PackageBucket = Classes.FamilyBuckets.NotRequired;
                                }
                            }

                        }
                        catch
                        {
                        }
                    }
                }
            }

            // step 3 - walk C_CG and find their global / user status
            DumpToEventlog(tval, "RationalizeforConnGroups: Bucketize Groups");

            foreach (Classes.ConnectionGroupFamily F_ConnectionGroup in t_ConnectionGroupsSortedByName.Families)
            {

                foreach (Classes.ConnectionGroupFamilyMember F_ConnectionGroupMember in F_ConnectionGroup.Members)
                {
                    // Step 4: each member's package buckets are summarized into three flags.
                    // NotRequired, Unavailable, Obsolete and Unauthorized set none of them.
                    bool CGmemberHasPackagesThatExistAtPackageStore = false;
                    bool CGmemberHasPackagesThatAreAlreadyAtClient = false;

                    bool CGmemberHasPackagesNewerVersionAvailable = false;

                    foreach (Classes.ConnectionGroupFamilyMemberPackage F_ConnectionGroupMemberPackage in F_ConnectionGroupMember.Packages)
                    {
                        switch (F_ConnectionGroupMemberPackage.PackageBucket)
                        {
                            case Classes.FamilyBuckets.Available:
                                // we know that at least one package does exist in the Package Store 
                                CGmemberHasPackagesThatExistAtPackageStore = true;
                                break;
                            case Classes.FamilyBuckets.Current:
                                // found it at the client, and published correctly
                                CGmemberHasPackagesThatAreAlreadyAtClient = true;
                                break;
                            case Classes.FamilyBuckets.Upgrade:
                                CGmemberHasPackagesNewerVersionAvailable = true;
                                break;
                            default:
                                break;
                        }
                    }

                    // At the client and enabled in either scope means Current. At the client but
                    // disabled means Upgrade or Available when the group is also in the share, and
                    // Unauthorized otherwise. A member that starts here as Unavailable keeps that
                    // bucket only if none of these rules apply.
                    Classes.ConnGroupBuckets t_GroupMemberBucket = Classes.ConnGroupBuckets.Unavailable;
                    if (F_ConnectionGroupMember.GroupIsAtClient)
                    {
                        if (F_ConnectionGroupMember.GroupIsEnabledToUser || F_ConnectionGroupMember.GroupIsEnabledGlobally)
                        {
                            t_GroupMemberBucket = Classes.ConnGroupBuckets.Current;
                        }
                        else
                        {
                            if (F_ConnectionGroupMember.GroupIsInShare)
                            {
                                if (CGmemberHasPackagesNewerVersionAvailable)
                                {
                                    t_GroupMemberBucket = Classes.ConnGroupBuckets.Upgrade; ;
                                }
                                else
                                {
                                    t_GroupMemberBucket = Classes.ConnGroupBuckets.Available;
                                }
                            }
                            else
                            {
                                t_GroupMemberBucket = Classes.ConnGroupBuckets.Unauthorized;
                            }
                        }
                    }
                    else 
                    {
                        // Not at the client: the member needs at least one Available or Current
                        // package. Example: a store-only group whose packages are Available and
                        // Upgrade becomes Upgrade. A group whose packages are all Upgrade, with
                        // none Available or Current, becomes Unavailable.
                        if (CGmemberHasPackagesThatExistAtPackageStore || CGmemberHasPackagesThatAreAlreadyAtClient)
                        {
                            if (CGmemberHasPackagesNewerVersionAvailable)
                            {
                                t_GroupMemberBucket = Classes.ConnGroupBuckets.Upgrade;
                            }
                            else
                            {
                                t_GroupMemberBucket = Classes.ConnGroupBuckets.Available;
                            }
                        }
                        else
                        {
                            t_GroupMemberBucket = Classes.ConnGroupBuckets.Unavailable;
                        }
                    }


                    F_ConnectionGroupMember.GroupMemberBucket = t_GroupMemberBucket;
                }
            }


            DumpToEventlog(tval, "END RationalizeforConnGroups");
        }


        /// <summary>
        /// Runs on the UI thread. It shows the new status lists first, then starts the icon worker,
        /// whose completion builds the tree views; those views therefore appear only after the
        /// icons are loaded.
        /// </summary>
        private void BGRationalize_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {


            RationalizeDisplayByStatus();
            RunBackground_Icon();
            DumpToEventlog(3, "Rationalization of packages and connection groups COMPLETE.");
        }

        /// <summary>
        /// Rebinds all five lists to the new collections, sets each section's labels and minimized
        /// flag, then lays out heights. In manual mode (R_AutoApply off), an empty list shows its
        /// none label and is minimized. In auto mode, the Available and Upgrade sections are always
        /// minimized and show their auto-apply labels instead.
        /// </summary>
        private void RationalizeDisplayByStatus()
        {
            // display rationalization
            AvailablePackages.ItemsSource = _fAvailablePackages;
            AvailablePackages.Items.Refresh();
            AvailablePackages.InvalidateVisual();
            UpgradePackages.ItemsSource = _fUpgradablePackages;
            UpgradePackages.Items.Refresh();
            UpgradePackages.InvalidateVisual();
            CurrentPackages.ItemsSource = _fCurrentPackages;
            CurrentPackages.Items.Refresh();
            CurrentPackages.InvalidateVisual();
            UnauthorizedPackages.ItemsSource = _fUnauthorizedPackages;
            UnauthorizedPackages.Items.Refresh();
            UnauthorizedPackages.InvalidateVisual();
            UnavailablePackages.ItemsSource = _fUnavailablePackages;
            UnavailablePackages.Items.Refresh();
            UnavailablePackages.InvalidateVisual();

            // Manual mode: every list that has items is made visible here, because
            // InitializeMyGraphics hid them all at startup.
            if (!M_Configuration.R_AutoApply)
            {
                G_AvailableLabelProcessing.Visibility = System.Windows.Visibility.Hidden;
                if (M_fAvailablePackages.Count == 0)
                {
                    G_AvailableLabelNone.Visibility = System.Windows.Visibility.Visible;
                    Sz_Available.is_minimized = true;
                }
                else
                {
                    G_AvailableLabelNone.Visibility = System.Windows.Visibility.Hidden;
                    AvailablePackages.Visibility = System.Windows.Visibility.Visible;
                    Sz_Available.is_minimized = false;
                }
                G_IsAutoApply1.Visibility = System.Windows.Visibility.Hidden;
                G_UpgradeLabelProcessing.Visibility = System.Windows.Visibility.Hidden;
                if (M_fUpgradablePackages.Count == 0)
                {
                    G_UpgradeLabelNone.Visibility = System.Windows.Visibility.Visible;
                    Sz_Upgrade.is_minimized = true;
                }
                else
                {
                    G_UpgradeLabelNone.Visibility = System.Windows.Visibility.Hidden;
                    UpgradePackages.Visibility = System.Windows.Visibility.Visible;
                    Sz_Upgrade.is_minimized = false;
                }
                G_IsAutoApply2.Visibility = System.Windows.Visibility.Hidden;
                G_CurrentLabelProcessing.Visibility = System.Windows.Visibility.Hidden;
                if (M_fCurrentPackages.Count == 0)
                {
                    G_CurrentLabelNone.Visibility = System.Windows.Visibility.Visible;
                    Sz_Current.is_minimized = true;
                }
                else
                {
                    G_CurrentLabelNone.Visibility = System.Windows.Visibility.Hidden;
                    CurrentPackages.Visibility = System.Windows.Visibility.Visible;
                    Sz_Current.is_minimized = false;
                }
                G_UnauthorizedLabelProcessing.Visibility = System.Windows.Visibility.Hidden;
                if (M_fUnauthorizedPackages.Count == 0)
                {
                    G_UnauthorizedLabelNone.Visibility = System.Windows.Visibility.Visible;
                    Sz_Unauthorized.is_minimized = true;
                }
                else
                {
                    G_UnauthorizedLabelNone.Visibility = System.Windows.Visibility.Hidden;
                    UnauthorizedPackages.Visibility = System.Windows.Visibility.Visible;
                    Sz_Unauthorized.is_minimized = false;
                }
                G_UnavailableLabelProcessing.Visibility = System.Windows.Visibility.Hidden;
                // The Unavailable section is updated only when R_ShowUnavailable is on. Otherwise
                // its labels and flag are left unchanged, and UpdateComponentHeights gives its row
                // zero height.
                if (M_Configuration.R_ShowUnavailable)
                {
                    if (M_fUnavailablePackages.Count == 0)
                    {
                        G_UnavailableLabelNone.Visibility = System.Windows.Visibility.Visible;
                        Sz_UnAvailable.is_minimized = true;
                    }
                    else
                    {
                        G_UnavailableLabelNone.Visibility = System.Windows.Visibility.Hidden;
                        UnavailablePackages.Visibility = System.Windows.Visibility.Visible;
                        Sz_UnAvailable.is_minimized = false;
                    }
                }


            }
            else
            {
                // only display the available list, and the current list

                G_AvailableLabelProcessing.Visibility = System.Windows.Visibility.Hidden;
                G_AvailableLabelNone.Visibility = System.Windows.Visibility.Hidden;
                // In auto mode the Available and Upgrade lists are not made visible at all,
                // whatever they contain.
                G_IsAutoApply1.Visibility = System.Windows.Visibility.Visible;
                Sz_Available.is_minimized = true;

                G_UpgradeLabelProcessing.Visibility = System.Windows.Visibility.Hidden;
                G_UpgradeLabelNone.Visibility = System.Windows.Visibility.Hidden;
                G_IsAutoApply2.Visibility = System.Windows.Visibility.Visible;
                Sz_Upgrade.is_minimized = true;

                G_CurrentLabelProcessing.Visibility = System.Windows.Visibility.Hidden;
                // In auto mode an empty list is also hidden explicitly, next to its none label.
                if (M_fCurrentPackages.Count == 0)
                {
                    Sz_Current.is_minimized = true;
                    G_CurrentLabelNone.Visibility = System.Windows.Visibility.Visible;
                    CurrentPackages.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    Sz_Current.is_minimized = false;
                    CurrentPackages.Visibility = System.Windows.Visibility.Visible;
                    G_CurrentLabelNone.Visibility = System.Windows.Visibility.Hidden;
                }

                G_UnauthorizedLabelProcessing.Visibility = System.Windows.Visibility.Hidden;
                if (M_fUnauthorizedPackages.Count == 0)
                {
                    Sz_Unauthorized.is_minimized = true;
                    G_UnauthorizedLabelNone.Visibility = System.Windows.Visibility.Visible;
                    UnauthorizedPackages.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    Sz_Unauthorized.is_minimized = false;
                    UnauthorizedPackages.Visibility = System.Windows.Visibility.Visible;
                    G_UnauthorizedLabelNone.Visibility = System.Windows.Visibility.Hidden;
                }
                G_UnavailableLabelProcessing.Visibility = System.Windows.Visibility.Hidden;
                if (M_Configuration.R_ShowUnavailable)
                {
                    if (M_fUnavailablePackages.Count == 0)
                    {
                        Sz_UnAvailable.is_minimized = true;
                        G_UnavailableLabelNone.Visibility = System.Windows.Visibility.Visible;
                        UnavailablePackages.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else
                    {
                        Sz_UnAvailable.is_minimized = false;
                        UnavailablePackages.Visibility = System.Windows.Visibility.Visible;
                        G_UnavailableLabelNone.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }

            // Heights depend on the is_minimized flags set above, so the layout must be computed
            // last.
            UpdateComponentHeights();
        }
        /// <summary>
        /// Three brushes for one displayed entry: the background and the foregrounds for label and
        /// value text.
        /// </summary>
        public struct MyGridColors
        {
            public System.Windows.Media.SolidColorBrush Background;
            public System.Windows.Media.SolidColorBrush ForegroundLabel;
            public System.Windows.Media.SolidColorBrush ForegroundData;
           
        }

        /// <summary>
        /// Maps a version's bucket to colors. For Available, Current and Obsolete, a version that
        /// has a newer version available gets pale yellow value text, RGB 248,248,144, the same
        /// color used as the Upgrade background. Any bucket not listed falls back to brown with
        /// white text.
        /// </summary>
        public MyGridColors DeterminePackageGridColors(Classes.PkgFamily pFamily, Classes.PkgFamilyDisplayItem dItem)
        {
            MyGridColors t = new MyGridColors();
            switch (dItem.FamilyBucket)
            {
                case Classes.FamilyBuckets.Available:
                    // The two branches differ only in the value foreground; the background is
                    // fixed by the bucket.
                    if (dItem.isNewerVersionAvailable)
                    {
                        t.Background = new SolidColorBrush(System.Windows.Media.Colors.LightBlue);
                        t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.Black);
                        t.ForegroundData = new SolidColorBrush(System.Windows.Media.Color.FromRgb(248, 248, 144));
                    }
                    else
                    {
                        t.Background = new SolidColorBrush(System.Windows.Media.Colors.LightBlue);
                        t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.Black);
                        t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.MidnightBlue);
                    }
                    break;
                case Classes.FamilyBuckets.Current:
                    if (dItem.isNewerVersionAvailable)
                    {
                        t.Background = new SolidColorBrush(System.Windows.Media.Colors.LightGreen);
                        t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.Black);
                        t.ForegroundData = new SolidColorBrush(System.Windows.Media.Color.FromRgb(248, 248, 144));
                    }
                    else
                    {
                        t.Background = new SolidColorBrush(System.Windows.Media.Colors.LightGreen);
                        t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.Black);
                        t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.DarkGreen);
                    }
                    break;
                case Classes.FamilyBuckets.Obsolete:
                    if (dItem.isNewerVersionAvailable)
                    {
                        t.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);
                        t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.White);
                        t.ForegroundData = new SolidColorBrush(System.Windows.Media.Color.FromRgb(248, 248, 144));
                    }
                    else
                    {
                        t.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);
                        t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.White);
                        t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.White);
                    }
                    break;
                case Classes.FamilyBuckets.Unauthorized:
                    t.Background = new SolidColorBrush(System.Windows.Media.Colors.Maroon);
                    t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.White);
                    t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.LightGreen);
                    break;
                case Classes.FamilyBuckets.Unavailable:
                    t.Background = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.White);
                    t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    break;
                case Classes.FamilyBuckets.Upgrade:
                    t.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(248, 248, 144));
                    t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.MidnightBlue);
                    break;
                // NotRequired and any other unlisted bucket end up here.
                default:
                    t.Background = new SolidColorBrush(System.Windows.Media.Colors.Brown);
                    t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.White);
                    t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.White);
                    break;
            }
            return t;
        }

        /// <summary>
        /// Appends a label TextBlock and then a value TextBlock to parent, in that order, so they
        /// read as pairs in a horizontal StackPanel. Only the two foreground brushes of mgc are
        /// applied. Exceptions are swallowed.
        /// </summary>
        public void AddFormatedLabelData(StackPanel parent, string Label, string Data, Thickness marginLabel, Thickness marginData, MyGridColors mgc)
        {
            try
            {
                TextBlock tblLabel = new TextBlock();
            tblLabel.Text = Label;
            tblLabel.Margin = marginLabel;
            tblLabel.Foreground = mgc.ForegroundLabel;



            TextBlock tblData = new TextBlock();
            tblData.Text = Data;
            tblData.Margin = marginData;
            tblData.Foreground = mgc.ForegroundData;

            parent.Children.Add(tblLabel);
            parent.Children.Add(tblData);
            }
            catch
            {
            }

        }
        /// <summary>
        /// Rebuilds the AllDetectedPackages tree from M_PkgsSortedByName. There is one collapsed
        /// node per family with its version count, and under it one colored header per version with
        /// a detailed tooltip. It creates controls, so it must run on the UI thread, as it does
        /// when called from BGIcon_RunWorkerCompleted.
        /// </summary>
        public void RationalizeDisplayByName()
        {

            // Clearing first makes each pass replace the tree instead of appending a second copy.
            AllDetectedPackages.Items.Clear();

            // Header pairs sit side by side with 15 pixels after each value. Tooltip pairs stack,
            // with each value indented 7 pixels under its label.
            Thickness tbLabelMargin = new Thickness(2, 0, 2, 0);
            Thickness tbDataMargin = new Thickness(1, 0, 15, 0);
            Thickness tooltipLabelMargin = new Thickness(2, 2, 0, 0);
            Thickness tooltipDataMargin = new Thickness(7, 0, 10, 2);

            foreach (Classes.PkgFamily pFamily in M_PkgsSortedByName.PkgFamiles)
            {
                TreeViewItem tvi_pkg = new TreeViewItem();

                
                // The count includes placeholder versions added for AD-only families, so such a
                // family shows 1 version.
                tvi_pkg.Header = pFamily.PkgName + "   [ " + pFamily.PkgVersions.Count.ToString() + " versions ]";
                tvi_pkg.IsExpanded = false;
                
                foreach (Classes.PkgFamilyDisplayItem pfdi in pFamily.PkgVersions)
                {
                    MyGridColors t = DeterminePackageGridColors(pFamily, pfdi);

                    TreeViewItem tvi_item;
                    tvi_item = new TreeViewItem();
                    

                    Border tBorder = new Border();
                    tBorder.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.DarkGray);
                    tBorder.BorderThickness = new Thickness(2);
                    tBorder.Padding = new Thickness(2);
                    tBorder.Margin = new Thickness(2);
                    Grid theHeaderGrid = new Grid();
                    ColumnDefinition col1 = new ColumnDefinition();
                    // Column 0 is fixed at 34 pixels to hold the 32 by 32 icon, and column 1 takes
                    // the remaining width for the two text rows.
                    col1.Width = new System.Windows.GridLength(34);
                    theHeaderGrid.ColumnDefinitions.Add(col1);
                    theHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    theHeaderGrid.Background = t.Background;

                    Image theIcon = new Image();
                    // A version without its own icon shows the family icon, which may also be
                    // null, leaving the image empty.
                    if (pfdi.IconImageSource != null)
                    {
                        theIcon.Source = pfdi.IconImageSource;
                    }
                    else
                    {
                        theIcon.Source = pFamily.IconImageSource;
                    }
                    theIcon.Height = 32;
                    theIcon.Width = 32;
                    theIcon.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    theIcon.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    Grid.SetColumn(theIcon, 0);
                    theHeaderGrid.Children.Add(theIcon);
                    
                    StackPanel theHeaderStackPanel = new StackPanel();
                    theHeaderStackPanel.Orientation = System.Windows.Controls.Orientation.Vertical;

                    StackPanel theHeaderStackPanel1 = new StackPanel();
                    theHeaderStackPanel1.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    AddFormatedLabelData(theHeaderStackPanel1, "Version=", pfdi.Version, tbLabelMargin, tbDataMargin, t);
                    AddFormatedLabelData(theHeaderStackPanel1, "PkgId=", pfdi.PackageID, tbLabelMargin, tbDataMargin, t);
                    AddFormatedLabelData(theHeaderStackPanel1, "VersionId=", pfdi.PackageVersionId, tbLabelMargin, tbDataMargin, t);
                    theHeaderStackPanel.Children.Add(theHeaderStackPanel1);

                    StackPanel theHeaderStackPanel2 = new StackPanel();
                    theHeaderStackPanel2.Orientation = System.Windows.Controls.Orientation.Horizontal;

                    AddFormatedLabelData(theHeaderStackPanel2, "Status=", pfdi.SuitableDisplayText, tbLabelMargin, tbDataMargin, t);

                    // Publication text: it starts as "To Machine " (with a trailing space) or
                    // "No", then publication to the user either appends " & User" or replaces
                    // "No". The length test tells the two apart, because "No" is two characters
                    // long. Global plus user gives "To Machine  & User", and user only gives "To
                    // User".
                    string tHeader_Published;
                    if (pfdi.isPublishedGlobally)
                    {
                        tHeader_Published = "To Machine ";
                    }
                    else
                    {
                        tHeader_Published = "No";
                    }
                    if (pfdi.isPublishedToThisUser)
                    {
                        if (tHeader_Published.Length > 2) // No
                        {
                            tHeader_Published += " & User";
                        }
                        else
                        {
                            tHeader_Published = "To User";
                        }

                    }
                    AddFormatedLabelData(theHeaderStackPanel2, "Published=", tHeader_Published , tbLabelMargin, tbDataMargin, t);
                    AddFormatedLabelData(theHeaderStackPanel2, "AtClient=", pfdi.isAtClient.ToString(), tbLabelMargin, tbDataMargin, t);
                    AddFormatedLabelData(theHeaderStackPanel2, "AtStore=", pfdi.isInPackageStore.ToString(), tbLabelMargin, tbDataMargin, t);
                    // With AD in use, the text says whether the family is authorized through the
                    // machine only, through both, or through the user; every other authorized case
                    // reads as via User account.
                    if (M_Configuration.R_UseAD)
                    {
                        if (!pFamily.IsAuthorized)
                        {
                            if (pFamily.DidAdGroupExist)
                            {
                                AddFormatedLabelData(theHeaderStackPanel2, "AtAD=", "Yes but not in membership", tbLabelMargin, tbDataMargin, t);
                            }
                            else
                            {
                                AddFormatedLabelData(theHeaderStackPanel2, "AtAD=", "No", tbLabelMargin, tbDataMargin, t);
                            }
                        }
                        else
                        {
                            string tval;
                            // The order of these tests matters: machine-only is checked before
                            // both, and anything left over is reported as user.
                            if (pFamily.IsAuthorizedAsMachine && !pFamily.IsAuthorizedAsUser)
                            {
                                tval = "Yes, via Machine account";
                            }
                            else if (pFamily.IsAuthorizedAsMachine && pFamily.IsAuthorizedAsUser)
                            {
                                tval = "Yes, via Machine AND User accounts";
                            }
                            else
                            {
                                tval = "Yes, via User account";
                            }
                            AddFormatedLabelData(theHeaderStackPanel2, "AD Group:", tval, tbLabelMargin, tbDataMargin, t);
                        }
                    }
                    else
                    {
                        AddFormatedLabelData(theHeaderStackPanel2, "AtAD=", "Not Applicable", tbLabelMargin, tbDataMargin, t);
                    }
                    AddFormatedLabelData(theHeaderStackPanel2, "UpdateAvailable=", pfdi.isNewerVersionAvailable.ToString(), tbLabelMargin, tbDataMargin, t);


                    theHeaderStackPanel.Children.Add(theHeaderStackPanel2);
                    Grid.SetColumn(theHeaderStackPanel, 1);
                    theHeaderGrid.Children.Add(theHeaderStackPanel);

                    tBorder.Child = theHeaderGrid;
                    tvi_item.Header = tBorder;

                    Border tBorderH = new Border();
 
                    // Tooltip colors: ordinary values are midnight blue, and values that point to
                    // a problem are maroon.
                    MyGridColors mgc_tboff = new MyGridColors();
                    mgc_tboff.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                    mgc_tboff.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    mgc_tboff.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.MidnightBlue);
                    MyGridColors mgc_tbon = new MyGridColors();
                    mgc_tbon.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                    mgc_tbon.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    mgc_tbon.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.Maroon);


                    tBorderH.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    tBorderH.BorderThickness = new Thickness(1);
                    tBorderH.CornerRadius = new CornerRadius(4);
                    tBorderH.Padding = new Thickness(2);
                    StackPanel thestackPanel = new StackPanel();
                    thestackPanel.Orientation = System.Windows.Controls.Orientation.Vertical;



                    AddFormatedLabelData(thestackPanel, "Status:", pfdi.SuitableDisplayText, tooltipLabelMargin, tooltipDataMargin, mgc_tboff);
                    AddFormatedLabelData(thestackPanel, "Reason Unavailable:", pfdi.ReasonUnavailable, tooltipLabelMargin, tooltipDataMargin, mgc_tbon);
                    // The detailed publishing text reads cItem, and does so only in this branch,
                    // for a version that is published.
                    if (pfdi.isPublishedGloballyOrToThisUser)
                    {
                        if (pfdi.cItem.IsPublishedGlobally && pfdi.cItem.IsPublishedToUser)
                        {
                            AddFormatedLabelData(thestackPanel, "Publishing:", "Published to the machine and user", tooltipLabelMargin, tooltipDataMargin, mgc_tboff);
                        }
                        else if (pfdi.cItem.IsPublishedGlobally)
                        {
                            AddFormatedLabelData(thestackPanel, "Publishing:", "Published to the machine (global)", tooltipLabelMargin, tooltipDataMargin, mgc_tboff);
                        }
                        else
                        {
                            AddFormatedLabelData(thestackPanel, "Publishing:", "Published to the user", tooltipLabelMargin, tooltipDataMargin, mgc_tboff);
                        }


                    }
                    else
                    {
                        AddFormatedLabelData(thestackPanel, "Publishing:", "Not Published to user or machine", tooltipLabelMargin, tooltipDataMargin, mgc_tbon);
                    }

                    // The source line shows the store file when the version is in the store,
                    // otherwise the client's recorded UNCPath, and otherwise a maroon note that it
                    // is missing from the store.
                    if (pfdi.isInPackageStore)
                    {
                        AddFormatedLabelData(thestackPanel, "Source:", pfdi.uItem.UNC_Folder + "\\" + pfdi.uItem.AppV_Filename, tooltipLabelMargin, tooltipDataMargin, mgc_tboff);
                    }
                    else if (pfdi.isAtClient)
                    {
                        AddFormatedLabelData(thestackPanel, "OriginalSource:", pfdi.cItem.UNCPath, tooltipLabelMargin, tooltipDataMargin, mgc_tboff);
                    }
                    else
                    {
                        AddFormatedLabelData(thestackPanel, "Source:", "Missing From Content Store", tooltipLabelMargin, tooltipDataMargin, mgc_tbon);

                    }
                    // Same AD wording as the header, but prefixed with the family name and worded
                    // as full sentences for the tooltip.
                    if (M_Configuration.R_UseAD)
                    {
                        if (!pFamily.IsAuthorized)
                        {
                            if (pFamily.DidAdGroupExist)
                            {
                                AddFormatedLabelData(thestackPanel, "AD Group:", pFamily.PkgName + " exists but not in membership", tooltipLabelMargin, tooltipDataMargin, mgc_tbon);
                            }
                            else
                            {
                                AddFormatedLabelData(thestackPanel, "AD Group:", pFamily.PkgName + " does not exist", tooltipLabelMargin, tooltipDataMargin, mgc_tbon);
                            }
                        }
                        else
                        {
                            string tval = pFamily.PkgName;
                            if (pFamily.IsAuthorizedAsMachine && !pFamily.IsAuthorizedAsUser)
                            {
                                tval += ", via Machine account";
                            }
                            else if (pFamily.IsAuthorizedAsMachine && pFamily.IsAuthorizedAsUser)
                            {
                                tval += " via Machine AND User accounts";
                            }
                            else
                            {
                                tval += " via User account";
                            }

                            AddFormatedLabelData(thestackPanel, "AD Group:", tval, tooltipLabelMargin, tooltipDataMargin, mgc_tboff);


                        }
                    }
                    else
                    {
                        AddFormatedLabelData(thestackPanel, "AD Group:", "AD Authorization mode is disabled in the configuration", tooltipLabelMargin, tooltipDataMargin, mgc_tboff);
                    }

                    tBorderH.Child = thestackPanel;
                    tvi_item.ToolTip = tBorderH;



                    tvi_pkg.Items.Add(tvi_item);
                }



                AllDetectedPackages.Items.Add(tvi_pkg);
            }
            // The processing label is hidden, and then either the tree or its none label is shown.
            AllDetectedPackages.Items.Refresh();
            G_AllDetectedLabelProcessing.Visibility = System.Windows.Visibility.Hidden;
            if (AllDetectedPackages.Items.Count > 0)
            {
                AllDetectedPackages.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                G_AllDetectedLabelNone.Visibility = System.Windows.Visibility.Visible;
            }
        }



        /// <summary>
        /// Maps a member's ConnGroupBuckets value to colors. Upgrade uses a light blue background
        /// with pale yellow value text, and Unavailable uses the same gray as the default.
        /// </summary>
        public MyGridColors DetermineCGGridColors(Classes.ConnectionGroupFamilyMember cgmember)
        {
            MyGridColors t = new MyGridColors();
            switch (cgmember.GroupMemberBucket)
            {
                case Classes.ConnGroupBuckets.Current:
                    t.Background = new SolidColorBrush(System.Windows.Media.Colors.LightGreen);
                    t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.DarkGreen);
                    break;
                case Classes.ConnGroupBuckets.Available:
                    t.Background = new SolidColorBrush(System.Windows.Media.Colors.LightBlue);
                    t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.MidnightBlue);
                    break;
                case Classes.ConnGroupBuckets.Unauthorized:
                    t.Background = new SolidColorBrush(System.Windows.Media.Colors.Maroon);
                    t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.White);
                    t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.LightGreen);
                    break;
                case Classes.ConnGroupBuckets.Unavailable:
                    t.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);
                    t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.White);
                    t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.White);
                    break;
                case Classes.ConnGroupBuckets.Upgrade:
                    t.Background = new SolidColorBrush(System.Windows.Media.Colors.LightBlue);
                    t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    t.ForegroundData = new SolidColorBrush(System.Windows.Media.Color.FromRgb(248, 248, 144));
                    break;
                default:
                    t.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);
                    t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.White);
                    t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.White);
                    break;
            }
            return t;
        }

        /// <summary>
        /// Overload that takes only the bucket, used for connection group packages, which carry no
        /// newer-version flag. NotRequired has no case and falls to the brown default.
        /// </summary>
        public MyGridColors DeterminePackageGridColors(Classes.FamilyBuckets FamilyBucket)
        {
            MyGridColors t = new MyGridColors();
            switch (FamilyBucket)
            {
                case Classes.FamilyBuckets.Available:
                    t.Background = new SolidColorBrush(System.Windows.Media.Colors.LightBlue);
                    t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.MidnightBlue);
                    break;
                case Classes.FamilyBuckets.Current:
                        t.Background = new SolidColorBrush(System.Windows.Media.Colors.LightGreen);
                        t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.Black);
                        t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.DarkGreen);
                    break;
                case Classes.FamilyBuckets.Obsolete:
                        t.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);
                        t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.White);
                        t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.White);
                    break;
                case Classes.FamilyBuckets.Unauthorized:
                    t.Background = new SolidColorBrush(System.Windows.Media.Colors.Maroon);
                    t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.White);
                    t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.LightGreen);
                    break;
                case Classes.FamilyBuckets.Unavailable:
                    t.Background = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.White);
                    t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    break;
                case Classes.FamilyBuckets.Upgrade:
                    t.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(248, 248, 144));
                    t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.MidnightBlue);
                    break;
                default:
                    t.Background = new SolidColorBrush(System.Windows.Media.Colors.Brown);
                    t.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.White);
                    t.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.White);
                    break;
            }
            return t;
        }

        /// <summary>
        /// Rebuilds the AllDetectedConnGroups tree from M_ConnectionGroupsSortedByName. It has
        /// family nodes, then one node per group version colored by its bucket, then one node per
        /// member package colored by that package's bucket. Family and member nodes start expanded.
        /// </summary>
        public void RationalizeDisplayByConnGroup()
        {

            AllDetectedConnGroups.Items.Clear();

            Thickness tbLabelMargin = new Thickness(2, 0, 2, 0);
            Thickness tbDataMargin = new Thickness(1, 0, 15, 0);
            Thickness tooltipLabelMargin = new Thickness(2, 2, 0, 0);
            Thickness tooltipDataMargin = new Thickness(7, 0, 10, 2);
            // tboff shows values in the normal color; tboff2 uses the same layout with maroon
            // values to flag a problem.
            MyGridColors tboff = new MyGridColors();
            tboff.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
            tboff.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.Black);
            tboff.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.MidnightBlue);
            MyGridColors tboff2 = new MyGridColors();
            tboff2.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
            tboff2.ForegroundLabel = new SolidColorBrush(System.Windows.Media.Colors.Black);
            tboff2.ForegroundData = new SolidColorBrush(System.Windows.Media.Colors.Maroon);


            foreach (Classes.ConnectionGroupFamily cgFamily in M_ConnectionGroupsSortedByName.Families)
            {
                TreeViewItem tvi_cgFam = new TreeViewItem();

                
                // Each member is one version of the group, so the member count is shown as the
                // version count.
                tvi_cgFam.Header = cgFamily.ConnectionGroupName + "   [" + cgFamily.Members.Count.ToString() + " versions]";

                foreach (Classes.ConnectionGroupFamilyMember cgMember in cgFamily.Members)
                {
                    MyGridColors t = DetermineCGGridColors(cgMember);

                    TreeViewItem tvi_item;
                    tvi_item = new TreeViewItem();


                    Border tBorder = new Border();
                    tBorder.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.DarkGray);
                    tBorder.Background = t.Background;
                    tBorder.BorderThickness = new Thickness(1);
                    tBorder.CornerRadius = new CornerRadius(4);
                    tBorder.Padding = new Thickness(2);

                    StackPanel theHeaderStackPanel = new StackPanel();
                    theHeaderStackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    Label theLabel = new Label();
                    // The member header shows group name, group id, version id and priority on one
                    // label.
                    theLabel.Content = cgFamily.ConnectionGroupName + "  " + cgMember.ConnectionGroupId + "   " + cgMember.GroupVersionId + " Priority=" + cgMember.GroupPriority;

                    theHeaderStackPanel.Children.Add(theLabel);


                    tBorder.Child = theHeaderStackPanel;
                    tvi_item.Header = tBorder;

                    Border tBorderH = new Border();


                    tBorderH.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    tBorderH.BorderThickness = new Thickness(1);
                    tBorderH.CornerRadius = new CornerRadius(4);
                    tBorderH.Padding = new Thickness(2);

                    StackPanel thestackPanel = new StackPanel();
                    thestackPanel.Orientation = System.Windows.Controls.Orientation.Vertical;


                    AddFormatedLabelData(thestackPanel, "Group is at client:", cgMember.GroupIsAtClient.ToString(), tooltipLabelMargin, tooltipDataMargin, tboff);
                    // The in-share value is shown in maroon only when the group is neither at the
                    // client nor in the share.
                    if (cgMember.GroupIsAtClient || cgMember.GroupIsInShare)
                    {
                        AddFormatedLabelData(thestackPanel, "Group is in share:", cgMember.GroupIsInShare.ToString(), tooltipLabelMargin, tooltipDataMargin, tboff);
                    }
                    else
                    {
                        AddFormatedLabelData(thestackPanel, "Group is in share:", cgMember.GroupIsInShare.ToString(), tooltipLabelMargin, tooltipDataMargin, tboff2);
                    }
                    if (cgMember.GroupIsInShare)
                    {
                        AddFormatedLabelData(thestackPanel, "File:", cgMember.SharePath, tooltipLabelMargin, tooltipDataMargin, tboff);
                    }
                    AddFormatedLabelData(thestackPanel, "Is Enabled Globally:", cgMember.GroupIsEnabledGlobally.ToString(), tooltipLabelMargin, tooltipDataMargin, tboff);
                    AddFormatedLabelData(thestackPanel, "Is Enabled To User:", cgMember.GroupIsEnabledToUser.ToString(), tooltipLabelMargin, tooltipDataMargin, tboff);


                    tBorderH.Child = thestackPanel;
                    tvi_item.ToolTip = tBorderH;
                    tvi_item.IsExpanded = true;

                    // i numbers the packages from 0 in the order the member lists them, for the
                    // [Pkg n] prefix.
                    int i = 0;
                    foreach (Classes.ConnectionGroupFamilyMemberPackage cgMemberPackage in cgMember.Packages)
                    {
                        MyGridColors memberColors = DeterminePackageGridColors(cgMemberPackage.PackageBucket);


                        TreeViewItem tvi_P_item;
                        tvi_P_item = new TreeViewItem();


                        Border tBorder_P = new Border();
                        tBorder_P.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.DarkGray);
                        tBorder_P.Background = memberColors.Background;
                        tBorder_P.BorderThickness = new Thickness(1);
                        tBorder_P.CornerRadius = new CornerRadius(4);
                        tBorder_P.Padding = new Thickness(2);

                        StackPanel theHeaderStackPanel_Package = new StackPanel();
                        theHeaderStackPanel_Package.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        Label theLabel_P = new Label();
                        theLabel_P.Content = "[Pkg " + i.ToString() + "] " + cgMemberPackage.DisplayName + "    " + cgMemberPackage.PackageId + " "+cgMemberPackage.VersionId; ;
                        theLabel_P.Foreground = memberColors.ForegroundData;

                        theHeaderStackPanel_Package.Children.Add(theLabel_P);


                        tBorder_P.Child = theHeaderStackPanel_Package;
                        tvi_P_item.Header = tBorder_P;

                        Border tBorderH_P = new Border();


                        tBorderH_P.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Black);
                        tBorderH_P.BorderThickness = new Thickness(1);
                        tBorderH_P.CornerRadius = new CornerRadius(4);
                        tBorderH_P.Padding = new Thickness(2);

                        StackPanel thestackPanel_P = new StackPanel();
                        thestackPanel_P.Orientation = System.Windows.Controls.Orientation.Vertical;



                        AddFormatedLabelData(thestackPanel_P, "Package version at client:", cgMemberPackage.IsPackageVersionAtClient.ToString(), tooltipLabelMargin, tooltipDataMargin, tboff);

                        // The extra line about a different version appears only when this exact
                        // version is not at the client but the package is.
                        if (!cgMemberPackage.IsPackageVersionAtClient)
                        {
                            if (cgMemberPackage.IsPackageAtClient)
                            {
                                AddFormatedLabelData(thestackPanel_P, "Different package version at client:", cgMemberPackage.IsPackageAtClient.ToString(), tooltipLabelMargin, tooltipDataMargin, tboff2);
                            }
                        }


                        // "False" when the version is not published at all; otherwise machine
                        // publication, with or without user, or user publication alone.
                        string tvalstr="";
                        if (!cgMemberPackage.IsPackageVersionPublishedGloballyOrToThisUser)
                        {
                            tvalstr = "False";
                        }
                        else if (cgMemberPackage.IsPackageVersionPublishedToMachine)
                        {
                            if (cgMemberPackage.IsPackageVersionPublishedToUser)
                            {
                                tvalstr = "To Machine and User";
                            }
                            else
                            {
                                tvalstr = "To Machine";
                            }
                        }
                        else
                        {
                            tvalstr = "To User";
                        }
                        AddFormatedLabelData(thestackPanel_P, "Package published:", tvalstr, tooltipLabelMargin, tooltipDataMargin, tboff);
                        tBorderH_P.Child = thestackPanel_P;
                        tvi_P_item.ToolTip = tBorderH_P;

                        i++;
                        tvi_item.Items.Add(tvi_P_item);
                    }


                    tvi_cgFam.Items.Add(tvi_item);
                    // Expanding the family once a member has been added means that families with
                    // no members stay collapsed.
                    tvi_cgFam.IsExpanded = true;
                }

                AllDetectedConnGroups.Items.Add(tvi_cgFam);


            }



            AllDetectedConnGroups.Items.Refresh();
            G_AllDetectedGCLabelProcessing.Visibility = System.Windows.Visibility.Hidden;
            if (AllDetectedConnGroups.Items.Count > 0)
            {
                AllDetectedConnGroups.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                G_AllDetectedGCLabelNone.Visibility = System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// Starts the client loader unless one is still running.
        /// </summary>
        private void RunBackground_Client()
        {
            if (BGClient_BackgroundWorker != null)
            {
                if (BGClient_BackgroundWorker.IsBusy == true)
                {
                    return;
                }
            }
            BGClient_BackgroundWorker = new BackgroundWorker();
            BGClient_BackgroundWorker.WorkerSupportsCancellation = false;
            BGClient_BackgroundWorker.WorkerReportsProgress = false;

            BGClient_BackgroundWorker.DoWork += new DoWorkEventHandler(BGClient_DoWork);
            BGClient_BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BGClient_RunWorkerCompleted);

            BGClient_BackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Builds fresh client package and connection group lists off the UI thread, replacing the
        /// previous pass's objects.
        /// </summary>
        private void BGClient_DoWork(object sender, DoWorkEventArgs e)
        {
            M_Client_Packages = new Lists.List_Client_Pkgs();
            M_Client_ConnGroups = new Lists.List_ClientConnGroups();
        }
        /// <summary>
        /// Hides the Current section's processing label, logs the package count and releases wait
        /// index 2 for the rationalize worker.
        /// </summary>
        private void BGClient_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            G_CurrentLabelProcessing.Visibility = System.Windows.Visibility.Hidden;
            DumpToEventlog(2, "The Client currently has " + M_Client_Packages.pList.Count.ToString() + " packages published. ");
            RemediationWaitFors[2].Set();
        }


        /// <summary>
        /// Disables a connection group version globally or for the user, by the same two routes as
        /// AddConnGroup. Exceptions are logged at level 1 and swallowed.
        /// </summary>
        public void DisableConnGroup(string GroupID, string GroupVersionId, bool asGlobal)
        {
            string cmd1 = "";

            try
            {
                if (M_Configuration.R_AutoApply)
                {

                    using Runspace rspace = RunspaceFactory.CreateRunspace();
                    rspace.Open();

                    using Pipeline pipeline = rspace.CreatePipeline();

                    // Unlike the enable step in AddConnGroup, this cmdlet names the group directly
                    // by GroupId and VersionId, so nothing is piped into it.
                    Command cmdPs1 = new Command("Disable-AppvClientConnectionGroup");
                    cmdPs1.Parameters.Add("GroupId", GroupID);
                    cmdPs1.Parameters.Add("VersionId", GroupVersionId);
                    if (asGlobal)
                    {
                        cmdPs1.Parameters.Add("Global");
                    }

                    pipeline.Commands.Add(cmdPs1);
                    cmd1 = cmdPs1.CommandText;

                    foreach (CommandParameter cp in cmdPs1.Parameters)
                    {
                        cmd1 += " -" + cp.Name + " " + cp.Value;
                    }
                    DumpToEventlog(5, "cmd1 created " + cmd1);

                    // Return the output from the command(s) to the monitor.
                    Command cmdPs3 = new Command("out-default");
                    // Merge the error stream with the output stream
                    // so error messages will also be displayed by Out-Default
                    cmdPs3.MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
                    pipeline.Commands.Add(cmdPs3);

                    // Invoke everything we've assembled in the pipeline
                    Collection<PSObject> results = pipeline.Invoke();

                    DumpToEventlog(5, "DetermineIfAddDisabled_Worked_ViaPS:  num results=" + results.Count.ToString());
                    if (pipeline.HadErrors)
                    {
                        while (pipeline.Error.EndOfPipeline == false)
                        {
                            PSObject test = pipeline.Error.Read() as PSObject;
                            if (test != null)
                            {
                                DumpToEventlog(1, "DisableConnGroup Error Result=" + test.ToString());
                            }
                        }
                    }
                    else
                    {
                        foreach (PSObject st in results)
                        {
                            DumpToEventlog(6, "Result=" + st.ToString());
                        }
                    }
                }
                else
                {
                    // For example, a user request for group G version V sends CGDISABLEU^G^V.
                    string x = "CGDISABLE";
                    if (asGlobal)
                    {
                        x += "M^";
                    }
                    else
                    {
                        x += "U^";
                    }
                    string messageS = x + GroupID + "^" + GroupVersionId;
                    ProcessPipeCommunication(messageS);
                }
            }
            catch (Exception e)
            {
                String estr = "ERROR in DisableConnGroup: " + e.Message;
                DumpToEventlog(1, estr);
            }
        }

        /// <summary>
        /// Sends one request to the local pipe server named AVSS and returns the single reply
        /// string. The current session id is put in front, so REMOVEU^P^V from session 2 goes out
        /// as 2^REMOVEU^P^V. The Impersonation level allows the server to act as this client's
        /// identity. Any failure, including a connection timeout, is logged at level 1 and returns
        /// an empty string.
        /// </summary>
        private string ProcessPipeCommunication(string message)
        {
            string retStr = "";

            using NamedPipeClientStream pipeStream = new NamedPipeClientStream(".", "AVSS", PipeDirection.InOut, PipeOptions.Asynchronous, System.Security.Principal.TokenImpersonationLevel.Impersonation, HandleInheritability.Inheritable);
            if (pipeStream == null)
            {
                DumpToEventlog(5, "Pipe is null");
            }
            else
            {
                DumpToEventlog(5, "PipeCreated");
            }
            try
            {
                // Connect waits at most 2000 ms for the server end to accept and throws if it does
                // not, which lands in the catch below.
                pipeStream.Connect(2000);
                DumpToEventlog(5, "Connected");
                // The session id lets the receiving side tell which session the request came from.
                int thisSession = System.Diagnostics.Process.GetCurrentProcess().SessionId;
                string sendStuff = thisSession.ToString() + "^" + message;

                // AVSS_Messaging handles the string framing on the pipe. The reply is read right
                // after the write, on the same connection.
                AVSS_Messaging sspipe = new AVSS_Messaging(pipeStream);
                DumpToEventlog(5, "Send: " + sendStuff);
                sspipe.WriteString(sendStuff);
                retStr = sspipe.ReadString();
                DumpToEventlog(5, "Received: " + retStr);
                pipeStream.Close();
            }
            catch (Exception e)
            {
                // The reply stays empty here, so callers that look at it cannot tell a failure
                // from an empty reply.
                DumpToEventlog(1, "Error sending to service: " + e.Message);

            }
            return retStr;
        }


        /// <summary>
        /// Unpublishes a package version in the chosen scope and then removes it from the client,
        /// by the same two routes as AddPackage. Exceptions are logged at level 1 and swallowed.
        /// </summary>
        private void RemovePackage(string PackageId, string VersionId, bool AsGlobal)
        {
            string cmd1 = "";
            string cmd2 = "";
            string estr = "";
            try
            {
                if (M_Configuration.R_AutoApply)
                {

                    using Runspace rspace = RunspaceFactory.CreateRunspace();
                    rspace.Open();

                    using Pipeline pipeline = rspace.CreatePipeline();
                    DumpToEventlog(5, "Pipeline created for removal of " + PackageId + " " + VersionId);

                    // Unpublishing comes first in the pipeline; -Global applies only to this step.
                    Command cmdPs1 = new Command("UnPublish-AppvClientPackage");
                    cmdPs1.Parameters.Add("PackageId", PackageId);
                    cmdPs1.Parameters.Add("VersionId", VersionId);
                    if (AsGlobal)
                    {
                        cmdPs1.Parameters.Add("Global");
                    }

                    pipeline.Commands.Add(cmdPs1);
                    cmd1 = cmdPs1.CommandText + " -PackageId " + PackageId + " -VersionId " + VersionId;
                    if (AsGlobal)
                    {
                        cmd1 = cmd1 + " -Global";
                    }
                    DumpToEventlog(5, "cmd1 created " + cmd1);


                    // Remove-AppvClientPackage gets the unpublished package from the pipeline and
                    // is given no scope switch or ids of its own.
                    Command cmdPs2 = new Command("Remove-AppvClientPackage");
                    pipeline.Commands.Add(cmdPs2);
                    cmd2 = cmdPs2.CommandText;
                    DumpToEventlog(5, "cmd2 created " + cmd2);

                    // Return the output from the command(s) to the monitor.
                    Command cmdPs3 = new Command("out-default");
                    // Merge the error stream with the output stream
                    // so error messages will also be displayed by Out-Default
                    cmdPs3.MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
                    pipeline.Commands.Add(cmdPs3);

                    // Invoke everything we've assembled in the pipeline
                    Collection<PSObject> results = pipeline.Invoke();

                    DumpToEventlog(5, "DetermineIfUnPublishRemove_Worked_ViaPS:  num results=" + results.Count.ToString());
                    if (pipeline.HadErrors)
                    {
                        while (pipeline.Error.EndOfPipeline == false)
                        {
                            PSObject test = pipeline.Error.Read() as PSObject;
                            if (test != null)
                            {
                                DumpToEventlog(1, "RemovePackage Error Result=" + test.ToString());
                            }
                        }
                    }
                    else
                    {
                        foreach (PSObject st in results)
                        {
                            DumpToEventlog(6, "Result=" + st.ToString());
                        }
                    }
                }
                else
                {
                    // For example, a global removal of package P version V sends REMOVEM^P^V.
                    string x;
                    if (AsGlobal)
                    {
                        x = "REMOVEM^";
                    }
                    else
                    {
                        x = "REMOVEU^";
                    }
                    string messageS = x + PackageId + "^" + VersionId;
                    ProcessPipeCommunication(messageS);

                }


            }

            catch (Exception e)
            {
                estr = "ERROR in RemovePackage: " + e.Message;
                DumpToEventlog(1, estr);
            }
        }




        /// <summary>
        /// Same as RemovePackage, but it stops after unpublishing, so the package stays on the
        /// client.
        /// </summary>
        private void UnpublishPackage(string PackageId, string VersionId, bool AsGlobal)
        {
            string cmd1 = "";
            string estr = "";
            try
            {
                if (M_Configuration.R_AutoApply)
                {

                    using Runspace rspace = RunspaceFactory.CreateRunspace();
                    rspace.Open();

                    using Pipeline pipeline = rspace.CreatePipeline();
                    DumpToEventlog(5, "Pipeline created for unpublish of " + PackageId + " " + VersionId);

                    // The unpublish step is identical to the first step of RemovePackage.
                    Command cmdPs1 = new Command("UnPublish-AppvClientPackage");
                    cmdPs1.Parameters.Add("PackageId", PackageId);
                    cmdPs1.Parameters.Add("VersionId", VersionId);
                    if (AsGlobal)
                    {
                        cmdPs1.Parameters.Add("Global");
                    }

                    pipeline.Commands.Add(cmdPs1);
                    cmd1 = cmdPs1.CommandText + " -PackageId " + PackageId + " -VersionId " + VersionId;
                    if (AsGlobal)
                    {
                        cmd1 = cmd1 + " -Global";
                    }
                    DumpToEventlog(5, "cmd1 created " + cmd1);

                    // Return the output from the command(s) to the monitor.
                    Command cmdPs3 = new Command("out-default");
                    // Merge the error stream with the output stream
                    // so error messages will also be displayed by Out-Default
                    cmdPs3.MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
                    pipeline.Commands.Add(cmdPs3);

                    // Invoke everything we've assembled in the pipeline
                    Collection<PSObject> results = pipeline.Invoke();

                    DumpToEventlog(5, "DetermineIfUnPublishRemove_Worked_ViaPS:  num results=" + results.Count.ToString());
                    if (pipeline.HadErrors)
                    {
                        while (pipeline.Error.EndOfPipeline == false)
                        {
                            PSObject test = pipeline.Error.Read() as PSObject;
                            if (test != null)
                            {
                                DumpToEventlog(1, "UnpublishPackage Error Result=" + test.ToString());
                            }
                        }
                    }
                    else
                    {
                        foreach (PSObject st in results)
                        {
                            DumpToEventlog(6, "Result=" + st.ToString());
                        }
                    }
                }
                else
                {
                    // For example, a user request sends UNPUBLISHU^P^V.
                    string x;
                    if (AsGlobal)
                    {
                        x = "UNPUBLISHM^";
                    }
                    else
                    {
                        x = "UNPUBLISHU^";
                    }
                    string messageS = x + PackageId + "^" + VersionId;
                    ProcessPipeCommunication(messageS);

                }



            }

            catch (Exception e)
            {
                estr = "ERROR in RemovePackage: " + e.Message;
                DumpToEventlog(1, estr);
            }
        }



        /// <summary>
        /// Widths are recomputed first, then heights, on every size change of the window.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateComponentWidths();
            UpdateComponentHeights();
        }


        /// <summary>
        /// Splits the window height among the status sections that are not minimized. Minimized
        /// sections are fixed at MinimizedHeight and added to the reserved height along with the
        /// fixed chrome. The open sections share what is left equally, but none gets less than
        /// MinimalComponentHeight. Example: if the remaining height after reservations is 600 and
        /// three sections are open, each gets 200. Exceptions are swallowed.
        /// </summary>
        private void UpdateComponentHeights()
        {
            try
            {
                // if something is visible, and it is not minimized -- give it a row
                int numToAutoSize = 0;

                double reservedHeight = (int)FixedSizes.HeightFixedPortion; // menu and the two rows in the master grid, 23, 23 and 12 for some padding
 

                // count the number that are visible and want to be auto sized
                if (Sz_Available.is_minimized)
                {
                    Sz_Available.current_height = (int)FixedSizes.MinimizedHeight;
                    AvailablePackages.Height = Sz_Available.current_height;
                    // Row indices 0 to 4 of GridViewByStatus correspond to Available, Upgrade,
                    // Current, Unauthorized and Unavailable, in that order.
                    GridViewByStatus.RowDefinitions[0].Height = new GridLength(Sz_Available.current_height);
                    reservedHeight += Sz_Available.current_height;
                }
                else
                {
                    numToAutoSize++;
                }

                if (Sz_Upgrade.is_minimized)
                {
                    Sz_Upgrade.current_height = (int)FixedSizes.MinimizedHeight;
                    UpgradePackages.Height = Sz_Upgrade.current_height;
                    // The Upgrade section also sizes its outer G_UpgradePackages container; the
                    // other sections size only the list and the row.
                    G_UpgradePackages.Height = Sz_Upgrade.current_height;
                    GridViewByStatus.RowDefinitions[1].Height = new GridLength(Sz_Upgrade.current_height);
                    reservedHeight += Sz_Upgrade.current_height;
                }
                else
                {
                    numToAutoSize++;
                }

                if (Sz_Current.is_minimized)
                {
                    Sz_Current.current_height = (int)FixedSizes.MinimizedHeight;
                    CurrentPackages.Height = Sz_Current.current_height;
                    GridViewByStatus.RowDefinitions[2].Height = new GridLength(Sz_Current.current_height);
                    reservedHeight += Sz_Current.current_height;
                }
                else
                {
                    numToAutoSize++;
                }

                if (Sz_Unauthorized.is_minimized)
                {
                    Sz_Unauthorized.current_height = (int)FixedSizes.MinimizedHeight;
                    UnauthorizedPackages.Height = Sz_Unauthorized.current_height;
                    GridViewByStatus.RowDefinitions[3].Height = new GridLength(Sz_Unauthorized.current_height);
                    reservedHeight += Sz_Unauthorized.current_height;
                }
                else
                {
                    numToAutoSize++;
                }

                // When Unavailable is switched off, its row collapses to 0 and takes no share of
                // the height.
                if (M_Configuration.R_ShowUnavailable)
                {
                    G_UnavailablePackages.Visibility = System.Windows.Visibility.Visible;
                    if (Sz_UnAvailable.is_minimized)
                    {
                        Sz_UnAvailable.current_height = (int)FixedSizes.MinimizedHeight;
                        UnavailablePackages.Height = Sz_UnAvailable.current_height;
                        GridViewByStatus.RowDefinitions[4].Height = new GridLength(Sz_UnAvailable.current_height);
                        reservedHeight += Sz_UnAvailable.current_height;

                    }
                    else
                    {
                        numToAutoSize++;
                    }
                }
                else
                {
                    G_UnavailablePackages.Visibility = System.Windows.Visibility.Hidden;
                    GridViewByStatus.RowDefinitions[4].Height = new GridLength(0);
                }




                // If every section is minimized, nothing is divided, and only the tree view
                // heights below are updated.
                if (numToAutoSize>0)
                {
                    double newHeight = (ActualHeight - reservedHeight) / numToAutoSize;
                    // The floor wins over fitting the window, so in a short window the open
                    // sections may together be taller than the space left.
                    if (newHeight<(int)FixedSizes.MinimalComponentHeight)
                    { 
                        newHeight = (int)FixedSizes.MinimalComponentHeight; 
                    }

                    if (!Sz_Available.is_minimized)
                    {
                        Sz_Available.current_height = newHeight;
                        AvailablePackages.Height = newHeight;
                        GridViewByStatus.RowDefinitions[0].Height = new GridLength(newHeight);
                    }

                    if (!Sz_Upgrade.is_minimized)
                    {
                        Sz_Upgrade.current_height = newHeight;
                        UpgradePackages.Height = newHeight;
                        G_UpgradePackages.Height = newHeight;
                        GridViewByStatus.RowDefinitions[1].Height = new GridLength(newHeight);
                    }

                    if (!Sz_Current.is_minimized)
                    {
                        Sz_Current.current_height = newHeight;
                        CurrentPackages.Height = newHeight;
                        GridViewByStatus.RowDefinitions[2].Height = new GridLength(newHeight);
                    }

                    
                    if (!Sz_Unauthorized.is_minimized)
                    {
                        Sz_Unauthorized.current_height = newHeight;
                        UnauthorizedPackages.Height = newHeight;
                        GridViewByStatus.RowDefinitions[3].Height = new GridLength(newHeight);
                    }

                    if (M_Configuration.R_ShowUnavailable)
                    {
                        if (!Sz_UnAvailable.is_minimized)
                        {
                            Sz_UnAvailable.current_height = newHeight;
                            UnavailablePackages.Height = newHeight;
                            GridViewByStatus.RowDefinitions[4].Height = new GridLength(newHeight);
                        }
                    }
                   
                }
                // The name and connection group trees fill the window height minus a separate
                // fixed portion, whichever view is showing.
                AllDetectedPackages.Height = ActualHeight - (int)FixedSizes.HeightFixedPortionNames;
                AllDetectedConnGroups.Height = ActualHeight - (int)FixedSizes.HeightFixedPortionNames;
            }
            catch
            {}
            
        }
        /// <summary>
        /// All status lists share one width: the window width minus WidthFixedPortion. The trees
        /// use their own fixed portion. Exceptions are ignored.
        /// </summary>
        private void UpdateComponentWidths()
        {
            try
            {
                double newWidth = (ActualWidth - (int)FixedSizes.WidthFixedPortion);
                AvailablePackages.Width = newWidth;
                UpgradePackages.Width = newWidth;
                CurrentPackages.Width = newWidth;
                UnauthorizedPackages.Width = newWidth;
                // The Unavailable list is 10 pixels narrower than the other status lists.
                UnavailablePackages.Width = (newWidth - 10);
                AllDetectedPackages.Width = ActualWidth - (int)FixedSizes.WidthFixedPortionNames;
                AllDetectedConnGroups.Width = ActualWidth - (int)FixedSizes.WidthFixedPortionNames;
            }
            catch
            {
            } 
        
        }



        


        /// <summary>
        /// Starts the AD loader unless one is still running.
        /// </summary>
        private void RunBackground_AD()
        {
            if (BGAD_BackgroundWorker != null)
            {
                if (BGAD_BackgroundWorker.IsBusy == true)
                {
                    return;
                }
            }
            BGAD_BackgroundWorker = new BackgroundWorker();
            BGAD_BackgroundWorker.WorkerSupportsCancellation = false;
            BGAD_BackgroundWorker.WorkerReportsProgress = false;

            BGAD_BackgroundWorker.DoWork += new DoWorkEventHandler(BGAD_DoWork);
            BGAD_BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BGAD_RunWorkerCompleted);

            BGAD_BackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Loads AD data only when R_UseAD is on. It creates the helper for the configured OU,
        /// looks up the machine's AD identity and the machine's groups, then builds the OU item
        /// list with user and machine authorization. Each step is traced at level 7.
        /// </summary>
        private void BGAD_DoWork(object sender, DoWorkEventArgs e)
        {
            DumpToEventlog(7, "BACKGROUNDAD: START");
            if (M_Configuration.R_UseAD)
            {
                
                
                // Creating the helper again on every pass means that OU or log level changes made
                // through Refresh take effect.
                M_adu = new AD.ADUtils(M_Configuration.R_OU, M_Configuration.R_EventLogLevel);
                DumpToEventlog(7, "BACKGROUNDAD: ADUTIL done");
                M_CurrentMachineWindowsIdentity = M_adu.GetMachineIdentity(M_CurrentMachineName);
                DumpToEventlog(7, "BACKGROUNDAD: GETMACHINEIDENTITY done");
                
                // The static group list is fetched only while it is empty, so later passes in the
                // same process reuse it.
                if (MainWindow.MachinesGroupsPrincipalList.Count == 0)
                {
                    MainWindow.MachinesGroupsPrincipalList = M_adu.GetMachineGroupsPrincipals(M_CurrentMachineWindowsIdentity);
                }
                DumpToEventlog(7, "BACKGROUNDAD: GetMachineGroupsPrincipals done");

                // The item list needs both identities; the user identity comes from
                // InitialzeIdentity, which runs before the first pass.
                M_AD_Ou_AppItems = new Lists.List_AD_Ou_AppItems(M_adu, M_CurrentMachineWindowsIdentity, M_CurrentUserWindowsIdentity, M_Configuration.R_EventLogLevel);
                DumpToEventlog(7, "BACKGROUNDAD: List_AD_OU_AppItems done");
            }
            DumpToEventlog(7, "BACKGROUNDAD: END");
        }
        /// <summary>
        /// Logs the AD results and releases wait index 0. This happens whether or not AD is used,
        /// so a disabled AD step never holds up the rationalize worker.
        /// </summary>
        private void BGAD_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            G_AvailableLabelProcessing.Visibility = System.Windows.Visibility.Hidden;
            if (M_Configuration.R_UseAD)
            {
                // The no-AD label is hidden only when an AD entry object was obtained; otherwise
                // its visibility is left unchanged.
                if (M_adu != null && M_adu.MyAdEntryObject != null)
                {
                    G_AvailableLabelNoAD.Visibility = System.Windows.Visibility.Hidden;
                }
                int count_user = 0;
                int count_mach = 0;
                // An item authorized for both the user and the machine counts in both totals, so
                // the two counts can add up to more than the number of items.
                foreach (Classes.AD_Ou_AppItem item in M_AD_Ou_AppItems.itemsAssigned)
                {
                    if (item.IsUserAuthorized)
                    {
                        count_user++;
                    }
                    if (item.IsMachineAuthorized)
                    {
                        count_mach++;
                    }
                }

                DumpToEventlog(2, "Domain " + M_adu.CurrentDomainName + " OU " + M_Configuration.R_OU + " has " + M_AD_Ou_AppItems.itemsAssigned.Count.ToString() + " packages assigned. User/Machine=" + count_user.ToString() + "/" + count_mach.ToString());
                DumpToEventlog(2, "Domain " + M_adu.CurrentDomainName + " OU " + M_Configuration.R_OU + " has " + M_AD_Ou_AppItems.itemsNotAssigned.Count.ToString() + " additional packages not assigned.");
                
            }
            else
            {
                DumpToEventlog(2, "Product is configured to ignore AD.");
            }

            // Set last, after logging, so the merge starts only once this handler has finished
            // with the AD list.
            RemediationWaitFors[0].Set();


        }

        /// <summary>
        /// Starts the package store loader unless one is still running.
        /// </summary>
        private void RunBackground_Content()
        {
            if (BGContent_BackgroundWorker != null)
            {
                if (BGContent_BackgroundWorker.IsBusy == true)
                { 
                    return; 
                }
            }
            BGContent_BackgroundWorker = new BackgroundWorker();
            BGContent_BackgroundWorker.WorkerSupportsCancellation = false;
            BGContent_BackgroundWorker.WorkerReportsProgress = false;

            BGContent_BackgroundWorker.DoWork += new DoWorkEventHandler(BGContent_DoWork);
            BGContent_BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BGContent_RunWorkerCompleted);

            BGContent_BackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Reads the package and connection group lists from the configured store location R_URI,
        /// off the UI thread.
        /// </summary>
        private void BGContent_DoWork(object sender, DoWorkEventArgs e)
        {
            M_UNC_Packages = new Lists.List_UNC_Packages(M_Configuration.R_URI, M_Configuration.R_EventLogLevel);
            M_UNC_ConnGroups = new Lists.List_UNC_ConnGroups(M_Configuration.R_URI, M_Configuration.R_EventLogLevel);
        }
        /// <summary>
        /// Hides the Upgrade section's processing label, logs the store's package count and
        /// releases wait index 1.
        /// </summary>
        private void BGContent_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            G_UpgradeLabelProcessing.Visibility = System.Windows.Visibility.Hidden;
            DumpToEventlog(2, "UNC " + M_Configuration.R_URI + " has " + M_UNC_Packages.pList.Count.ToString() + " packages in storage.");
            RemediationWaitFors[1].Set();
        }

        
        /// <summary>
        /// Startup order matters. The configuration must exist before any logging and before
        /// RunAPass, and identity must be known before the AD worker starts. Graphics are set up
        /// first so that the lists start hidden and bound.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // determine if we are running the 64-bit version of the OS or not
            try
                {
                // If the PROCESSOR_ARCHITECTURE variable is missing, ToUpper throws, the exception
                // is caught, and IsThisAnX64OS stays false. RationalizeByNamesBucketList uses this
                // flag to mark x64-sequenced store packages as Unavailable.
                if (Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").ToUpper().Equals("AMD64"))
                {
                    IsThisAnX64OS = true;
                }
                
                    
                }
            catch
            {
            }
        
                

            // initializegraphics
            InitializeMyGraphics();
            //initializeviewsettings from registry
            InitializeFromRegistry();
            // Setting the menu check when the option is already on raises Checked, but
            // Unavailable_Checked does nothing because the configuration already matches.
            if (M_Configuration.R_ShowUnavailable)
            {
                MiShowUnavailable.IsChecked = true;
            }
            // initializeidentity
            InitialzeIdentity();
            // run a pass
            RunAPass();

        }

        /// <summary>
        /// Starts one full refresh. It shows processing labels, resets the three wait events,
        /// starts the three loaders and then the rationalize worker, which blocks until all loaders
        /// have signalled. It is called at startup, from Refresh, and after every add, upgrade,
        /// remove or unpublish request.
        /// </summary>
        public void RunAPass()
        {
            G_AvailableLabelProcessing.Visibility = System.Windows.Visibility.Visible;
            G_AvailableLabelNone.Visibility = System.Windows.Visibility.Hidden;
            G_UpgradeLabelProcessing.Visibility = System.Windows.Visibility.Visible;
            G_UpgradeLabelNone.Visibility = System.Windows.Visibility.Hidden;
            G_CurrentLabelProcessing.Visibility = System.Windows.Visibility.Visible;
            G_CurrentLabelNone.Visibility = System.Windows.Visibility.Hidden;
            G_UnauthorizedLabelProcessing.Visibility = System.Windows.Visibility.Visible;
            G_UnauthorizedLabelNone.Visibility = System.Windows.Visibility.Hidden;
            // The Unavailable processing label is shown only when that section is enabled.
            if (M_Configuration.R_ShowUnavailable)
            {
                G_UnavailableLabelProcessing.Visibility = System.Windows.Visibility.Visible;
                G_UnavailableLabelNone.Visibility = System.Windows.Visibility.Hidden;
            }

            for (int i=0;i<3;i++)
            {
                RemediationWaitFors[i].Reset();     // the same events, so a rationalize worker still waiting from the last pass goes on with this one
            }
            // The three loaders run in parallel. Their start order does not matter, because the
            // merge waits on all of them.
            InitializeAD();
            InitializeContentList();
            InitializeClientList();
            RationalizeTheLists();
        }

        /// <summary>
        /// Hides every status list until the first pass has data and binds each list to the initial
        /// empty collection.
        /// </summary>
        public void InitializeMyGraphics()
        {
            // hide the lists
            AvailablePackages.Visibility = System.Windows.Visibility.Hidden;
            UpgradePackages.Visibility = System.Windows.Visibility.Hidden;
            CurrentPackages.Visibility = System.Windows.Visibility.Hidden;
            UnauthorizedPackages.Visibility = System.Windows.Visibility.Hidden;
            UnavailablePackages.Visibility = System.Windows.Visibility.Hidden;

            AvailablePackages.ItemsSource = _fAvailablePackages;
            UpgradePackages.ItemsSource = _fUpgradablePackages;
            CurrentPackages.ItemsSource = _fCurrentPackages;
            UnauthorizedPackages.ItemsSource = _fUnauthorizedPackages;
            UnavailablePackages.ItemsSource = _fUnavailablePackages;
        }

        /// <summary>
        /// Creates a new configuration object, replacing any earlier one, and logs its values at
        /// level 2 together with the entry assembly version.
        /// </summary>
        public void InitializeFromRegistry()
        {
            M_Configuration = new Classes.ToolConfig();
            DumpToEventlog(2, "\r\n\r\nStarting AppV_SelfServe  " + Assembly.GetEntryAssembly().GetName().Version.ToString()
                + "\r\nAppV_SelfService Configuration"
                + "\r\n     UseAD=" + M_Configuration.R_UseAD.ToString()
                + "\r\n AutoStart=" + M_Configuration.R_AutoApply.ToString()
                + "\r\n    App_OU=" + M_Configuration.R_OU
                + "\r\n  TimerSec=" + M_Configuration.R_TimerValue + " sec"
                + "\r\n   UNCPath=" + M_Configuration.R_URI
                + "\r\n  EventLog=" + M_Configuration.R_EventLogLevel.ToString()
                + "\r\n Unpublish=" + M_Configuration.R_Do_Unpublish.ToString()
                + "\r\n RemoveUser=" + M_Configuration.R_Do_RemoveUser.ToString()
                + "\r\n RemoveMach=" + M_Configuration.R_Do_RemoveMachine.ToString()
                );
        }
        /// <summary>
        /// Takes the user identity from the identity helper and the machine name from the
        /// environment, logging both at level 2.
        /// </summary>
        public void InitialzeIdentity()
        {
            AD.WindowsIdentityUtils w = new AD.WindowsIdentityUtils();
            M_CurrentUserWindowsIdentity = w.UserIdentity;
            DumpToEventlog(2, "UserName = " + M_CurrentUserWindowsIdentity.Name);
            M_CurrentMachineName = System.Environment.MachineName;
            DumpToEventlog(2, "MachineName = " + M_CurrentMachineName);
        }

        /// <summary>
        /// Each of these wrappers only starts its background worker and returns at once.
        /// </summary>
        public void InitializeAD()
        {
            RunBackground_AD();
        }
        public void InitializeContentList()
        {
            RunBackground_Content();
        }
        public void InitializeClientList()
        {
            RunBackground_Client();
        }
        public void RationalizeTheLists()
        {
            RunBackground_Rationalize();
        }

        /// <summary>
        /// Returns the first client package whose name is exactly equal to name (ordinal,
        /// case-sensitive comparison), or null. An item that throws during the comparison, such as
        /// one with a null name, is skipped.
        /// </summary>
        public Classes.PkgItem Find_PkgItemByName(string name)
        {
            foreach (Classes.PkgItem item in M_Client_Packages.pList)
            {
                try
                {
                    if (item.Name.Equals(name))
                    {
                        return item;
                    }
                }
                catch
                {
                }
            }
            return null;
        }
        /// <summary>
        /// Like Find_PkgItemByName, but the match must also be published to the user or globally.
        /// An unpublished earlier match does not stop the search.
        /// </summary>
        public Classes.PkgItem Find_PublishedPkgItemByName(string name)
        {
            foreach (Classes.PkgItem item in M_Client_Packages.pList)
            {
                try
                {
                    if (item.Name.Equals(name))
                    {
                        if (item.IsPublishedToUser || item.IsPublishedGlobally)
                        {
                            return item;
                        }
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        public Classes.PkgItemUNC FindNewer_UncItemByNameId(string name, string PkgId, string PkgVerId, string Version)
        {
            Classes.PkgItemUNC retVal = null;
            try
            {
                // Substring(6) throws for strings shorter than six characters, and Convert.ToInt32
                // throws for a remaining part that is not a whole number.
                int test1 = Convert.ToInt32(Version.Substring(6));
                foreach (Classes.PkgItemUNC item in M_UNC_Packages.pList)
                {
                    DumpToEventlog(12, "CMP " + name + " VS " + item.PkgInternal_Name);
                    try
                    {
                        if (item.PkgInternal_Name.Equals(name))
                        {
                            DumpToEventlog(12, "CMP " + PkgId + " VS " + item.PkgInternal_IDGuid);
                            if (item.PkgInternal_IDGuid.Equals(PkgId))
                            {
                                DumpToEventlog(12, "CMP " + PkgVerId + " VS " + item.PkgInternal_VersionIDGuid);
                                // The version id must differ, so the given version is never
                                // returned even when its number ties.
                                if (!item.PkgInternal_VersionIDGuid.Equals(PkgVerId))
                                {
                                    DumpToEventlog(12, "CMP " + Version + " VS " + item.PkgInternal_Version);
                                    int test2 = Convert.ToInt32(item.PkgInternal_Version.Substring(6));
                                    if (test2 > test1)
                                    {
                                        retVal = item;
                                        test1 = test2;
                                    }
                                }
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        DumpToEventlog(11, "CMP ERROR " + e.Message);
                    }

                }
            }
            catch(Exception e)
            {
                DumpToEventlog(11, "CMP ERROR " + e.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Returns the store item with this name whose version number, parsed from the text after
        /// the first six characters, is highest. Ties keep the first item seen. With no match the
        /// result is null, and items that cannot be parsed are skipped.
        /// </summary>
        public Classes.PkgItemUNC FindNewest_UncItemByName(string name)
        {
            Classes.PkgItemUNC retVal = null;
            // The running best starts at 0, so an item whose parsed number is 0 or less is never
            // returned.
            int test1p = 0;
            foreach (Classes.PkgItemUNC item in M_UNC_Packages.pList)
            {
                try
                {
                    if (item.PkgInternal_Name.Equals(name))
                    {
                        int test2 = Convert.ToInt32(item.PkgInternal_Version.Substring(6));
                        if (test2 > test1p)
                        {
                            retVal = item;
                            test1p = test2;
                        }
                    }
                }
                catch
                {
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the store item matching both the package id and the version id exactly, or null.
        /// The first match ends the search.
        /// </summary>
        public Classes.PkgItemUNC Find_UncItemByIds(string PkgId, string PkgVerId)
        {
            Classes.PkgItemUNC retVal = null;
            foreach (Classes.PkgItemUNC item in M_UNC_Packages.pList)
            {
                try
                {
                    if (item.PkgInternal_IDGuid.Equals(PkgId))
                    {
                        if (item.PkgInternal_VersionIDGuid.Equals(PkgVerId))
                        {
                            return item;
                        }
                    }
                }
                catch
                {
                }
            }
            return retVal;
        }

        /// <summary>
        /// Collects every client package with exactly this name; the result is empty, never null,
        /// when none match.
        /// </summary>
        public List<Classes.PkgItem> FindClientItemsbyName(string name)
        {
            List<Classes.PkgItem> retVal = new List<Classes.PkgItem>();
            foreach (Classes.PkgItem item in M_Client_Packages.pList)
            {
                try
                {
                    if (item.Name.Equals(name))
                    {
                        retVal.Add(item);
                    }
                }
                catch
                {
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the client package with this package id and version id, or null.
        /// </summary>
        public Classes.PkgItem Find_ClientItembyIds(string PkgId, string PkgVerId) 
        {
            Classes.PkgItem retVal = null;
            foreach (Classes.PkgItem item in M_Client_Packages.pList)
            {
                try
                {
                    if (item.PackageId.Equals(PkgId))
                    {
                        if (item.VersionId.Equals(PkgVerId))
                        {
                            return item;
                        }
                    }
                }
                catch
                {
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the client connection group with this group id and version id, or null.
        /// </summary>
        public Classes.ClientConnGroup Find_ClientCGbyIds(string GroupId, string GroupVerId)
        {
            Classes.ClientConnGroup retVal = null;
            foreach (Classes.ClientConnGroup item in M_Client_ConnGroups.ccgList)
            {
                try
                {
                    if (item.AppConnectionGroupId.Equals(GroupId))
                    {
                        if (item.VersionId.Equals(GroupVerId))
                        {
                            return item;
                        }
                    }
                }
                catch
                {
                }
            }
            return retVal;
        }

        /// <summary>
        /// Lists the client connection groups that are enabled in the requested scope and include
        /// the given package version. A client group's packages are found through the rationalized
        /// family member with the same group id and version id. It is used before removing or
        /// unpublishing, so that dependent groups are disabled first.
        /// </summary>
        private List<Classes.ClientConnGroup> GetCGsforPkg(string PackageId, string VersionId, bool asGlobal)
        {
            List<Classes.ClientConnGroup> retList = new List<Classes.ClientConnGroup>();
            foreach (Classes.ClientConnGroup ccg in M_Client_ConnGroups.ccgList)
            {
                // asGlobal decides which enablement flag counts: a global request looks only at
                // groups enabled globally, and a user request only at groups enabled to the user.
                if (asGlobal && ccg.IsEnabledGlobally || !asGlobal && ccg.IsEnabledToUser)
                {
                    foreach (Classes.ConnectionGroupFamily cgf in M_ConnectionGroupsSortedByName.Families)
                    {
                        foreach (Classes.ConnectionGroupFamilyMember cgm in cgf.Members)
                        {
                            // only look at the member that describes this client connection group
                            if (!string.Equals(cgm.ConnectionGroupId, ccg.AppConnectionGroupId) || !string.Equals(cgm.GroupVersionId, ccg.VersionId))
                            {
                                continue;
                            }
                            foreach (Classes.ConnectionGroupFamilyMemberPackage cgmPackage in cgm.Packages)
                            {
                                if (cgmPackage.PackageId.Equals(PackageId) && cgmPackage.VersionId.Equals(VersionId))
                                {
                                    retList.Add(ccg);
                                    // break stops after the first matching package of a member, so
                                    // one member adds its group at most once.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return retList;
        }


        /// <summary>
        /// After a package is added, enables any Available connection group version whose packages
        /// are now all in place in the same scope. The group is applied only when the new package
        /// belongs to it and every other package is already at the client and published in that
        /// scope.
        /// </summary>
        private void CheckForDependentConnGroupAndAddEnable(Classes.PkgItemUNC uncItem, bool asGlobal)
        {
            foreach (Classes.ConnectionGroupFamily cgf in M_ConnectionGroupsSortedByName.Families)
            {
                foreach (Classes.ConnectionGroupFamilyMember cgm in cgf.Members)
                {
                    bool isDependant = false;
                    // The flag for the other scope starts false and is never set true, so only the
                    // flag for the requested scope can end up true.
                    bool ADUpOK_Global = asGlobal;
                    bool ADUpOK_User = !asGlobal;
                    // Only members bucketed Available are considered; the new package cannot make
                    // a Current, Upgrade or Unavailable member qualify here.
                    if (cgm.GroupMemberBucket == Classes.ConnGroupBuckets.Available)
                    {
                        foreach (Classes.ConnectionGroupFamilyMemberPackage cgmPackage in cgm.Packages)
                        {
                            // The package just added is what links the group to this request; it
                            // is not required to be at the client yet, since the client lists are
                            // from before the add.
                            if (cgmPackage.PackageId.Equals(uncItem.PkgInternal_IDGuid) && cgmPackage.VersionId.Equals(uncItem.PkgInternal_VersionIDGuid))
                            {
                                isDependant = true;
                            }
                            else
                            {
                                // is this connection group tied to a package in any state?
                                Classes.PkgItem clientPkgItem = Find_ClientItembyIds(cgmPackage.PackageId, cgmPackage.VersionId);
                                // Every other package must already be at the client and published
                                // in the requested scope; one missing or unpublished package
                                // blocks the group. Example: P is added globally to a group of P
                                // and Q, and Q is published only to the user. ADUpOK_Global ends
                                // false and nothing is done.
                                if (clientPkgItem != null)
                                {
                                    if (asGlobal && !clientPkgItem.IsPublishedGlobally)
                                    {
                                        ADUpOK_Global = false;
                                    }
                                    else if (!asGlobal && !clientPkgItem.IsPublishedToUser)
                                    {
                                        ADUpOK_User = false;
                                    }
                                }
                                else
                                {
                                    ADUpOK_Global = false;
                                    ADUpOK_User = false;
                                }
                            }
                        }
                    }
                    if (isDependant)
                    {
                        if (asGlobal & ADUpOK_Global || !asGlobal & ADUpOK_User)
                        {
                            Classes.ClientConnGroup singleCCG = Find_ClientCGbyIds(cgm.ConnectionGroupId, cgm.GroupVersionId);
                            // The group is applied when the client lacks it or it is not enabled
                            // in this scope. enableonly is GroupIsAtClient, so a group already on
                            // the client is only enabled, and a new one is added from SharePath.
                            if (singleCCG == null || (asGlobal && !singleCCG.IsEnabledGlobally || !asGlobal && !singleCCG.IsEnabledToUser))
                            {
                                // add it
                                AddConnGroup(cgm.SharePath, cgm.GroupIsAtClient, cgm.ConnectionGroupId, cgm.GroupVersionId, asGlobal);
                            }
                        }
                    }
                }
            }
        }

        // context menu to add a package in the "Available" list
        private void AvailableMi_AddU_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            // The U menu entry passes asGlobal false for the user scope; the M entry below passes
            // true for the global scope.
            AvailableMi_Add_MouseDoubleClick_1(sender, e, false);
        }
        private void AvailableMi_AddM_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            AvailableMi_Add_MouseDoubleClick_1(sender, e, true);
        }
        /// <summary>
        /// Uses the list's SelectedIndex to pick the display item. It then installs the newest
        /// store version with that display name, rather than the exact selected version, enables
        /// any connection group the package completes, and starts a new pass. With no selection the
        /// index is -1, the indexer throws, and the error is logged.
        /// </summary>
        private void AvailableMi_Add_MouseDoubleClick_1(object sender, RoutedEventArgs e, bool asGlobal)
        { 
            try
            {
                int index = AvailablePackages.SelectedIndex;
                // The index is valid for M_fAvailablePackages only because
                // RationalizeDisplayByStatus bound this list to that same collection.
                Classes.PkgItemUNC uncItem = FindNewest_UncItemByName(M_fAvailablePackages[index].DisplayName);
                if (uncItem != null)
                {
                    DumpToEventlog(3, "Request to add available package " + uncItem.UNC_Folder + @"\" + uncItem.AppV_Filename);
                    AddPackage(uncItem.UNC_Folder, uncItem.AppV_Filename, uncItem.PkgInternal_IDGuid, uncItem.PkgInternal_VersionIDGuid, uncItem.DepCfg_Filename, uncItem.UserCfg_Filename, asGlobal);
                    // Groups are checked after the add so that the package is on the client when
                    // an enabled group needs it.
                    CheckForDependentConnGroupAndAddEnable(uncItem, asGlobal);
                    RunAPass();
                }
                else
                {
                    DumpToEventlog(1, "Request to add package unable to locate???");
                }
            }
            catch (Exception ex)
            {
                DumpToEventlog(1, "Error requesting package add: " + ex.Message);
            }
        }

        // context menu to add an upgradable package in the "Upgrade" list
        private void UpgradeMi_AddU_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            UpgradeMi_Add_MouseDoubleClick_1(sender, e, false);
        }
        private void UpgradeMi_AddM_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            UpgradeMi_Add_MouseDoubleClick_1(sender, e, true);
        }
        /// <summary>
        /// Upgrade works like add: it installs the newest store version with the selected display
        /// name in the chosen scope, then checks dependent connection groups and starts a new pass.
        /// </summary>
        private void UpgradeMi_Add_MouseDoubleClick_1(object sender, RoutedEventArgs e, bool AsGlobal)
        {
            try
            {
                int index = UpgradePackages.SelectedIndex;
                List<Classes.PkgItem> clientItems = FindClientItemsbyName(M_fUpgradablePackages[index].DisplayName);
                // The newest store version is the one added; older versions at the client are not
                // removed by this handler.
                Classes.PkgItemUNC uncItem = FindNewest_UncItemByName(M_fUpgradablePackages[index].DisplayName);
                if (uncItem != null)
                {

                    DumpToEventlog(3, "Request to upgrade available package " + uncItem.UNC_Folder + @"\" + uncItem.AppV_Filename);
                    AddPackage(uncItem.UNC_Folder, uncItem.AppV_Filename, uncItem.PkgInternal_IDGuid, uncItem.PkgInternal_VersionIDGuid, uncItem.DepCfg_Filename, uncItem.UserCfg_Filename, AsGlobal);
                    CheckForDependentConnGroupAndAddEnable(uncItem, AsGlobal);
                    RunAPass();
                }
                else
                {
                    DumpToEventlog(1, "Request to upgrade package unable to locate???");
                }
            }
            catch (Exception ex)
            {
                DumpToEventlog(1, "Error requesting package upgrade: " + ex.Message);
            }
        }

        // context menu to remove a package in the "Current" list (unpublishes it, then removes it)
        private void CurrentMi_RemoveU_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            CurrentMi_Remove_MouseDoubleClick_1(sender, e, false);
        }
        private void CurrentMi_RemoveM_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            CurrentMi_Remove_MouseDoubleClick_1(sender, e, true);
        }
        /// <summary>
        /// Shared by the Current and Unauthorized lists. The context menu's PlacementTarget shows
        /// which list was clicked, and so which collection the index refers to. Dependent groups
        /// enabled in this scope are disabled first, then the package is unpublished and removed.
        /// The action goes ahead only if the store still has an item with the display name.
        /// </summary>
        private void CurrentMi_Remove_MouseDoubleClick_1(object sender, RoutedEventArgs e, bool AsGlobal)
        {
            try
            {
                // A menu that is not attached to a ListView makes this cast null, and the next
                // line throws into the catch.
                ListView theList = ((sender as MenuItem).Parent as ContextMenu).PlacementTarget as ListView;
                ObservableCollection<Classes.PkgFamilyDisplayItem> theItems = (theList == UnauthorizedPackages) ? M_fUnauthorizedPackages : M_fCurrentPackages;
                int index = theList.SelectedIndex;
                Classes.PkgItemUNC uncItem = FindNewest_UncItemByName(theItems[index].DisplayName);

                if (uncItem != null)
                {

                    // Groups are disabled before the package is removed, using the exact package
                    // and version ids of the selected item.
                    List<Classes.ClientConnGroup> ccgs = GetCGsforPkg(theItems[index].PackageID, theItems[index].PackageVersionId, AsGlobal);
                    foreach (Classes.ClientConnGroup ccg in ccgs)
                    {
                        DumpToEventlog(3, "Request to disable dependent connection group " + ccg.DisplayName + " VersionId=" + ccg.VersionId);
                        DisableConnGroup(ccg.AppConnectionGroupId, ccg.VersionId, AsGlobal);
                    }


                    DumpToEventlog(3, "Request to remove package (version)" + theItems[index].DisplayName + ": " + theItems[index].PackageID + " " + theItems[index].PackageVersionId);
                    // The removal targets the selected version's ids, not the store item found
                    // above.
                    RemovePackage(theItems[index].PackageID, theItems[index].PackageVersionId, AsGlobal);
                    RunAPass();
                }
                else
                {
                    DumpToEventlog(1, "Request to remove package unable to locate???");
                }
            }
            catch (Exception ex)
            {
                DumpToEventlog(1, "Error requesting package removal: " + ex.Message);
            }
        }


        // context menu to unpublish a package in the "Current" list
        private void CurrentMi_UnpublishU_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            CurrentMi_Unpublish_MouseDoubleClick_1(sender, e, false);
        }
        private void CurrentMi_UnpublishM_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            CurrentMi_Unpublish_MouseDoubleClick_1(sender, e, true);
        }
        /// <summary>
        /// Same flow as the remove handler, but the package is only unpublished, so it stays on the
        /// client.
        /// </summary>
        private void CurrentMi_Unpublish_MouseDoubleClick_1(object sender, RoutedEventArgs e, bool AsGlobal)
        {
            try
            {

            ListView theList = ((sender as MenuItem).Parent as ContextMenu).PlacementTarget as ListView;
            ObservableCollection<Classes.PkgFamilyDisplayItem> theItems = (theList == UnauthorizedPackages) ? M_fUnauthorizedPackages : M_fCurrentPackages;
            int index = theList.SelectedIndex;
            Classes.PkgItemUNC uncItem = FindNewest_UncItemByName(theItems[index].DisplayName);

            if (uncItem != null)
            {

                    List<Classes.ClientConnGroup> ccgs = GetCGsforPkg(theItems[index].PackageID, theItems[index].PackageVersionId, AsGlobal);
                    foreach (Classes.ClientConnGroup ccg in ccgs)
                    {
                        DumpToEventlog(3, "Request to disable dependent connection group " + ccg.DisplayName + " VersionId=" + ccg.VersionId);
                        DisableConnGroup(ccg.AppConnectionGroupId, ccg.VersionId, AsGlobal);
                    }




                DumpToEventlog(3, "Request to remove package (version)" + theItems[index].DisplayName + ": " + theItems[index].PackageID + " " + theItems[index].PackageVersionId);
                    // Only the selected scope is unpublished; publication in the other scope is
                    // left alone.
                    UnpublishPackage(theItems[index].PackageID, theItems[index].PackageVersionId, AsGlobal);
                    RunAPass();
            }
            else
            {
                    DumpToEventlog(1, "Request to remove package unable to locate???");
            }
            }
            catch (Exception ex)
            {
                DumpToEventlog(1, "Error requesting package removal: " + ex.Message);
            }
        }

        //event log stuff
        static public void InitializeEventLogs()
        {
     
            // Registers the event source under its log once per process. Creating a source
            // normally needs administrative rights, and a failure there is caught inside. The
            // state is marked as created either way, so the attempt is not repeated.
            try
            {
                if (EventLogCreationState == false)
                {
                        mySourceData = new EventSourceCreationData(eSource, eLog);
                        try
                        {
                            if (!EventLog.SourceExists(mySourceData.Source))
                            {
                                EventLog.CreateEventSource(mySourceData);
                            }
                        }
                        catch
                        {
                            // this is not a complete fail because the EventLog is already created by Manager Service
                        }
                    
                    // Set even after a failed creation, so later calls never retry it.
                    EventLogCreationState = true;
                }
                    
            }
            catch (Exception e)
            {
                // An outer failure is written using the source name Application instead of this
                // program's source.
                System.Diagnostics.EventLog.WriteEntry("Application", "CREATE EVENTLOG ERROR: " + e.Message, EventLogEntryType.Error);
            }

            
        }
        /// <summary>
        /// Writes msg when DebugLevel is at or below R_EventLogLevel. Levels 1 and below become
        /// Error entries, higher levels Information, and the level is also used as the event id.
        /// With R_EventLogLevel 3, level 1 gives an Error entry with id 1, level 3 an Information
        /// entry with id 3, and level 5 nothing. Write failures are swallowed.
        /// </summary>
        static public void DumpToEventlog(int DebugLevel, string msg)
        {

            // Levels above 9 only gain a trailing space before the usual level check.
            if (DebugLevel > 9)
            {
                msg += " ";
            }
            if (DebugLevel <= M_Configuration.R_EventLogLevel)
            {
                try
                {
                    if (EventLogCreationState == false)
                    {
                        InitializeEventLogs();
                        EventLogCreationState = true;
                    }
                    // Zero and negative levels are also written as Errors, provided they pass the
                    // level check.
                    if (DebugLevel <= 1)
                    {
                        EventLog.WriteEntry(eSource, msg, EventLogEntryType.Error, DebugLevel);
                    }
                    else
                    {
                        EventLog.WriteEntry(eSource, msg, EventLogEntryType.Information, DebugLevel);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Shows the About dialog modally; the window waits until it closes.
        /// </summary>
        private void Menu_About(Object sender, RoutedEventArgs e)
        {
            About oDlg = new About();

            oDlg.ShowDialog();
        }



        /// <summary>
        /// Shows the Settings dialog modally. This handler does not re-read the configuration
        /// afterwards; Refresh does that.
        /// </summary>
        private void Menu_Settings(Object sender, RoutedEventArgs e)
        {
            Settings oDlg = new Settings();

            oDlg.ShowDialog();
        }



        /// <summary>
        /// Turns the Unavailable section on by changing R_ShowUnavailable on the current
        /// configuration object. Comparing with the stored flag means that repeated Checked events,
        /// including the one from startup, do nothing. The list is filled on every pass whatever
        /// the flag, so it can be shown at once.
        /// </summary>
        private void Unavailable_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MiShowUnavailable.IsChecked && !M_Configuration.R_ShowUnavailable)
                {
                    M_Configuration.R_ShowUnavailable = true;
                    if (M_fUnavailablePackages.Count == 0)
                    {
                        G_UnavailableLabelNone.Visibility = System.Windows.Visibility.Visible;
                        Sz_UnAvailable.is_minimized = true;
                    }
                    else
                    {
                        G_UnavailableLabelNone.Visibility = System.Windows.Visibility.Hidden;
                        UnavailablePackages.Visibility = System.Windows.Visibility.Visible;
                        Sz_UnAvailable.is_minimized = false;
                    }
                    UpdateComponentHeights();
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Turns the section off, hides the list and marks it minimized; UpdateComponentHeights
        /// then gives its row zero height.
        /// </summary>
        private void Unavailable_UnChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!MiShowUnavailable.IsChecked && M_Configuration.R_ShowUnavailable)
                {
                    M_Configuration.R_ShowUnavailable= false;
                    UnavailablePackages.Visibility= System.Windows.Visibility.Hidden;
                    Sz_UnAvailable.is_minimized = true;
                    UpdateComponentHeights();
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Re-reads configuration and identity and runs a pass. The new configuration object
        /// replaces the old one, including its R_ShowUnavailable value.
        /// </summary>
        private void Menu_Refresh(Object sender, RoutedEventArgs e)
        {
            InitializeFromRegistry();
            InitialzeIdentity();
            RunAPass();
        }

        /// <summary>
        /// Selecting a view unchecks the other two menu items, shows only that view's grid and
        /// records the choice in ViewMode.
        /// </summary>
        private void Status_Checked(object sender, RoutedEventArgs e)
        {
            ViewMode = ViewModes.ByStatus;
            try
            {
                MiByName.IsChecked = false;
                MiConnGroups.IsChecked = false;
                GridViewByName.Visibility = System.Windows.Visibility.Hidden;
                GridViewByStatus.Visibility = System.Windows.Visibility.Visible;
                GridViewByConnGroup.Visibility = System.Windows.Visibility.Hidden;
            }
            catch
            {
            }

        }

        /// <summary>
        /// Same pattern for the by-name view.
        /// </summary>
        private void Name_Checked(object sender, RoutedEventArgs e)
        {
            ViewMode = ViewModes.ByName;
            try
            {
                MiByStatus.IsChecked = false;
                MiConnGroups.IsChecked = false;
                GridViewByStatus.Visibility = System.Windows.Visibility.Hidden;
                GridViewByName.Visibility = System.Windows.Visibility.Visible;
                GridViewByConnGroup.Visibility = System.Windows.Visibility.Hidden;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same pattern for the connection group view.
        /// </summary>
        private void ConnGroups_Checked(object sender, RoutedEventArgs e)
        {
            ViewMode = ViewModes.byConnGroup;
            try
            {
                MiByName.IsChecked = false;
                MiByStatus.IsChecked = false;
                GridViewByStatus.Visibility = System.Windows.Visibility.Hidden;
                GridViewByName.Visibility = System.Windows.Visibility.Hidden;
                GridViewByConnGroup.Visibility = System.Windows.Visibility.Visible;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only the family nodes are expanded; version nodes keep their own state. The two buttons
        /// are enabled opposite to each other.
        /// </summary>
        private void Button_Click_NamesExpandAll(object sender, RoutedEventArgs e)
        {
            Names_ExpandAll.IsEnabled = false;
            Names_CollapseAll.IsEnabled = true;
            foreach (TreeViewItem tvi in AllDetectedPackages.Items)
            {
                tvi.IsExpanded = true;
            }
        }
        /// <summary>
        /// Collapses the family nodes and swaps which button is enabled.
        /// </summary>
        private void Button_Click_NamesCollapseAll(object sender, RoutedEventArgs e)
        {
            Names_ExpandAll.IsEnabled = true;
            Names_CollapseAll.IsEnabled = false;
            foreach (TreeViewItem tvi in AllDetectedPackages.Items)
            {
                tvi.IsExpanded = false;
            }
        }

        /// <summary>
        /// Enables menu items 1 to 4 from the selected item's client publication: 1 when published
        /// to the user, 2 when published globally, 3 when not published globally, 4 when not
        /// published to the user. Item 0 is left as it is. Errors, including no selection, are
        /// logged at level 1.
        /// </summary>
        private void CurrentContextMenu_Opened_1(object sender, RoutedEventArgs e)
        {
            try
            {
                ContextMenu theMenu = e.Source as ContextMenu;
                if (theMenu != null)
                {
                    int index = CurrentPackages.SelectedIndex;
                    if (_fCurrentPackages[index].cItem.IsPublishedToUser)
                    {
                        (theMenu.Items[1] as MenuItem).IsEnabled = true;
                    }
                    else
                    {
                        (theMenu.Items[1] as MenuItem).IsEnabled = false;
                    }
                    if (_fCurrentPackages[index].cItem.IsPublishedGlobally)
                    {
                        (theMenu.Items[2] as MenuItem).IsEnabled = true;
                    }
                    else
                    {
                        (theMenu.Items[2] as MenuItem).IsEnabled = false;
                    }
                    if (!_fCurrentPackages[index].cItem.IsPublishedGlobally)
                    {
                        (theMenu.Items[3] as MenuItem).IsEnabled = true;
                    }
                    else
                    {
                        (theMenu.Items[3] as MenuItem).IsEnabled = false;
                    }
                    if (!_fCurrentPackages[index].cItem.IsPublishedToUser)
                    {
                        (theMenu.Items[4] as MenuItem).IsEnabled = true;
                    }
                    else
                    {
                        (theMenu.Items[4] as MenuItem).IsEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                DumpToEventlog(1, "Error Setting Current Items context menu: " + ex.Message);
            }
        }

        /// <summary>
        /// Same rules as the Current list's menu, read from the selected unauthorized item's client
        /// entry.
        /// </summary>
        private void UnauthorizedContextMenu_Opened_1(object sender, RoutedEventArgs e)
        {
            try
            {
                ContextMenu theMenu = e.Source as ContextMenu;
                if (theMenu != null)
                {
                    int index = UnauthorizedPackages.SelectedIndex;
                    if (_fUnauthorizedPackages[index].cItem.IsPublishedToUser)
                    {
                        (theMenu.Items[1] as MenuItem).IsEnabled = true;
                    }
                    else
                    {
                        (theMenu.Items[1] as MenuItem).IsEnabled = false;
                    }
                    if (_fUnauthorizedPackages[index].cItem.IsPublishedGlobally)
                    {
                        (theMenu.Items[2] as MenuItem).IsEnabled = true;
                    }
                    else
                    {
                        (theMenu.Items[2] as MenuItem).IsEnabled = false;
                    }
                    if (!_fUnauthorizedPackages[index].cItem.IsPublishedGlobally)
                    {
                        (theMenu.Items[3] as MenuItem).IsEnabled = true;
                    }
                    else
                    {
                        (theMenu.Items[3] as MenuItem).IsEnabled = false;
                    }
                    if (!_fUnauthorizedPackages[index].cItem.IsPublishedToUser)
                    {
                        (theMenu.Items[4] as MenuItem).IsEnabled = true;
                    }
                    else
                    {
                        (theMenu.Items[4] as MenuItem).IsEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                DumpToEventlog(1, "Error Setting Unauthorized Items context menu: " + ex.Message);
            }
        }

        /// <summary>
        /// Items 1 and 2 follow whether the selected item is assigned to the user and to the
        /// machine in AD; with AD switched off both are enabled.
        /// </summary>
        private void AvailableContextMenu_Opened_1(object sender, RoutedEventArgs e)
        {
            try
            {
                ContextMenu theMenu = e.Source as ContextMenu;
                if (theMenu != null)
                {
                    int index = AvailablePackages.SelectedIndex;
                    if (_fAvailablePackages[index].isAssignedToUser || !M_Configuration.R_UseAD)
                    {
                        (theMenu.Items[1] as MenuItem).IsEnabled = true;
                    }
                    else
                    {
                        (theMenu.Items[1] as MenuItem).IsEnabled = false;
                    }
                    if (_fAvailablePackages[index].isAssignedToMachine || !M_Configuration.R_UseAD)
                    {
                        (theMenu.Items[2] as MenuItem).IsEnabled = true;
                    }
                    else
                    {
                        (theMenu.Items[2] as MenuItem).IsEnabled = false;
                    }
                }
                // Marked handled so that the Opened event goes no further up the tree once the
                // items are set.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                DumpToEventlog(1, "Error Setting Available Items context menu: " + ex.Message);
            }
        }
    }
}
