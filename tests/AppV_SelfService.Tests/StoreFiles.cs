/*
 * Creates the files the tests serve or install, on disk and at run time. It makes unique temporary
 * folders, minimal .appv zips whose manifest carries the given identity and architecture, and
 * config XML files. It also picks a loopback port that is free at the moment of the call, and
 * finds the stubs folder that tests put on PSModulePath.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;

namespace AppV_SelfService.Tests
{
    // Builds, at run time, the package store files the tests serve: .appv packages (zips with an AppXManifest.xml) and .AppG groups.
    static class StoreFiles
    {
        public static string NewFolder()
        {
            // A new GUID in the name gives each call its own folder under the temp directory.
            string folder = Path.Combine(Path.GetTempPath(), "appvss-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string WriteAppv(string folder, string name, string version, string packageId, string versionId, bool x64)
        {
            // The folder is created here so that nested store paths such as root/Apps/Alpha can be
            // passed straight in.
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name + ".appv");
            // The zip holds one entry, AppXManifest.xml. Identity carries the name, version,
            // PackageId and VersionId. The x64 flag sets SequencingStationProcessorArchitecture to
            // "x64", and otherwise to "x86".
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            using (StreamWriter w = new StreamWriter(zip.CreateEntry("AppXManifest.xml").Open()))
            {
                w.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n"
                    + "<Package xmlns=\"http://schemas.microsoft.com/appx/2010/manifest\" xmlns:appv=\"http://schemas.microsoft.com/appv/2010/manifest\">\r\n"
                    + "  <Identity Name=\"" + name + "\" Publisher=\"CN=Test\" Version=\"" + version + "\" appv:PackageId=\"" + packageId + "\" appv:VersionId=\"" + versionId + "\" />\r\n"
                    + "  <Properties><DisplayName>" + name + "</DisplayName><PublisherDisplayName>Test</PublisherDisplayName></Properties>\r\n"
                    + "  <Prerequisites><appv:TargetOSes SequencingStationProcessorArchitecture=\"" + (x64 ? "x64" : "x86") + "\" /></Prerequisites>\r\n"
                    + "</Package>\r\n");
            }
            return path;
        }

        public static string WriteConfig(string folder, string filename)
        {
            string path = Path.Combine(folder, filename);
            // Every config file gets the same empty DeploymentConfiguration element, whatever its
            // name, including user configs.
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<DeploymentConfiguration xmlns=\"http://schemas.microsoft.com/appv/2010/deploymentconfiguration\" />\r\n");
            return path;
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a port. The listener is stopped before returning, so
            // the port is only likely to still be free when the caller uses it.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static string StubsFolder()
        {
            DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory);
            // This walks up from the test output folder to the first ancestor that contains
            // stubs/AppvClient, and returns that ancestor's stubs folder.
            while (!Directory.Exists(Path.Combine(d.FullName, "stubs", "AppvClient")))
            {
                d = d.Parent;
            }
            return Path.Combine(d.FullName, "stubs");
        }
    }
}
