/*
 * Builds a package store in a temporary folder, serves it over HTTP with ContentServer, and checks
 * what List_UNC_Packages and List_UNC_ConnGroups read from it. Each list collects in its
 * constructor, so the server is stopped right after the lists are built. The assertions therefore
 * test only what was read while the server ran. A port with nothing listening stands for a store
 * that cannot be reached, and both lists are expected to come back empty.
 */
using System.IO;
using System.Linq;
using AppV_SelfServe;
using Xunit;

namespace AppV_SelfService.Tests
{
    // The package store as a web folder, served by the stand-in for IIS directory browsing.
    public class PackageStoreTests
    {
        /// <summary>
        /// These IDs appear both in the package manifests and in the group XML, so group entries
        /// can be matched to packages.
        /// </summary>
        const string AlphaId = "0a1b2c3d-0000-4000-8000-00000000000a";
        const string AlphaVersionId = "0a1b2c3d-0000-4000-8000-0000000000a2";
        const string BetaId = "0a1b2c3d-0000-4000-8000-00000000000b";
        const string BetaVersionId = "0a1b2c3d-0000-4000-8000-0000000000b1";

        [Fact]
        public void WebStorePackages_AreFoundInEveryFolder_AndABrokenPackageIsLeftOut()
        {
            string root = StoreFiles.NewFolder();
            // Beta sits at the store root, is sequenced as x64 and has no config files.
            StoreFiles.WriteAppv(root, "Beta", "1.0.0.1", BetaId, BetaVersionId, true);
            // Alpha sits two folders down, to check that collection walks into subfolders.
            string alpha = Path.Combine(root, "Apps", "Alpha");
            StoreFiles.WriteAppv(alpha, "Alpha", "2.0.0.3", AlphaId, AlphaVersionId, false);
            // Config files named <name>_DeploymentConfig.xml and <name>_UserConfig.xml beside the
            // .appv are the ones expected to be linked to the package.
            StoreFiles.WriteConfig(alpha, "Alpha_DeploymentConfig.xml");
            StoreFiles.WriteConfig(alpha, "Alpha_UserConfig.xml");
            // An .appv file that is not a zip must be left out without stopping the rest of the
            // collection.
            Directory.CreateDirectory(Path.Combine(root, "Broken"));
            File.WriteAllText(Path.Combine(root, "Broken", "Broken.appv"), "this is not a zip file");

            ContentServer.ContentServer server = new ContentServer.ContentServer(root, StoreFiles.FreePort());
            server.Start();
            // The arguments are the session id, the store URL and the log level.
            List_UNC_Packages store = new List_UNC_Packages(1, server.Url, 1);
            server.Stop();

            // Sorted, because only the set of packages found is asserted, not the order in which
            // they were found.
            Assert.Equal(new[] { "Alpha", "Beta" }, store.pList.Select(p => p.PkgInternal_Name).OrderBy(n => n));

            PkgItemUNC a = store.pList.Single(p => p.PkgInternal_Name == "Alpha");
            // UNC_Folder is the URL of the containing folder, with subfolders joined by '/'.
            Assert.Equal(server.Url + "/Apps/Alpha", a.UNC_Folder);
            Assert.Equal("Alpha.appv", a.AppV_Filename);
            Assert.Equal("2.0.0.3", a.PkgInternal_Version);
            Assert.Equal(AlphaId, a.PkgInternal_IDGuid);
            Assert.Equal(AlphaVersionId, a.PkgInternal_VersionIDGuid);
            // Only the file names are kept; the folder is in UNC_Folder.
            Assert.Equal("Alpha_DeploymentConfig.xml", a.DepCfg_Filename);
            Assert.Equal("Alpha_UserConfig.xml", a.UserCfg_Filename);
            Assert.False(a.prerequisites_SequencedOnX64);

            PkgItemUNC b = store.pList.Single(p => p.PkgInternal_Name == "Beta");
            // For a package at the root, the folder is the server URL itself, with no trailing
            // slash.
            Assert.Equal(server.Url, b.UNC_Folder);
            Assert.Equal("1.0.0.1", b.PkgInternal_Version);
            Assert.Equal(BetaId, b.PkgInternal_IDGuid);
            Assert.Equal(BetaVersionId, b.PkgInternal_VersionIDGuid);
            // For store packages a missing config is null, unlike the client list, which uses "".
            Assert.Null(b.DepCfg_Filename);
            Assert.Null(b.UserCfg_Filename);
            Assert.True(b.prerequisites_SequencedOnX64);
        }

