using System.Collections.Generic;

namespace AppV_SelfService
{
    /// <summary>
    /// Plain data holder with no checks, so keeping PubState in step with the two published flags
    /// is up to whoever fills it in.
    /// </summary>
    public class PkgItem
    {
        public string Name { get; set; }            //  displayname
        public string FilePathName { get; set; }    //  the actual filepath name if it exists on a client.
        public string DisplayName { get; set; }
        public string PackageId { get; set; }       //  GUID
        public string VersionId { get; set; }       //  GUID
        public string Version { get; set; }         // human like 1.0.0.0

        // these are not always known
        public bool IsPublishedToUser { get; set; }     //  7/10/14 - new field,  
        /// <summary>
        /// A plain bool has no unknown state, so false here and in the nearby flags may also mean
        /// the value was never filled in.
        /// </summary>
        public bool IsPublishedGlobally { get; set; }   //  false means user published  (sticking point with some teams)  
        public bool InUse { get; set; }                 //  7/10/14 - new field, this normally should be the predominant indicator.  

        // performance menu
        public uint PackageSize { get; set; }

        // ms dependent diagnostics
        public uint PercentLoaded { get; set; }
        public bool IsLoading { get; set; }
        public bool HasAssetIntelligence { get; set; }

        // reporting values we make
        public string PubState { get; set; }           //  U,G,UG or ' ' for none, used for paste ready output by PowerShell

        // we dont need these for our processing, but they are part of the RUM data
        public bool IsAtClient { get; set; }                //  so we can use this information to find packages that exist at the UNC but not on the client
        public bool IsInContentStore { get; set; }          // used by UNC only, we don't know about client in ProtocolCwrapper, so we leave this to false
        public string UNCPath { get; set; }
        public bool IsInAnyConnGroup { get; set; }                   //  This version automatically populates these possibilities

        // matched up values
        public List<string> ConnGroupNames = new List<string>();

        // avail on client if needed.
        public string Cached_DeploymentCfgFileName = "";
        public string Cached_UserCfgFileName_Global = "";
        public string Cached_UserCfgFileName_User = "";

        /// <summary>
        /// Each instance starts with its own empty lists, so callers can add lines without a null
        /// check.
        /// </summary>
        public List<string> DeploymentCfgFile = new List<string>();
        public List<string> UserCfgFile = new List<string>();
    }
}
