/*
 * Each test points PSModulePath at a folder and APPV_CLIENT_STATE at a JSON file inside a fresh
 * folder. It then checks what List_Client_Pkgs reads through PowerShell. The first test adds and
 * publishes two packages with the stub client module, then checks every field read back. It also
 * checks that the constructor leaves no extra runspace open. The second test points PSModulePath
 * at an empty folder, so the client cmdlets cannot be found and the failure path is exercised.
 */
using System;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Xunit;

namespace AppV_SelfService.Tests
{
    // The App-V client through the real PowerShell, with the AppvClient module stand-in found on PSModulePath.
    // One class: both tests set the process's PSModulePath and APPV_CLIENT_STATE.
    public class ClientPackagesTests
    {
        [Fact]
        public void ClientPackages_ComeBackWithTheirPublishingAndConfigurations()
        {
            string folder = StoreFiles.NewFolder();
            // This replaces PSModulePath rather than adding to it, so only the modules under the
            // stubs folder can be loaded.
            Environment.SetEnvironmentVariable("PSModulePath", StoreFiles.StubsFolder());
            // Each test gives the client state its own file in its own new folder, so packages
            // added by one test are not seen by the other.
            Environment.SetEnvironmentVariable("APPV_CLIENT_STATE", Path.Combine(folder, "client.json"));
            // Gamma is sequenced as x86 and Delta as x64; the fixed GUIDs let the PackageId and
            // VersionId read back be compared exactly.
            string gamma = StoreFiles.WriteAppv(folder, "Gamma", "3.1.0.7", "1b000000-0000-4000-8000-000000000001", "1b000000-0000-4000-8000-000000000002", false);
            string gammaDeployment = StoreFiles.WriteConfig(folder, "Gamma_DeploymentConfig.xml");
            string gammaUser = StoreFiles.WriteConfig(folder, "Gamma_UserConfig.xml");
            string delta = StoreFiles.WriteAppv(folder, "Delta", "1.0.0.2", "1b000000-0000-4000-8000-000000000003", "1b000000-0000-4000-8000-000000000004", true);

            // add and publish as the window's AddPackage does: to the user with its configurations, and globally
            using (PowerShell ps = PowerShell.Create())
            {
                // The two commands form one pipeline, so Publish acts on the package that Add
                // outputs. Gamma gets its deployment config when it is added and its user config
                // when it is published to the user.
                ps.AddCommand("Add-AppvClientPackage").AddParameter("Path", gamma).AddParameter("DynamicDeploymentConfiguration", gammaDeployment)
                    .AddCommand("Publish-AppvClientPackage").AddParameter("DynamicUserConfigurationPath", gammaUser).Invoke();
                Assert.False(ps.HadErrors);
                // Without clearing, the next AddCommand would extend the previous pipeline instead
                // of starting a new one.
                ps.Commands.Clear();
                ps.AddCommand("Add-AppvClientPackage").AddParameter("Path", delta)
                    .AddCommand("Publish-AppvClientPackage").AddParameter("Global").Invoke();
                Assert.False(ps.HadErrors);
            }

            // Comparing the counts before and after shows that the constructor closes every
            // runspace it opens.
            int openBefore = OpenRunspaces();
            List_Client_Pkgs client = new List_Client_Pkgs(1);

            Assert.Equal(openBefore, OpenRunspaces());
            Assert.Equal("2 Packages returned.", client.TheResult);
            PkgItem g = client.pList.Single(p => p.Name == "Gamma");
            Assert.Equal("3.1.0.7", g.Version);
            Assert.Equal("1b000000-0000-4000-8000-000000000001", g.PackageId);
            Assert.Equal("1b000000-0000-4000-8000-000000000002", g.VersionId);
            // "U " means published to the user only; Delta's " G" below means published globally
            // only.
            Assert.Equal("U ", g.PubState);
            Assert.Equal(gamma, g.UNCPath);
            Assert.Equal(gammaDeployment, g.Cached_DeploymentCfgFileName);
            Assert.Equal(gammaUser, g.Cached_UserCfgFileName_User);
            // A missing config file is read back as an empty string, not null.
            Assert.Equal("", g.Cached_UserCfgFileName_Global);
            Assert.True(g.IsAtClient);

            PkgItem d = client.pList.Single(p => p.Name == "Delta");
            Assert.Equal("1.0.0.2", d.Version);
            Assert.Equal(" G", d.PubState);
            Assert.Equal("", d.Cached_DeploymentCfgFileName);
            Assert.Equal("", d.Cached_UserCfgFileName_User);
        }

        // the process's runspaces that are still open (the one counting them among them)
        static int OpenRunspaces()
        {
            using (PowerShell ps = PowerShell.Create())
            {
                // Get-Runspace lists every runspace in the process, including the one running this
                // command, so only the difference between two counts is meaningful.
                return ps.AddCommand("Get-Runspace").Invoke().Count(r => ((Runspace)r.BaseObject).RunspaceStateInfo.State == RunspaceState.Opened);
            }
        }

        [Fact]
        public void WithoutTheAppvClientModule_TheCollectionFailsWithTheError()
        {
            string folder = StoreFiles.NewFolder();
            // The folder holds no modules, so Get-AppvClientPackage cannot be resolved.
            Environment.SetEnvironmentVariable("PSModulePath", folder);
            Environment.SetEnvironmentVariable("APPV_CLIENT_STATE", Path.Combine(folder, "client.json"));

            List_Client_Pkgs client = new List_Client_Pkgs(1);

            // The failed collection returns false, leaves pList empty, and puts text naming the
            // failing cmdlet in TheResult.
            Assert.False(client.GetCollection(1));
            Assert.Empty(client.pList);
            Assert.Contains("Get-AppvClientPackage", client.TheResult);
        }
    }
}
