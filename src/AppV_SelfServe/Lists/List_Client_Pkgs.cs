using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;


namespace AppV_SelfServe.Lists
{
	/// <summary>
	/// Loads the client's packages by running Get-AppvClientPackage -All in a local runspace. The
	/// constructor performs the load.
	/// </summary>
	internal class List_Client_Pkgs
	{
		public System.Collections.Generic.List<Classes.PkgItem> pList = new System.Collections.Generic.List<Classes.PkgItem>();

        public string TheCommand = "";
        public string TheResult = "";

        public List_Client_Pkgs()
		{
            GetCollection();
		}

		/// <summary>
		/// Clears pList first, so a failure leaves only the packages read before it. Returns false
		/// on any exception, with the message in TheResult; on success TheResult holds the count.
		/// </summary>
		public bool GetCollection()
		{
			bool result = true;
			this.pList.Clear();
			try
			{
				MainWindow.DumpToEventlog(8, "Begin Client Collection");
				using Runspace runspace = RunspaceFactory.CreateRunspace();
				runspace.Open();
                MainWindow.DumpToEventlog(9, "Runspace open");
                using Pipeline pipeline = runspace.CreatePipeline();
                MainWindow.DumpToEventlog(9, "Pipeline created");
				Command command = new System.Management.Automation.Runspaces.Command("Get-AppvClientPackage");
				command.Parameters.Add("-All");
				pipeline.Commands.Add(command);
                TheCommand = command.CommandText + " " + command.Parameters[0].Name;
                MainWindow.DumpToEventlog(9, "Readytorun");
				Collection<PSObject> collection = pipeline.Invoke();
				MainWindow.DumpToEventlog(8, "DetermineIfPkgDeployed_ViaPS:  num results=" + collection.Count.ToString());
                TheResult = collection.Count.ToString() + " Packages returned.";
				foreach (PSObject item in collection)
				{
					MainWindow.DumpToEventlog(9, "Client Pkg Item read");
					Classes.PkgItem pkgItem = new Classes.PkgItem();
					// These members are required. A missing one throws and ends the collection for
					// all remaining packages.
					pkgItem.Name = item.Members["Name"].Value.ToString();
					pkgItem.PackageId = item.Members["PackageId"].Value.ToString();
					pkgItem.VersionId = item.Members["VersionId"].Value.ToString();
					pkgItem.Version = item.Members["Version"].Value.ToString();
					// Each optional member is read in its own guard, so one missing or
					// unconvertible value only leaves that property at its default.
					try
					{
						pkgItem.IsPublishedToUser = Convert.ToBoolean(item.Members["IsPublishedToUser"].Value);
					}
					catch
					{
					}
					try
					{
						pkgItem.IsPublishedGlobally = Convert.ToBoolean(item.Members["IsPublishedGlobally"].Value);
					}
					catch
					{
					}
					try
					{
						pkgItem.InUse = Convert.ToBoolean(item.Members["InUse"].Value);
					}
					catch
					{
					}
					try
					{
						pkgItem.PackageSize = Convert.ToUInt32(item.Members["PackageSize"].Value);
					}
					catch
					{
					}
					try
					{
						pkgItem.PercentLoaded = Convert.ToUInt32(item.Members["PercentLoaded"].Value);
					}
					catch
					{
					}
					try
					{
						pkgItem.IsLoading = Convert.ToBoolean(item.Members["IsLoading"].Value);
					}
					catch
					{
					}
					try
					{
						pkgItem.HasAssetIntelligence = Convert.ToBoolean(item.Members["HasAssetIntelligence"].Value);
					}
					catch
					{
					}
					try
					{
						pkgItem.UNCPath = item.Members["Path"].Value.ToString();
					}
					catch
					{
						// A package with no Path gets an empty string rather than null.
						pkgItem.UNCPath = "";
					}
					// PubState is always two characters: "U" or a space, then "G" or a space. For
					// example, a package published only globally gives " G".
					string pubState;
					if (pkgItem.IsPublishedToUser)
					{
						pubState = "U";
					}
					else
					{
						pubState = " ";
					}
					if (pkgItem.IsPublishedGlobally)
					{
						pubState += "G";
					}
					else
					{
						pubState += " ";
					}
					pkgItem.PubState = pubState;
					try
					{
						object deploymentCfgPath = item.Methods["GetDynamicDeploymentConfigurationPath"].Invoke();
						pkgItem.Cached_DeploymentCfgFileName = deploymentCfgPath.ToString();
					}
					catch
					{
					}
					try
					{
						// The same method is called twice: true asks for the global user
						// configuration path and false for the current user's.
						object globalUserCfgPath = item.Methods["GetDynamicUserConfigurationPath"].Invoke(true);
						pkgItem.Cached_UserCfgFileName_Global = globalUserCfgPath.ToString();
					}
					catch
					{
					}
					try
					{
						object userCfgPath = item.Methods["GetDynamicUserConfigurationPath"].Invoke(false);
						pkgItem.Cached_UserCfgFileName_User = userCfgPath.ToString();
					}
					catch
					{
					}
					// Packages from this list are marked as present at the client. The content
					// store and connection group flags start false.
					pkgItem.IsAtClient = true;
					pkgItem.IsInContentStore = false;
					pkgItem.IsInAnyConnGroup = false;
					pList.Add(pkgItem);
					MainWindow.DumpToEventlog(5, "Client  Pkg Item added " + pkgItem.Name + " Version " + pkgItem.Version);
				}
			}
			catch (Exception ex)
			{
				MainWindow.DumpToEventlog(1, "ClientPkg ERROR = " + ex.Message);
                TheResult = ex.Message;
				result = false;
			}
			return result;
		}
	}
}
