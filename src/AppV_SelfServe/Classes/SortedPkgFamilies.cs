using System;
using System.Collections.Generic;
using System.Linq;

namespace AppV_SelfServe.Classes
{
    /// <summary>
    /// Families kept in PkgName order by culture-sensitive string comparison. Each Add inserts
    /// before the first larger name or appends, so the order holds only while every entry goes
    /// through Add.
    /// </summary>
    public class SortedPkgFamilies
    {
        public List<PkgFamily> PkgFamiles = new List<PkgFamily>();

        // Add an item from AD only
        public void Add(string name, bool adgroupexist, bool authorizedAsUser, bool authorizedAsMachine)
        {
            int dgbLevel = 10;
            MainWindow.DumpToEventlog(dgbLevel, "START SortedPkgFamiles.Add(" + name +", AD=" + adgroupexist.ToString() + ", 2User=" + authorizedAsUser.ToString() + ", 2Machine=" + authorizedAsMachine.ToString() + ")");
            int idx = 0;
            // Loop through in ascending order
            // Loop through pkgfamilies
            foreach (PkgFamily pFamily in PkgFamiles)
            {
                int comparevalue = pFamily.PkgName.CompareTo(name);
                if (comparevalue == 0)  // We have found a Taget Name Match, so update its info with AD information
                {
                    MainWindow.DumpToEventlog(dgbLevel + 1, "SortedPkgFamiles.Add: Found Name Match to Family  " + pFamily.PkgName);
                    pFamily.DidAdGroupExist = adgroupexist;
                    pFamily.IsAuthorizedAsUser = authorizedAsUser;
                    pFamily.IsAuthorizedAsMachine = authorizedAsMachine;
                    // Non-short-circuit |, which gives the same result as || for bools.
                    if (authorizedAsUser | authorizedAsMachine)
                    {
                        pFamily.IsAuthorized = true;
                    }
                    else
                    {
                        pFamily.IsAuthorized = false;
                    }
                    return; // Done adding
                }
                if (comparevalue > 0) // Existing Package Name Family is bigger than our target
                {
                    MainWindow.DumpToEventlog(dgbLevel + 1, "SortedPkgFamiles.Add: INSERT");
                    PkgFamily newFamiliy = new PkgFamily();  // Create a new Package Family
                    newFamiliy.PkgName = name;             // Set its name
                    newFamiliy.DidAdGroupExist = adgroupexist;
                    newFamiliy.IsAuthorizedAsUser = authorizedAsUser;
                    newFamiliy.IsAuthorizedAsMachine = authorizedAsMachine;
                    if (authorizedAsUser | authorizedAsMachine)
                    {
                        newFamiliy.IsAuthorized = true;
                    }
                    else
                    {
                        newFamiliy.IsAuthorized = false;
                    }
                    PkgFamiles.Insert(idx, newFamiliy);  // Insert it into list
                    return;
                }
                idx++;
            }
            // Have run out of families with a suitable match, so append the newest
            MainWindow.DumpToEventlog(dgbLevel + 1, "SortedPkgFamiles.Add: append");
            PkgFamily newFamiliy2 = new PkgFamily();  // Create a new Package Family
            newFamiliy2.PkgName = name;             // Set its name
            newFamiliy2.DidAdGroupExist = adgroupexist;
            newFamiliy2.IsAuthorizedAsUser = authorizedAsUser;
            newFamiliy2.IsAuthorizedAsMachine = authorizedAsMachine;
            if (authorizedAsUser | authorizedAsMachine)
            {
                newFamiliy2.IsAuthorized = true;
            }
            else
            {
                newFamiliy2.IsAuthorized = false;
            }
            PkgFamiles.Add(newFamiliy2);  // Insert it into list
        }

