using System;
using System.Collections.Generic;
using System.Windows.Controls;


namespace AppV_SelfServe.Classes
{
    /// <summary>
    /// package history data, basically as presented in v5-compatible format
    /// </summary>
    public class PackageHistoryItem
    {
        /// <summary>
        /// None of these fields has an initializer, so any value not filled in stays null.
        /// </summary>
        public string Time;
        public string PackageVersion;
        public string SequencerVersion;
        public string SequencerUser;
        public string SequencingStation; // machine name where the package was created, not used here
        public string WindowsVersion;
        public string SystemFolder;
        public string WindowsFolder;
        public string UserFolder;
        public string SystemType;
        public string Processor;
        public string LastRebootNormal;
        public string TerminalServices;
        public string RemoteSession;
        public string NetFrameworkVersion;
        public string IEVersion;
        public string PackageOSBitness; // new in 5.x, OS bitness doesn't have to match
        public string PackagingEngine; // new in 5.x, NOT USED HERE
        public string Locale; // new in 5.x, NOT USED HERE
        public string InUpgrade;
        public string SaveMode;   // where package is pre-staged to, minor consequence here
    }

    /// <summary>
    /// a bunch of variables that represent the status of an individual App-V package, mostly for UI display
    /// </summary>
    public class PkgItem
    {
        /// <summary>
        /// PkgHist and PkgAppxManifest stay null until assigned, so check them before reading their
        /// members.
        /// </summary>
        public PackageHistoryItem PkgHist;
        public AppXManifest PkgAppxManifest;
        /// <summary>
        /// WPF data binding sees only properties, so the bound values are auto-properties, while
        /// the plain fields below cannot be bound directly.
        /// </summary>
        public string Name { get; set; }
        public string FilePathName { get; set; }
        public string DisplayName { get; set; }
        public string PackageId { get; set; }
        public string VersionId { get; set; }
        public string Version { get; set; }
        public bool IsPublishedToUser { get; set; }
        public bool IsPublishedGlobally { get; set; }
        public bool InUse { get; set; }
        public UInt32 PackageSize { get; set; }
        public UInt32 PercentLoaded { get; set; }
        public bool IsLoading { get; set; }
        public bool HasAssetIntelligence { get; set; }
        public string PubState { get; set; }
        public bool IsAtClient { get; set; }
        public bool IsInContentStore { get; set; }
        public string UNCPath { get; set; }
        public bool IsInAnyConnGroup { get; set; }
        /// <summary>
        /// These lists start empty rather than null, so a package in no connection group or without
        /// config file lines gives an empty list.
        /// </summary>
        public List<string> ConnGroupNames = new List<string>();
        /// <summary>
        /// The cached file names start as empty strings, not null.
        /// </summary>
        public string Cached_DeploymentCfgFileName = "";
        public string Cached_UserCfgFileName_Global = "";
        public string Cached_UserCfgFileName_User = "";
        public List<string> DeploymentCfgFile = new List<string>();
        public List<string> UserCfgFile = new List<string>();
    }
}
