// Stand-in for the AppV Self Service manager service, which is not in this repository: in manual mode (AutoApply off)
// the window sends each request to it on the named pipe AVSS. It reads one request a connection with the window's own
// AVSS_Messaging, runs the App-V client cmdlets that the window runs itself in AutoApply mode, and answers "OK" or
// "ERROR: " with the errors. On Windows it runs beside the real App-V client; here beside stubs/AppvClient.
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Management.Automation.Runspaces;
using System.Threading;
using AppV_SelfServe;

namespace AvssService
{
    public class AvssService
    {
        // dotnet run --project stubs/AvssService
        public static void Main(string[] args)
        {
            Console.WriteLine("Listening on the pipe AVSS");
            while (true)
            {
                NamedPipeServerStream pipeStream = new NamedPipeServerStream("AVSS", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                pipeStream.WaitForConnection();
                // the window may send its next request at once: this loop listens again while the request runs
                new Thread(() => Serve(pipeStream)).Start();
            }
        }

        private static void Serve(NamedPipeServerStream pipeStream)
        {
            try
            {
                AVSS_Messaging sspipe = new AVSS_Messaging(pipeStream);
                string request = sspipe.ReadString();
                string answer = Answer(request);
                Console.WriteLine(request + " -> " + answer);
                sspipe.WriteString(answer);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("AvssService: " + e.Message);
            }
            pipeStream.Dispose();
        }

        // session^REQUEST^fields; U = for the user, M = for the machine (-Global)
        public static string Answer(string request)
        {
            string[] parts = request.Split('^');
            string name = parts.Length > 1 ? parts[1] : request;
            bool asGlobal = name.EndsWith("M");
            List<Command> commands = new List<Command>();
            Command cmdPs1;
            Command cmdPs2;

            try
            {
                switch (name)
                {
                    case "ADDU":
                    case "ADDM":
                        // ^Folder^AppVFile^PackageId^VersionId^DepConfigFile^UserConfigFile
                        cmdPs1 = new Command("Add-AppvClientPackage");
                        cmdPs1.Parameters.Add("Path", parts[2] + "\\" + parts[3]);
                        if (parts[6].Length > 0)
                        {
                            cmdPs1.Parameters.Add("DynamicDeploymentConfiguration", parts[2] + "\\" + parts[6]);
                        }
                        cmdPs2 = new Command("Publish-AppvClientPackage");
                        if (asGlobal)
                        {
                            cmdPs2.Parameters.Add("Global");
                        }
                        else if (parts[7].Length > 0)
                        {
                            cmdPs2.Parameters.Add("DynamicUserConfigurationPath", parts[2] + "\\" + parts[7]);
                        }
                        commands.Add(cmdPs1);
                        commands.Add(cmdPs2);
                        break;
                    case "CGADDU":
                    case "CGADDM":
                        // ^SharePath^GroupId^GroupVersionId[^ENABLEONLY]
                        if (parts.Length > 5 && parts[5] == "ENABLEONLY")
                        {
                            cmdPs1 = new Command("Get-AppvClientConnectionGroup");
                            cmdPs1.Parameters.Add("All");
                            cmdPs1.Parameters.Add("GroupId", parts[3]);
                            cmdPs1.Parameters.Add("VersionId", parts[4]);
                        }
                        else
                        {
                            cmdPs1 = new Command("Add-AppvClientConnectionGroup");
                            cmdPs1.Parameters.Add("Path", parts[2]);
                        }
                        cmdPs2 = new Command("Enable-AppvClientConnectionGroup");
                        if (asGlobal)
                        {
                            cmdPs2.Parameters.Add("Global");
                        }
                        commands.Add(cmdPs1);
                        commands.Add(cmdPs2);
                        break;
                    case "CGDISABLEU":
                    case "CGDISABLEM":
                        // ^GroupId^GroupVersionId
                        cmdPs1 = new Command("Disable-AppvClientConnectionGroup");
                        cmdPs1.Parameters.Add("GroupId", parts[2]);
                        cmdPs1.Parameters.Add("VersionId", parts[3]);
                        if (asGlobal)
                        {
                            cmdPs1.Parameters.Add("Global");
                        }
                        commands.Add(cmdPs1);
                        break;
                    case "UNPUBLISHU":
                    case "UNPUBLISHM":
                    case "REMOVEU":
                    case "REMOVEM":
                        // ^PackageId^VersionId
                        cmdPs1 = new Command("UnPublish-AppvClientPackage");
                        cmdPs1.Parameters.Add("PackageId", parts[2]);
                        cmdPs1.Parameters.Add("VersionId", parts[3]);
                        if (asGlobal)
                        {
                            cmdPs1.Parameters.Add("Global");
                        }
                        commands.Add(cmdPs1);
                        if (name.StartsWith("REMOVE"))
                        {
                            commands.Add(new Command("Remove-AppvClientPackage"));
                        }
                        break;
                    default:
                        return "ERROR: unknown request " + name;
                }

                using (Runspace rspace = RunspaceFactory.CreateRunspace())
                {
                    rspace.Open();
                    Pipeline pipeline = rspace.CreatePipeline();
                    foreach (Command cmd in commands)
                    {
                        pipeline.Commands.Add(cmd);
                    }
                    pipeline.Invoke();

                    string errors = "";
                    while (pipeline.HadErrors && pipeline.Error.EndOfPipeline == false)
                    {
                        errors += " " + pipeline.Error.Read().ToString();
                    }
                    return errors.Length > 0 ? "ERROR:" + errors : "OK";
                }
            }
            catch (Exception e)
            {
                return "ERROR: " + e.Message;
            }
        }
    }
}