        // Add an item from Package Store UNC only items so far
        public void Add(PkgItemUNC uItem)
        {
            int dgbLevel = 10;
            MainWindow.DumpToEventlog(dgbLevel, "START SortedPkgFamiles.Add(uItem" + uItem.PkgInternal_Name + " " + uItem.PkgInternal_Version + ")");
            int idx = 0;
            // Create a new child version.
            PkgFamilyDisplayItem fItem = new PkgFamilyDisplayItem(uItem);
            // Loop through pkgfamilies
            foreach (PkgFamily pFamily in PkgFamiles)
            {
                // With a name match, the version flags are only ever set to true. PkgId and the
                // icon are overwritten by each UNC version added, so the last one wins.
                int comparevalue = pFamily.PkgName.CompareTo(uItem.PkgInternal_Name);
                if (comparevalue == 0)  // We have found a match, so insert family version 
                {
                    MainWindow.DumpToEventlog(dgbLevel + 1, "SortedPkgFamiles.Add: Found Name Match to Family  " + pFamily.PkgName);
                    if (pFamily.IsAuthorizedAsUser)
                    {
                        fItem.isAssignedToUser = true;
                    }
                    if (pFamily.IsAuthorizedAsMachine)
                    {
                        fItem.isAssignedToMachine = true;
                    }
                    if (pFamily.IsAuthorized)
                    {
                        fItem.isAssignedSomehow = true;
                    }
                    if (pFamily.DidAdGroupExist)
                    {
                        fItem.didAdGroupExist = true;
                    }
                    pFamily.PkgId = uItem.PkgInternal_IDGuid;
                    pFamily.IconImageSource = fItem.IconImageSource;
                    // Runs before MarkOlderVersions so the new version takes part in the
                    // comparison.
                    pFamily.AddVersion(fItem);
                    pFamily.MarkOlderVersions();
                    return; // Done adding
                }
                if (comparevalue > 0) // Existing Package Name Family is bigger than our target
                {
                    MainWindow.DumpToEventlog(dgbLevel + 1, "SortedPkgFamiles.Add: INSERT");
                    PkgFamily newFamiliy = new PkgFamily();  // Create a new Package Family
                    newFamiliy.PkgName = fItem.DisplayName;             // Set its name
                    newFamiliy.PkgId = fItem.PackageID;      // Set its PackageId
                    newFamiliy.PkgVersions.Add(fItem);     // Give it the the target version, as its the first version in the family
                    // Without AD every package counts as assigned. With AD, a family first seen
                    // here stays unauthorized until an AD Add updates it.
                    if (!MainWindow.M_Configuration.R_UseAD)
                    {
                        newFamiliy.IsAuthorized = true;
                        fItem.isAssignedSomehow = true;
                    }
                    else
                    {
                        newFamiliy.IsAuthorized = false;
                        fItem.isAssignedSomehow = false;
                    }
                    newFamiliy.IsAuthorizedAsUser = false;
                    fItem.isAssignedToUser = false;
                    newFamiliy.IsAuthorizedAsMachine = false;
                    fItem.isAssignedToMachine = false;
                    PkgFamiles.Insert(idx, newFamiliy);  // Insert it into list
                    return;
                }
                idx++;
            }
            // Have run out of families with a suitable match, so append the newest
            MainWindow.DumpToEventlog(dgbLevel + 1, "SortedPkgFamiles.Add: APPEND");
            PkgFamily newFamiliy2 = new PkgFamily();  // Create a new Package Family
            newFamiliy2.PkgName = fItem.DisplayName;             // Set its name
            newFamiliy2.PkgId = fItem.PackageID;       // Set its PackageId
            newFamiliy2.PkgVersions.Add(fItem);     // Give it the the target version, as its the first version in the family
            if (!MainWindow.M_Configuration.R_UseAD)
            {
                newFamiliy2.IsAuthorized = true;
                fItem.isAssignedSomehow = true;
            }
            else
            {
                newFamiliy2.IsAuthorized = false;
                fItem.isAssignedSomehow = false;
            }
            newFamiliy2.IsAuthorizedAsUser = false;
            fItem.isAssignedToUser = false;
            newFamiliy2.IsAuthorizedAsMachine = false;
            fItem.isAssignedToMachine = false;
            PkgFamiles.Add(newFamiliy2);  // Insert it into list
        }

