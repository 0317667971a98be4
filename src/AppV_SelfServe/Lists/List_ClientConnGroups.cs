using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace AppV_SelfServe.Lists
{
    /// <summary>
    /// Loads the client's connection groups by running Get-AppvClientConnectionGroup -All in a
    /// local PowerShell runspace. The constructor runs the load, so the list is filled when the
    /// object is created. TheCommand and TheResult then describe that run.
    /// </summary>
    public class List_ClientConnGroups
    {

       public List<AppV_SelfServe.Classes.ClientConnGroup> ccgList = new List<AppV_SelfServe.Classes.ClientConnGroup>();
       public String TheCommand = "";
       public String TheResult = "";

        #region = List_ClientConnGroups
        public List_ClientConnGroups()   
        {
            GetCollection();
        }

        #endregion
 
        #region = GetCollection
        /// <summary>
        /// The list is cleared first, so a failure leaves it empty or holding only the items read
        /// before the error. Returns false on any exception and puts its message in TheResult. On
        /// success TheResult holds the group count.
        /// </summary>
        public bool GetCollection()
        {

            bool bRetVal = true;

            ccgList.Clear();

            try
            {

                MainWindow.DumpToEventlog(8,  "Begin Client ConnGroup Collection");

                using Runspace runspace = RunspaceFactory.CreateRunspace();
                runspace.Open();
                MainWindow.DumpToEventlog(9,  "Runspace open");
                using Pipeline pipeline = runspace.CreatePipeline();
                MainWindow.DumpToEventlog(9,  "Pipeline created");


                Command command = new Command("Get-AppvClientConnectionGroup");
                command.Parameters.Add("-All");
                pipeline.Commands.Add(command);
                // This records the command text and its first parameter name, giving
                // "Get-AppvClientConnectionGroup -All".
                TheCommand = command.CommandText + " " + command.Parameters[0].Name; 
                MainWindow.DumpToEventlog(9,  "Readytorun");
                // Execute the pipeline and save the objects returned.
                Collection<PSObject> results = pipeline.Invoke();



                // loop through each output object item
                MainWindow.DumpToEventlog(8,  "DetermineIfConnGroupDeployed_ViaPS:  num results=" + results.Count.ToString());
                TheResult = results.Count.ToString() + " Groups returned." ;

                foreach (PSObject mySingleResult in results)
                {
                    MainWindow.DumpToEventlog(9,  "Client ConnGroup Item read");
                    AppV_SelfServe.Classes.ClientConnGroup myLocClientConnGroup = new AppV_SelfServe.Classes.ClientConnGroup();
                    
                    // These four members are read without a guard. A missing member throws, which
                    // ends the whole collection and leaves earlier groups in the list.
                    myLocClientConnGroup.DisplayName = mySingleResult.Members["Name"].Value.ToString();
                    myLocClientConnGroup.AppConnectionGroupId = mySingleResult.Members["GroupId"].Value.ToString();
                    myLocClientConnGroup.VersionId = mySingleResult.Members["VersionId"].Value.ToString();
                    myLocClientConnGroup.Priority =mySingleResult.Members["Priority"].Value.ToString();

                    // The flags are optional. A missing member is caught and leaves the property
                    // at its default.
                    try
                    {
                        myLocClientConnGroup.IsEnabledToUser = Convert.ToBoolean(mySingleResult.Members["IsEnabledToUser"].Value);
                    }
                    catch { }

                    try
                    {
                        myLocClientConnGroup.IsEnabledGlobally = Convert.ToBoolean(mySingleResult.Members["IsEnabledGlobally"].Value);
                    }
                    catch { }
                    try
                    {
                        myLocClientConnGroup.InUse = Convert.ToBoolean(mySingleResult.Members["InUse"].Value);
                    }
                    catch { }
                    
                    try
                    {
                        myLocClientConnGroup.InUseByCurrentUser = Convert.ToBoolean(mySingleResult.Members["InUseByCurrentUser"].Value);
                    }
                    catch { }
                        

                    ccgList.Add(myLocClientConnGroup);
                    MainWindow.DumpToEventlog(5,  "Client ConnGroup Item added " + myLocClientConnGroup.DisplayName);
                }
            }
            catch (Exception exq)
            {
                MainWindow.DumpToEventlog(1,  "ClientConnGroup ERROR = " + exq.Message);
                TheResult = exq.Message;
                bRetVal = false;
            }

            return bRetVal;
        }
        #endregion
    }
}
