/*
 * Holds one package's display data as settable properties: name, identifiers, version, four
 * availability flags, upgrade and reason text, and icon forms.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace AppV_SelfServe.Classes
{
    public class PkgDisplayItem
    {
        public string DisplayName { get; set; }
        public string PackageID { get; set; }
        public string PackageVersionId { get; set; }
        public string Version { get; set; }
        public bool   isAssignedToUser { get; set; }
        public bool   isInPackageStore { get; set; }
        public bool   isAtClient { get; set; }
        public bool   isNewerVersionAvailable { get; set; }
        public string UpgradeVersion { get; set; }
        public string ReasonUnavailable { get; set; }
        public string SuitableDisplayText { get; set; }
        public string icon { get; set; }
        public Image IconImage { get; set; }
        public ImageSource IconImageSource { get; set; }

        /// <summary>
        /// Only the name is taken here. The four flags are set to false, which is also their
        /// default, and every other string, image and image-source property stays null until it is
        /// assigned.
        /// </summary>
        public PkgDisplayItem(string displayname)
        {
            DisplayName = displayname;
            isAssignedToUser = false;
            isInPackageStore = false;
            isAtClient = false;
            isNewerVersionAvailable = false;

            IconImage = null;
        }
    }
}