        // Add an item from Cache of items at This Client
        public void Add(PkgItem cItem)
        {
            int dgbLevel = 10;
            int idx = 0;
            MainWindow.DumpToEventlog(dgbLevel, "START SortedPkgFamiles.Add(cItem" + cItem.Name + " " + cItem.Version + ")");
            MainWindow.DumpToEventlog(dgbLevel+5, "cItem PubGlob=" + cItem.IsPublishedGlobally.ToString() + " PubUsr="+cItem.IsPublishedToUser.ToString());
            // Loop through pkgfamilies
            foreach (PkgFamily pFamily in PkgFamiles)
            {
                // Dont use last PackageID, because cItem.PackageID appears to be the package family ID, not the package version id
                int comparevalue = pFamily.PkgName.CompareTo(cItem.Name);
                // The version is matched by exact string first. Only when that fails does
                // AddVersion apply its own compare, which can still merge into an existing item.
                if (comparevalue == 0)
                {   // Look to see if we have a match on version too
                    MainWindow.DumpToEventlog(dgbLevel + 1, "SortedPkgFamiles.Add: Found Match to Family " + pFamily.PkgName);
                    PkgFamilyDisplayItem fitem1 = pFamily.FindPFDI_byVersion(cItem.Version);
                    if (fitem1 != null)  // We have found a match on version, so add the client object
                    {
                        MainWindow.DumpToEventlog(dgbLevel + 1, "SortedPkgFamiles.Add: Found Match to Family PFDI " + fitem1.PackageVersionId);
                        fitem1.cItem = cItem;
                        fitem1.isAtClient = true;
                        fitem1.isPublishedGlobally = cItem.IsPublishedGlobally;
                        fitem1.isPublishedToThisUser = cItem.IsPublishedToUser;
                        fitem1.isPublishedGloballyOrToThisUser = cItem.IsPublishedGlobally || cItem.IsPublishedToUser;
                        // A PkgId set from the UNC store is kept. The client's PackageId only
                        // fills a gap.
                        if (pFamily.PkgId == null) // Is this a client item that was never in the unc cache?
                        {
                            pFamily.PkgId = cItem.PackageId;
                        }
                        pFamily.UpdatePFDI(fitem1);  // Save it back into the family version list
                        pFamily.MarkOlderVersions();
                    }
                    else   // We did not find an exact version match
                    {
                        // This must not have been in UNC cache Store list, add it and mark other versions appripriately.
                        MainWindow.DumpToEventlog(dgbLevel + 1, "SortedPkgFamiles.Add: Was different than UNC versions.");
                        pFamily.AddVersion(cItem);  // Add it to the right order version family automatically
                        pFamily.MarkOlderVersions();
                    }
                    MainWindow.DumpToEventlog(dgbLevel, "END SortedPkgFamiles.Add(cItem)");
                    return;
                }
                if (comparevalue > 0) // Existing Package Name Family is bigger than our target
                {  
                    MainWindow.DumpToEventlog(dgbLevel + 1, "SortedPkgFamiles.Add: New Family not in AD/UNC, insert.");
                    // A family known only at the client gets the version id as its PkgId, where
                    // UNC families use PackageID.
                    PkgFamilyDisplayItem fItem = new PkgFamilyDisplayItem(cItem);
                    fItem.isAtClient = true;
                    if (!MainWindow.M_Configuration.R_UseAD)
                    {
                        fItem.isAssignedSomehow = true;
                    }
                    else
                    {
                        fItem.isAssignedSomehow = false;
                    }
                    fItem.isAssignedToMachine = false;
                    fItem.isAssignedToUser = false;
                    PkgFamily newFamiliy = new PkgFamily();  // Create a new Package Family
                    newFamiliy.PkgName = fItem.DisplayName;             // Set its name
                    newFamiliy.PkgId = fItem.PackageVersionId;      // Set its PackageId
                    newFamiliy.PkgVersions.Add(fItem);     // Give it the the target version, as its the first version in the family
                    newFamiliy.IsAuthorized = fItem.isAssignedSomehow;
                    newFamiliy.IsAuthorizedAsMachine =  fItem.isAssignedToMachine;
                    newFamiliy.IsAuthorizedAsUser =  fItem.isAssignedToUser;
                    PkgFamiles.Insert(idx, newFamiliy);  // Insert it into list
                    pFamily.MarkOlderVersions();  
                    MainWindow.DumpToEventlog(dgbLevel, "END SortedPkgFamiles.Add(cItem)");
                    return;
                }
                idx++;
            }
            // Have run out of families with a suitable match, so append the newest
            MainWindow.DumpToEventlog(dgbLevel + 1, "SortedPkgFamiles.Add: New Family not in AD/UNC, append.");
            PkgFamilyDisplayItem fItem2 = new PkgFamilyDisplayItem(cItem);
            fItem2.isAtClient = true;
            if (!MainWindow.M_Configuration.R_UseAD)
            {
                fItem2.isAssignedSomehow = true;
            }
            else
            {
                fItem2.isAssignedSomehow = false;
            }
            fItem2.isAssignedToMachine = false;
            fItem2.isAssignedToUser = false;
            PkgFamily newFamiliy2 = new PkgFamily();  // Create a new Package Family
            newFamiliy2.PkgName = fItem2.DisplayName;             // Set its name
            newFamiliy2.PkgId = fItem2.PackageVersionId;       // Set its PackageId
            newFamiliy2.PkgVersions.Add(fItem2);     // Give it the the target version, as its the first version in the family
            newFamiliy2.IsAuthorized = fItem2.isAssignedSomehow;
            newFamiliy2.IsAuthorizedAsMachine = fItem2.isAssignedToMachine;
            newFamiliy2.IsAuthorizedAsUser = fItem2.isAssignedToUser;
            PkgFamiles.Add(newFamiliy2);  // Insert it into list
            MainWindow.DumpToEventlog(dgbLevel, "END SortedPkgFamiles.Add(cItem)");
        }