        [Fact]
        public void AnUnreachableWebStore_FailsBothCollections()
        {
            // FreePort releases the port before returning, so nothing listens here and every
            // request fails.
            string url = "http://127.0.0.1:" + StoreFiles.FreePort();

            List_UNC_Packages store = new List_UNC_Packages(1, url, 1);
            List_UNC_ConnGroups groups = new List_UNC_ConnGroups(1, url, 1);

            // GetWebCollection reports the failure by returning false rather than by throwing, and
            // the list stays empty.
            Assert.False(store.GetWebCollection(1, 1));
            Assert.Empty(store.pList);
            Assert.False(groups.GetWebCollection(1, 1));
            Assert.Empty(groups.pList);
        }

        [Fact]
        public void WebStoreConnectionGroup_IsReadWithItsOptionalPackages_AndATruncatedGroupIsLeftOut()
        {
            string root = StoreFiles.NewFolder();
            // Office has two packages: Alpha pinned to a version and marked IsOptional, and Beta
            // with VersionId "*".
            File.WriteAllText(Path.Combine(root, "Office.AppG"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n"
                + "<AppConnectionGroup xmlns=\"http://schemas.microsoft.com/appv/2010/virtualapplicationconnectiongroup\" AppConnectionGroupId=\"6a2b7f01-0000-4000-8000-000000000001\" VersionId=\"6a2b7f01-0000-4000-8000-000000000002\" Priority=\"3\" DisplayName=\"Office Tools\">\r\n"
                + "  <Packages>\r\n"
                + "    <Package DisplayName=\"Alpha\" PackageId=\"" + AlphaId + "\" VersionId=\"" + AlphaVersionId + "\" IsOptional=\"true\" />\r\n"
                + "    <Package DisplayName=\"Beta\" PackageId=\"" + BetaId + "\" VersionId=\"*\" />\r\n"
                + "  </Packages>\r\n"
                + "</AppConnectionGroup>\r\n");
            // Broken stops in the middle of an element, so its XML cannot be parsed; it must be
            // left out while Office is still read.
            File.WriteAllText(Path.Combine(root, "Broken.AppG"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n"
                + "<AppConnectionGroup xmlns=\"http://schemas.microsoft.com/appv/2010/virtualapplicationconnectiongroup\" AppConnectionGroupId=\"6a2b7f01-0000-4000-8000-000000000003\" VersionId=\"6a2b7f01-0000-4000-8000-000000000004\" Priority=\"1\" DisplayName=\"Broken\">\r\n"
                + "  <Packages>\r\n"
                + "    <Package DisplayName=\"Alpha\" PackageId=\"" + AlphaId + "\"");

            ContentServer.ContentServer server = new ContentServer.ContentServer(root, StoreFiles.FreePort());
            server.Start();
            List_UNC_ConnGroups groups = new List_UNC_ConnGroups(1, server.Url, 1);
            server.Stop();

            ConnGroupUNC g = Assert.Single(groups.pList);
            Assert.Equal(server.Url, g.FolderName);
            Assert.Equal("Office.AppG", g.Filename);
            Assert.Equal("6a2b7f01-0000-4000-8000-000000000001", g.AppConnectionGroupId);
            Assert.Equal("6a2b7f01-0000-4000-8000-000000000002", g.VersionId);
            // Priority is kept as the attribute's text, not as a number.
            Assert.Equal("3", g.Priority);
            Assert.Equal("Office Tools", g.DisplayName);

            Assert.Equal(2, g.Packages.Count);
            // Alpha: IsOptional="true" gives IsOptionalPackage true, and its concrete VersionId
            // gives IsOptionalPackageVersion false.
            Assert.Equal(new object[] { "Alpha", AlphaId, AlphaVersionId, true, false },
                new object[] { g.Packages[0].DisplayName, g.Packages[0].PackageId, g.Packages[0].VersionId, g.Packages[0].IsOptionalPackage, g.Packages[0].IsOptionalPackageVersion });
            // Beta: with no IsOptional attribute IsOptionalPackage is false, and VersionId "*"
            // gives IsOptionalPackageVersion true.
            Assert.Equal(new object[] { "Beta", BetaId, "*", false, true },
                new object[] { g.Packages[1].DisplayName, g.Packages[1].PackageId, g.Packages[1].VersionId, g.Packages[1].IsOptionalPackage, g.Packages[1].IsOptionalPackageVersion });
        }
    }
}
