using System;
using System.Collections.Generic;
using System.Linq;

namespace AppV_SelfServe.Classes
{
    /// <summary>
    /// One package name and its versions. PkgVersions is kept in ascending version order, and the
    /// AD flags apply to every version in the family.
    /// </summary>
    public class PkgFamily
    {
        public string PkgName;
        public bool DidAdGroupExist;   // True = AD Group existed, but no permission
        public bool IsAuthorizedAsUser;  // True= has permission as a user, false=denied, not AD=true
        public bool IsAuthorizedAsMachine; // True= has explicite machine access, false = denied, not AD=false
        public bool IsAuthorized;      // True=Assigned another way, false=denied, not AD=true
        public List <PkgFamilyDisplayItem> PkgVersions = new List<PkgFamilyDisplayItem>();
        public string PkgId;          // PkgId - used only to test the existence of a package
        public System.Windows.Media.ImageSource IconImageSource { get; set; } // image source

        public void AddVersion(PkgItem clientItem)
        {
            
            int idx = 0;
            // Loop through in ascending order
            foreach (PkgFamilyDisplayItem fItem in PkgVersions)
            {
                int comparevalue = CompareVersions(fItem.Version, clientItem.Version);
                if (comparevalue == 0)  // Found match, update client parameters
                {
                    fItem.cItem = clientItem;
                    fItem.isAtClient = true;
                    fItem.isPublishedGlobally = clientItem.IsPublishedGlobally;
                    fItem.isPublishedToThisUser = clientItem.IsPublishedToUser;
                    fItem.isPublishedGloballyOrToThisUser = clientItem.IsPublishedToUser || clientItem.IsPublishedGlobally;
                    return;
                }
                if (comparevalue > 0) // Existing version is bigger than our target client version
                {
                    PkgFamilyDisplayItem fItem1 = new PkgFamilyDisplayItem(clientItem); // Create a new object for this verion
                    PkgVersions.Insert(idx, fItem1);  // Insert into the list
                    return; // Done
                }
                idx++;  
            }
            // Have now come to the end of the list, or its the first version to be added, so append
            PkgFamilyDisplayItem fItem2 = new PkgFamilyDisplayItem(clientItem); // Create a new object for this verion
            PkgVersions.Add(fItem2);  // Insert into the list
        }

        /// <summary>
        /// Unlike the PkgItem overload, an equal version is not merged: it goes after the existing
        /// equal ones. IsAuthorized is only ever set to true here, never cleared.
        /// </summary>
        public void AddVersion(PkgFamilyDisplayItem item)
        {
            int idx = 0;
            // Have to determine authorization at this stage - needed when called from Unified List
            // making a new PkgFamilyDisplayItem   - other constructors do this themselves.
            if (item.isAssignedToUser || !MainWindow.M_Configuration.R_UseAD)
            {
                IsAuthorized = true;  // its ok to use
            }
            // Loop through in ascending order
            foreach (PkgFamilyDisplayItem fItem in PkgVersions)
            {
                if (CompareVersions(fItem.Version, item.Version) > 0) // Existing version is bigger than our target version
                {
                    PkgVersions.Insert(idx, item);  // Insert into the list
                    return; // Done
                }
                idx++;
            }
            // Have now come to the end of the list, or its the first version to be added, so append
            PkgVersions.Add(item);  // Insert into the list
        }

        // Versions compare by their numbers (9 before 10); one that is no version number, such as "Unknown", by its text
        private static int CompareVersions(string version1, string version2)
        {
            Version v1, v2;
            if (Version.TryParse(version1, out v1) && Version.TryParse(version2, out v2))
            {
                return v1.CompareTo(v2);
            }
            // Used when either side is not a valid Version. Mixed input then compares as text, so
            // "10.0" sorts before "9.0". A null version1 throws.
            return version1.CompareTo(version2);
        }

        public PkgFamilyDisplayItem FindPFDI_byVersion(string version)
        {
            try
            {
                foreach (PkgFamilyDisplayItem fItem in PkgVersions)
                {
                    if (fItem.Version.Equals(version))
                    {
                        return fItem;
                    }
                }
            }
            catch { }
            return null;
        }

        public PkgFamilyDisplayItem FindPFDI_byVersionId(string versionId)
        {
            try
            {
                foreach (PkgFamilyDisplayItem fItem in PkgVersions)
                {
                    if (fItem.PackageVersionId.Equals(versionId))
                    {
                        return fItem;
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Matches by PackageVersionId. Does nothing if there is no match.
        /// </summary>
        public void UpdatePFDI(PkgFamilyDisplayItem pfdiUpdate)
        {
            for (int i = 0; i < PkgVersions.Count; i++)
            {
                if (PkgVersions[i].PackageVersionId.Equals(pfdiUpdate.PackageVersionId) )
                {
                    PkgVersions[i] = pfdiUpdate;
                    return;
                }
            }            
        }

        /// <summary>
        /// Only versions present at this client count.
        /// </summary>
        public bool IsAVersionPublishedGloballyOrToThisUser()
        {
            foreach (PkgFamilyDisplayItem fItem in PkgVersions)
            {
                if (fItem.isAtClient && fItem.isPublishedGloballyOrToThisUser)
                {
                    return true;
                }
            }
            return false;
        }

        // Look for any items that have a higher version and mark them
        public void MarkOlderVersions()
        {
            int highestversion = -1;
            try
            {
                foreach (PkgFamilyDisplayItem fItem in PkgVersions)
                {
                    try
                    {
                        int seg4 = Convert.ToInt32(fItem.Version.Split('.')[3]);
                        if (seg4 > highestversion)
                        {
                            highestversion = seg4;
                        }
                    }
                    catch { }
                }
                foreach (PkgFamilyDisplayItem fItem in PkgVersions)
                {
                    try
                    {
                        int seg4 = Convert.ToInt32(fItem.Version.Split('.')[3]);
                        if (seg4 < highestversion)
                        {
                            fItem.isNewerVersionAvailable = true;
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }
    }
}