        // Add an item from Unified List
        public void Add(PkgFamilyDisplayItem item)
        {
            int dgbLevel = 10;
            MainWindow.DumpToEventlog(dgbLevel, "START SortedPkgFamiles.Add(dItem" + item.DisplayName + ")");
            int idx = 0;
            // Loop through pkgfamilies
            foreach (PkgFamily pFamily in PkgFamiles)
            {
                int comparevalue = pFamily.PkgName.CompareTo(item.DisplayName);
                if (comparevalue == 0)  // We have found a match, so insert family version 
                {
                    MainWindow.DumpToEventlog(dgbLevel + 1, "SortedPkgFamiles.Add: Found Match to family " + pFamily.PkgName);
                    // These are set before AddVersion because it reads isAssignedToUser to decide
                    // IsAuthorized.
                    item.isAssignedToUser = pFamily.IsAuthorizedAsUser;
                    item.isAssignedToMachine = pFamily.IsAuthorizedAsMachine;
                    item.isAssignedSomehow = pFamily.IsAuthorized;
                    item.didAdGroupExist = pFamily.DidAdGroupExist;
                    pFamily.AddVersion(item);
                    return; // Done adding
                }
                if (comparevalue > 0) // Existing Package Name Family is bigger than our target
                {
                    MainWindow.DumpToEventlog(dgbLevel + 1, "SortedPkgFamiles.Add: INSERT");
                    PkgFamily newFamiliy = new PkgFamily();  // Create a new Package Family
                    newFamiliy.PkgName = item.DisplayName;             // Set its name
                    newFamiliy.PkgId = item.PackageVersionId;      // Set its PackageId
                    // Only IsAuthorized depends on the AD setting here. The user and machine flags
                    // stay false until an AD Add sets them.
                    if (!MainWindow.M_Configuration.R_UseAD)
                    {
                        newFamiliy.IsAuthorized = true;
                        item.isAssignedSomehow = true;
                    }
                    else
                    {
                        newFamiliy.IsAuthorized = false;
                        item.isAssignedSomehow = false;
                    }
                    newFamiliy.PkgVersions.Add(item);     // Give it the the target version, as its the first version in the family
                    PkgFamiles.Insert(idx, newFamiliy);  // Insert it into list
                    return;
                }
                idx++;
            }
            // Have run out of families with a suitable match, so append the newest
            MainWindow.DumpToEventlog(dgbLevel + 1, "SortedPkgFamiles.Add: append");
            PkgFamily newFamiliy2 = new PkgFamily();  // Create a new Package Family
            newFamiliy2.PkgName = item.DisplayName;             // Set its name
            newFamiliy2.PkgId = item.PackageVersionId;       // Set its PackageId
            if (!MainWindow.M_Configuration.R_UseAD)
            {
                newFamiliy2.IsAuthorized = true;
                item.isAssignedSomehow = true;
            }
            else
            {
                newFamiliy2.IsAuthorized = false;
                item.isAssignedSomehow = false;
            }
            newFamiliy2.PkgVersions.Add(item);     // Give it the the target version, as its the first version in the family
            PkgFamiles.Add(newFamiliy2);  // Insert it into list
        }

        /// <summary>
        /// Case-insensitive match via ToUpper. Families with a null PkgId are skipped, and the
        /// first match in name order is returned. A null packageid throws, which is logged and
        /// returns null.
        /// </summary>
        public PkgFamily FindFamilyByPackageId(string packageid)
        {
            int dgbLevel = 10;
            MainWindow.DumpToEventlog(dgbLevel, "START FindFamilyByPackageId(" + packageid + ")");
            try
            {
                foreach (PkgFamily pkgf in PkgFamiles)
                {
                    if (pkgf.PkgId != null)
                    {
                        MainWindow.DumpToEventlog(dgbLevel, "Test against "+pkgf.PkgName+" "+pkgf.PkgId);
                        if (pkgf.PkgId.ToUpper().Equals(packageid.ToUpper()))
                        {
                            MainWindow.DumpToEventlog(dgbLevel, "MATCH");
                            return pkgf;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                MainWindow.DumpToEventlog(1, "FindFamilyByPackageId ERROR: "+err.Message);
            }
            MainWindow.DumpToEventlog(dgbLevel, "NO MATCH");
            return null;
        }
    }
}
