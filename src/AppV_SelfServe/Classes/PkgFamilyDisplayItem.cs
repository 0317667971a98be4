using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AppV_SelfServe.Classes
{
    /// <summary>
    /// One display row per package family, merging Package Store data (uItem) and client data
    /// (cItem). Each constructor sets at most one of the two; the flags below start as defaults for
    /// later reconciliation.
    /// </summary>
    public class PkgFamilyDisplayItem
    {
        public bool isInPackageStore { get; set; }  // found in Package Store
        public PkgItemUNC uItem { get; set; }       // If not null, item that was in PackageStore
        public bool isAtClient { get; set; }        // Already expanded on our client
        public PkgItem cItem { get; set; }          // If not null, item that is at the client
        public string DisplayName { get; set; }    // Package Name
        public string PackageID { get; set; }      // AppX Package ID
        public string PackageVersionId { get; set; }  // AppX Package version ID
        public string Version { get; set; }        // AppX Package Version

        public bool isAssignedToUser { get; set; } // true == User assigned (us) - either AD or no AD
        public bool isAssignedToMachine { get; set; } // true == Machine assigned (no AD)
        public bool isAssignedSomehow { get; set; } // true == User or machine assigned (no AD), false no assignment (AD)
        public bool didAdGroupExist { get; set; }  // true == Did a package assignment group exit, but no permission (should not happen)

        public string icon { get; set; }            // icon base64 string
        public Image IconImage { get; set; }        // icon itself - if null, use "No Icon"
        public ImageSource IconImageSource { get; set; } // image source
        public FamilyBuckets  FamilyBucket { get; set; } // bucket this item belongs to

        public bool isPublishedGlobally { get; set; }  // true == enabled(globally)
        public bool isPublishedToThisUser { get; set; }// true == enabled(user)
        public bool isPublishedGloballyOrToThisUser { get; set; } // true == pubished somehow

        public bool isNewerVersionAvailable { get; set; } // true == Higher version is avialable
       
        public string UpgradeVersion { get; set; }       // Optional value of Upgrade Version
        public string ReasonUnavailable { get; set; }    // reason item is unavailable
        public string SuitableDisplayText { get; set; }  // appropriated display text in string format

        // Constructor when item was found as pure AD group
        public PkgFamilyDisplayItem(string displayname)
        {
            // Neither a store nor a client item exists here. PackageID, PackageVersionId, Version
            // and icon are never set, so they stay null. FamilyBucket keeps its enum default.
            uItem = null;
            cItem = null;
            DisplayName = displayname;
            // Reads MainWindow.M_Configuration during construction, so the configuration must
            // already be loaded. Without AD, isAssignedSomehow starts true so the item counts as
            // assigned. With AD, every assignment flag starts false until group data proves
            // otherwise.
            if (!MainWindow.M_Configuration.R_UseAD)
            {
                this.isAssignedToUser = false;
                this.isAssignedToMachine = false;
                this.isAssignedSomehow = true;  // We assume user access
                this.didAdGroupExist = false;
            }
            else
            {
                this.isAssignedToUser = false;
                this.isAssignedToMachine = false;
                this.isAssignedSomehow = false;
                this.didAdGroupExist = false;
            }
            this.isInPackageStore = false;
            this.isAtClient = false;
            this.isPublishedGlobally = false;
            this.isPublishedToThisUser = false;
            this.isPublishedGloballyOrToThisUser = false;
            // This is the only constructor that does not set isNewerVersionAvailable; the others
            // set it explicitly.
            this.isNewerVersionAvailable = false;
            IconImage = null;  // No image - expect to be filled from Unified list or set to "No Icon"
            // These start as empty strings rather than null, unlike the ID and version fields
            // above.
            UpgradeVersion = "";
            ReasonUnavailable = "";
            SuitableDisplayText = "";
        }

        // Constructor when item was found in the Package Store
        // Start with just UNC item, no client data
        public PkgFamilyDisplayItem(PkgItemUNC uncItem)
        {
            // uncItem must not be null, because its fields are read immediately below.
            uItem = uncItem;
            cItem = null;
            DisplayName = uncItem.PkgInternal_Name;
            // Conext Information - these will be set to more sensible values as they are
            // validated with package family ad gorup and client information.  For now while
            // only have one item, default all "yes" to avoid client-side changes to avoid confusing
            // end user too much that their settings are changing.
            if (!MainWindow.M_Configuration.R_UseAD)
            {
                this.isAssignedToUser = false;
                this.isAssignedToMachine = false;
                this.isAssignedSomehow = true;  // true - so that all calculations default to yes user, when no AD used
                this.didAdGroupExist = false; // false -  so that no AD group information is not displayed when not used
            }
            else
            {
                this.isAssignedToUser = false;
                this.isAssignedToMachine = false;
                this.isAssignedSomehow = false;
                this.didAdGroupExist = false;
            }
            // Only this constructor sets isInPackageStore to true; it pairs with a non-null uItem.
            this.isInPackageStore = true;
            this.isAtClient = false;
            this.isPublishedGlobally = false;
            this.isPublishedToThisUser = false;
            this.isPublishedGloballyOrToThisUser = false;
            IconImage = null;  // No image, expect image come from Unified PkgItemUNC list
            this.PackageID = uncItem.PkgInternal_IDGuid;
            this.PackageVersionId = uncItem.PkgInternal_VersionIDGuid;
            this.Version = uncItem.PkgInternal_Version;
            this.isNewerVersionAvailable = false;
            UpgradeVersion = "";
            ReasonUnavailable = "";
            SuitableDisplayText = "";
        }

        // Constructor when item was found at the Client
        public PkgFamilyDisplayItem(PkgItem clientItem)
        {
            uItem = null;
            // clientItem must not be null, because its fields are read immediately below.
            cItem = clientItem;
            DisplayName = clientItem.Name;
            // Connext Information - these will be set to more sensible values as they are
            // validated with package family ad gorup and client information.  For now while
            // only have one item, default all "yes" to avoid client-side changes to avoid confusing
            // end user too much that their settings are changing.
            if (!MainWindow.M_Configuration.R_UseAD)
            {
                this.isAssignedToUser = false;
                this.isAssignedToMachine = false;
                this.isAssignedSomehow = true;  // true - so that all calculations default to yes user, when no AD used
                this.didAdGroupExist = false; // false -  so that no AD group information is not displayed when not used
            }
            else
            {
                this.isAssignedToUser = false;
                this.isAssignedToMachine = false;
                this.isAssignedSomehow = false;
                this.didAdGroupExist = false;
            }
            this.isInPackageStore = false;
            this.isAtClient = true;
            // Publication state is copied once from the client item; later changes to clientItem
            // are not reflected here.
            this.isPublishedGlobally = clientItem.IsPublishedGlobally;
            this.isPublishedToThisUser = clientItem.IsPublishedToUser;
            // This is derived from the two flags above, but every setter is independent. Anyone
            // who changes either flag must also recompute this one. Example: global false and user
            // true gives true; both false gives false.
            this.isPublishedGloballyOrToThisUser = clientItem.IsPublishedToUser || clientItem.IsPublishedGlobally;
            // Unlike the store constructor, no icon is expected from the store list here.
            IconImage = null;  // No image, because not from UNC PkgItemUNC list
            this.PackageID = clientItem.PackageId;
            this.PackageVersionId = clientItem.VersionId;
            this.Version = clientItem.Version;
            this.isNewerVersionAvailable = false;
            UpgradeVersion = "";
            ReasonUnavailable = "";
            SuitableDisplayText = "";
        }
    }
}
