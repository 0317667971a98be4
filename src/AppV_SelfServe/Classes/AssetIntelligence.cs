namespace AppV_SelfServe.Classes
{
    /// <summary>
    /// this is my own container for a software ARP registry Uninstall-type key.  Intended to be referenced by a Manifest only (AssetIntelligence is a data member)
    /// </summary>
    public class AssetIntelligenceProperties
    {
        /// <summary>
        /// Every field starts as an empty string rather than null, so any value left unset reads as
        /// empty and can be compared or displayed without a null check.
        /// </summary>
        public string SoftwareCode = "";
        public string ProductName = "";
        public string ProductVersion = "";
        public string Publisher = "";
        public string ProductID = "";
        public string Language = "";
        public string ChannelCode = "";
        public string InstallDate = "";
        public string RegisteredUser = "";
        public string InstalledLocation = "";
        public string CM_DSLID = "";
        public string VersionMajor = "";
        public string VersionMinor = "";
        public string ServicePack = "";
        public string UpgradeCode = "";
        public string OsComponent = "";

        public AssetIntelligenceProperties()
        { }
    }
}
